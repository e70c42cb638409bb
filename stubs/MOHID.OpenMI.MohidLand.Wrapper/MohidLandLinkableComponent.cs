// Stand-in for the MOHID Land engine's OpenMI component (MOHID.OpenMI.MohidLand.Wrapper): a plain
// surface model that lets the coupled run go. From the FilePath argument (nomfich.dat) it reads
//   IN_MODEL         : START and END (yyyy MM dd HH mm ss), DT (s, default 60) and
//                      INITIAL_WATER_COLUMN (m, default 0) and PRECIPITATION (mm/h, default 0) of
//                      the stand-in;
//   IN_BATIM         : the grid (ILB_IUB, JLB_JUB, ORIGIN, DX, DY; constant spacing) = "Model Grid";
//   DRAINAGE_NETWORK : optional, the COORDINATES of its <BeginNode> blocks = "Model Grid River" and
//                      "Storm Water Outlets" (with BOTTOM_LEVEL as the node level).
// Each cell keeps a water column, raised by the precipitation; it offers all of it as Inlet Flow each step and adds the
// Discharges it receives. River flows are not computed (XSection Outflow is 0).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CalviNor.OpenMI.Runner;
using Oatc.OpenMI.Sdk.Backbone;
using OpenMI.Standard;

namespace MOHID.OpenMI.MohidLand.Wrapper
{
    public class MohidLandLinkableComponent : TimeSteppingComponent
    {
        private ITimeSpan timeHorizon;
        private double currentTime, dt, cellArea, precipitation;
        private double[] waterColumn, discharges, nodeLevels, stormWaterInFlow;

        /// <summary>Volume received from the storm water model at the outlets (m3).</summary>
        public double StormWaterVolume { get; private set; }

        public override void Initialize(IArgument[] properties)
        {
            string nomfich = null;
            foreach (IArgument argument in properties)
                if (argument.Key == "FilePath") nomfich = argument.Value;
            string dir = Path.GetDirectoryName(Path.GetFullPath(nomfich));
            Dictionary<string, string> files = ReadKeywords(nomfich);

            Dictionary<string, string> model = ReadKeywords(Path.Combine(dir, files["IN_MODEL"]));
            DateTime start = ReadDate(model["START"]), end = ReadDate(model["END"]);
            dt = model.ContainsKey("DT") ? ToDouble(model["DT"]) : 60.0;
            precipitation = model.ContainsKey("PRECIPITATION") ? ToDouble(model["PRECIPITATION"]) / 1000.0 / 3600.0 : 0.0;
            double initial = model.ContainsKey("INITIAL_WATER_COLUMN") ? ToDouble(model["INITIAL_WATER_COLUMN"]) : 0.0;
            currentTime = ToModifiedJulianDay(start);
            timeHorizon = new Oatc.OpenMI.Sdk.Backbone.TimeSpan(new TimeStamp(currentTime), new TimeStamp(ToModifiedJulianDay(end)));

            Dictionary<string, string> grid = ReadKeywords(Path.Combine(dir, files["IN_BATIM"]));
            double[] rows = ToDoubles(grid["ILB_IUB"]), cols = ToDoubles(grid["JLB_JUB"]), origin = ToDoubles(grid["ORIGIN"]);
            double dx = ToDouble(grid["DX"]), dy = ToDouble(grid["DY"]);
            cellArea = dx * dy;
            ElementSet modelGrid = new ElementSet("MOHID Land grid cells", "Model Grid", ElementType.XYPolygon);
            for (int i = (int)rows[0]; i <= (int)rows[1]; i++)
            {
                for (int j = (int)cols[0]; j <= (int)cols[1]; j++)
                {
                    double x = origin[0] + (j - cols[0]) * dx, y = origin[1] + (i - rows[0]) * dy;
                    Element cell = new Element(i + "," + j);
                    cell.AddVertex(new Vertex(x, y));
                    cell.AddVertex(new Vertex(x + dx, y));
                    cell.AddVertex(new Vertex(x + dx, y + dy));
                    cell.AddVertex(new Vertex(x, y + dy));
                    modelGrid.AddElement(cell);
                }
            }
            waterColumn = new double[modelGrid.ElementCount];
            for (int k = 0; k < waterColumn.Length; k++) waterColumn[k] = initial;
            discharges = new double[modelGrid.ElementCount];

            ElementSet river = new ElementSet("MOHID drainage network nodes", "Model Grid River", ElementType.XYPoint);
            ElementSet outlets = new ElementSet("MOHID drainage network nodes", "Storm Water Outlets", ElementType.XYPoint);
            List<double> levels = new List<double>();
            if (files.ContainsKey("DRAINAGE_NETWORK"))
            {
                foreach (Dictionary<string, string> node in ReadBlocks(Path.Combine(dir, files["DRAINAGE_NETWORK"]), "<BeginNode>", "<EndNode>"))
                {
                    double[] xy = ToDoubles(node["COORDINATES"]);
                    string id = node.ContainsKey("ID") ? node["ID"] : levels.Count.ToString();
                    foreach (ElementSet set in new[] { river, outlets })
                    {
                        Element element = new Element(id);
                        element.AddVertex(new Vertex(xy[0], xy[1]));
                        set.AddElement(element);
                    }
                    levels.Add(node.ContainsKey("BOTTOM_LEVEL") ? ToDouble(node["BOTTOM_LEVEL"]) : 0.0);
                }
            }
            nodeLevels = levels.ToArray();
            stormWaterInFlow = new double[nodeLevels.Length];

            AddOutput("WaterColumn", modelGrid);
            AddOutput("Inlet Flow", modelGrid);
            AddOutput("XSection Outflow", river);
            AddOutput("NodeLevel", outlets);
            AddInput("Discharges", modelGrid);
            AddInput("XSection Level", river);
            AddInput("Storm Water In Flow", outlets);
        }

