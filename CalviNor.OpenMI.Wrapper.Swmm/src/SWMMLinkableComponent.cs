/*
 * Wraps the SWMM engine as a time-stepping component. Initialize reads the arguments, starts the
 * engine, takes its horizon and step, and sorts the nodes into three point element sets.
 * nodesBySet keeps, per element set ID, the engine node indices in the order their elements were
 * added, and SetValues and GetValues use it to pair value k with element k. The base class does
 * the stepping, while this class turns quantities into engine calls. Initialize must run first,
 * since the horizon, step and sets are unset until then.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CalviNor.OpenMI.Runner;
using Oatc.OpenMI.Sdk.Backbone;
using OpenMI.Standard;

namespace CalviNor.OpenMI.Wrapper.Swmm
{
    /// <summary>
    /// OpenMI linkable component over the SWMM engine (SWMMEngineDotNetAccess).
    /// Element sets (points at the node coordinates): Junctions (junctions whose name matches the
    /// JunctionsFilterRegEx argument, all junctions when it is empty), SurfaceJunctions (nodes whose
    /// cross-section is open) and Outlets (outfalls).
    /// Inputs: WaterColumn and Inletflow on Junctions, XSection Inflow on SurfaceJunctions, OutletLevel
    /// on Outlets. Outputs: Sewer Inflow on Junctions (flow from the sewer to the surface: flooding
    /// minus the inflow taken from the surface), XSection Level on SurfaceJunctions, Outflow on Outlets.
    /// </summary>
    public class SWMMLinkableComponent : TimeSteppingComponent
    {
        private readonly SWMMEngineDotNetAccess engine = new SWMMEngineDotNetAccess();
        private readonly Dictionary<string, List<int>> nodesBySet = new Dictionary<string, List<int>>();
        private ITimeSpan timeHorizon;
        private double timeStep;

        // Open cross-section shapes in SWMM's numbering: rectangular open, trapezoidal, triangular,
        // parabolic, power function and irregular.
        private static readonly int[] OpenXSections = { 4, 5, 6, 7, 8, 22 };

        public override void Initialize(IArgument[] properties)
        {
            Dictionary<string, string> arguments = new Dictionary<string, string>();
            foreach (IArgument argument in properties)
                arguments[argument.Key] = argument.Value;

            string filter;
            // The filter is optional; when it is absent it stays null and every junction is kept.
            arguments.TryGetValue("JunctionsFilterRegEx", out filter);

            // These four arguments are required; a missing one throws KeyNotFoundException from
            // the dictionary.
            engine.Initialize(arguments["WorkingDir"], arguments["InputFile"], arguments["ReportFile"], arguments["OutputFile"]);

            timeHorizon = new Oatc.OpenMI.Sdk.Backbone.TimeSpan(new TimeStamp(ToModifiedJulianDay(engine.GetStartInstant())),
                new TimeStamp(ToModifiedJulianDay(engine.GetStopInstant())));
            // The engine step is in seconds and the base class wants days: 30 seconds gives about
            // 0.000347.
            timeStep = engine.GetTimeStep() / 86400.0;

            ElementSet junctions = new ElementSet("SWMM junctions", "Junctions", ElementType.XYPoint);
            ElementSet surfaceJunctions = new ElementSet("SWMM nodes with an open cross-section", "SurfaceJunctions", ElementType.XYPoint);
            ElementSet outlets = new ElementSet("SWMM outfalls", "Outlets", ElementType.XYPoint);
            foreach (ElementSet set in new[] { junctions, surfaceJunctions, outlets })
                nodesBySet[set.ID] = new List<int>();

            for (int i = 0; i < engine.GetNumberOfNodes(); i++)
            {
                // The trimmed name serves both for regex matching and as the element ID.
                string name = engine.GetNodeNameByID(i).Trim();
                int type = engine.GetNodeTypeByID(i);
                // Regex.IsMatch is not anchored, so a filter of J keeps every name containing J;
                // ^J keeps only names starting with it.
                if (type == 0 && (string.IsNullOrEmpty(filter) || Regex.IsMatch(name, filter)))
                    AddNode(junctions, i, name);
                // The checks are independent, so one node can be both a junction and a surface
                // junction.
                if (Array.IndexOf(OpenXSections, engine.GetNodeXSectionType(i)) >= 0)
                    AddNode(surfaceJunctions, i, name);
                if (type == 1)
                    AddNode(outlets, i, name);
            }

            AddInput("WaterColumn", junctions);
            AddInput("Inletflow", junctions);
            AddInput("XSection Inflow", surfaceJunctions);
            AddInput("OutletLevel", outlets);
            AddOutput("Sewer Inflow", junctions);
            AddOutput("XSection Level", surfaceJunctions);
            AddOutput("Outflow", outlets);
        }

        private void AddNode(ElementSet set, int index, string name)
        {
            Element element = new Element(name);
            // Each element has one vertex at the node, which the mappers read as vertex 0.
            element.AddVertex(new Vertex(engine.GetNodeXCoordinate(index), engine.GetNodeYCoordinate(index)));
            set.AddElement(element);
            nodesBySet[set.ID].Add(index);
        }

        public override string ModelID { get { return engine.GetModelID(); } }

        public override ITimeSpan TimeHorizon { get { return timeHorizon; } }

        protected override double CurrentTime { get { return ToModifiedJulianDay(engine.GetCurrentTime()); } }

        protected override double TimeStepLength { get { return timeStep; } }

        protected override void PerformTimeStep()
        {
            engine.PerformTimeStep();
        }

        protected override void SetValues(string quantityID, string elementSetID, double[] values)
        {
            // values must hold one entry per node of the set, in element order. A quantity not
            // listed here is ignored.
            List<int> nodes = nodesBySet[elementSetID];
            for (int k = 0; k < nodes.Count; k++)
            {
                switch (quantityID)
                {
                    case "WaterColumn": engine.SetPondedWaterDepth(nodes[k], values[k]); break;
                    case "Inletflow": engine.SetStormWaterPotentialInflow(nodes[k], values[k]); break;
                    case "XSection Inflow": engine.SetXSectionInflow(nodes[k], values[k]); break;
                    case "OutletLevel": engine.SetDownstreamWaterLevel(nodes[k], values[k]); break;
                }
            }
        }

        protected override double[] GetValues(string quantityID, string elementSetID)
        {
            List<int> nodes = nodesBySet[elementSetID];
            // A quantity not listed below leaves its entries at zero.
            double[] values = new double[nodes.Count];
            for (int k = 0; k < nodes.Count; k++)
            {
                switch (quantityID)
                {
                    // Outflow minus ponded inflow: 0.3 out with 0.1 taken from the surface gives
                    // 0.2.
                    case "Sewer Inflow": values[k] = engine.GetOutflowByID(nodes[k]) - engine.GetPondedInflowByID(nodes[k]); break;
                    case "XSection Level": values[k] = engine.GetLevelByID(nodes[k]); break;
                    case "Outflow": values[k] = engine.GetOutflowByID(nodes[k]); break;
                }
            }
            return values;
        }

        public override void Finish()
        {
            engine.Finish();
        }

        public override void Dispose()
        {
            engine.Dispose();
        }
    }
}
