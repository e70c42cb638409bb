// Stand-in for CSharpIDW.Point of the CSharpIDW library (not served by any registry here):
// a measured value at a position of any number of dimensions.
namespace CSharpIDW
{
    public class Point
    {
        public double Value { get; set; }
        public double[] Coordinates { get; set; }

        public Point(double value, params double[] coordinates)
        {
            Value = value;
            Coordinates = coordinates;
        }
    }
}
