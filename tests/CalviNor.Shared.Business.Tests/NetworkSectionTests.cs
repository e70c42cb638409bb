/*
 * Tests for how DrainageNetworkHandler gives cross sections and Manning values to network nodes.
 * Sections come by Strahler order, by drained area or by defaults, or are interpolated between
 * known sections, and interpolated ones can be cleared. Each test builds a small network with the
 * Chain helper and sets orders, areas or user sections on nodes. It then runs one handler call and
 * checks node values. Errors come back as strings, empty on success.
 */
using System.Linq;
using CalviNor.Shared.Domain;
using NetTopologySuite.Geometries;
using Xunit;

namespace CalviNor.Shared.Business.Tests
{
    public class NetworkSectionTests
    {
        // Nodes 1..n 100 m apart along x; reach k joins node k to node k+1 (or as given); all start without a section.
        private static Network Chain(int nodes, params (int up, int down, int order)[] reaches)
        {
            // Reaches are numbered from 1 in the order given. ConnectNetwork runs before the
            // orders are assigned, so each reach ends with the order passed here.
            var network = new Network();
            for (int id = 1; id <= nodes; id++)
                network.Nodes.Add(new NetworkNode(network, id, new Coordinate(100 * id, 0)) { CrossSection = new CrossSection() });
            for (int k = 0; k < reaches.Length; k++)
                network.Reaches.Add(new NetworkReach(network, k + 1, reaches[k].up, reaches[k].down));
            network.ConnectNetwork();
            for (int k = 0; k < reaches.Length; k++)
                network.Reaches[k].StrahlerOrder = reaches[k].order;
            return network;
        }

        /// <summary>
        /// Nodes 1 and 2 feed node 3 through order 1 reaches, and an order 2 reach leads from node
        /// 3 to the outlet, node 4.
        /// </summary>
        private static Network Confluence() => Chain(4, (1, 3, 1), (2, 3, 1), (3, 4, 2));

        /// <summary>
        /// A trapezoid with the given bottom width, twice that at the top and a height of 1; only
        /// the width varies between sections.
        /// </summary>
        private static CrossSection Section(double width) =>
            new CrossSection { BottomWidth = width, TopWidth = 2 * width, Height = 1, SectionType = CrossSection.CrossSectionTypes.Trapezoidal };

        [Fact]
        public void SectionsByStrahlerOrder()
        {
            var network = Confluence();

            string error = DrainageNetworkHandler.FillSectionsWithGivenValues(network,
                new[] { new StrahlerOrderCrossSection(1, Section(2)), new StrahlerOrderCrossSection(2, Section(5)) });

            Assert.Equal("", error);
            // Node 3, where the order 2 reach starts, takes the order 2 section, as does the
            // outlet node 4.
            Assert.Equal(new[] { 2.0, 2, 5, 5 }, network.Nodes.Select(n => n.CrossSection.BottomWidth));
            // A missing order gives an error message rather than an exception.
            Assert.Equal("No CrossSection Section defined for Strahler Order 2",
                DrainageNetworkHandler.FillSectionsWithGivenValues(Confluence(), new[] { new StrahlerOrderCrossSection(1, Section(2)) }));
        }

        [Fact]
        public void SectionsByDrainageAreaAreInterpolated()
        {
            var network = Confluence();
            double[] areas = { 1e6, 2e6, 5e6, 9e6 };
            for (int n = 0; n < 4; n++)
                network.Nodes[n].DrainedArea = areas[n];
            var sections = new[]
            {
                new DrainageAreaCrossSection { DrainageArea = 0, CrossSection = Section(2) },
                new DrainageAreaCrossSection { DrainageArea = 10e6, CrossSection = Section(6) },
            };

            // The reference sections span 0 to 10e6. Node 3 at 5e6 lies halfway, so its bottom
            // width is halfway between 2 and 6, and its top width halfway between 4 and 12.
            Assert.Equal("", DrainageNetworkHandler.FillSectionsWithGivenValues(network, sections));
            Assert.Equal(4, network.Nodes[2].CrossSection.BottomWidth, 9);
            Assert.Equal(8, network.Nodes[2].CrossSection.TopWidth, 9);

            network.Nodes[3].DrainedArea = 12e6;
            // The message shows areas divided by 1e6, so 12e6 appears as 12.
            Assert.StartsWith("Cross section definition max drained area is 10 km2 but maximum area in nodes is 12 km2",
                DrainageNetworkHandler.FillSectionsWithGivenValues(network, sections));
        }

