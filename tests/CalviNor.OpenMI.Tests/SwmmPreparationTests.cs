/*
 * Prepares a SWMM project whose nodes are in UTM zone 29 for coupling with a terrain grid. It
 * reprojects the project to geographic coordinates, processes and connects it against a DTM,
 * builds interaction and gutter grids, and turns the input into GIS layers. Two helpers write the
 * UTM network and a small geographic DTM into the test folder. A second test feeds a network in US
 * flow units with extra link types and checks the metric values that the processing writes.
 */
using System;
using System.IO;
using System.Linq;
using CalviNor.GIS.LayerManager;
using CalviNor.Models.Swmm.Utils;
using CalviNor.Shared.Domain;
using DotSpatial.Projections;
using SharpMap.Layers;
using Xunit;

namespace CalviNor.OpenMI.Tests
{
    /// <summary>
    /// A SWMM project prepared for MOHID Land (reprojection, ponded areas, interaction grids)
    /// and shown as GIS layers.
    /// </summary>
    public class SwmmPreparationTests
    {
        private const string Utm29 = "+proj=utm +zone=29 +datum=WGS84 +units=m +no_defs";
        private const string Wgs84 = "+proj=longlat +datum=WGS84 +no_defs";

        /// <summary>
        /// The projection string takes the place of the title's time-series line. J1, J2 and O1 are
        /// placed 100 m apart eastward from easting 500000 on northing 4300000.
        /// </summary>
        private static string UtmNetwork(string dir)
        {
            string inp = Path.Combine(dir, "utm.inp");
            File.WriteAllText(inp, SwmmInput.Network
                .Replace("TIME_SERIE_LOCATION : ts.dat", "PROJ4_STRING : " + Utm29)
                .Replace("J1      5      5", "J1      500000 4300000").Replace("J2      15     5", "J2      500100 4300000").Replace("O1      25     5", "O1      500200 4300000"));
            return inp;
        }

        private static string Dtm(string dir)
        {
            // Geographic grid of 0.001 degree cells around the nodes (-9.0, 38.85); J2 sits in its last column.
            string dtm = Path.Combine(dir, "dtm.dat");
            // The three cells of 0.001 degree per axis span -9.0015 to -8.9985 and 38.8475 to
            // 38.8505.
            File.WriteAllText(dtm, "ILB_IUB : 1 3\nJLB_JUB : 1 3\nORIGIN : -9.0015 38.8475\nGRID_ANGLE : 0\nCOORD_TIP : 4\nCONSTANT_SPACING_X : 1\n" +
                "CONSTANT_SPACING_Y : 1\nDX : 0.001\nDY : 0.001\nCONSTANT_IN_SPACE : 1\nDEFAULT_VALUE : 10\n");
            return dtm;
        }

