using GeoAPI.Geometries;
using System;

namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// Represents a pont in grid coordinates System.
    /// </summary>
    public class GridPoint
    {
        /// <summary>
        /// First index
        /// </summary>
        public int I { get; set; }

        /// <summary>
        /// Second index
        /// </summary>
        public int J { get; set; }

        /// <summary>
        /// Third index (usually layer)
        /// </summary>
        public int K { get; set; }

        /// <summary>
        /// Reference Grid.
        /// </summary>
        public Grid Grid { get; set; }

        /// <summary>
        /// Returns the point in the grid local coordinate system.
        /// </summary>
        public virtual IPoint CenterPoint
        {
            // Needs Grid to be set; points made by GetFromHashCode have none.
            get { return Grid.CenterPoint(I,J); }
        }

        /// <summary>
        /// Returns the cell polygon.
        /// </summary>
        public IPolygon Polygon 
        {
            get { return Grid.GetPolygon(I,J); }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public GridPoint()
        {            
            // int.MinValue marks an index that has not been assigned.
            I = int.MinValue;
            J = int.MinValue;
            K = int.MinValue;
        }
        
        public GridPoint(Grid grid, int i, int j) : this()
        {
            this.Grid = grid;
            I = i;
            J = j;
            // Points built from a grid cell always sit in layer 1.
            K = 1;
        }

        /// <summary>
        /// True for any of the 8 cells around this one (same layer ignored).
        /// </summary>
        public bool IsNearNeighbor(GridPoint other)
        {
            return other != null && System.Math.Abs(other.I - I) <= 1 && System.Math.Abs(other.J - J) <= 1 && !(other.I == I && other.J == J);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (obj is GridPoint && ((GridPoint)obj).I == I && ((GridPoint)obj).J == J && ((GridPoint)obj).K == K)
                return true;

            return false;
        }

        public override int GetHashCode()
        {
            return I*1000000 + J;
        }

        public static GridPoint GetFromHashCode(int hashCode)
        {
            int j = System.Math.DivRem(hashCode, 1000000, out int i);
            return new GridPoint(null, j, i);
        }
    }
}
