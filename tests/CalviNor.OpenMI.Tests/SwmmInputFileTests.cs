/*
 * Reads the shared SWMM test network into domain objects with SwmmDataFileReader, builds a
 * WaterDrainageSystem from them, writes it with SwmmDataFileEditor and reads the result back to
 * compare values. Another test edits an existing geographic input in place: dates, pump status,
 * patterns, junctions against a DTM grid, storage units, outfalls, pipes, pumps and dry-weather
 * flow. It then checks the edits by reading the file again. The last test marks reaches inactive
 * in a separate network file format. Each test works in its own new folder and deletes it at the
 * end.
 */
using System;
using System.IO;
using System.Linq;
using CalviNor.HydraulicStructures.Domain;
using CalviNor.HydraulicStructures.Domain.StormWater;
using CalviNor.Models.Swmm.Utils;
using CalviNor.Shared.Domain;
using Xunit;

namespace CalviNor.OpenMI.Tests
{
    /// <summary>
    /// SWMM input files read into the domain, written from it, and edited in place.
    /// </summary>
    public class SwmmInputFileTests
    {
        [Fact]
        public void Reader_ReadsInpIntoDomain_AndWriterWritesItBack()
        {
            string dir = SwmmInput.NewFolder();
            string inp = Path.Combine(dir, "swmm.inp");
            // An exponent with a sign is valid SWMM number syntax.
            File.WriteAllText(inp, SwmmInput.Network.Replace("J1      10      2", "J1      1.0E+01 2"));

            SwmmDataFileReader reader = new SwmmDataFileReader(inp);

            // Nodes list the junctions and then the outfalls, in file order.
            Assert.Equal(new[] { "J1", "J2", "O1" }, reader.Nodes.Select(n => n.Name));
            // The exponent form 1.0E+01 is read as 10.
            Assert.Equal(10, reader.Junctions[0].Elevation);
            Assert.Equal(OutFall.OutFallTypes.Free, reader.OutFalls[0].Type);
            // Pipes[0] is C1, which runs from J1 to J2.
            Assert.Equal("J2", reader.Pipes[0].EndNode.Name);
            Assert.Equal(100, reader.Pipes[1].Length);
            Assert.Equal("CIRCULAR", reader.GetCrossSectionType("C2"));
            // MaxX is 25, the X coordinate of O1, the node furthest east.
            Assert.Equal(25, reader.GetEnvelope().MaxX);

            WaterDrainageSystem system = new WaterDrainageSystem { Name = "net" };
            // Every element gets its name as ExternalId before writing, and the names read back
            // match the originals.
            foreach (Node node in reader.Nodes) node.ExternalId = node.Name;
            foreach (Junction junction in reader.Junctions) { junction.ExternalId = junction.Name; system.Junctions.Add(junction); }
            foreach (OutFall outfall in reader.OutFalls) { outfall.ExternalId = outfall.Name; system.Outfalls.Add(outfall); }
            foreach (Pipe pipe in reader.Pipes)
            {
                pipe.ExternalId = pipe.Name;
                // Every pipe is made circular with diameter 315; it is read back as 0.315 in the
                // first cross-section geometry, that is 315 / 1000.
                pipe.SectionType = Pipe.SectionTypes.Circular;
                pipe.Diameter = 315;
                system.Pipes.Add(pipe);
            }
            string written = Path.Combine(dir, "written.inp");
            // The writer is given the UTM projection string and a run from 2021-03-04 05:00 to
            // 07:00.
            SwmmDataFileEditor.WriteSWMMInputFile(written, system, "+proj=utm +zone=29 +datum=WGS84 +units=m +no_defs",
                new DateTime(2021, 3, 4, 5, 0, 0), new DateTime(2021, 3, 4, 7, 0, 0));

            SwmmDataFileReader back = new SwmmDataFileReader(written);
            Assert.Equal(new[] { "J1", "J2", "O1" }, back.Nodes.Select(n => n.Name));
            Assert.Equal(new[] { 10.0, 9.0 }, back.Junctions.Select(j => j.Elevation));
            Assert.Equal(new[] { "C1", "C2" }, back.Pipes.Select(p => p.Name));
            // Pipes[1] is C2, which drains into the outfall O1.
            Assert.Equal("O1", back.Pipes[1].EndNode.Name);
            // Manning's n, the diameter and the outfall invert come back with all their digits.
            Assert.Equal(0.315, back.CrossSections[0].Geometry1);
            Assert.Equal(0.013, back.Pipes[0].Rugosity);
            Assert.Equal(8, back.OutFalls[0].InvertLevel);
            // The start date is written month first, so 4 March 2021 reads back as "03/04/2021".
            Assert.Equal("03/04/2021", back.StartDate);
            Assert.Equal("+proj=utm +zone=29 +datum=WGS84 +units=m +no_defs", SwmmDataFileReader.GetSWMMProj4String(written));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Reader_CutsAnInlineCommentOnlyFromItsOwnLine()
        {
            string dir = SwmmInput.NewFolder();
            string inp = Path.Combine(dir, "swmm.inp");
            // The comment follows J1's coordinates; the node names and a MaxX of 25 (O1's X) show
            // that the lines after it are still read.
            File.WriteAllText(inp, SwmmInput.Network.Replace("J1      5      5", "J1      5      5 ;upstream manhole"));

            SwmmDataFileReader reader = new SwmmDataFileReader(inp);

            Assert.Equal(new[] { "J1", "J2", "O1" }, reader.Nodes.Select(n => n.Name));
            Assert.Equal(25, reader.GetEnvelope().MaxX);
            Directory.Delete(dir, true);
        }
    
        /// <summary>
        /// The network is in longitude and latitude. C2 feeds storage unit S1, and pump P1 empties
        /// S1 into O1; J1 has dry-weather flow, and there is a six-value hourly pattern Pat1.
        /// </summary>
        private const string GeoNetwork = @"[TITLE]
Network in longitude/latitude
PROJ4_STRING : +proj=longlat +datum=WGS84 +no_defs

[OPTIONS]
FLOW_UNITS           CMS
START_DATE           01/01/2020
START_TIME           00:00:00
REPORT_START_DATE    01/01/2020
REPORT_START_TIME    00:00:00
END_DATE             01/01/2020
END_TIME             01:00:00

[JUNCTIONS]
;;Name  Invert  MaxDepth  InitDepth  SurDepth  Aponded
J1      10      2         0          0         0
J2      9       2         0          0         0

[OUTFALLS]
;;Name  Invert  Type  Gated
O1      5       FREE      NO

[STORAGE]
;;Name  Invert  MaxDepth  InitDepth  Shape  Params
S1      7       3         0          FUNCTIONAL  1000 0 0 0 0

[CONDUITS]
;;Name  From  To  Length  Roughness  InOffset  OutOffset  InitFlow  MaxFlow
C1      J1    J2  100     0.013      0         0          0         0
C2      J2    S1  100     0.013      0         0          0         0

[PUMPS]
;;Name  From  To  Curve  Status  Startup  Shutoff
P1      S1    O1  *       ON         1.5       0.5

[XSECTIONS]
;;Link  Shape  Geom1  Geom2  Geom3  Geom4  Barrels
C1      CIRCULAR  0.5  0  0  0  1
C2      CIRCULAR  0.5  0  0  0  1

[DWF]
;;Node  Parameter  BaseDWF
J1      FLOW       0.001

[PATTERNS]
;;Name  Type  Multipliers
Pat1    HOURLY    1 1 1 1 1 1

[COORDINATES]
;;Node  X  Y
J1      -9.0095   38.7005
J2      -9.0085   38.7005
S1      -9.0075   38.7005
O1      -9.0065   38.7005
";

        [Fact]
        public void Editor_EditsDatesPatternsPumpStatusAndElementsInPlace()
        {
            string dir = SwmmInput.NewFolder();
            string inp = Path.Combine(dir, "swmm.inp");
            // Sections start with a comment line, as SWMM writes them: the editor keeps it.
            File.WriteAllText(inp, GeoNetwork);
            string dtmFile = Path.Combine(dir, "dtm.dat");
            // The DTM has cells 0.001 degrees square from origin -9.010, 38.700, with one constant
            // value of 10.
            File.WriteAllText(dtmFile, "ILB_IUB : 1 3\nJLB_JUB : 1 2\nORIGIN : -9.010 38.700\nGRID_ANGLE : 0\nCONSTANT_SPACING_X : 1\nCONSTANT_SPACING_Y : 1\n" +
                "DX : 0.001\nDY : 0.001\nCONSTANT_IN_SPACE : 1\nDEFAULT_VALUE : 10\n");
            SwmmDataFileEditor editor = new SwmmDataFileEditor();

            SwmmDataFileEditor.SetDates(inp, new DateTime(2022, 5, 6, 7, 0, 0), new DateTime(2022, 5, 6, 9, 30, 0));
            // EditPumpStatus returns an empty string on success; the OFF status reads back as
            // PumpStatus false.
            Assert.Equal(string.Empty, SwmmDataFileEditor.EditPumpStatus(inp, "P1", "OFF"));
            Pattern pattern = new Pattern { Oid = "Pat1" };
            // The 24 factors of 0.5 replace Pat1's six factors of 1 and are written with six
            // decimals, as "0.500000".
            for (int i = 0; i < 24; i++) pattern.AddPatternData(new PatternData { Sequence = i + 1, Factor = 0.5 });
            editor.SetPatterns(inp, new[] { pattern });

            SwmmDataFileReader reader = new SwmmDataFileReader(inp);
            foreach (Node node in reader.Nodes) node.ExternalId = node.Name;
            foreach (Junction junction in reader.Junctions) junction.ExternalId = junction.Name;
            // Storage depth goes from 3 to 4, and every pipe is first made circular with rugosity
            // 0.02; C1 and C2 are then given irregular and open rectangular sections.
            foreach (StorageUnit storage in reader.StorageUnits) { storage.ExternalId = storage.Name; storage.MaxDepth = 4; }
            foreach (OutFall outfall in reader.OutFalls) outfall.ExternalId = outfall.Name;
            foreach (Pipe pipe in reader.Pipes) { pipe.ExternalId = pipe.Name; pipe.Rugosity = 0.02; pipe.SectionType = Pipe.SectionTypes.Circular; pipe.Diameter = 400; }
            reader.Pipes[0].SectionType = Pipe.SectionTypes.Irregular;
            reader.Pipes[0].TransectName = "T1";
            reader.Pipes[1].SectionType = Pipe.SectionTypes.RectangularOpen;
            reader.Pipes[1].Height = 1.5;
            reader.Pipes[1].Width = 2;
            foreach (Pump pump in reader.Pumps) pump.ExternalId = pump.Name;
            // Only J1 changes height, from 10 to 12, so J2 reads back unchanged at 9.
            reader.Junctions[0].Elevation = 12;
            // SetJunctions takes the DTM grid, from which each junction's ponded area is set.
            editor.SetJunctions(inp, reader.Junctions, new GridData(dtmFile));
            editor.SetStorageUnits(inp, reader.StorageUnits);
            editor.SetOutfalls(inp, reader.OutFalls);
            editor.SetPipes(inp, reader.Pipes);
            editor.SetPumps(inp, reader.Pumps);
            // A dry-weather line without a pattern column takes the junction's pattern.
            reader.Junctions[0].PatternName = "Pat1";
            reader.Junctions[0].BaseDWF = 0.002;
            Assert.Equal(string.Empty, editor.SetNodesConsumption(inp, reader.Junctions));

            DateTime start = DateTime.MinValue, end = DateTime.MinValue;
            SwmmDataFileEditor.GetDates(inp, ref start, ref end);
            Assert.Equal(new DateTime(2022, 5, 6, 7, 0, 0), start);
            Assert.Equal(new DateTime(2022, 5, 6, 9, 30, 0), end);
            SwmmDataFileReader back = new SwmmDataFileReader(inp);
            Assert.Contains("Pat1  HOURLY    0.500000", File.ReadAllText(inp));
            Assert.Equal("+proj=longlat +datum=WGS84 +no_defs", SwmmDataFileReader.GetSWMMProj4String(inp));
            Assert.False(back.Pumps[0].PumpStatus);
            Assert.Equal(new[] { 12.0, 9.0 }, back.Junctions.Select(j => j.Elevation));
            // Each junction takes the whole area of its DTM cell (0.001 degrees square at 38.7 N).
            Assert.Equal(9649, back.Junctions[0].PondedArea, 0);
            Assert.Equal(4, back.StorageUnits[0].MaxDepth);
            // The functional storage keeps its parameters, read back as "1000 0 0", after the
            // editor rewrites the section with depth 4.
            Assert.Equal("1000 0 0", back.StorageUnits[0].CurveNameParams);
            Assert.Equal(5, back.OutFalls[0].InvertLevel);
            // Sorting by prefix (J, then S, then the rest) keeps this assert independent of where
            // the reader places S1 among the nodes.
            Assert.Equal(new[] { "J1", "J2", "S1", "O1" }, back.Nodes.Select(n => n.Name).OrderBy(n => n[0] == 'J' ? 0 : n[0] == 'S' ? 1 : 2));
            Assert.Equal(0.02, back.Pipes[0].Rugosity);
            // The dry-weather line gets the new base of 0.002 with six decimals and the pattern
            // name in quotes.
            Assert.Contains("J1 FLOW 0.002000 \"Pat1\"", File.ReadAllText(inp));
            Assert.Equal("T1", back.Pipes[0].TransectName);
            // The cross sections come back in pipe order; for the open rectangle, Geometry1 is the
            // height 1.5 and Geometry2 the width 2.
            Assert.Equal(new[] { "IRREGULAR", "RECT_OPEN" }, back.CrossSections.Select(c => c.Type));
            Assert.Equal(1.5, back.CrossSections[1].Geometry1);
            Assert.Equal(2, back.CrossSections[1].Geometry2);
            // C1's length of 100 is replaced by the distance from J1 to J2, 0.001 degree of
            // longitude at 38.7 N, about 86.8 m.
            Assert.Equal(86.8, back.Pipes[0].Length, 0);
            Directory.Delete(dir, true);
        }
    
        [Fact]
        public void Editor_MakesReachesInactiveDownstreamOfTheGivenNodes()
        {
            string dir = SwmmInput.NewFolder();
            string network = Path.Combine(dir, "network.dnt");
            // Four nodes 0.001 degree apart on latitude 38.7, with terrain falling from 9 to 6.
            // They are chained by three active reaches, 1→2, 2→3 and 3→4.
            string text = "COORDINATE_TYPE : 1\n";
            for (int n = 1; n <= 4; n++)
                text += "<BeginNode>\nID : " + n + "\nCOORDINATES : " + (-9.0 + n * 0.001) + " 38.7\nTERRAIN_LEVEL : " + (10 - n) + "\n<EndNode>\n";
            for (int r = 1; r <= 3; r++)
                text += "<BeginReach>\nID : " + r + "\nUPSTREAM_NODE : " + r + "\nDOWNSTREAM_NODE : " + (r + 1) + "\nACTIVE : 1\n<EndReach>\n";
            File.WriteAllText(network, text);
            string inactive = Path.Combine(dir, "inactive.dnt");

            // Starting from node 2, reaches 2 (2→3) and 3 (3→4) lie downstream and become
            // inactive, while reach 1 (1→2) stays active; only the new file is changed.
            new SwmmDataFileEditor().MakeReachesInactive(network, inactive, new[] { 2 });

            Assert.Equal(new[] { true, false, false }, new Network(inactive).Reaches.OrderBy(r => r.ID).Select(r => r.Active));
            Assert.True(new Network(network).Reaches.All(r => r.Active));
            Directory.Delete(dir, true);
        }
    }
}
