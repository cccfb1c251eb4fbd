/*
 * Checks services made by CPServiceFactory against the CP files in Data/. The tests cover codeplug
 * pooling per model and version, and how CreateDefaultData, PackData, UnpackData and CreateData
 * fill Root, Values and RadioInfor. They also check that Dispose leaves shared state to other
 * services, and that each failing job wraps its cause in a CCustomException whose code is a
 * CPErrorCode. The expected bytes and values are those of the Data/ files, so changing those files
 * changes these tests.
 */
using System;
using System.Text;
using CMT.Utility;
using Pritatro.CommonTool.CpCore;
using Pritatro.CommonTool.CPService.Interface;
using Pritatro.CommonTool.DL;
using Xunit;

namespace Pritatro.CommonTool.CPService.Tests
{
    /// <summary>
    /// The codeplug jobs of services made by CPServiceFactory, on the CP files of Data/.
    /// </summary>
    public class CPServicesTests
    {
        /// <summary>
        /// Services made here share pooled codeplugs with the services of the other tests, as
        /// StartLoadsEachModelOnceIntoThePool shows.
        /// </summary>
        private static ICPServices Started(string version, string model)
        {
            ICPServices service = CPServiceFactory.CreateCPServices(version, model);
            service.Start();
            return service;
        }

        private static DLDocument DefaultDocument(ICPServices service)
        {
            DLDocument doc = new DLDocument("default.dat");
            service.CreateDefaultData(null, doc);
            return doc;
        }

        [Fact]
        public void StartLoadsEachModelOnceIntoThePool()
        {
            ICPServices first = Started("CP012", "PD500");
            ICPServices second = Started("CP012", "PD500");
            Assert.NotNull(first.Codeplug);
            // The same version and model give the same codeplug object; a different version
            // (CP025) gives a different one.
            Assert.Same(first.Codeplug, second.Codeplug);
            Assert.NotSame(first.Codeplug, Started("CP025", "PD500").Codeplug);
            // Even a service that was never started has a codeplug.
            Assert.NotNull(CPServiceFactory.CreateCPServices("CP050", "PD700").Codeplug);
        }

        [Fact]
        public void CreateDefaultDataFillsDefaultsAndRadioInfor()
        {
            DLDocument doc = DefaultDocument(Started("CP012", "PD500"));
            Assert.Equal("Radio", doc.Root["RadioName"].InnerText);
            Assert.Equal("1", doc.Root["Channel"].InnerText);
            // Alias has an empty default. It is read from Values while the other fields are read
            // from Root, so both forms must be filled.
            Assert.Equal("", doc.Values["Alias"]);
            Assert.Equal("PD500", doc.RadioInfor.Model);
            Assert.Equal("CP012", doc.RadioInfor.Version);
            Assert.Equal("A1", doc.RadioInfor.FirmwareVersion);
        }

        [Fact]
        public void PackDataLaysTheValuesAtTheirOffsets()
        {
            ICPServices service = Started("CP012", "PD500");
            DLDocument doc = DefaultDocument(service);
            doc.Values["Alias"] = "Base";
            byte[] data;
            service.PackData(out data, doc);
            // RadioName fills bytes 0 to 15 ("Radio" plus 11 zeros), Alias bytes 16 to 23 ("Base"
            // plus 4 zeros) and Channel bytes 24 to 27 ("1" plus 3 zeros), 28 bytes in all. Unused
            // bytes of a field stay zero.
            Assert.Equal("Radio" + new string('\0', 11) + "Base" + new string('\0', 4) + "1\0\0\0", Encoding.ASCII.GetString(data));
        }

        [Fact]
        public void UnpackDataGivesValuesRootAndRadioInfor()
        {
            // This is the same 28-byte layout, read with CP025. Each text ends at its field's
            // first zero byte, so RadioName is "Mobile" and not all 16 bytes.
            byte[] data = Encoding.ASCII.GetBytes("Mobile" + new string('\0', 10) + "Car" + new string('\0', 5) + "7\0\0\0");
            DLDocument doc = new DLDocument("radio.dat");
            Started("CP025", "PD500").UnpackData(data, doc);
            Assert.Equal("Mobile", doc.Values["RadioName"]);
            Assert.Equal("Car", doc.Root["Alias"].InnerText);
            Assert.Equal("7", doc.Values["Channel"]);
            Assert.Equal("PD500", doc.RadioInfor.Model);
            Assert.Equal("CP025", doc.RadioInfor.Version);
        }

