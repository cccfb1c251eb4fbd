/*
 * Tests that drive a CP012/PD500 service through the create, pack, unpack and copy jobs, and read
 * RecordingExt's shared static log to see which extension hooks ran and in what order. A second
 * test checks that a hook that throws makes the job fail with a CCustomException carrying the
 * unpack error code and the original exception. The log and the switches are static, so each test
 * clears or resets them, and the assembly attribute in ModelInforTests.cs turns off parallel runs.
 */
using System;
using CMT.Utility;
using Pritatro.CommonTool.CPService.Interface;
using Pritatro.CommonTool.DL;
using Xunit;

namespace Pritatro.CommonTool.CPService.Tests
{
    /// <summary>
    /// The two RecordingExt entries of tests.plugin, built through CpServiceExtModule.
    /// </summary>
    public class ExtensionTests
    {
        /// <summary>
        /// Compares the whole log in order with the expected entries, then empties it so the next
        /// job's check starts from nothing.
        /// </summary>
        private static void AssertCalls(params string[] calls)
        {
            Assert.Equal(calls, RecordingExt.Calls);
            RecordingExt.Calls.Clear();
        }

        [Fact]
        public void EachJobRunsTheHooksInOrder()
        {
            // The factory must build two extension instances, which give the "1:" and "2:"
            // prefixes expected below.
            Assert.Equal(2, CpServiceExtFactory.CreateInstance().Count);
            ICPServices service = CPServiceFactory.CreateCPServices("CP012", "PD500");
            service.Start();
            DLDocument doc = new DLDocument("ext.dat");
            // Drops anything logged earlier, whether by Start or by an earlier test, so only this
            // job's hooks are counted.
            RecordingExt.Calls.Clear();
            service.CreateDefaultData(null, doc);
            AssertCalls("1:OnCreatedDefaultData", "2:OnCreatedDefaultData");
            byte[] data;
            RecordingExt.PrePackAlias = "FromExt";
            try
            {
                service.PackData(out data, doc);
            }
            finally
            {
                RecordingExt.PrePackAlias = null;
            }
            // Each extension runs its pre-pack and pre-transform hooks as a pair, and only then do
            // the transform hooks run, one extension after another.
            AssertCalls("1:OnPrePackData", "1:OnPreTransformGUI2CP", "2:OnPrePackData", "2:OnPreTransformGUI2CP",
                "1:OnTransformGUI2CP", "2:OnTransformGUI2CP");
            service.UnpackData(data, doc);
            // The alias written by the pre-pack hook comes back after unpacking, so it went
            // through the packed bytes.
            Assert.Equal("FromExt", doc.Values["Alias"]);
            AssertCalls("1:OnPreTransformCP2GUI", "2:OnPreTransformCP2GUI", "1:OnUnpackedData", "2:OnUnpackedData");
            // Copying into a new document fires the same hook as creating default data.
            service.CreateData(new DLDocument("copy.dat"), doc);
            AssertCalls("1:OnCreatedDefaultData", "2:OnCreatedDefaultData");
        }

        [Fact]
        public void AHookThatThrowsFailsTheJobWithItsCode()
        {
            ICPServices service = CPServiceFactory.CreateCPServices("CP012", "PD500");
            service.Start();
            RecordingExt.FailOn = "OnPreTransformCP2GUI";
            try
            {
                // Both extensions fail on this hook, and instance 1's exception is expected to
                // become the wrapped inner exception.
                CCustomException ex = Assert.Throws<CCustomException>(delegate { service.UnpackData(new byte[28], new DLDocument("fail.dat")); });
                Assert.Equal(CPErrorCode.ErrorCPUnpack18001.ToString(), ex.ErrorCode);
                Assert.IsType<InvalidOperationException>(ex.InnerException);
            }
            finally
            {
                RecordingExt.FailOn = null;
            }
        }
    }
}
