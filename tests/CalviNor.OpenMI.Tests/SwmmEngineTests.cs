/*
 * Drives the SWMM engine wrapper directly and through its OpenMI linkable component, each time on
 * the shared test network written into a fresh folder. The step-by-step test reads the time
 * horizon and node data, sets an inflow, steps, and then runs to the stop time. It checks the
 * report and output files only after Finish. The other tests cover a one-call run, an Initialize
 * that fails on a missing input, and a component whose junction items are narrowed by a name
 * filter.
 */
using System;
using System.IO;
using CalviNor.OpenMI.Wrapper.Swmm;
using Oatc.OpenMI.Sdk.Backbone;
using OpenMI.Standard;
using Xunit;

namespace CalviNor.OpenMI.Tests
{
    public class SwmmEngineTests
    {
        [Fact]
        public void Engine_RunsStepByStep_WithNodeQueriesAndSetters()
        {
            string dir = SwmmInput.NewFolder();
            string inp = Path.Combine(dir, "swmm.inp");
            File.WriteAllText(inp, SwmmInput.Network);
            SWMMEngineDotNetAccess engine = new SWMMEngineDotNetAccess();

            // Relative report and output names are taken in the working folder.
            engine.Initialize(dir, inp, "swmm.rpt", "swmm.swm");

            Assert.Equal(new DateTime(2020, 1, 1, 0, 0, 0), engine.GetStartInstant());
            Assert.Equal(new DateTime(2020, 1, 1, 1, 0, 0), engine.GetStopInstant());
            Assert.Equal(30, engine.GetTimeStep());
            Assert.Equal(3, engine.GetNumberOfNodes());
            Assert.Equal(1, engine.GetNumberOfOutfalls());
            // The title line is longer than 25 characters.
            Assert.Equal("JUNCTIONS_GUTTER_REGEX : ^J", engine.GetModelID());
            // Node IDs are zero-based in file order, so 1 is J2; the name is trimmed before it is
            // compared.
            Assert.Equal("J2", engine.GetNodeNameByID(1).Trim());
            Assert.Equal(1, engine.GetNodeTypeByID(2));
            Assert.Equal(15, engine.GetNodeXCoordinate(1));

            // The inflow set on node 0 (J1) before stepping shows up as J1's ponded inflow and as
            // positive outflow at node 2, the outfall O1.
            engine.SetStormWaterPotentialInflow(0, 0.01);
            engine.PerformTimeStep();
            engine.PerformTimeStep();
            // Two 30-second steps from midnight give 00:01:00.
            Assert.Equal(new DateTime(2020, 1, 1, 0, 1, 0), engine.GetCurrentTime());
            Assert.Equal(0.01, engine.GetPondedInflowByID(0), 6);
            Assert.True(engine.GetOutflowByID(2) > 0);
            // Node 2's level of 8 matches the outfall invert that the input file tests read from
            // the same network.
            Assert.Equal(8, engine.GetLevelByID(2));

            // The flow taken in at J1 leaves the system at the outfall.
            while (engine.GetCurrentTime() < engine.GetStopInstant()) engine.PerformTimeStep();
            engine.Finish();

            Assert.Contains("J1", File.ReadAllText(Path.Combine(dir, "swmm.rpt")));
            Assert.True(new FileInfo(Path.Combine(dir, "swmm.swm")).Length > 0);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Engine_RunSimulation_WritesOutputs_AndBadInputThrows()
        {
            string dir = SwmmInput.NewFolder();
            string inp = Path.Combine(dir, "swmm.inp");
            File.WriteAllText(inp, SwmmInput.Network);
            SWMMEngineDotNetAccess engine = new SWMMEngineDotNetAccess();

            // RunSimulation takes absolute paths and needs no Initialize before it.
            engine.RunSimulation(inp, Path.Combine(dir, "a.rpt"), Path.Combine(dir, "a.out"));
            Assert.True(File.Exists(Path.Combine(dir, "a.out")));

            // A failed open leaves the working directory switched (the wrapper skips its restore).
            string cwd = Environment.CurrentDirectory;
            // Assert.Throws matches the exact type Exception, so a derived exception type would
            // fail this assert.
            Assert.Throws<Exception>(() => engine.Initialize(dir, Path.Combine(dir, "missing.inp"), Path.Combine(dir, "b.rpt"), Path.Combine(dir, "b.out")));
            // Resetting the directory keeps later tests from starting in the folder that is
            // deleted next.
            Environment.CurrentDirectory = cwd;
            Directory.Delete(dir, true);
        }
    
        [Fact]
        public void Component_OffersFilteredJunctionsOpenChannelNodesAndOutfalls()
        {
            string dir = SwmmInput.NewFolder();
            string inp = Path.Combine(dir, "swmm.inp");
            // Turning C2 into a RECT_OPEN channel gives the component open-channel elements to
            // offer alongside junctions and outfalls.
            File.WriteAllText(inp, SwmmInput.Network.Replace("C2      CIRCULAR  0.5  0  0  0  1", "C2      RECT_OPEN  0.5  1  0  0  1"));
            SWMMLinkableComponent swmm = new SWMMLinkableComponent();

            // The filter "1$" keeps only names that end in 1, so J1 passes and J2 does not.
            swmm.Initialize(new IArgument[] {
                new Argument("WorkingDir", dir, true, ""), new Argument("InputFile", inp, true, ""),
                new Argument("ReportFile", Path.Combine(dir, "swmm.rpt"), false, ""), new Argument("OutputFile", Path.Combine(dir, "swmm.swm"), false, ""),
                new Argument("JunctionsFilterRegEx", "1$", false, "") });

            // 58849 is the Modified Julian Day of 2020-01-01, the network's start date.
            Assert.Equal(58849, swmm.TimeHorizon.Start.ModifiedJulianDay);
            Assert.Equal(4, swmm.InputExchangeItemCount);
            // Each output item's element set holds a single element: J1 in the Junctions set and
            // O1 in every other set.
            for (int i = 0; i < swmm.OutputExchangeItemCount; i++)
            {
                IElementSet set = swmm.GetOutputExchangeItem(i).ElementSet;
                Assert.Equal(set.ID == "Junctions" ? "J1" : "O1", set.GetElementID(0));
                Assert.Equal(1, set.ElementCount);
            }
            swmm.Finish();
            Directory.Delete(dir, true);
        }
    }
}