        [Fact]
        public void CreateDataTakesTheSourceValuesOfItsOwnLayout()
        {
            DLDocument src = DefaultDocument(Started("CP012", "PD500"));
            src.Values["RadioName"] = "Mobile";
            EndLoadWatch doc = new EndLoadWatch();
            // The PD600 layout has Zone, which the source lacks, so Zone gets its default Z1. It
            // has no Alias, so the source's Alias is dropped. RadioName comes from the source's
            // edited Values.
            Started("R005", "PD600").CreateData(doc, src);
            Assert.Equal("Mobile", doc.Values["RadioName"]);
            Assert.Equal("Z1", doc.Values["Zone"]);
            Assert.False(doc.Values.ContainsKey("Alias"));
            Assert.Equal("PD600", doc.RadioInfor.Model);
            Assert.Equal("B1", doc.RadioInfor.FirmwareVersion);
            // CreateData marks the target self-converting while EndLoad runs and clears the mark
            // before it returns.
            Assert.True(doc.SelfConvertingInEndLoad);
            Assert.False(doc.IsSelfConverting);
        }

        [Fact]
        public void DisposeLeavesThePoolAndTheExtensionsToOtherServices()
        {
            ICPServices kept = Started("CP012", "PD500");
            ICPServices disposed = Started("CP012", "PD500");
            ICodeplug codeplug = disposed.Codeplug;
            disposed.Dispose();
            Assert.Same(codeplug, kept.Codeplug);
            RecordingExt.Calls.Clear();
            // Calls is cleared first so only the hook calls of this CreateDefaultData are counted.
            // Two are expected, showing the extensions still run for kept after the other
            // service's Dispose.
            DefaultDocument(kept);
            Assert.Equal(2, RecordingExt.Calls.Count);
        }

        [Fact]
        public void ErrorPathsCarryTheirCodesAndCauses()
        {
            ICPServices service = Started("CP012", "PD500");
            // 27 bytes is one short of CP012's 28-byte layout.
            AssertError(CPErrorCode.ErrorCPUnpack18001, delegate { service.UnpackData(new byte[27], new DLDocument("short.dat")); });
            DLDocument doc = DefaultDocument(service);
            // Nine characters do not fit Alias's 8 bytes.
            doc.Values["Alias"] = "TooLong!!";
            AssertError(CPErrorCode.ErrorCPPack18002, delegate { byte[] data; service.PackData(out data, doc); });
            // Start runs inside the delegate too, so the CP500 service may fail there or in
            // CreateDefaultData; either way it must raise ErrorCPCreateDef18003.
            AssertError(CPErrorCode.ErrorCPCreateDef18003, delegate { DefaultDocument(Started("CP500", "PD500")); });
            // Converting a PD500 document with a PD700 CP050 service must fail with the
            // model-version error.
            AssertError(CPErrorCode.ErrorCPModelVerInfor18004, delegate { Started("CP050", "PD700").CreateData(new DLDocument("to.dat"), doc); });
        }

        /// <summary>
        /// The code is compared by the enum member's name, and the exception must keep its cause as
        /// InnerException.
        /// </summary>
        private static void AssertError(CPErrorCode code, Action job)
        {
            CCustomException ex = Assert.Throws<CCustomException>(job);
            Assert.Equal(code.ToString(), ex.ErrorCode);
            Assert.NotNull(ex.InnerException);
        }

        /// <summary>
        /// Notes whether the document was marked self-converting while it ended its load.
        /// </summary>
        private class EndLoadWatch : DLDocument
        {
            private bool selfConvertingInEndLoad;

            public EndLoadWatch()
                : base("converted.dat")
            {
            }

            public bool SelfConvertingInEndLoad
            {
                get { return selfConvertingInEndLoad; }
            }

            /// <summary>
            /// The flag is read before base.EndLoad, so it records the state while the load ends,
            /// not after CreateData returns.
            /// </summary>
            public override void EndLoad()
            {
                selfConvertingInEndLoad = IsSelfConverting;
                base.EndLoad();
            }
        }
    }
}
