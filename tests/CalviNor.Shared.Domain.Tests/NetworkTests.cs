/*
 * Tests Network on drainage network text files made of node and reach blocks: parsing, connecting
 * reaches, Strahler orders, nearest node and reach queries, geographic lengths and slopes, and
 * saving and reloading, also under a comma-decimal culture. NetworkFile builds the shared tree of
 * six nodes and five reaches; the other tests write smaller inline files.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using CalviNor.Shared.Domain;
using NetTopologySuite.Geometries;
using Xunit;

namespace CalviNor.Shared.Domain.Tests
{
    public class NetworkTests
    {
        // Headwaters 1, 2 and 4 (base order 2); 1 and 2 join at 3, which joins 4 at 5; 6 is the outlet.
        private static string NetworkFile()
        {
            // Coordinates are longitude then latitude in degrees, which the great-circle length
            // check relies on.
            var sb = new StringBuilder("COORDINATE_TYPE : 1\n");
            double[][] xy = { new[] { -8.0, 41.0 }, new[] { -8.0, 41.02 }, new[] { -7.99, 41.01 }, new[] { -7.99, 40.99 }, new[] { -7.98, 41.0 }, new[] { -7.97, 41.0 } };
            for (int n = 0; n < xy.Length; n++)
                sb.Append("<BeginNode>\nID : " + (n + 1) + "\nCOORDINATES : " + xy[n][0] + " " + xy[n][1] +
                          "\nTERRAIN_LEVEL : " + (10 - n) + "\n<EndNode>\n");
            int[][] reaches = { new[] { 1, 3 }, new[] { 2, 3 }, new[] { 3, 5 }, new[] { 4, 5 }, new[] { 5, 6 } };
            for (int r = 0; r < reaches.Length; r++)
                sb.Append("<BeginReach>\nID : " + (r + 1) + "\nUPSTREAM_NODE : " + reaches[r][0] + "\nDOWNSTREAM_NODE : " + reaches[r][1] +
                          (r == 3 ? "\nBASE_STRAHLER : 2" : "") + "\n<EndReach>\n");
            return sb.ToString();
        }

        [Fact]
        public void DrainageNetwork_ReadConnectedQueriedAndSaved()
        {
            using (var dir = new TestFolder())
            {
                var network = new Network(dir.File("net.dnt", NetworkFile()));

                Assert.Equal(6, network.Nodes.Count);
                // Reaches 1 and 2 are order 1; reach 3 joins two order-1 reaches, so 2; reach 4 is
                // 2 from its base; reach 5 joins two order-2 reaches, so 3.
                Assert.Equal(new[] { 1, 1, 2, 2, 3 }, network.Reaches.Select(r => r.StrahlerOrder));
                Assert.Equal(3, network.MaxStrahlerOrder);
                Assert.Equal(new[] { 1, 2 }, network.GetNodeByID(3).UpStreamReaches.Select(r => r.ID));
                Assert.Equal(5, network.GetNodeByID(5).DownStreamReach.ID);
                // The point lies closest to node 4 at (-7.99, 40.99).
                Assert.Equal(4, network.GetNearestNode(new Point(-7.991, 40.992)).ID);
                // The point sits just north of reach 5, which runs from node 5 to node 6 along
                // latitude 41.
                Assert.Equal(5, network.GetNearestReach(new Point(-7.975, 41.001)).ID);
                // Great-circle length of 0.01 degrees of longitude at 41 N.
                Assert.Equal(839.2, network.GetReachByID(5).Length, 0);
                // Slope is terrain drop over length: nodes 5 and 6 stand at 6 and 5, so 1 m over
                // 839.2 m.
                Assert.Equal(1.0 / 839.2, network.GetReachByID(5).TerrainSlope, 4);

                network.SaveAs(dir.File("copy.dnt"));
                var copy = new Network(dir.File("copy.dnt"));
                Assert.Equal(network.Nodes.Select(n => n.Coordinate), copy.Nodes.Select(n => n.Coordinate));
                Assert.Equal(new[] { 1, 1, 2, 2, 3 }, copy.Reaches.Select(r => r.StrahlerOrder));
                // Every reloaded reach comes back active.
                Assert.True(copy.Reaches.All(r => r.Active));
            }
        }

        [Fact]
        public void StrahlerMaximum_OfAChainAndOfASecondConnection()
        {
            using (var dir = new TestFolder())
            {
                var chain = new Network(dir.File("chain.dnt", "<BeginNode>\nID : 1\nCOORDINATES : 0 0\n<EndNode>\n<BeginNode>\nID : 2\nCOORDINATES : 0 1\n<EndNode>\n" +
                    "<BeginNode>\nID : 3\nCOORDINATES : 0 2\n<EndNode>\n<BeginReach>\nID : 1\nUPSTREAM_NODE : 1\nDOWNSTREAM_NODE : 2\n<EndReach>\n" +
                    "<BeginReach>\nID : 2\nUPSTREAM_NODE : 2\nDOWNSTREAM_NODE : 3\n<EndReach>\n"));
                // A straight chain has no junction, so every reach stays at order 1.
                Assert.Equal(1, chain.MaxStrahlerOrder);

                var network = new Network(dir.File("net.dnt", NetworkFile()));
                network.GetReachByID(4).BaseStrahlerOrderOrder = 1;
                // ConnectNetwork must run after the base change for orders to be recomputed: reach
                // 4 is now 1, so reach 5 joins orders 2 and 1 and stays 2.
                network.ConnectNetwork();
                Assert.Equal(2, network.MaxStrahlerOrder);
            }
        }

        [Fact]
        public void TrapezoidalNode_BottomIsBelowItsTerrain()
        {
            using (var dir = new TestFolder())
            {
                var network = new Network(dir.File("net.dnt", "<BeginNode>\nID : 1\nCOORDINATES : 0 0\nTERRAIN_LEVEL : 100\nCROSS_SECTION_TYPE : 1\nHEIGHT : 2\n<EndNode>\n" +
                    "<BeginNode>\nID : 2\nCOORDINATES : 5 0\nCROSS_SECTION_TYPE : 1\nBOTTOM_LEVEL : 50\nHEIGHT : 2\n<EndNode>\n"));

                // With no bottom level the minimum is terrain minus height, 100 − 2 = 98; an
                // explicit bottom level of 50 is used as given.
                Assert.Equal(98.0, network.GetNodeByID(1).MinLevel);
                Assert.Equal(50.0, network.GetNodeByID(2).MinLevel);
            }
        }

        [Fact]
        public void NetworkSavedUnderPortugueseCulture_ReadsBack()
        {
            using (var dir = new TestFolder())
            {
                var network = new Network(dir.File("net.dnt", NetworkFile()));
                var section = network.GetNodeByID(1).CrossSection;
                section.SectionType = CrossSection.CrossSectionTypes.Generic;
                // Fractional section values make the decimal separator matter, and pt-PT writes a
                // comma.
                section.SectionValues = new List<IPoint> { new Point(0.5, 1.5), new Point(2.5, 0.5) };
                var culture = CultureInfo.CurrentCulture;
                CultureInfo.CurrentCulture = new CultureInfo("pt-PT");
                try
                {
                    network.SaveAs(dir.File("copy.dnt"));
                }
                finally
                {
                    // Restoring the culture in finally keeps later code on this thread unaffected.
                    CultureInfo.CurrentCulture = culture;
                }

                // Reading back under the original culture shows the saved numbers do not depend on
                // the culture in force at save time.
                var copy = new Network(dir.File("copy.dnt"));
                Assert.Equal(network.Nodes.Select(n => n.Coordinate), copy.Nodes.Select(n => n.Coordinate));
                Assert.Equal(section.SectionValues.Select(p => p.Coordinate), copy.GetNodeByID(1).CrossSection.SectionValues.Select(p => p.Coordinate));
            }
        }

        [Fact]
        public void BrokenNetworkFile_IsNotANetwork()
        {
            using (var dir = new TestFolder())
            {
                // A node block without coordinates is enough for the file to be rejected.
                var file = dir.File("bad.dnt", "<BeginNode>\nID : 1\n<EndNode>\n");
                Assert.False(Network.IsNetworkFile(file));
            }
        }
    }
}
