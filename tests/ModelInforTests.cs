/*
 * Tests that read the test plugin's model configuration through CPServiceFactory.CpModelInfor.
 * They check model lookup by device and version and by id, memory blocks, templates, clone tables
 * and region support. The assembly attribute turns off parallel test runs for the whole test
 * assembly, which matters because RecordingExt keeps its state in static fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pritatro.CommonTool.CPService.Tests
{
    /// <summary>
    /// The model configuration of tests.plugin (Data/CpConfig.xml), read through CPServiceFactory.
    /// </summary>
    public class ModelInforTests
    {
        /// <summary>
        /// Each test reads the factory's property, so the Assert.Same checks expect the lookups to
        /// return the very same objects.
        /// </summary>
        private static ICpModelInfor Infor
        {
            get { return CPServiceFactory.CpModelInfor; }
        }

        [Fact]
        public void ModelCatalogue()
        {
            CpModel model = Infor.GetCpModel("PD500", "CP012");
            Assert.Equal("M001", model.ID);
            Assert.Same(model, Infor.GetCpModel("M001"));
            // M003 is hidden but still appears here, so this list also holds models that are not
            // shown.
            Assert.Equal(new string[] { "M001", "M002", "M003", "M004" }, Infor.AvailableIdList);
            // The model's SerFile is resolved against the application's base directory.
            Assert.Equal(Path.Combine(AppContext.BaseDirectory, "PD500.xml"), model.SerFile);
            Assert.True(model.Display);
            Assert.False(Infor.GetCpModel("M003").Display);
            // An unknown id gives null instead of throwing.
            Assert.Null(Infor.GetCpModel("M999"));
        }

        [Fact]
        public void VersionRangeHoldsItsBoundsAndCutsThePrefix()
        {
            // The PD500 ranges include both of their bounds: CP005 to CP020 gives M001 and CP021
            // to CP030 gives M002. CP004 and CP031 fall outside both ranges. A lowercase "cp"
            // prefix still matches.
            Assert.Equal("M001", Infor.GetCpModel("PD500", "CP005").ID);
            Assert.Equal("M001", Infor.GetCpModel("PD500", "cp020").ID);
            Assert.Equal("M002", Infor.GetCpModel("PD500", "CP021").ID);
            Assert.Equal("M002", Infor.GetCpModel("PD500", "CP030").ID);
            Assert.Null(Infor.GetCpModel("PD500", "CP004"));
            Assert.Null(Infor.GetCpModel("PD500", "CP031"));
            // PD600 uses the prefix "R". R009 is inside its range and R010 is outside it.
            Assert.Equal("M003", Infor.GetCpModel("PD600", "R009").ID);
            Assert.Null(Infor.GetCpModel("PD600", "R010"));
            Assert.Null(Infor.GetCpModel("PD900", "CP012"));
        }

        [Fact]
        public void MemoryBlocks()
        {
            CpBlock block = Infor.GetCpBlockById("B1");
            // Block locations stay hex strings and are not parsed into numbers.
            Assert.Equal("0x0000", block.CpLocation);
            Assert.Equal("0x0500", block.VersionLocation);
            Assert.Same(block, Infor.GetCpBlockByModelId("M001"));
            Assert.Equal(new string[] { "B1", "B2" }, Infor.AvailableBlockList);
            // A model with no block gives null both from its own property and from the lookup by
            // model id.
            Assert.Null(Infor.GetCpModel("M003").CpBlock);
            Assert.Null(Infor.GetCpBlockByModelId("M003"));
            Assert.Null(Infor.GetCpBlockById("B9"));
        }

        [Fact]
        public void Templates()
        {
            List<CpModel> temps = Infor.AvailableTempFileList;
            Assert.Equal(2, temps.Count);
            Assert.Equal("T2", temps[1].ID);
            Assert.Equal("PD600.dft", temps[1].DefaultF);
            Assert.Equal("PD600 template", temps[1].Name);
            Assert.Equal("S2", temps[1].Series);
        }

        [Fact]
        public void CloneTablesBothWaysFirstMappingWins()
        {
            // Each key names a source and a target. A.B maps Alias to Nick. In B.A, Nick and Other
            // both map back to Alias, so that table has three entries and A.B has two.
            IDictionary<string, string> ab = Infor.GetCloneTable("A.B");
            Assert.Equal(2, ab.Count);
            Assert.Equal("RadioName", ab["RadioName"]);
            Assert.Equal("Nick", ab["Alias"]);
            IDictionary<string, string> ba = Infor.GetCloneTable("B.A");
            Assert.Equal(3, ba.Count);
            Assert.Equal("Alias", ba["Nick"]);
            Assert.Equal("Alias", ba["Other"]);
            Assert.Equal("RadioName", Infor.GetCloneTable("C.C")["RadioName"]);
            // Pairs that are not configured give null, not an empty table.
            Assert.Null(Infor.GetCloneTable("D.E"));
            Assert.Null(Infor.GetCloneTable("A.C"));
        }

        [Fact]
        public void RegionSupport()
        {
            Assert.True(CPServiceFactory.IsRegionSupport("EU"));
            Assert.False(CPServiceFactory.IsRegionSupport("JP"));
        }
    }
}