        [Fact]
        public void NodeAtTheLargestReferenceAreaTakesThatSection()
        {
            var network = Chain(3, (1, 2, 1), (2, 3, 1));
            for (int n = 0; n < 3; n++)
                network.Nodes[n].DrainedArea = (n + 1) * 10e6;
            var sections = new[]
            {
                new DrainageAreaCrossSection { DrainageArea = 10e6, CrossSection = Section(2) },
                new DrainageAreaCrossSection { DrainageArea = 30e6, CrossSection = Section(6) },
            };

            Assert.Equal("", DrainageNetworkHandler.FillSectionsWithGivenValues(network, sections));
            Assert.Equal(new[] { 2.0, 4, 6 }, network.Nodes.Select(n => n.CrossSection.BottomWidth));
        }

        [Fact]
        public void DefaultSectionsFollowStrahlerAndCanBeCleared()
        {
            var network = Confluence();
            // Node 1 is marked user defined, so the default fill must leave it alone.
            network.Nodes[0].CrossSection.SectionOrigin = CrossSection.CrossSectionOrigin.UserDefinedNormal;

            DrainageNetworkHandler.FillSectionsWithDefaultValues(network);

            // The user-defined node keeps its empty point list.
            Assert.Empty(network.Nodes[0].CrossSection.SectionValues);
            // Order 2 gives a 2 m wide, 1.5 m deep rectangle.
            Assert.Equal(3.0, network.Nodes[2].CrossSection.VerticalArea, 9);
            Assert.Equal(CrossSection.CrossSectionOrigin.Interpolated, network.Nodes[3].CrossSection.SectionOrigin);

            DrainageNetworkHandler.ClearInterpolatedSections(network);
            // Clearing resets every node except the first to Undefined with no points, while the
            // user-defined node keeps its origin.
            Assert.All(network.Nodes.Skip(1), n => Assert.Equal(CrossSection.CrossSectionOrigin.Undefined, n.CrossSection.SectionOrigin));
            Assert.All(network.Nodes.Skip(1), n => Assert.Empty(n.CrossSection.SectionValues));
            Assert.Equal(CrossSection.CrossSectionOrigin.UserDefinedNormal, network.Nodes[0].CrossSection.SectionOrigin);
        }

        [Fact]
        public void KnownSectionsAreInterpolatedDownstream()
        {
            var network = Chain(4, (1, 2, 1), (2, 3, 1), (3, 4, 1));
            var first = network.Nodes[0].CrossSection;
            var last = network.Nodes[3].CrossSection;
            first.SectionOrigin = last.SectionOrigin = CrossSection.CrossSectionOrigin.UserDefinedNormal;
            // Two known sections: a line from (0,3) to (3,0) at node 1 and from (0,6) to (6,0) at
            // node 4, 300 m apart.
            first.SectionValues = new IPoint[] { new Point(0, 3), new Point(3, 0) }.ToList<IPoint>();
            last.SectionValues = new IPoint[] { new Point(0, 6), new Point(6, 0) }.ToList<IPoint>();

            DrainageNetworkHandler.InterpolateKnowSections(network);

            // Node 2 lies a third of the way from node 1 to node 4.
            var second = network.Nodes[1].CrossSection;
            Assert.Equal(4, second.SectionValues[0].Y, 9);
            // Node 3 lies two thirds of the way along, so its second point's X is 3 + 2/3 * 3 = 5.
            Assert.Equal(5, network.Nodes[2].CrossSection.SectionValues[1].X, 9);
            Assert.Equal(CrossSection.CrossSectionTypes.Generic, second.SectionType);
            // The known end section is left as given.
            Assert.Equal(6, last.SectionValues[0].Y, 9);
        }

        [Fact]
        public void ManningFromAreaAndFromStrahler()
        {
            var network = Confluence();
            // Only node 3 gets a drained area; the others keep their default.
            network.Nodes[2].DrainedArea = 5;

            DrainageNetworkHandler.ManningsFromStrahler(network);
            DrainageNetworkHandler.SetManningByDrainedArea(network, 5, 5, 0.1);

            // After both calls, nodes 1 and 2 hold 0.06, node 3 (area 5) holds 0.1 and node 4
            // holds 0.
            Assert.Equal(new[] { 0.06, 0.06, 0.1, 0 }, network.Nodes.Select(n => n.Manning));
        }
    }
}
