/*
 * Runs the shared SWMM network with SwmmInput.Run and reads its binary output: time series of
 * nodes and links, the run status, and a conversion to a drainage-network HDF5 file. Every run
 * passes 0.01 to SwmmInput.Run, and that value is the flow seen in C2 at the last report step. The
 * converter tests check node coordinates reprojected to WGS84, reach results split into storm and
 * sewer groups, a pump series file named with its reach ID, and the results file released after a
 * failed conversion.
 */
using System;
using System.IO;
using System.Linq;
using CalviNor.Models.Swmm.Utils;
using CalviNor.Shared.Domain;
using CalviNor.Utils;
using Xunit;

namespace CalviNor.OpenMI.Tests
{
    /// <summary>
    /// SWMM binary output as time series, and its conversion to a drainage network HDF5.
    /// </summary>
    public class SwmmResultsTests
    {
        [Fact]
        public void BinaryResults_GiveTimeSeriesOfNodesAndLinks()
        {
            string dir = SwmmInput.NewFolder();
            string inp = Path.Combine(dir, "swmm.inp");
            File.WriteAllText(inp, SwmmInput.Network);
            string output = SwmmInput.Run(dir, inp, 0.01);

            SwmmBinaryResults results = new SwmmBinaryResults(output, inp);

            Assert.Equal(string.Empty, results.RunStatus);
            // The first report is one 5-minute step after the 00:00 start, so 00:05 to 01:00 gives
            // 12 values.
            Assert.Equal(new DateTime(2020, 1, 1, 0, 5, 0), results.GetReportStartDate());
            Assert.Equal(new DateTime(2020, 1, 1, 1, 0, 0), results.GetReportEndDate());
            Assert.Equal(TimeSpan.FromMinutes(5), results.GetReportStep());
            TimeSeries flow = results.GetSpecificTimeSerie("C2", "Flow");
            Assert.Equal(12, flow.Values.Count);
            Assert.Equal(0.01, flow.Values.Last().Value, 6);
            // Node 0 is J1, and period 11 is the twelfth and last report step, counted from zero.
            Assert.Equal(0.01f, results.GetTimeSerieValue(0, "Inflow", SwmmBinaryResults.StructureTypes.Node, 11), 6);
            Assert.Equal(4, results.GetAllTimeSeries(2, SwmmBinaryResults.StructureTypes.Node).Count);
            // An unknown element name throws, but an unknown variable name returns null, and
            // "flow" does not match "Flow".
            Assert.Throws<Exception>(() => results.GetSpecificTimeSerie("X9", "Flow"));
            Assert.Null(results.GetSpecificTimeSerie("C2", "flow"));
            // The results are closed before the folder is deleted.
            results.CloseSWMResults();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void BinaryReader_ReportsAnIncompleteRun()
        {
            string dir = SwmmInput.NewFolder();
            string inp = Path.Combine(dir, "swmm.inp");
            File.WriteAllText(inp, SwmmInput.Network);
            string output = SwmmInput.Run(dir, inp, 0.01);
            byte[] bytes = File.ReadAllBytes(output);
            // The last four bytes are zeroed, and CheckRunStatus then reports the run as
            // incomplete.
            File.WriteAllBytes(output, bytes.Take(bytes.Length - 4).Concat(new byte[4]).ToArray());

            SWMBinaryReader reader = new SWMBinaryReader();
            Assert.Equal("Run incomplete", reader.CheckRunStatus(output));
            reader.CloseOutputFile();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Converter_WritesWgs84NetworkWithSeparateSewerAndStormResults()
        {
            string dir = SwmmInput.NewFolder();
            string inp = Path.Combine(dir, "swmm.inp");
            // Nodes in UTM zone 29 (metres), results split by the storm regex.
            File.WriteAllText(inp, SwmmInput.Network
                .Replace("TIME_SERIE_LOCATION : ts.dat", "PROJ4_STRING : +proj=utm +zone=29 +datum=WGS84 +units=m +no_defs\nSEPARATE_RESULTS_REGEX_STORM : ^C2")
                .Replace("J1      5      5", "J1      500000 4300000").Replace("J2      15     5", "J2      500100 4300000").Replace("O1      25     5", "O1      500200 4300000"));
            string output = SwmmInput.Run(dir, inp, 0.01);
            string hdf = Path.Combine(dir, "network.hdf5");

            // An empty string means success; no series folder or request file is given.
            string error = SwmmToHDFConverter.ConvertSwmmToDrainageNetwork(inp, output, hdf, null, null);

            Assert.True(error == string.Empty, error);
            using (HDFReader reader = new HDFReader(hdf))
            {
                // J1 at easting 500000 on zone 29's central meridian is converted to -9.0, 38.85.
                Assert.Equal(-9.0, reader.ReadDataSet1D_D("/Nodes/X")[0], 3);
                Assert.Equal(38.85, reader.ReadDataSet1D_D("/Nodes/Y")[0], 2);
                // Upstream node IDs start at 1: C1 starts at J1 (1) and C2 at J2 (2).
                Assert.Equal(new[] { 1, 2 }, reader.ReadDataSet1D_I("/Reaches/Up"));
                // Each reach size is the 0.5 first geometry of its CIRCULAR section.
                Assert.Equal(new[] { 0.5, 0.5 }, reader.ReadDataSet1D_D("/Reaches/Size"));
                Assert.True(reader.CheckIfDataSetExists("/Reaches/Geometry/1/X"));
                // Time and result datasets are numbered from 1 with five digits, so the twelfth
                // report step is _00012.
                Assert.True(reader.CheckIfDataSetExists("/Time/Time_00012"));
                // Both groups are indexed by reach position: C2 (index 1) matches "^C2" and is in
                // Storm, and C1 (index 0) is in Sewer.
                Assert.Equal(0.01, reader.ReadDataSet1D_D("/Results/Reaches/Storm/flow/flow_00012")[1], 6);
                Assert.Equal(0.01, reader.ReadDataSet1D_D("/Results/Reaches/Sewer/flow/flow_00012")[0], 6);
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Converter_NamesAPumpSeriesFileByItsReachId()
        {
            string dir = SwmmInput.NewFolder();
            string inp = Path.Combine(dir, "swmm.inp");
            // The pump P1 from J2 to O1 is added with no curve.
            File.WriteAllText(inp, SwmmInput.Network.Replace("[XSECTIONS]", "[PUMPS]\nP1      J2    O1  *  ON  0  0\n\n[XSECTIONS]"));
            string output = SwmmInput.Run(dir, inp, 0.01);
            string request = Path.Combine(dir, "ts.dat");
            // The request lists P1 as a link time series, so a series file is written for it into
            // the folder passed as dir.
            File.WriteAllText(request, "<BeginLinkTimeSerie>\nNAME : P1\n<EndLinkTimeSerie>\n");

            string error = SwmmToHDFConverter.ConvertSwmmToDrainageNetwork(inp, output, Path.Combine(dir, "network.hdf5"), dir, request);

            // Conduits take reach IDs 1 and 2, the pump 3.
            Assert.True(error == string.Empty, error);
            // The file name is Pipe_, the link name, and _ID with the reach ID.
            Assert.True(File.Exists(Path.Combine(dir, "Pipe_P1_ID3.srm")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Converter_ReleasesTheResultsFileWhenItFails()
        {
            string dir = SwmmInput.NewFolder();
            string inp = Path.Combine(dir, "swmm.inp");
            File.WriteAllText(inp, SwmmInput.Network);
            string output = SwmmInput.Run(dir, inp, 0.01);

            // The network file's folder does not exist, so writing it fails after the results are opened.
            string error = SwmmToHDFConverter.ConvertSwmmToDrainageNetwork(inp, output, Path.Combine(dir, "missing", "network.hdf5"), null, null);

            Assert.StartsWith("Conversion failed.", error);
            // Opening with FileShare.None succeeds only if no handle on the output is left open.
            using (new FileStream(output, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            Directory.Delete(dir, true);
        }
    }
}
