/*
 * Ties one value from a GridData to one grid cell, giving that value as Z on the cell's center
 * point and using it for naming and equality.
 */
using GeoAPI.Geometries;

namespace CalviNor.Shared.Domain
{
    public class GridDataPoint : GridPoint
    {
        #region Properties

        public string Name { get; set; }

        public double Value { get; set; }

        public GridData GridData { get; set; }

        public override IPoint CenterPoint
        {
            get { 
                var point =this.Grid.CenterPoint(I, J);

                point.Z = this.Value;

                return point;
            }
        }

        #endregion

        #region Constructors
        public GridDataPoint() { }
        
        public GridDataPoint(GridData gridData, int i, int j, double value) : base(gridData.Grid, i, j)
        {
            GridData = gridData;
            Value = value;
            // Name is fixed here, for example "{3/4 - 12.5}" for cell 3, 4 with value 12.5; later
            // changes to Value do not update it.
            Name = this.ToString();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Points are equal only when I, J, K and Value all match, so the same cell with a
        /// different value counts as a different point.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (obj is GridDataPoint && ((GridDataPoint)obj).I == this.I && ((GridDataPoint)obj).J == this.J && ((GridDataPoint)obj).K == this.K && ((GridDataPoint)obj).Value == this.Value)
                return true;

            return false;
        }

        public override string ToString()
        {
            return "{"+this.I+"/"+this.J+" - "+this.Value+"}";
        }

        #endregion
    }
}