        [Fact]
        public void Preparation_ReprojectsConnectsAndBuildsInteractionGridsAndLayers()
        {
            string dir = SwmmInput.NewFolder();
            string inp = UtmNetwork(dir);
            string dtm = Dtm(dir);

            string geographic = Path.Combine(dir, "geo.inp");
            // Easting 500000 is the central meridian of zone 29, so J1 lands at longitude -9.0;
            // the PROJ4_STRING line keeps the UTM string.
            SwmmDataFileEditor.ConvertSWMMProjectCoordinates(inp, geographic, ProjectionInfo.FromProj4String(Utm29), ProjectionInfo.FromProj4String(Wgs84));
            Assert.Equal(-9.0, ((IPoint)new SwmmDataFileReader(geographic).Nodes[0].Geometry).X, 3);
            Assert.Contains("PROJ4_STRING : " + Utm29, File.ReadAllText(geographic));

            string connected = Path.Combine(dir, "connected.inp");
            string connections = Path.Combine(dir, "connections.dat");
            // The connected file is written in WGS84 and run from 1 to 2 February 2020; its start
            // date reads back month first as "02/01/2020".
            SwmmDataFileEditor.ProcessAndConnectSWMMProject(inp, connected, connections, new GridData(dtm), Wgs84, new string[0], Utm29,
                new DateTime(2020, 2, 1), new DateTime(2020, 2, 2));
            SwmmDataFileReader reader = new SwmmDataFileReader(connected);
            Assert.Equal(38.849, ((IPoint)reader.Junctions[1].Geometry).Y, 3);
            // One DTM cell of 0.001 degree square near 38.85 N is roughly 111 m × 86.6 m, well
            // above 8000 m².
            Assert.True(reader.Junctions[0].PondedArea > 8000);
            Assert.Equal("02/01/2020", reader.StartDate);
            Assert.Equal(Wgs84, SwmmDataFileReader.GetSWMMProj4String(connected).Trim());
            Assert.Equal(2, new GridData(connections).Values.Cast<double>().Sum());

            string interaction = Path.Combine(dir, "interaction.dat");
            string gutter = Path.Combine(dir, "gutter.dat");
            // Only J1 matches "^J1", so the gutter grid sums to 1 while the interaction grid sums
            // to 2.
            SwmmDataFileEditor.CreateSWMMInteraction(dtm, inp, interaction, "^J1", gutter);
            Assert.Equal(2, new GridData(interaction).Values.Cast<double>().Sum());
            Assert.Equal(1, new GridData(gutter).Values.Cast<double>().Sum());

            PresistableLayer layers = SwmmDataFileEditor.CreateSwmmLayersFromFile(inp);
            // The layer name is the input file name without its extension.
            Assert.Equal("utm", layers.LayerName);
            Assert.Equal(Utm29, layers.ProjectionInfoString.Trim());
            Assert.Equal(3, ((LayerGroup)layers.Layer).Layers.Count);
            Directory.Delete(dir, true);
        }
    
        [Fact]
        public void Preparation_ConvertsUsUnitsToMetric()
        {
            string dir = SwmmInput.NewFolder();
            string inp = Path.Combine(dir, "gpm.inp");
            // 15850.32 GPM is 1 m3/s; lengths in feet. An orifice's discharge coefficient has no units;
            // an irregular conduit names its transect; an overflow divider has eight columns; a tabular
            // outlet names its curve.
            File.WriteAllText(inp, SwmmInput.Network.Replace("FLOW_UNITS           CMS", "FLOW_UNITS           GPM")
                .Replace("C1      J1    J2  100     0.013      0         0          0         0", "C1      J1    J2  100     0.013      0         0          0         15850.32")
                .Replace("[XSECTIONS]", "[DIVIDERS]\nD1      9     C2  OVERFLOW  0  0  0  0\n\n[ORIFICES]\nR1      J2    O1  SIDE  0  0.65  NO  0\n\n[OUTLETS]\nU1      J1    O1  0  TABULAR/DEPTH  Rating  NO\n\n[XSECTIONS]")
                .Replace("C2      CIRCULAR  0.5  0  0  0  1", "C2      IRREGULAR  T1  0  0  0  1\n\n[TRANSECTS]\nNC 0.03 0.03 0.03\nX1 T1 2 0 10 0 0 0 0 0 0\nGR 1 0 1 10")
                .Replace("O1      25     5", "O1      25     5\nD1      20     5"));
            // The overflow divider's four trailing columns are read as its parameter string.
            Assert.Equal("0 0 0 0", new SwmmDataFileReader(inp).Dividers[0].Parameters);
            string connected = Path.Combine(dir, "connected.inp");

            // No projection and no dates are given for this run.
            SwmmDataFileEditor.ProcessAndConnectSWMMProject(inp, connected, Path.Combine(dir, "connections.dat"), new GridData(Dtm(dir)), null, new string[0], null);

            SwmmDataFileReader reader = new SwmmDataFileReader(connected);
            Assert.Equal("CMS", reader.FlowUnits);
            // 100 ft × 0.3048 gives 30.48 m.
            Assert.Equal(30.48, reader.Pipes[0].Length);
            // 15850.32 GPM becomes a maximum flow of 1 m³/s once the units are rewritten to CMS.
            Assert.Equal(1.0, reader.Pipes[0].MaxFlow, 4);
            Assert.Equal(0.65, reader.Orifices[0].DischargeCoefficient);
            Assert.Equal("T1", reader.Pipes[1].TransectName);
            Assert.Equal("Rating", reader.Outlets[0].CurveName);
            Directory.Delete(dir, true);
        }
    }
}
