using System;
using OpenMI.Standard;
using Oatc.OpenMI.Sdk.Backbone;

namespace CalviNor.OpenMI.Runner
{
    /// <summary>
    /// A spatial data operation: maps values on the source element set onto the target element set.
    /// IDs follow the OpenMI 1.4 element mapper numbering.
    /// </summary>
    public abstract class ElementMapper : DataOperation
    {
        protected ElementMapper(string id, string method) : base(id)
        {
            AddArgument(new Argument("Type", "SpatialMapping", true, "Spatial mapping"));
            AddArgument(new Argument("Description", method, true, "Mapping method"));
        }

        public abstract double[] Map(double[] values, IElementSet source, IElementSet target);

        /// <summary>
        /// The mappers an output item offers.
        /// </summary>
        public static IDataOperation[] GetAvailableDataOperations()
        {
            return new IDataOperation[] { new ElementMapper100(), new ElementMapper301(), new ElementMapper600() };
        }

        protected static bool Inside(IElementSet polygons, int polygon, double x, double y)
        {
            bool inside = false;
            int n = polygons.GetVertexCount(polygon);
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                double xi = polygons.GetXCoordinate(polygon, i), yi = polygons.GetYCoordinate(polygon, i);
                double xj = polygons.GetXCoordinate(polygon, j), yj = polygons.GetYCoordinate(polygon, j);
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi)
                    inside = !inside;
            }
            return inside;
        }

        protected static int FindPolygon(IElementSet polygons, double x, double y)
        {
            for (int p = 0; p < polygons.ElementCount; p++)
            {
                if (Inside(polygons, p, x, y)) return p;
            }
            return -1;
        }
    }

    /// <summary>
    /// Point to point, nearest: each target point takes the value of the nearest source point.
    /// </summary>
    public class ElementMapper100 : ElementMapper
    {
        public ElementMapper100() : base("ElementMapper100", "Nearest") { }

        public override double[] Map(double[] values, IElementSet source, IElementSet target)
        {
            double[] result = new double[target.ElementCount];
            for (int t = 0; t < result.Length; t++)
            {
                double x = target.GetXCoordinate(t, 0), y = target.GetYCoordinate(t, 0), best = double.MaxValue;
                for (int s = 0; s < source.ElementCount; s++)
                {
                    double dx = source.GetXCoordinate(s, 0) - x, dy = source.GetYCoordinate(s, 0) - y;
                    if (dx * dx + dy * dy < best)
                    {
                        best = dx * dx + dy * dy;
                        result[t] = values[s];
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Point to polygon, sum: each target polygon takes the sum of the source points inside it.
    /// </summary>
    public class ElementMapper301 : ElementMapper
    {
        public ElementMapper301() : base("ElementMapper301", "Sum") { }

        public override double[] Map(double[] values, IElementSet source, IElementSet target)
        {
            double[] result = new double[target.ElementCount];
            for (int s = 0; s < source.ElementCount; s++)
            {
                int p = FindPolygon(target, source.GetXCoordinate(s, 0), source.GetYCoordinate(s, 0));
                if (p >= 0) result[p] += values[s];
            }
            return result;
        }
    }

    /// <summary>
    /// Polygon to point, value: each target point takes the value of the source polygon it lies in.
    /// </summary>
    public class ElementMapper600 : ElementMapper
    {
        public ElementMapper600() : base("ElementMapper600", "Value") { }

        public override double[] Map(double[] values, IElementSet source, IElementSet target)
        {
            double[] result = new double[target.ElementCount];
            for (int t = 0; t < result.Length; t++)
            {
                int p = FindPolygon(source, target.GetXCoordinate(t, 0), target.GetYCoordinate(t, 0));
                if (p >= 0) result[t] = values[p];
            }
            return result;
        }
    }
}