        public override ITimeSpan TimeHorizon { get { return timeHorizon; } }

        protected override double CurrentTime { get { return currentTime; } }

        protected override double TimeStepLength { get { return dt / 86400.0; } }

        protected override void PerformTimeStep()
        {
            double step = Math.Min(dt, (timeHorizon.End.ModifiedJulianDay - currentTime) * 86400.0);
            for (int k = 0; k < waterColumn.Length; k++)
                waterColumn[k] = Math.Max(0.0, waterColumn[k] + (precipitation + discharges[k] / cellArea) * step);
            foreach (double flow in stormWaterInFlow)
                StormWaterVolume += flow * step;
            currentTime += step / 86400.0;
        }

        protected override void SetValues(string quantityID, string elementSetID, double[] values)
        {
            if (quantityID == "Discharges") discharges = values;
            else if (quantityID == "Storm Water In Flow") stormWaterInFlow = values;
        }

        protected override double[] GetValues(string quantityID, string elementSetID)
        {
            switch (quantityID)
            {
                case "WaterColumn": return (double[])waterColumn.Clone();
                case "Inlet Flow":
                    double[] inlet = new double[waterColumn.Length];
                    for (int k = 0; k < inlet.Length; k++) inlet[k] = waterColumn[k] * cellArea / dt;
                    return inlet;
                case "NodeLevel": return (double[])nodeLevels.Clone();
                default: return new double[nodeLevels.Length];
            }
        }

        public override void Finish() { }

        private static double ToDouble(string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        private static double[] ToDoubles(string value)
        {
            string[] parts = value.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            return Array.ConvertAll(parts, ToDouble);
        }

        private static DateTime ReadDate(string value)
        {
            double[] v = ToDoubles(value);
            return new DateTime((int)v[0], (int)v[1], (int)v[2], (int)v[3], (int)v[4], 0).AddSeconds(v[5]);
        }

        private static Dictionary<string, string> ReadKeywords(string file)
        {
            Dictionary<string, string> keys = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(file))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && !keys.ContainsKey(line.Substring(0, colon).Trim()))
                    keys[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            return keys;
        }

        private static List<Dictionary<string, string>> ReadBlocks(string file, string begin, string end)
        {
            List<Dictionary<string, string>> blocks = new List<Dictionary<string, string>>();
            Dictionary<string, string> block = null;
            foreach (string line in File.ReadAllLines(file))
            {
                string text = line.Trim();
                if (text == begin) block = new Dictionary<string, string>();
                else if (text == end && block != null) { blocks.Add(block); block = null; }
                else if (block != null && text.IndexOf(':') > 0)
                    block[text.Substring(0, text.IndexOf(':')).Trim()] = text.Substring(text.IndexOf(':') + 1).Trim();
            }
            return blocks;
        }
    }
}
