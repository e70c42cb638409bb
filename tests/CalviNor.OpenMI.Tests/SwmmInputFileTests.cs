using System;
using System.IO;
using System.Linq;
using CalviNor.HydraulicStructures.Domain;
using CalviNor.HydraulicStructures.Domain.StormWater;
using CalviNor.Models.Swmm.Utils;
using Xunit;

namespace CalviNor.OpenMI.Tests
{
    /// <summary>
    /// Jobs 2 and 3: SWMM input files read into the domain, written from it, and edited in place.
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

            Assert.Equal(new[] { "J1", "J2", "O1" }, reader.Nodes.Select(n => n.Name));
            Assert.Equal(10, reader.Junctions[0].Elevation);
            Assert.Equal(OutFall.OutFallTypes.Free, reader.OutFalls[0].Type);
            Assert.Equal("J2", reader.Pipes[0].EndNode.Name);
            Assert.Equal(100, reader.Pipes[1].Length);
            Assert.Equal("CIRCULAR", reader.GetCrossSectionType("C2"));
            Assert.Equal(25, reader.GetEnvelope().MaxX);

            WaterDrainageSystem system = new WaterDrainageSystem { Name = "net" };
            foreach (Node node in reader.Nodes) node.ExternalId = node.Name;
            foreach (Junction junction in reader.Junctions) { junction.ExternalId = junction.Name; system.Junctions.Add(junction); }
            foreach (OutFall outfall in reader.OutFalls) { outfall.ExternalId = outfall.Name; system.Outfalls.Add(outfall); }
            foreach (Pipe pipe in reader.Pipes)
            {
                pipe.ExternalId = pipe.Name;
                pipe.SectionType = Pipe.SectionTypes.Circular;
                pipe.Diameter = 500;
                system.Pipes.Add(pipe);
            }
            string written = Path.Combine(dir, "written.inp");
            SwmmDataFileEditor.WriteSWMMInputFile(written, system, "+proj=utm +zone=29 +datum=WGS84 +units=m +no_defs",
                new DateTime(2021, 3, 4, 5, 0, 0), new DateTime(2021, 3, 4, 7, 0, 0));

            SwmmDataFileReader back = new SwmmDataFileReader(written);
            Assert.Equal(new[] { "J1", "J2", "O1" }, back.Nodes.Select(n => n.Name));
            Assert.Equal(new[] { 10.0, 9.0 }, back.Junctions.Select(j => j.Elevation));
            Assert.Equal(new[] { "C1", "C2" }, back.Pipes.Select(p => p.Name));
            Assert.Equal("O1", back.Pipes[1].EndNode.Name);
            Assert.Equal(0.5, back.CrossSections[0].Geometry1);
            Assert.Equal("03/04/2021", back.StartDate);
            Assert.Equal("+proj=utm +zone=29 +datum=WGS84 +units=m +no_defs", SwmmDataFileReader.GetSWMMProj4String(written));
            Directory.Delete(dir, true);
        }
    }
}
