/*
 * Runs the urban flood simulator end to end in a temporary working folder. WriteFolder lays out
 * the name file, the MOHID model and grid files, a SWMM input with shifted dates and a time-series
 * definition. RunProgram then invokes the program's entry point with the current directory
 * switched to that folder. The tests inspect what the run leaves behind: the rewritten SWMM input,
 * the report, the binary output, the HDF5 results and the per-element series files. They cover a
 * plain setup, an outlet-link setup and a template setup, plus two setups for which an exception
 * is expected.
 */
using System;
using System.IO;
using CalviNor.Models.Swmm.Utils;
using CalviNor.OpenMI.Exe.UrbanFloodSimulator;
using CalviNor.Utils;
using Xunit;

namespace CalviNor.OpenMI.Tests
{
    /// <summary>
    /// The coupled MOHID Land + SWMM run of the urban flood simulator on a working folder.
    /// </summary>
    public class UrbanFloodRunTests
    {
        /// <summary>
        /// nomfichExtra appends lines that switch on drainage-network or runoff links; swmmDat
        /// names the file STORMWATER_DAT points to, a SWMM input by default or a settings file in
        /// template mode.
        /// </summary>
        private static string WriteFolder(string nomfichExtra, string swmmDat = "swmm.inp")
        {
            string dir = SwmmInput.NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "res"));
            File.WriteAllText(Path.Combine(dir, "nomfich.dat"), "IN_MODEL : Model.dat\nIN_BATIM : Grid.dat\nSTORMWATER_DAT : " + swmmDat +
                "\nSTORMWATER_HDF : swmm.hdf\nROOT_SRT : res/\n" + nomfichExtra);
            // One hour at 60 s steps with PRECIPITATION 40; DX and DY of 10 make each grid cell
            // 100 m2, the area the flow check relies on.
            File.WriteAllText(Path.Combine(dir, "Model.dat"), "START : 2020 1 1 0 0 0\nEND : 2020 1 1 1 0 0\nDT : 60\nPRECIPITATION : 40\n");
            File.WriteAllText(Path.Combine(dir, "Grid.dat"), "ILB_IUB : 1 2\nJLB_JUB : 1 3\nORIGIN : 0 0\nCONSTANT_SPACING_X : 1\nCONSTANT_SPACING_Y : 1\nDX : 10\nDY : 10\n");
            // The SWMM input starts on other dates: the run sets MOHID's.
            File.WriteAllText(Path.Combine(dir, "swmm.inp"), SwmmInput.Network.Replace("01/01/2020", "06/15/2000"));
            // J1 gets the display name Gully1 and C1 keeps its own name; both names show up in the
            // .srm file names checked later.
            File.WriteAllText(Path.Combine(dir, "ts.dat"), "<BeginNodeTimeSerie>\nNAME : J1\nDISPLAY_NAME : Gully1\n<EndNodeTimeSerie>\n<BeginLinkTimeSerie>\nNAME : C1\n<EndLinkTimeSerie>\n");
            return dir;
        }

        private static void InFolder(string dir, Action action)
        {
            // The previous directory is restored in finally, so a failing run does not leave later
            // tests inside a folder they then delete.
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir;
            try { action(); }
            finally { Environment.CurrentDirectory = cwd; }
        }

        private static void RunProgram(string dir)
        {
            // The entry point is invoked with an empty argument array, as when the program starts
            // with no arguments, so it finds its inputs through the current directory.
            InFolder(dir, () => typeof(OpenMiRunner).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }));
        }

        [Fact]
        public void Main_RunsCoupledModels_AndWritesReportBinaryHdfAndTimeSeries()
        {
            string dir = WriteFolder("");

            RunProgram(dir);

            // The input's shifted dates were rewritten to the start day from Model.dat.
            Assert.Contains("START_DATE 01/01/2020", File.ReadAllText(Path.Combine(dir, "swmm.inp")));
            Assert.Contains("C1", File.ReadAllText(Path.Combine(dir, "swmm.rpt")));
            Assert.True(File.Exists(Path.Combine(dir, "swmm.swm")));
            // Series files are named after the element type, its display name (Gully1 for J1) or
            // its own name (C1), and its ID.
            Assert.True(File.Exists(Path.Combine(dir, "res", "Node_Gully1_ID1.srm")));
            Assert.True(File.Exists(Path.Combine(dir, "res", "Pipe_C1_ID1.srm")));
            using (HDFReader hdf = new HDFReader(Path.Combine(dir, "swmm.hdf5")))
            {
                // The node and reach tables mirror the network: three nodes with their X
                // coordinates and two conduits.
                Assert.Equal(3, hdf.ReadDataSet1D_I("/Nodes/ID").Length);
                Assert.Equal(new double[] { 5, 15, 25 }, hdf.ReadDataSet1D_D("/Nodes/X"));
                Assert.Equal(2, hdf.ReadDataSet1D_I("/Reaches/ID").Length);
                Assert.True(hdf.CheckIfDataSetExists("/Results/Nodes/head/head_00012"));
                // 40 mm/h on the 100 m2 cell of J1 reaches the sewer through the coupling.
                Assert.Equal(0.0011111, hdf.ReadDataSet1D_D("/Results/Reaches/flow/flow_00012")[0], 6);
            }
            // Deletion runs only after every assertion has passed, so a failed run leaves its
            // folder for inspection.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Main_WithOutletLinks_SetsOutfallLevelFromMohid()
        {
            string dir = WriteFolder("DRAINAGE_NETWORK : dn.dat\n");
            // The storm-water link is on, and one drainage node sits at (26, 5), one unit from
            // outfall O1 at (25, 5), with bottom level 8.5.
            File.WriteAllText(Path.Combine(dir, "dn.dat"), "STORM_WATER_MODEL_LINK : 1\n<BeginNode>\nID : 1\nCOORDINATES : 26 5\nBOTTOM_LEVEL : 8.5\n<EndNode>\n");

            RunProgram(dir);

            SWMBinaryReader reader = new SWMBinaryReader();
            // The test expects an empty status string for this output before reading any results.
            Assert.Equal(string.Empty, reader.CheckRunStatus(Path.Combine(dir, "swmm.swm")));
            reader.GetBasicOutput();
            // The expected head is 8.5, the MOHID node's bottom level, not the outfall invert of 8
            // given in the SWMM input.
            Assert.Equal(8.5f, reader.GetNodeOutVal((int)SwmmBinaryResults.NodeVariables.Head, 3, 2));
            reader.CloseOutputFile();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Main_TemplateModeWithRiverLinks_RunsACopyOfTheTemplate()
        {
            // Template mode: STORMWATER_DAT names a settings file whose MODEL_CONFIGURATION points
            // at the template, and RUNOFF_DATA adds a runoff file with a 1D interaction mapping.
            string dir = WriteFolder("RUNOFF_DATA : RunOff_1.dat\n", "settings.dat");
            File.WriteAllText(Path.Combine(dir, "settings.dat"), "MODEL_CONFIGURATION : template.inp\nJUNCTIONS_GUTTER_REGEX : ^J\nTIME_SERIE_LOCATION : ts.dat\n");
            File.Move(Path.Combine(dir, "swmm.inp"), Path.Combine(dir, "template.inp"));
            File.WriteAllText(Path.Combine(dir, "RunOff_1.dat"), "1D_INTERACTION_MAPPING_FILE : m.dat\n");

            RunProgram(dir);

            // The template keeps its shifted dates; the dated copy, StormWaterModel_1.dat, is the
            // one that runs.
            Assert.Contains("06/15/2000", File.ReadAllText(Path.Combine(dir, "template.inp")));
            Assert.Contains("START_DATE 01/01/2020", File.ReadAllText(Path.Combine(dir, "StormWaterModel_1.dat")));
            Assert.True(File.Exists(Path.Combine(dir, "swmm.hdf5")));
            Assert.True(File.Exists(Path.Combine(dir, "res", "Pipe_C1_ID1.srm")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Run_RefusesOutletAndRiverLinksTogether()
        {
            // A drainage network with a storm-water link and runoff data are both set, and the run
            // is expected to refuse the pair before any SWMM output exists.
            string dir = WriteFolder("DRAINAGE_NETWORK : dn.dat\nRUNOFF_DATA : RunOff_1.dat\n");
            File.WriteAllText(Path.Combine(dir, "dn.dat"), "STORM_WATER_MODEL_LINK : 1\n");
            File.WriteAllText(Path.Combine(dir, "RunOff_1.dat"), "1D_INTERACTION_MAPPING_FILE : m.dat\n");

            // RunUrbanFloodSimulator is called directly with the folder, still inside InFolder.
            InFolder(dir, () => Assert.Throws<NotSupportedException>(() => OpenMiRunner.RunUrbanFloodSimulator(dir)));
            Assert.False(File.Exists(Path.Combine(dir, "swmm.swm")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Run_StopsWhenSwmmCannotOpenItsInput()
        {
            string dir = WriteFolder("");
            // The input holds only a TITLE header; Assert.Throws matches the exact type, so a
            // plain Exception is expected, not a subclass.
            File.WriteAllText(Path.Combine(dir, "swmm.inp"), "[TITLE]\n");

            InFolder(dir, () => Assert.Throws<Exception>(() => OpenMiRunner.RunUrbanFloodSimulator(dir)));
            Directory.Delete(dir, true);
        }
    }
}
