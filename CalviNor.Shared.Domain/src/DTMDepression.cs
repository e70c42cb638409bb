/*
 * Collects the grid cells that form a depression in a terrain grid and gives their combined
 * outline as one geometry. Each instance takes its ID from a static counter shared by all
 * instances. DepressionArea builds the outline on first read from each cell's grid polygon, and
 * AddDepressionPoint clears the cached outline so the next read rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeoAPI.Geometries;

namespace CalviNor.Shared.Domain
{
    public class DTMDepression
    {


        /// <summary>
        /// Public and static, so any code can change the numbering of instances created later.
        /// </summary>
        public static int nextID = 1;
        #region Attributes
        private IList<GridDataPoint> depressionPoints = new List<GridDataPoint>();
        private IGeometry depressionArea;
        #endregion
        #region Properties
        public int ID { get; set; }
        public GridDataPoint ExitPoint { get; set; }
        public bool ExitsToOutside { get; set; }
        public GridDataPoint CenterPoint { get; set; }
        public bool Isolated { get; set; }
        public IGeometry DepressionArea
        {
            get
            {
                if(depressionArea == null)
                {
                    var polygons = new List<IPolygon>();

                    foreach(var point in depressionPoints)
                    {
                        if(point.Grid.GetPolygon(point.I, point.J)!=null)
                            polygons.Add(point.Grid.GetPolygon(point.I, point.J));
                    }

                    if(depressionPoints.Count>1)
                        Console.WriteLine();

                    var mpl = new NetTopologySuite.Geometries.MultiPolygon(polygons.ToArray());
                    // Buffer(0) merges the cell polygons into one geometry, joining cells that
                    // share edges.
                    depressionArea = mpl.Buffer(0);
                }
                return depressionArea;
            }
        }
        public int NumberPoints
        {
            get
            {
                return depressionPoints.Count; 
            }
        }
        #endregion
        #region Methods

        public DTMDepression()
        {
            ID = nextID;
            Isolated = false;
            nextID++;
        }

        public void AddDepressionPoint(GridDataPoint depPoint)
        {
            depressionPoints.Add(depPoint);
            depressionArea = null;
        }

        /// <summary>
        /// Returns the internal list itself, not a copy; AddDepressionPoint also clears the cached
        /// area.
        /// </summary>
        public IList<GridDataPoint> GetDepressionPoints()
        {
            return depressionPoints;
        }

        #endregion
    }
}
