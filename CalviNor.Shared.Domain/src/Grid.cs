/*
 * Holds a structured grid of cell corners ("connections") as two 2D arrays of X and Y indexed [i,
 * j]. In an unrotated grid built from spacing, i steps along Y and j steps along X. A grid is read
 * from a keyword-and-block text format through EnterData, or made by the static factories.
 * Depending on the input, the corners come from a constant spacing, from per-row and per-column
 * offset vectors, or from explicit corners, and that GridType decides how Save writes them back
 * and how DistortGrid rescales them. Envelope, boundary, multipolygon and spacing statistics are
 * computed on first use and cached in fields that DistortGrid clears. Cell (i, j) is bounded by
 * corners i..i+1 and j..j+1, and a missing corner is NaN in memory and -9.9e15 in files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GeoAPI.Geometries;
using CalviNor.Utils;
using System.IO;
using System.Globalization;
using DotSpatial.Projections;
using System.Threading.Tasks;
using NetTopologySuite.Geometries;
using System.Runtime.Serialization;

namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// The grid exposes its corner arrays through properties and builds cell polygons and centres
    /// from them on demand; the corner arrays are the single source for every derived value.
    /// </summary>
    [DataContract]
    public class Grid : IGisDataItem
    {
        /// <summary>
        /// Records which construction path produced the connections, which in turn selects the
        /// block layout Save writes and the way DistortGrid rescales.
        /// </summary>
        [DataContract]
        public enum GridTypes
        {
            /// <summary>
            /// Corners computed from origin, Dx, Dy and GridAngle.
            /// </summary>
            [DataMember]
            ConstantSpacing,
            /// <summary>
            /// Corners computed from origin, GridAngle and the VectorX and VectorY offset arrays.
            /// </summary>
            [DataMember]
            FromVector,
            /// <summary>
            /// Corners given explicitly, one X and Y pair each; no spacing or vectors are kept.
            /// </summary>
            [DataMember]
            Generic
        }

        /// <summary>
        /// Floating precision factory used by GetPolygon for cell rings; BoundaryPolygon uses
        /// GeometryFactory.Default instead.
        /// </summary>
        private GeometryFactory geoFactory = new GeometryFactory(new PrecisionModel(PrecisionModels.Floating));

        #region Attributes
        /// <summary>
        /// iub and jub hold the last corner index in each dimension, so the connection arrays are
        /// (iub + 1) by (jub + 1) and the grid has iub by jub cells. ilb and jlb keep the file's
        /// lower bounds, but the arrays themselves are always allocated zero-based.
        /// </summary>
        private int ilb, iub, jlb, jub; //lower and upper bounds

        /// <summary>
        /// Base point that BuildConstantGrid and BuildVariableGrid add offsets to; the Generic
        /// factories set it to corner [0, 0].
        /// </summary>
        private double originX, originY;

        /// <summary>
        /// Rotation in degrees, counterclockwise about the origin, applied when constant or vector
        /// grids are built.
        /// </summary>
        private double gridAngle;


        /// <summary>
        /// Filled once by GridPoints and kept afterwards.
        /// </summary>
        private IList<GridPoint> gridPoints = null;

        /// <summary>
        /// X of every corner, [i, j]; after SetConnectionFromValuesToNaN a NaN marks a corner that
        /// is not defined, and any cell touching it has no polygon.
        /// </summary>
        private double[,] connectionX = null;
        private double[,] connectionY = null;

        /// <summary>
        /// Offsets of each corner column from the origin along the unrotated X axis (length jub +
        /// 1); VectorY holds one per corner row (length iub + 1). Only FromVector grids set them.
        /// </summary>
        private double[] VectorX;
        private double[] VectorY;

        /// <summary>
        /// Cache for the obsolete Geometry property.
        /// </summary>
        private IMultiPolygon geometry = null;

        /// <summary>
        /// Setting the angle only stores it: connections are rebuilt only when a build method or
        /// DistortGrid runs, and the cached envelope is left as it was.
        /// </summary>
        public double GridAngle
        {
            get
            {
                return gridAngle;
            }
            set
            {
                gridAngle = value;
            }
        }

        /// <summary>
        /// Cached bounding box; DistortGrid resets it to null.
        /// </summary>
        private Envelope envelope = null;


        /// <summary>
        /// Scans only the four border lines of corners, never the interior ones. NaN corners fail
        /// both comparisons and are skipped; if every border corner is NaN the box is built from
        /// the untouched MaxValue and MinValue starting values.
        /// </summary>
        public Envelope Envelope
        {
            get
            {
                if (this.envelope == null)
                {
                    // A grid whose arrays were assigned through ConnectionX without setting iub
                    // still has iub 0, so the bounds are taken from the array before scanning.
                    if (this.iub == 0)
                    {
                        this.iub = connectionX.GetUpperBound(0);
                        this.jub = connectionX.GetUpperBound(1);
                    }

                    if (this.iub == 0)
                    {
                        this.iub = connectionX.GetUpperBound(0);
                        this.jub = connectionX.GetUpperBound(1);
                    }

                    // Double.MinValue is the most negative finite double, so any real coordinate
                    // replaces it as the maximum.
                    double minX = Double.MaxValue, minY = Double.MaxValue;
                    double maxX = Double.MinValue, maxY = Double.MinValue;

                    // Corner column j = 0, every row.
                    for (int i = 0; i <= this.iub; i++)
                    {
                        if (connectionX[i, 0] < minX)
                        {
                            minX = connectionX[i, 0];
                        }

                        if (connectionX[i, 0] > maxX)
                        {
                            maxX = connectionX[i, 0];
                        }

                        if (connectionY[i, 0] < minY)
                        {
                            minY = connectionY[i, 0];
                        }

                        if (connectionY[i, 0] > maxY)
                        {
                            maxY = connectionY[i, 0];
                        }
                    }

                    // Corner column j = jub, every row.
                    for (int i = 0; i <= this.iub; i++)
                    {
                        if (connectionX[i, jub] < minX)
                        {
                            minX = connectionX[i, jub];
                        }

                        if (connectionX[i, jub] > maxX)
                        {
                            maxX = connectionX[i, jub];
                        }

                        if (connectionY[i, jub] < minY)
                        {
                            minY = connectionY[i, jub];
                        }

                        if (connectionY[i, jub] > maxY)
                        {
                            maxY = connectionY[i, jub];
                        }
                    }

                    // Corner row i = 0, every column.
                    for (int j = 0; j <= this.jub; j++)
                    {
                        if (connectionX[0, j] < minX)
                        {
                            minX = connectionX[0, j];
                        }

                        if (connectionX[0, j] > maxX)
                        {
                            maxX = connectionX[0, j];
                        }

                        if (connectionY[0, j] < minY)
                        {
                            minY = connectionY[0, j];
                        }

                        if (connectionY[0, j] > maxY)
                        {
                            maxY = connectionY[0, j];
                        }
                    }

                    // Corner row i = iub, every column.
                    for (int j = 0; j <= this.jub; j++)
                    {
                        if (connectionX[iub, j] < minX)
                        {
                            minX = connectionX[iub, j];
                        }

                        if (connectionX[iub, j] > maxX)
                        {
                            maxX = connectionX[iub, j];
                        }

                        if (connectionY[iub, j] < minY)
                        {
                            minY = connectionY[iub, j];
                        }

                        if (connectionY[iub, j] > maxY)
                        {
                            maxY = connectionY[iub, j];
                        }
                    }

                    // NetTopologySuite's Envelope takes x1, x2, y1, y2 in that order.
                    this.envelope = new Envelope(minX, maxX, minY, maxY);
                }

                return this.envelope;
            }
        }


        /// <summary>
        /// Coordinate type code; 1 and 4 are geographic, 2 is UTM with utmZone, 3 has a fixed
        /// projection, anything else has none.
        /// </summary>
        private int coord_tip;
        public int Coord_tip
        {
            get
            {
                return coord_tip;
            }

            // Assigning through the property always overwrites ProjProjectionString, so code that
            // must keep a supplied proj4 string writes the field coord_tip directly, as ReadGrid
            // and the factories do.
            set
            {
                coord_tip = value;

                switch (coord_tip)
                {
                    case 1: //geographic coordinates
                        ProjProjectionString = DotSpatial.Projections.KnownCoordinateSystems.Geographic.World.WGS1984.ToProj4String();
                        break;
                    case 2: //utm
                        // Only northern zone names are built, and UtmZone must already hold the
                        // wanted zone; if the lookup returns null the previous
                        // ProjProjectionString is left in place.
                        string name = "WGS1984UTMZone" + utmZone + "N";
                        var projInfo = DotSpatial.Projections.KnownCoordinateSystems.Projected.UtmWgs1984.GetProjection(name);
                        if (projInfo != null)
                        {
                            ProjProjectionString = projInfo.ToProj4String();
                        }
                        break;
                    case 3: //system
                        // Code 3 maps to this fixed proj4 definition.
                        ProjProjectionString = @"+x_0=200180.598 +y_0=299913.01 +lat_0=39.6666666666667 +lon_0=-8.13190611111111 +proj=tmerc +a=6378388 +b=6356911.94612795 +no_defs";
                        break;
                    case 4: //lat long
                        ProjProjectionString = DotSpatial.Projections.KnownCoordinateSystems.Geographic.World.WGS1984.ToProj4String();
                        break;
                    case 5: //undefined
                        ProjProjectionString = null;
                        break;
                    default:
                        ProjProjectionString = null;
                        break;
                }
            }
        }

        /// <summary>
        /// Meaningful only for coord_tip 2; ReadGrid reads ZONE and Save writes it only in that
        /// case.
        /// </summary>
        private int utmZone;
        public int UtmZone
        {
            get
            {
                return this.utmZone;
            }

            set
            {
                utmZone = value;
            }
        }

        /// <summary>
        /// Save replaces empty comments with placeholder text on the instance itself.
        /// </summary>
        private string comment1, comment2;
        public string Comment1
        {
            get
            {
                return this.comment1;
            }

            set
            {
                comment1 = value;
            }
        }


        public string Comment2
        {
            get
            {
                return this.comment2;
            }

            set
            {
                comment2 = value;
            }
        }

        /// <summary>
        /// Creates one GridPoint per cell on first use, i from 0 to IUB - 1 and j from 0 to JUB -
        /// 1; for example IUB 3 and JUB 2 give 6 points. The list is kept as built and DistortGrid
        /// does not reset it.
        /// </summary>
        public IList<GridPoint> GridPoints
        {
            get
            {
                if (gridPoints == null)
                {
                    gridPoints = new List<GridPoint>();

                    for (int i = 0; i < this.IUB; i++)
                    {
                        for (int j = 0; j < this.JUB; j++)
                        {
                            this.gridPoints.Add(new GridPoint(this, i, j));
                        }
                    }
                }
                return this.gridPoints;
            }
        }

        /// <summary>
        /// Set by the path constructor; Save() writes back to this path.
        /// </summary>
        public string FileName { get; set; }

        public GisDataItemTypes GisDataItemType
        {
            get
            {
                return GisDataItemTypes.Grid;
            }
        }

        /// <summary>
        /// Changing the origin moves nothing until a build method runs again.
        /// </summary>
        public double OriginX
        {
            get
            {
                return originX;
            }

            set
            {
                originX = value;
            }
        }

        public double OriginY
        {
            get
            {
                return originY;
            }

            set
            {
                originY = value;
            }
        }

        /// <summary>
        /// Read-only outside the class; set by ReadGrid or the constant-grid factory and scaled by
        /// DistortGrid.
        /// </summary>
        private double dx, dy; // needed only for constant spacing grids

        public double Dx
        {
            get
            {
                return dx;
            }
        }

        public double Dy
        {
            get
            {
                return dy;
            }
        }

        private GridTypes gridType;
        public GridTypes GridType
        {
            get
            {
                return gridType;
            }

            set
            {
                gridType = value;
            }
        }

        /// <summary>
        /// Read from the array rather than the ilb field, so it is 0 for every array this class
        /// allocates and -1 while there are no connections.
        /// </summary>
        public int ILB
        {
            get
            {
                if (this.connectionX != null)
                {
                    return this.connectionX.GetLowerBound(0);
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Last corner index along i taken from the array, so it follows arrays assigned through
        /// ConnectionX; -1 with no connections. The cell count along i equals this value.
        /// </summary>
        public int IUB
        {
            get
            {
                if (this.connectionX != null)
                {
                    return this.connectionX.GetUpperBound(0);
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Array lower bound along j; 0 for arrays this class allocates, -1 with no connections.
        /// </summary>
        public int JLB
        {
            get
            {
                if (this.connectionX != null)
                {
                    return this.connectionX.GetLowerBound(1);
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Last corner index along j, read from the array; equals the number of cells along j, or
        /// -1 with no connections.
        /// </summary>
        public int JUB
        {
            get
            {
                if (this.connectionX != null)
                {
                    return this.connectionX.GetUpperBound(1);
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Gives ConnectionX in jagged form, converted on each read through
        /// ConvertMultiDimensionalToJagged; the 2D property itself is marked IgnoreDataMember.
        /// </summary>
        public double[][] ConnectionXJSON
        {
            get
            {
                return this.ConnectionX.ConvertMultiDimensionalToJagged<double>();
            }
        }

        /// <summary>
        /// The setter swaps in the array as given; it leaves iub, jub and every cached value
        /// untouched.
        /// </summary>
        [IgnoreDataMember]
        public double[,] ConnectionX
        {
            get { return this.connectionX; }
            set { this.connectionX = value; }
        }

        /// <summary>
        /// Jagged form of ConnectionY, converted on each read like ConnectionXJSON.
        /// </summary>
        public double[][] ConnectionYJSON
        {
            get
            {
                return this.ConnectionY.ConvertMultiDimensionalToJagged<double>();
            }
        }

        [IgnoreDataMember]
        public double[,] ConnectionY
        {
            get { return this.connectionY; }
            set { this.connectionY = value; }
        }

        /// <summary>
        /// Will be removed
        /// </summary>
        /// <returns>Grid geometry, generated from the boundaries given for the grid file</returns>
        [IgnoreDataMember]
        [Obsolete("Use Center and GetPolygon instead.")]
        public IMultiPolygon Geometry
        {
            // Built once from every cell polygon and cached until DistortGrid resets it;
            // GetPolygon runs twice for each defined cell.
            get
            {
                if (geometry == null)
                {
                    // The array has one slot per cell. A cell without a polygon leaves a null slot
                    // in it, and the null slots are left out of the multipolygon.
                    IPolygon[] plyArr = new IPolygon[IUB * JUB];
                    // The slot index advances for every cell, defined or not, so cell (i, j) sits
                    // in slot i * JUB + j; with JUB 4, cell (1, 2) lands in slot 6.
                    int index = 0;
                    for (int i = 0; i < IUB; i++)
                    {
                        for (int j = 0; j < JUB; j++)
                        {
                            if (this.GetPolygon(i, j) != null)
                            {
                                plyArr[index] = this.GetPolygon(i, j);
                            }

                            index++;
                        }
                    }

                    geometry = new NetTopologySuite.Geometries.MultiPolygon(plyArr.Where(p => p != null).ToArray());
                }

                return geometry;
            }
        }

        private IPolygon boundaryPolygon = null;

        [IgnoreDataMember]
        public IPolygon BoundaryPolygon
        {
            // Walks the border corners in one loop around the grid: along row 0 by increasing j,
            // down column jub by increasing i, back along row iub by decreasing j, then up column
            // 0 by decreasing i. NaN corners are skipped. For iub = jub = 1 the corners come out
            // as [0,0], [0,1], [1,1], [1,0], [0,0].
            get
            {
                if (boundaryPolygon == null)
                {
                    if (this.iub == 0)
                    {
                        this.iub = connectionX.GetUpperBound(0);
                        this.jub = connectionX.GetUpperBound(1);
                    }

                    if (this.iub == 0)
                    {
                        this.iub = connectionX.GetUpperBound(0);
                        this.jub = connectionX.GetUpperBound(1);
                    }

                    IList<Coordinate> coords = new List<Coordinate>();

                    for (int j = 0; j <= this.jub; j++)
                    {
                        if (!double.IsNaN(connectionX[0, j]))
                            coords.Add(new Coordinate(connectionX[0, j], connectionY[0, j]));
                    }

                    for (int i = 1; i <= this.iub; i++)
                    {
                        if (!double.IsNaN(connectionX[i, jub]))
                            coords.Add(new Coordinate(connectionX[i, jub], connectionY[i, jub]));
                    }

                    for (int j = jub - 1; j >= 0; j--)
                    {
                        if (!double.IsNaN(connectionX[iub, j]))
                            coords.Add(new Coordinate(connectionX[iub, j], connectionY[iub, j]));
                    }

                    for (int i = iub - 1; i >= 0; i--)
                    {
                        if (!double.IsNaN(connectionX[i, 0]))
                            coords.Add(new Coordinate(connectionX[i, 0], connectionY[i, 0]));
                    }

                    // The last loop ends on corner [0, 0], so the ring is usually closed already;
                    // the first point is appended only when a NaN corner was skipped at either
                    // end. With every border corner NaN the list is empty and First() throws.
                    if (coords.First().X != coords.Last().X || coords.First().Y != coords.Last().Y)
                    {
                        coords.Add(coords.First());
                    }

                    boundaryPolygon = NetTopologySuite.Geometries.GeometryFactory.Default.CreatePolygon(coords.ToArray());
                }

                return boundaryPolygon;

            }
        }

        /// <summary>
        /// Mean of the cell's four corners; for corner X values 0, 10, 10, 0 the centre X is 5.
        /// Valid for i up to IUB - 1 and j up to JUB - 1, and a NaN corner makes the centre NaN.
        /// </summary>
        public Coordinate GetCenter(int i, int j)
        {
            return new Coordinate((connectionX[i, j] + connectionX[i + 1, j] + connectionX[i + 1, j + 1] + connectionX[i, j + 1]) / 4, (connectionY[i, j] + connectionY[i + 1, j] + connectionY[i + 1, j + 1] + connectionY[i, j + 1]) / 4);
        }


        /// <summary>
        /// Plain storage; nothing in this class reads or writes it.
        /// </summary>
        [IgnoreDataMember]
        public bool[,] DefinedCells { get; set; }

        private double? minSpacing = null;
        [IgnoreDataMember]
        public double MinGridSpacing
        {
            // Smallest gap between neighbouring cell centres, using only the X difference between
            // j neighbours and only the Y difference between i neighbours, so in a rotated grid
            // these are projected gaps. Centre X values 5, 15 and 30 give gaps 10 and 15, so 10.
            // With a single cell in each direction no pair exists and Double.MaxValue is returned;
            // NaN gaps never win the comparison.
            get
            {
                if (!this.minSpacing.HasValue)
                {
                    this.minSpacing = Double.MaxValue;
                    // X gaps along j, for every row of cells.
                    for (int i = 0; i < this.IUB; i++)
                    {
                        for (int j = 0; j < this.JUB - 1; j++)
                        {
                            if (Math.Abs(this.GetCenter(i, j + 1).X - this.GetCenter(i, j).X) < this.minSpacing)
                            {
                                this.minSpacing = Math.Abs(this.GetCenter(i, j + 1).X - this.GetCenter(i, j).X);
                            }
                        }
                    }

                    // Y gaps along i, for every column of cells.
                    for (int i = 0; i < this.IUB - 1; i++)
                    {
                        for (int j = 0; j < this.JUB; j++)
                        {
                            if (Math.Abs(this.GetCenter(i + 1, j).Y - this.GetCenter(i, j).Y) < this.minSpacing)
                            {
                                this.minSpacing = Math.Abs(this.GetCenter(i + 1, j).Y - this.GetCenter(i, j).Y);
                            }
                        }
                    }
                }

                return this.minSpacing.Value;
            }
        }

        private double? minSpacingX = null;
        [IgnoreDataMember]
        public double MinGridSpacingX
        {
            // Only the X gaps between j neighbours; Double.MaxValue when the grid has one cell
            // column.
            get
            {
                if (!this.minSpacingX.HasValue)
                {
                    this.minSpacingX = Double.MaxValue;
                    for (int i = 0; i < this.IUB; i++)
                    {
                        for (int j = 0; j < this.JUB - 1; j++)
                        {
                            if (Math.Abs(this.GetCenter(i, j + 1).X - this.GetCenter(i, j).X) < this.minSpacingX)
                            {
                                this.minSpacingX = Math.Abs(this.GetCenter(i, j + 1).X - this.GetCenter(i, j).X);
                            }
                        }
                    }
                }

                return this.minSpacingX.Value;
            }
        }

        private double? minSpacingY = null;
        [IgnoreDataMember]
        public double MinGridSpacingY
        {
            // Only the Y gaps between i neighbours; Double.MaxValue when the grid has one cell
            // row.
            get
            {
                if (!this.minSpacingY.HasValue)
                {
                    this.minSpacingY = Double.MaxValue;
                    for (int i = 0; i < this.IUB - 1; i++)
                    {
                        for (int j = 0; j < this.JUB; j++)
                        {
                            if (Math.Abs(this.GetCenter(i + 1, j).Y - this.GetCenter(i, j).Y) < this.minSpacingY)
                            {
                                this.minSpacingY = Math.Abs(this.GetCenter(i + 1, j).Y - this.GetCenter(i, j).Y);
                            }
                        }
                    }
                }

                return this.minSpacingY.Value;
            }
        }

        private double? maxSpacing = null;
        [IgnoreDataMember]
        public double MaxGridSpacing
        {
            // Largest centre gap, with the same X-along-j and Y-along-i split as MinGridSpacing;
            // Double.MinValue when no neighbouring pair exists.
            get
            {
                if (!this.maxSpacing.HasValue)
                {
                    this.maxSpacing = Double.MinValue;
                    for (int i = 0; i < this.IUB; i++)
                    {
                        for (int j = 0; j < this.JUB - 1; j++)
                        {
                            if (Math.Abs(this.GetCenter(i, j + 1).X - this.GetCenter(i, j).X) > this.maxSpacing)
                            {
                                this.maxSpacing = Math.Abs(this.GetCenter(i, j + 1).X - this.GetCenter(i, j).X);
                            }
                        }
                    }

                    for (int i = 0; i < this.IUB - 1; i++)
                    {
                        for (int j = 0; j < this.JUB; j++)
                        {
                            if (Math.Abs(this.GetCenter(i + 1, j).Y - this.GetCenter(i, j).Y) > this.maxSpacing)
                            {
                                this.maxSpacing = Math.Abs(this.GetCenter(i + 1, j).Y - this.GetCenter(i, j).Y);
                            }
                        }
                    }
                }

                return this.maxSpacing.Value;
            }
        }

        private double? maxSpacingX = null;
        [IgnoreDataMember]
        public double MaxGridSpacingX
        {
            // Largest X gap along j; Double.MinValue with one cell column.
            get
            {
                if (!this.maxSpacingX.HasValue)
                {
                    this.maxSpacingX = Double.MinValue;
                    for (int i = 0; i < this.IUB; i++)
                    {
                        for (int j = 0; j < this.JUB - 1; j++)
                        {
                            if (Math.Abs(this.GetCenter(i, j + 1).X - this.GetCenter(i, j).X) > this.maxSpacingX)
                            {
                                this.maxSpacingX = Math.Abs(this.GetCenter(i, j + 1).X - this.GetCenter(i, j).X);
                            }
                        }
                    }
                }

                return this.maxSpacingX.Value;
            }
        }

        private double? maxSpacingY = null;
        [IgnoreDataMember]
        public double MaxGridSpacingY
        {
            // Largest Y gap along i; Double.MinValue with one cell row.
            get
            {
                if (!this.maxSpacingY.HasValue)
                {
                    this.maxSpacingY = Double.MinValue;
                    for (int i = 0; i < this.IUB - 1; i++)
                    {
                        for (int j = 0; j < this.JUB; j++)
                        {
                            if (Math.Abs(this.GetCenter(i + 1, j).Y - this.GetCenter(i, j).Y) > this.maxSpacingY)
                            {
                                this.maxSpacingY = Math.Abs(this.GetCenter(i + 1, j).Y - this.GetCenter(i, j).Y);
                            }
                        }
                    }
                }

                return this.maxSpacingY.Value;
            }
        }
        private double? averageSpacingX = null;
        [IgnoreDataMember]
        public double AverageGridSpacingX
        {
            // Mean X gap along j, recomputed as a running mean after each pair; count starts at 1
            // because it is the number of pairs added so far. Gaps 10 then 20 give 10, then 15.
            // With no pairs the starting Double.MaxValue is returned, and one NaN gap makes the
            // mean NaN.
            get
            {
                if (!this.averageSpacingX.HasValue)
                {
                    this.averageSpacingX = Double.MaxValue;
                    int count = 1;
                    double sumSpacing = 0;
                    for (int i = 0; i < this.IUB; i++)
                    {
                        for (int j = 0; j < this.JUB - 1; j++)
                        {
                            sumSpacing += Math.Abs(this.GetCenter(i, j + 1).X - this.GetCenter(i, j).X);
                            this.averageSpacingX = Convert.ToDouble(sumSpacing / count);
                            count++;
                        }
                    }
                }

                return this.averageSpacingX.Value;
            }
        }

        private double? averageSpacingY = null;
        [IgnoreDataMember]
        public double AverageGridSpacingY
        {
            // Mean Y gap along i, computed the same running way; Double.MaxValue with one cell
            // row.
            get
            {
                if (!this.averageSpacingY.HasValue)
                {
                    this.averageSpacingY = Double.MaxValue;
                    int count = 1;
                    double sumSpacing = 0;
                    for (int i = 0; i < this.IUB - 1; i++)
                    {
                        for (int j = 0; j < this.JUB; j++)
                        {
                            sumSpacing += Math.Abs(this.GetCenter(i + 1, j).Y - this.GetCenter(i, j).Y);
                            this.averageSpacingY = Convert.ToDouble(sumSpacing / count);
                            count++;
                        }
                    }
                }

                return this.averageSpacingY.Value;
            }
        }

        /// <summary>
        /// True for codes 1 and 4, the two codes the Coord_tip setter maps to geographic WGS 84; it
        /// reads the field, so a supplied proj4 string does not affect the answer.
        /// </summary>
        public bool GeographicCoordinates
        {
            get
            {
                if (coord_tip == 1 || coord_tip == 4)
                {
                    return true;
                }
                else
                { return false; }
            }
        }

        /// <summary>
        /// Plain storage; not used by this class.
        /// </summary>
        [IgnoreDataMember]
        public DateTime? Instant { get; set; }

        #endregion

        #region Constructors
        /// <summary>
        /// Leaves the connections null, so IUB and JUB report -1 until a build method or factory
        /// fills the fields.
        /// </summary>
        public Grid()
        {
        }

        /// <summary>
        /// Any failure while opening or parsing, such as a missing key, a short bounds list or an
        /// unreadable number, is rethrown as InvalidDataException with the original as inner
        /// exception; IsGridFile relies on this.
        /// </summary>
        public Grid(string GridFile)
        : this()
        {
            FileName = GridFile;
            try
            {
                EnterData GF = new EnterData(GridFile, FileAccess.Read, true);

                ReadGrid(GF);

            }
            catch (Exception ex)
            {
                throw new InvalidDataException(string.Format("The specified file {0} is not a valid grid file", GridFile), ex);
            }
        }

        /// <summary>
        /// Unlike the path constructor, exceptions from ReadGrid propagate unchanged, and FileName
        /// stays unset.
        /// </summary>
        public Grid(EnterData EnterData)
        : this()
        {
            try
            {
                ReadGrid(EnterData);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        //
        // Read grid from a string
        //
        public void ReadGridFromString(string GF)
        {
            // Parses into this existing instance, overwriting its connections and header fields;
            // FileName is not changed.
            MemoryStream stream = new MemoryStream(System.Text.Encoding.Default.GetBytes(GF));
            ReadGrid(new EnterData(new StreamReader(stream)));
            stream.Dispose();
        }
        // End of ReadGridFromString

        //
        // Read data from the file
        //
        private void ReadGrid(EnterData GF)
        {
            // Keys are read in a fixed order: the header first, then bounds and origin, then the
            // connections, because the arrays must be allocated from the bounds before a builder
            // fills them.
            GF.GetData("COMENT1", ref this.comment1);
            GF.GetData("COMENT2", ref this.comment2);

            GF.GetData("LATITUDE", ref latitude);

            GF.GetData("LONGITUDE", ref longitude);

            var projString = string.Empty;

            //optional proj4 projection string
            GF.GetData("PROJ4_STRING", ref projString);
            // A supplied proj4 string is kept as read; an empty one is replaced below by the
            // projection for COORD_TIP.
            ProjProjectionString = projString;

            // The local shadows the field so the value can be stored without running the Coord_tip
            // setter.
            int coord_tip = 0;
            GF.GetData("COORD_TIP", ref coord_tip);

            if (coord_tip == 2)
            {
                // ZONE is read before the setter runs below, so the UTM name is built from this
                // file's zone.
                GF.GetData("ZONE", ref this.utmZone);
            }




            // Stored first without the setter, so a PROJ4_STRING from the file survives; the
            // setter runs only when no string was given.
            this.coord_tip = coord_tip;

            if (string.IsNullOrEmpty(projString))
            {
                this.Coord_tip = coord_tip;
            }


            IList<int> bounds = new List<int>();


            GF.GetData("ILB_IUB", ref bounds);
            // The list must hold two values or indexing throws; only the upper value sizes the
            // arrays. ILB_IUB "1 10" gives iub 10, an 11-row corner array and 10 cell rows.
            this.ilb = bounds[0];
            this.iub = bounds[1];

            IList<int> jbounds = new List<int>();
            GF.GetData("JLB_JUB", ref jbounds);
            this.jlb = jbounds[0];
            this.jub = jbounds[1];

            IList<double> Origin = new List<double>();
            GF.GetData("ORIGIN", ref Origin);
            this.originX = Origin[0];
            this.originY = Origin[1];


            //Grid angle
            GF.GetData("GRID_ANGLE", ref gridAngle);
            //
            // Read Grid conections
            //
            this.connectionX = new double[this.iub + 1, this.jub + 1];
            this.connectionY = new double[this.iub + 1, this.jub + 1];

            // Both flags must be true for the constant branch; one flag alone falls through to the
            // vector or corner blocks.
            bool constantX = false;
            bool constantY = false;
            GF.GetData("CONSTANT_SPACING_X", ref constantX);
            GF.GetData("CONSTANT_SPACING_Y", ref constantY);

            if (constantX && constantY)
            {
                GF.GetData("DX", ref this.dx);
                GF.GetData("DY", ref this.dy);

                BuildConstantGrid();
                gridType = GridTypes.ConstantSpacing;
            }
            else
            {
                bool vectorConnectionsX = false;
                bool vectorConnectionsY = false;

                // The result of each block search picks the branch; the buffer is rewound before
                // the second search, and again inside the builders, so each search does not depend
                // on where the last one stopped.
                vectorConnectionsX = GF.ExtractBlock("<BeginXX>", "<EndXX>");
                GF.RewindBuffer();
                vectorConnectionsY = GF.ExtractBlock("<BeginYY>", "<EndYY>");

                // Vector input is used only when both XX and YY blocks are present; otherwise the
                // corner block is read.
                if (vectorConnectionsX && vectorConnectionsY)
                {
                    //Build grid from vector connections
                    BuildGridFromVectors(GF);
                    gridType = GridTypes.FromVector;
                }
                else
                {
                    //Build grid from corner connections
                    BuildGridFromCorner(GF);
                    gridType = GridTypes.Generic;
                }
            }
        }
        // End of ReadGrid

        public void BuildConstantGrid()
        {
            //Check Angle
            if (this.gridAngle == 0)
            {
                // Each parallel iteration writes only its own row i, so rows never overlap.
                Parallel.For(0, this.iub + 1, i =>
                {
                    for (int j = 0; j <= this.jub; j++)
                    {
                        connectionX[i, j] = originX + this.dx * j;
                        connectionY[i, j] = originY + this.dy * i;
                    }
                });
            }
            else
            {
                // a12 equals -sin(angle) and a22 equals cos(angle), so this is a counterclockwise
                // rotation of (j * dx, i * dy) about the origin. At 90 degrees with dx 10, corner
                // [0, 1] lands at origin + (0, 10).
                double angleRad = gridAngle * Math.PI / 180;
                double a11 = Math.Cos(angleRad);
                double a12 = -Math.Cos(Math.PI / 2 - angleRad);
                double a21 = Math.Sin(angleRad);
                double a22 = Math.Sin(Math.PI / 2 - angleRad);

                Parallel.For(0, this.iub + 1, i =>
                {
                    for (int j = 0; j <= this.jub; j++)
                    {
                        connectionX[i, j] = originX + (a11 * this.dx * j + a12 * this.dy * i);
                        connectionY[i, j] = originY + (a21 * this.dx * j + a22 * this.dy * i);
                    }
                });
            }
        }

        //
        // Build grid from vectors
        //
        private void BuildGridFromVectors(EnterData GF)
        {
            // Reads the XX block as one number per line into VectorX, then the YY block into
            // VectorY, and builds the corners from them. A block with more lines than its vector
            // holds throws IndexOutOfRange; fewer lines leave the remaining offsets at 0.
            GF.RewindBuffer();
            GF.ExtractBlock("<BeginXX>", "<EndXX>");
            EnterDataBlock RL = GF.GetReadingLimits();

            NumberFormatInfo numberFormat = new NumberFormatInfo();
            numberFormat.NumberDecimalSeparator = ".";

            VectorX = new double[this.jub + 1];
            int index = 0;
            for (int Line = RL.StartLine; Line <= RL.EndLine; Line++)
            {
                VectorX[index] = EnterData.ConvertToDouble(GF.GetFullLine(Line));
                index++;
            }

            GF.RewindBuffer();
            GF.ExtractBlock("<BeginYY>", "<EndYY>");
            RL = GF.GetReadingLimits();
            VectorY = new double[this.iub + 1];
            index = 0;
            for (int Line = RL.StartLine; Line <= RL.EndLine; Line++)
            {
                VectorY[index] = EnterData.ConvertToDouble(GF.GetFullLine(Line));
                index++;
            }

            BuildVariableGrid();
        }

        /// <summary>
        /// Corner [i, j] is origin + (VectorX[j], VectorY[i]), rotated by gridAngle when it is not
        /// exactly 0. VectorX {0, 10, 25}, VectorY {0, 5} and origin (100, 200) put corner [1, 2]
        /// at (125, 205).
        /// </summary>
        private void BuildVariableGrid()
        {
            //Check angle
            if (this.gridAngle == 0)
            {
                for (int i = 0; i <= this.iub; i++)
                {
                    for (int j = 0; j <= this.jub; j++)
                    {
                        connectionX[i, j] = originX + VectorX[j];
                        connectionY[i, j] = originY + VectorY[i];
                    }
                }
            }
            else
            {
                double angleRad = gridAngle * Math.PI / 180;

                for (int i = 0; i <= this.iub; i++)
                {
                    for (int j = 0; j <= this.jub; j++)
                    {
                        double x = VectorX[j];
                        double y = VectorY[i];

                        // Same counterclockwise rotation about the origin as the constant grid,
                        // applied to the vector offsets.
                        connectionX[i, j] = originX + (x * Math.Cos(angleRad) - y * Math.Sin(angleRad));
                        connectionY[i, j] = originY + (x * Math.Sin(angleRad) + y * Math.Cos(angleRad));
                    }
                }
            }
        }

        //
        // Buil grid from corner points
        //
        private void BuildGridFromCorner(EnterData GF)
        {
            // The block holds one "x y" line per corner in i-major order: every j of row 0, then
            // row 1, and so on, (iub + 1) * (jub + 1) lines in all. With jub 2, the fourth line is
            // corner [1, 0]. The closing tag is the literal text <\CornersXY>, matching what Save
            // writes.
            GF.RewindBuffer();
            GF.ExtractBlock("<CornersXY>", "<\\CornersXY>");

            EnterDataBlock RL = GF.GetReadingLimits();

            NumberFormatInfo numberFormat = new NumberFormatInfo();
            numberFormat.NumberDecimalSeparator = ".";

            int line = RL.StartLine;
            char[] separators = { ' ' };
            for (int Ii = 0; Ii <= this.iub; Ii++)
            {
                for (int Ji = 0; Ji <= this.jub; Ji++)
                {
                    string[] val = GF.GetFullLine(line).Split(separators, StringSplitOptions.RemoveEmptyEntries);

                    connectionX[Ii, Ji] = EnterData.ConvertToDouble(val[0]);
                    connectionY[Ii, Ji] = EnterData.ConvertToDouble(val[1]);
                    line++;
                }
            }

            // Turns the file's missing-value fill into NaN so GetPolygon and BoundaryPolygon can
            // skip those corners.
            SetConnectionFromValuesToNaN();
        }

        /// <summary>
        /// Any value at or below -9.9e14 becomes NaN, so the -9.9e15 fill and anything down from
        /// -9.9e14 count as missing. X and Y are tested separately, and a NaN already present stays
        /// NaN because the comparison is false.
        /// </summary>
        public void SetConnectionFromValuesToNaN()
        {
            //set connection Nan values
            Parallel.For(0, this.IUB + 1, i =>
            {
                for (int j = 0; j <= this.JUB; j++)
                {
                    connectionX[i, j] = connectionX[i, j] > -9.9e14 ? connectionX[i, j] : Double.NaN;
                    connectionY[i, j] = connectionY[i, j] > -9.9e14 ? connectionY[i, j] : Double.NaN;
                }
            });
        }

        /// <summary>
        /// Round trip: -9.9e15 becomes NaN and comes back as -9.9e15; a value such as -9.95e14 also
        /// becomes NaN and returns as -9.9e15.
        /// </summary>
        public void SetConnectionFromNaNToValues()
        {
            //set connection values: NaN corners go back to the -9.9e15 that grid files hold
            Parallel.For(0, this.IUB + 1, i =>
            {
                for (int j = 0; j <= this.JUB; j++)
                {
                    connectionX[i, j] = Double.IsNaN(connectionX[i, j]) ? -9.9e15 : connectionX[i, j];
                    connectionY[i, j] = Double.IsNaN(connectionY[i, j]) ? -9.9e15 : connectionY[i, j];
                }
            });
        }

        /// <summary>
        /// Method to get the cell polygon based on the grid index
        /// </summary>
        /// <param name="i">Index i</param>
        /// <param name="j">Index j</param>
        /// <returns>The correspondent Polygon for the index i, j. If the index is not defined it will return null</returns>

        public IPolygon GetPolygon(int i, int j)
        {
            // Ring order is [i, j], [i + 1, j], [i + 1, j + 1], [i, j + 1], closed on the first
            // corner; for an unrotated grid with positive spacing that runs clockwise. i must stay
            // below IUB and j below JUB or the array index throws.
            Coordinate[] cArr = new Coordinate[5];
            cArr[0] = new Coordinate(this.connectionX[i, j], this.connectionY[i, j]);
            cArr[1] = new Coordinate(this.connectionX[i + 1, j], this.connectionY[i + 1, j]);
            cArr[2] = new Coordinate(this.connectionX[i + 1, j + 1], this.connectionY[i + 1, j + 1]);
            cArr[3] = new Coordinate(this.connectionX[i, j + 1], this.connectionY[i, j + 1]);
            cArr[4] = new Coordinate(this.connectionX[i, j], this.connectionY[i, j]);

            if (cArr.Any(x => double.IsNaN(x.X) || double.IsNaN(x.Y)))
            {
                return null;
            }
            ILinearRing ring = this.geoFactory.CreateLinearRing(cArr);
            return this.geoFactory.CreatePolygon(ring, null);
        }

        /// <summary>
        /// Method to get the cell polygon based on the grid index
        /// </summary>
        /// <param name="i1">Index i min</param>
        /// <param name="j1">Index j min</param>
        /// <param name="i2">Index i max</param>
        /// <param name="j2">Index j max</param>
        /// <returns>The correspondent Polygon for the index i, j. If the index is not defined it will return null</returns>
        ///   
        public IPolygon GetPolygon(int i1, int j1, int i2, int j2)
        {
            // i2 and j2 are corner indices, so (0, 0, 2, 3) covers 2 by 3 cells. Only the four
            // outer corners are used, so the edges are straight lines that ignore intermediate
            // corners, and NaN is checked only at those four.
            Coordinate[] cArr = new Coordinate[5];
            cArr[0] = new Coordinate(this.connectionX[i1, j1], this.connectionY[i1, j1]);
            cArr[1] = new Coordinate(this.connectionX[i2, j1], this.connectionY[i2, j1]);
            cArr[2] = new Coordinate(this.connectionX[i2, j2], this.connectionY[i2, j2]);
            cArr[3] = new Coordinate(this.connectionX[i1, j2], this.connectionY[i1, j2]);
            cArr[4] = new Coordinate(this.connectionX[i1, j1], this.connectionY[i1, j1]);

            if (cArr.Any(x => double.IsNaN(x.X) || double.IsNaN(x.Y)))
            {
                return null;
            }
            ILinearRing ring = this.geoFactory.CreateLinearRing(cArr);
            return this.geoFactory.CreatePolygon(ring, null);
        }

        /// <summary>
        /// Method to get the center point of a cell based on the grid index
        /// </summary>
        /// <param name="i">Index i</param>
        /// <param name="j">Index j</param>
        /// <returns>The correspondent Point for the grid index i,j</returns>
        public IPoint CenterPoint(int i, int j)
        {
            // Point at the mean of the cell's four corners, as GetCenter computes it.
            return new NetTopologySuite.Geometries.Point(new NetTopologySuite.Geometries.CoordinateZ(GetCenter(i, j)));
        }

        /// <summary>
        /// Last cell a lookup found; every GetGridPoint call starts its search here and leaves it
        /// on the cell it reached, so lookups of nearby points take few steps. It is instance state
        /// shared by all callers of this grid.
        /// </summary>
        private int auxI = 0, auxJ = 0;

        /// <summary>
        /// Method to get the correspondent grid point address based on a geometry point
        /// </summary>
        /// <param name="p">Geometry point to be placed in the grid</param>
        /// <returns>GridPoint if the point is inside the grid limits. Null is the point is outside</returns>
        public GridPoint GetGridPoint(IPoint p)
        {
            // Delegates to the coordinate overload with the point's coordinate.
            return GetGridPoint(p.Coordinate);
        }

        /// <summary>
        /// Method to get the correspondent grid point address based on a geometry point
        /// </summary>
        /// <param name="p">Geometry point to be placed in the grid</param>
        /// <returns>GridPoint if the point is inside the grid limits. Null is the point is outside</returns>
        public GridPoint GetGridPoint(Coordinate p)
        {
            // For unrotated grids that are not Generic, the search walks one cell at a time from
            // the last cell found. Rotated or Generic grids, or a walk that runs out of steps, go
            // on to the nearest-centre search below.
            if (Math.Abs(this.GridAngle) < 0.00001 && GridType != GridTypes.Generic)
            {
                int contagem = 0;
                while (true)
                {
                    if (GetPolygon(auxI, auxJ) != null && GetPolygon(auxI, auxJ).Intersects(new NetTopologySuite.Geometries.Point(p)))
                    {
                        return new GridPoint(this, auxI, auxJ);
                    }
                    else
                    {
                        int oldAuxI = auxI;
                        int oldAuxJ = auxJ;
                        bool found = false;

                        //look along x axis first
                        if (auxJ > 0 && p.X <= (connectionX[auxI, auxJ] + connectionX[auxI + 1, auxJ]) / 2.0d)
                        {
                            auxJ--;
                            found = true;
                        }
                        else if (auxJ < this.JUB - 1 && p.X > (connectionX[auxI, auxJ + 1] + connectionX[auxI + 1, auxJ + 1]) / 2.0d)
                        {
                            auxJ++;
                            found = true;
                        }

                        if (!found)
                        {
                            // Only when j cannot move is i stepped, comparing p.Y with the
                            // midpoints of the cell's lower and upper edges.
                            if (auxI > 0 && p.Y <= (connectionY[auxI, auxJ] + connectionY[auxI, auxJ + 1]) / 2.0d)
                            {
                                auxI--;
                            }
                            else if (auxI < this.IUB - 1 && p.Y > (connectionY[auxI + 1, auxJ] + connectionY[auxI + 1, auxJ + 1]) / 2.0d)
                            {
                                auxI++;
                            }
                        }

                        contagem++;
                        // The bound IUB + JUB exceeds the (IUB - 1) + (JUB - 1) steps between
                        // opposite corner cells; once passed, the nearest-centre search takes
                        // over.
                        if (contagem > this.JUB + this.IUB)
                        {
                            break;
                        }

                        // No step means the point lies past the grid's outer edge in the needed
                        // direction, or the current cell's edge midpoints are NaN; either way null
                        // is returned.
                        if (oldAuxI == auxI && oldAuxJ == auxJ)
                        {
                            return null;
                        }

                    }
                }
            }

            //it will compute the closest centre
            double d = Double.MaxValue;

            // Each pass looks at the 3 by 3 block of cells around the current one, itself
            // included, and moves to the centre closest to p. d keeps the best distance across
            // passes, so the walk stops as soon as no neighbour beats it.
            while (true)
            {
                if (GetPolygon(auxI, auxJ) != null && GetPolygon(auxI, auxJ).Intersects(new NetTopologySuite.Geometries.Point(p)))
                {
                    return new GridPoint(this, auxI, auxJ);
                }
                else
                {
                    int I = auxI, J = auxJ;
                    for (int iii = -1; iii <= 1; iii++)
                    {
                        for (int jjj = -1; jjj <= 1; jjj++)
                        {
                            if (auxI + iii >= 0 && auxI + iii < IUB && auxJ + jjj >= 0 && auxJ + jjj < JUB)
                            {
                                double dist = p.Distance(GetCenter(auxI + iii, auxJ + jjj));
                                if (dist < d)
                                {
                                    d = dist;
                                    I = auxI + iii;
                                    J = auxJ + jjj;
                                }
                            }
                        }
                    }

                    if (I == auxI && J == auxJ)
                    {
                        IPolygon polygon = GetPolygon(auxI, auxJ);
                        // Accepts the current cell when p lies within sqrt(area) * 1e-5 of its
                        // polygon, a tolerance that scales with cell size; a cell of area 100
                        // allows 1e-4. Otherwise every cell is scanned.
                        if (polygon != null && polygon.Distance(new NetTopologySuite.Geometries.Point(p)) < Math.Sqrt(polygon.Area) * 0.00001)
                            return new GridPoint(this, auxI, auxJ);
                        else
                        {
                            return GetGridPointGoingToAllGrid(p);
                        }
                    }
                    else
                    { auxI = I; auxJ = J; }
                }

                //goes through the matrix around the last point to find the closest center
            }

        }

        /// <summary>
        /// Rows are scanned in parallel, and break ends only the current row's loop. The -99
        /// starting values survive when no cell lies within the relative tolerance, giving null.
        /// </summary>
        private GridPoint GetGridPointGoingToAllGrid(Coordinate p)
        {
            int ii = -99, jj = -99;
            Parallel.For(0, this.iub, i =>
            {
                for (int j = 0; j < this.jub; j++)
                {
                    IPolygon pol = GetPolygon(i, j);
                    if (pol != null && pol.Distance(new NetTopologySuite.Geometries.Point(p)) < Math.Sqrt(pol.Area) * 0.00001)
                    {
                        ii = i; jj = j;
                        break;
                    }
                }
            });

            if (ii < 0 || jj < 0)
                return null;
            else
                return new GridPoint(this, ii, jj);
        }

        /// <summary>
        /// Returns corner index ranges, clamped to 0..JUB and 0..IUB, that cover the envelope,
        /// testing only the first and last corner row for j and the first and last corner column
        /// for i. Column X values 0, 10, 20, 30, 40 and an envelope from 15 to 25 give minJ 1 and
        /// maxJ 3, corners spanning 10 to 30.
        /// </summary>
        public void GetSubGridIndex(Envelope env, out int minI, out int maxI, out int minJ, out int maxJ)
        {
            //MinJ
            minJ = 0;
            while (minJ <= this.JUB && ConnectionX[0, minJ] < env.MinX && ConnectionX[IUB, minJ] < env.MinX)
            {
                minJ++;
            }
            // Stepping back one keeps the column that straddles env.MinX; when the whole grid lies
            // left of the envelope, minJ stops at JUB + 1 and ends as JUB.
            minJ = Math.Max(0, minJ - 1);

            //MaxJ
            maxJ = this.JUB;
            while (maxJ >= 0 && ConnectionX[0, maxJ] > env.MaxX && ConnectionX[IUB, maxJ] > env.MaxX)
            {
                maxJ--;
            }
            // Stepping forward one keeps the column that straddles env.MaxX.
            maxJ = Math.Min(this.JUB, maxJ + 1);

            //MinI
            minI = 0;
            while (minI <= this.IUB && ConnectionY[minI, 0] < env.MinY && ConnectionY[minI, JUB] < env.MinY)
            {
                minI++;
            }
            minI = Math.Max(0, minI - 1);

            //MaxI
            maxI = this.IUB;
            while (maxI >= 0 && ConnectionY[maxI, 0] > env.MaxY && ConnectionY[maxI, JUB] > env.MaxY)
            {
                maxI--;
            }
            maxI = Math.Min(this.IUB, maxI + 1);
        }

        /// <summary>
        /// Scales the grid by separate X and Y factors. ConstantSpacing and FromVector scale
        /// spacing or offsets and rebuild, so the origin stays fixed. Generic scales absolute
        /// coordinates about (0, 0): with factors 2 and 3, corner (100, 50) moves to (200, 150).
        /// NaN corners stay NaN, and the GridPoints list is not reset.
        /// </summary>
        public void DistortGrid(double xFactor, double yFactor)
        {
            switch (gridType)
            {
                case GridTypes.ConstantSpacing:
                    dx *= xFactor;
                    dy *= yFactor;
                    BuildConstantGrid();
                    break;

                case GridTypes.FromVector:
                    for (int i = 0; i < JUB + 1; i++)
                    {
                        VectorX[i] *= xFactor;
                    }
                    for (int i = 0; i < IUB + 1; i++)
                    {
                        VectorY[i] *= yFactor;
                    }
                    BuildVariableGrid();
                    break;

                case GridTypes.Generic:
                    for (int i = 0; i <= iub; i++)
                    {
                        for (int j = 0; j <= jub; j++)
                        {
                            connectionX[i, j] *= xFactor;
                            connectionY[i, j] *= yFactor;
                        }
                    }
                    break;
            }

            // Cached geometry, envelope, boundary and spacings are cleared so they are rebuilt
            // from the scaled connections.
            geometry = null;
            this.envelope = null;
            this.boundaryPolygon = null;
            this.minSpacing = this.minSpacingX = this.minSpacingY = this.maxSpacing = this.maxSpacingX = this.maxSpacingY = this.averageSpacingX = this.averageSpacingY = null;
        }

        /// <summary>
        /// Writes to FileName in the same key layout ReadGrid expects.
        /// </summary>
        public void Save()
        {
            EnterData ed = new EnterData(FileName, System.IO.FileAccess.Write, true);
            Save(ed);

            ed.Save(true);
        }

        /// <summary>
        /// Builds the text by saving to a temporary file, reading it back and deleting it, so the
        /// output matches Save exactly.
        /// </summary>
        public string SerializeToString()
        {
            string tempFile = System.IO.Path.GetTempFileName();

            EnterData ed = new EnterData(tempFile, System.IO.FileAccess.Write, true);
            Save(ed);

            ed.Save(true);

            string result = System.IO.File.ReadAllText(tempFile);

            System.IO.File.Delete(tempFile);

            return result;

        }

        /// <summary>
        /// Writes keys in the order ReadGrid reads them. PROJ4_STRING is written only when a string
        /// is set, so a grid without one reloads its projection from COORD_TIP.
        /// </summary>
        public void Save(EnterData NewFile)
        {
            if (!string.IsNullOrEmpty(this.ProjProjectionString))
                NewFile.WriteLine("PROJ4_STRING", ProjProjectionString);

            var projectedEnvelope = this.Envelope;

            // Empty comments are replaced on the instance, so later reads of Comment1 and Comment2
            // return the placeholders.
            if (string.IsNullOrEmpty(this.comment1))
            {
                this.comment1 = "Comment 1";
            }

            if (string.IsNullOrEmpty(this.comment2))
            {
                this.comment2 = "Comment 2";
            }

            NewFile.WriteLine("COMENT1", this.comment1);
            NewFile.WriteLine("COMENT2", this.comment2);
            NewFile.WriteLine("LATITUDE", this.latitude);
            NewFile.WriteLine("LONGITUDE", this.longitude);
            NewFile.WriteLine("COORD_TIP", this.coord_tip);
            if (this.coord_tip == 2)
            {
                NewFile.WriteLine("ZONE", this.utmZone);
            }


            // The lower bound is written as 1 and the upper as the array's last index; ReadGrid
            // sizes arrays from the upper value alone, so an upper bound of 10 is written "1 10"
            // and read back as iub 10.
            NewFile.WriteLine("ILB_IUB", 1.ToString() + " " + this.connectionX.GetUpperBound(0));
            NewFile.WriteLine("JLB_JUB", 1.ToString() + " " + this.connectionX.GetUpperBound(1));
            // Invariant culture keeps '.' as the decimal separator on every machine.
            NewFile.WriteLine("ORIGIN", this.originX.ToString(CultureInfo.InvariantCulture) + " " + this.originY.ToString(CultureInfo.InvariantCulture));
            //Grid angle
            NewFile.WriteLine("GRID_ANGLE", this.gridAngle);

            // Each case matches one ReadGrid branch: the two constant flags with DX and DY, the XX
            // and YY blocks with one offset per line, or the corner block in i-major order.
            switch (gridType)
            {
                case GridTypes.ConstantSpacing:
                    NewFile.WriteLine("CONSTANT_SPACING_X", true);
                    NewFile.WriteLine("CONSTANT_SPACING_Y", true);
                    NewFile.WriteLine("DX", dx);
                    NewFile.WriteLine("DY", dy);
                    break;
                case GridTypes.FromVector:
                    NewFile.WriteLine("<BeginXX>");
                    for (int j = 0; j < this.JUB + 1; j++)
                    {
                        NewFile.WriteLine(VectorX[j].ToString(CultureInfo.InvariantCulture));
                    }
                    NewFile.WriteLine("<EndXX>");
                    NewFile.WriteLine("<BeginYY>");
                    for (int i = 0; i < this.IUB + 1; i++)
                    {
                        NewFile.WriteLine(VectorY[i].ToString(CultureInfo.InvariantCulture));
                    }
                    NewFile.WriteLine("<EndYY>");

                    break;
                case GridTypes.Generic:
                    NewFile.WriteLine("<CornersXY>");
                    //any index to use here once connections are immutable (there's no point on using indexes from the entry file)
                    for (int i = 0; i <= iub; i++)
                    {
                        for (int j = 0; j <= jub; j++)
                        {
                            // A corner whose X is NaN is written as the fill pair, which
                            // SetConnectionFromValuesToNaN turns back into NaN when the file is
                            // read.
                            if (double.IsNaN(connectionX[i, j]))
                                NewFile.WriteLine("-9.9e15 -9.9e15");
                            else
                                NewFile.WriteLine(connectionX[i, j].ToString(CultureInfo.InvariantCulture) + " " + connectionY[i, j].ToString(CultureInfo.InvariantCulture));
                        }
                    }
                    NewFile.WriteLine("<\\CornersXY>");
                    break;
            }
        }

        /// <summary>
        /// Simple method to create a constant spaced grid based on some parameters. The grid will be created along the x and y axis 
        /// </summary>
        /// <param name="originX">Origin x coordinate</param>
        /// <param name="originY">Origin y coordinate</param>
        /// <param name="angle">Rotation angle. The origin will be taken as base point</param>
        /// <param name="dx">Constant spacing along x axis</param>
        /// <param name="dy">Constant spacing along y axis</param>
        /// <param name="jub">J upper bound in the entry file criteria!</param>
        /// <param name="iub">I upper bound in the entry file criteria!</param>
        /// <param name="coordTip">Type of coordinate. Currently is being finding the correspondent proj4 projection string</param>
        /// <param name="proj4String">PROJ4 string that will take precedence over the coordTip variable</param>
        /// <param name="utmZone">UTM Zone that is only used in case the coordTip is equal to 2</param>
        /// <returns>Grid generated based on the parameters specified</returns>
        public static Grid BuildConstantGrid(double originX, double originY, double angle, double dx, double dy, int jub, int iub, int coordTip, string proj4String, int utmZone = -999)
        {
            // iub and jub are corner upper bounds, so jub 10 gives 11 corner columns and 10 cells.
            // Fields are set directly, the arrays are allocated and BuildConstantGrid fills them.
            // Latitude and longitude are set only for codes 1, 2 and 4; other codes leave them 0.
            Grid grid = new Grid();
            grid.GridType = GridTypes.ConstantSpacing;
            grid.iub = iub;
            grid.jub = jub;
            grid.dx = dx;
            grid.dy = dy;
            grid.originX = originX;
            grid.originY = originY;
            grid.gridAngle = angle;
            grid.comment1 = "Grid generated by MOHID Studio";
            grid.comment2 = "Generation Time: " + DateTime.Now.ToString();
            grid.utmZone = utmZone;

            // A supplied proj4 string wins: it is stored as given and the code goes into the field
            // without the setter; otherwise the setter derives the string from the code and
            // utmZone.
            if (!string.IsNullOrEmpty(proj4String))
            {
                grid.ProjProjectionString = proj4String;
                grid.coord_tip = coordTip;
            }
            else
            {
                grid.Coord_tip = coordTip;
            }

            grid.connectionX = new double[grid.iub + 1, grid.jub + 1];
            grid.connectionY = new double[grid.iub + 1, grid.jub + 1];

            grid.BuildConstantGrid();

            // For geographic codes the envelope is already in degrees, so its centre gives
            // longitude and latitude directly.
            if (coordTip == 1 || coordTip == 4)
            {
                grid.longitude = grid.Envelope.Centre.X;
                grid.latitude = grid.Envelope.Centre.Y;
            }
            else if (coordTip == 2)
            {
                // For UTM the envelope is transformed to WGS 84 using ProjProjectionString, taken
                // from the argument or the zone lookup, and the transformed centre is used.
                var env = GeometryTransform.TransformBox(grid.Envelope, ProjectionInfo.FromProj4String(grid.ProjProjectionString), KnownCoordinateSystems.Geographic.World.WGS1984);
                grid.longitude = env.Centre.X;
                grid.latitude = env.Centre.Y;
            }

            return grid;

        }

        /// <summary>
        /// Simple method to create a varied spaced grid based on some parameters.
        /// </summary>
        /// <param name="originX">Origin x coordinate</param>
        /// <param name="originY">Origin y coordinate</param>
        /// <param name="angle">Rotation angle. The origin will be taken as base point</param>
        /// <param name="xx">Set of numbers midway from already set point (j=1). It will be always of jub dimension</param>
        /// <param name="yy">Set of numbers midway from already set point (i=1). It will be always of iub dimension</param>
        /// <param name="coordTip">Type of coordinate. Currently is being finding the correspondent proj4 projection string</param>
        /// <param name="proj4String">PROJ4 string that will take precedence over the coordTip variable</param>
        /// <param name="utmZone">UTM Zone that is only used in case the coordTip is equal to 2</param>
        /// <returns>Grid generated based on the parameters specified</returns>
        public static Grid BuildVariableGrid(double originX, double originY, double angle, IList<double> xx, IList<double> yy, int coordTip, string proj4String, int utmZone = -999)
        {
            // One offset per corner, so n values give n corners and n - 1 cells: xx {0, 10, 25}
            // makes jub 2 and two cells of widths 10 and 15. The values are copied element by
            // element into new arrays before building.
            Grid grid = new Grid();
            grid.GridType = GridTypes.FromVector;
            grid.iub = yy.Count - 1;
            grid.jub = xx.Count - 1;
            grid.originX = originX;
            grid.originY = originY;
            grid.gridAngle = angle;
            grid.comment1 = "Grid generated by MOHID Studio";
            grid.comment2 = "Generation Time: " + DateTime.Now.ToString();
            grid.utmZone = utmZone;


            if (!string.IsNullOrEmpty(proj4String))
            {
                grid.ProjProjectionString = proj4String;
                grid.coord_tip = coordTip;
            }
            else
            {
                grid.Coord_tip = coordTip;
            }

            grid.connectionX = new double[grid.iub + 1, grid.jub + 1];
            grid.connectionY = new double[grid.iub + 1, grid.jub + 1];

            grid.VectorX = new double[grid.jub + 1];
            grid.VectorY = new double[grid.iub + 1]; ;


            for (int i = 0; i <= grid.iub; i++)
            {
                grid.VectorY[i] = yy[i];
            }

            for (int j = 0; j <= grid.jub; j++)
            {
                grid.VectorX[j] = xx[j];
            }

            grid.BuildVariableGrid();

            // Latitude and longitude come from the envelope centre as in the constant-grid
            // factory.
            if (coordTip == 1 || coordTip == 4)
            {
                grid.longitude = grid.Envelope.Centre.X;
                grid.latitude = grid.Envelope.Centre.Y;
            }
            else if (coordTip == 2)
            {
                var env = GeometryTransform.TransformBox(grid.Envelope, ProjectionInfo.FromProj4String(grid.ProjProjectionString), KnownCoordinateSystems.Geographic.World.WGS1984);
                grid.longitude = env.Centre.X;
                grid.latitude = env.Centre.Y;
            }
            return grid;

        }

        /// <summary>
        /// Simple method to create a varied spaced grid based on the cell centers.
        /// </summary>
        /// <param name="centerX">Matrix of X values</param>
        /// <param name="centerY">Matrix of Y values</param>
        /// <param name="coordTip">Type of coordinate. Currently is being finding the correspondent proj4 projection string</param>
        /// <returns>Grid generated based on the parameters specified</returns>
        public static Grid BuildVariableGrid(double[,] centerX, double[,] centerY, int coordTip = 4)
        {
            // An n by m matrix of centres gives iub n and jub m, so (n + 1) by (m + 1) corners. X
            // corners follow centres along j and Y corners follow centres along i, with the last
            // corner row or column reusing the last centre row or column through Math.Min.
            Grid g = new Grid();

            g.iub = centerX.GetUpperBound(0) + 1;
            g.jub = centerX.GetUpperBound(1) + 1;

            g.ConnectionX = new double[g.iub + 1, g.jub + 1];
            g.ConnectionY = new double[g.iub + 1, g.jub + 1];

            for (int i = 0; i <= g.iub; i++)
            {
                for (int j = 0; j <= g.jub; j++)
                {
                    //Non generic grid, requires the assumption of a symetric border, connections will be calculated to mimic a symetric border connection profile
                    if (j == g.jub)
                    {
                        // Last corner sits half a centre step beyond the last centre. Centre X
                        // values 5, 15, 30 give corners 0, 7.5, 22.5 and 37.5. With only one
                        // centre in a direction, the j - 2 index is negative and throws.
                        g.connectionX[i, j] = centerX[Math.Min(i, g.iub - 1), j - 1] + (centerX[Math.Min(i, g.iub - 1), j - 1] - centerX[Math.Min(i, g.iub - 1), j - 2]) / 2;
                    }
                    else if (j == g.jub - 1)
                    {
                        // Next-to-last corner sits half the previous step before its centre, since
                        // there is no next centre to measure to.
                        g.connectionX[i, j] = centerX[Math.Min(i, g.iub - 1), j] - (centerX[Math.Min(i, g.iub - 1), j] - centerX[Math.Min(i, g.iub - 1), j - 1]) / 2;
                    }
                    else
                    {
                        // Interior corner sits half the step to the next centre before its own
                        // centre.
                        g.connectionX[i, j] = centerX[Math.Min(i, g.iub - 1), j] - (centerX[Math.Min(i, g.iub - 1), j + 1] - centerX[Math.Min(i, g.iub - 1), j]) / 2;
                    }


                    if (i == g.iub)
                    {
                        g.connectionY[i, j] = centerY[i - 1, Math.Min(j, g.jub - 1)] + (centerY[i - 1, Math.Min(j, g.jub - 1)] - centerY[i - 2, Math.Min(j, g.jub - 1)]) / 2;
                    }
                    else if (i == g.iub - 1)
                    {
                        g.connectionY[i, j] = centerY[i, Math.Min(j, g.jub - 1)] - (centerY[i, Math.Min(j, g.jub - 1)] - centerY[i - 1, Math.Min(j, g.jub - 1)]) / 2;
                    }
                    else
                    {
                        g.connectionY[i, j] = centerY[i, Math.Min(j, g.jub - 1)] - (centerY[i + 1, Math.Min(j, g.jub - 1)] - centerY[i, Math.Min(j, g.jub - 1)]) / 2;
                    }
                }
            }

            //the grid will always be generic (without rotation)
            g.OriginX = g.connectionX[0, 0];
            g.OriginY = g.ConnectionY[0, 0];
            g.GridType = GridTypes.Generic;
            g.Coord_tip = coordTip;

            return g;
        }

        /// <summary>
        /// Each corner [i, j] is its centre minus an offset built from half steps to a neighbouring
        /// centre: the next one at the first index, the previous one otherwise. The last corner
        /// column and row are extrapolated linearly, so at least two centres are needed each way.
        /// Regular centres 10 apart in X and 5 in Y give the offset (5, 2.5), the lower-left corner
        /// of each cell.
        /// </summary>
        public static Grid BuildVariableGridGeneric(double[,] centerX, double[,] centerY, int coordTip = 4)
        {
            Grid g = new Grid();

            g.iub = centerX.GetUpperBound(0) + 1;
            g.jub = centerX.GetUpperBound(1) + 1;

            g.ConnectionX = new double[g.iub + 1, g.jub + 1];
            g.ConnectionY = new double[g.iub + 1, g.jub + 1];


            for (int i = 0; i < g.iub; i++)
            {
                for (int j = 0; j < g.jub; j++)
                {
                    double dX, dY;
                    if (j == g.JLB)
                    {
                        dX = (centerX[i, j + 1] - centerX[i, j]) / 2;
                        dY = (centerY[i, j + 1] - centerY[i, j]) / 2;
                    }
                    else
                    {
                        dX = (centerX[i, j] - centerX[i, j - 1]) / 2;
                        dY = (centerY[i, j] - centerY[i, j - 1]) / 2;
                    }

                    double dXi;

                    if (i == g.ILB)
                    {
                        dXi = (centerY[i + 1, j] - centerY[i, j]) / 2;
                    }
                    else
                    {
                        dXi = (centerY[i, j] - centerY[i - 1, j]) / 2;
                    }

                    // mag is the half-step diagonal and angle3 adds the j direction's slope to the
                    // diagonal's angle. In the example, mag is about 5.59 at about 0.464 rad,
                    // which gives deltaX 5 and deltaY 2.5.
                    double mag = Math.Sqrt(Math.Pow(dX, 2) + Math.Pow(dXi, 2));
                    double angle1 = Math.Atan2(dXi, dX);
                    double angle2 = Math.Atan2(dY, dX);
                    double angle3 = angle1 + angle2;

                    double deltaX = mag * Math.Cos(angle3);
                    double deltaY = mag * Math.Sin(angle3);

                    g.ConnectionX[i, j] = centerX[i, j] - deltaX;
                    g.ConnectionY[i, j] = centerY[i, j] - deltaY;
                }
            }

            // Corner [i, jub] = 2 * [i, jub - 1] - [i, jub - 2]; row iub is still zero here, so
            // its value is replaced by the row loop below.
            for (int i = 0; i <= g.iub; i++) //points along j axis JUB
            {
                int j = g.jub;
                g.ConnectionX[i, j] = g.ConnectionX[i, j - 1] + (g.ConnectionX[i, j - 1] - g.ConnectionX[i, j - 2]);
                g.ConnectionY[i, j] = g.ConnectionY[i, j - 1] + (g.ConnectionY[i, j - 1] - g.ConnectionY[i, j - 2]);
            }

            // Runs second, so the far corner [iub, jub] ends up extrapolated from column jub of
            // the two rows before it.
            for (int j = 0; j <= g.jub; j++) //points along i axis IUB
            {
                int i = g.iub;
                g.ConnectionX[i, j] = g.ConnectionX[i - 1, j] + (g.ConnectionX[i - 1, j] - g.ConnectionX[i - 2, j]);
                g.ConnectionY[i, j] = g.ConnectionY[i - 1, j] + (g.ConnectionY[i - 1, j] - g.ConnectionY[i - 2, j]);
            }

            //the grid will always be generic (without rotation)
            g.OriginX = g.connectionX[0, 0];
            g.OriginY = g.ConnectionY[0, 0];
            g.GridType = GridTypes.Generic;
            g.Coord_tip = coordTip;

            return g;
        }

        /// <summary>
        /// Method used to build a "larger" grid from an existing grid.
        /// </summary>
        /// <param name="originalGrid">Original grid to use as base</param>
        /// <param name="unestStepX">Number of cells along the X axis to use to create the new grid</param>
        /// <param name="unestStepY">Number of cells along the Y axis to use to create the new grid</param>
        /// <param name="coordTip">Type of coordinates to be used to generate the PROJ4 coordinates</param>
        /// <returns>New grid</returns>
        public static Grid BuildNestedFatherGrid(Grid originalGrid, int unestStepX, int unestStepY, int coordTip)
        {
            // Each coarse centre is the mean of the four outer corners of a block of unestStepY by
            // unestStepX fine cells. With IUB 10 and a step of 3, blocks start at rows 0, 3, 6 and
            // 9; the block at 9 would pass row 10, so it is skipped and only 3 coarse rows are
            // stored.
            double[,] centerX = new double[(int)Math.Floor(Convert.ToDouble(originalGrid.IUB / unestStepY)), (int)Math.Floor(Convert.ToDouble(originalGrid.JUB / unestStepX))];
            double[,] centerY = new double[(int)Math.Floor(Convert.ToDouble(originalGrid.IUB / unestStepY)), (int)Math.Floor(Convert.ToDouble(originalGrid.JUB / unestStepX))];
            int j = 0, i = 0;

            //Center point storage
            for (int p = 0; p < originalGrid.IUB; p = p + unestStepY)
            {
                j = 0;
                for (int k = 0; k < originalGrid.JUB; k = k + unestStepX)
                {
                    if (k + unestStepX - 1 < originalGrid.JUB && p + unestStepY - 1 < originalGrid.IUB)
                    {
                        centerX[i, j] = (originalGrid.ConnectionX[p, k] + originalGrid.ConnectionX[p, k + unestStepX] + originalGrid.ConnectionX[p + unestStepY, k + unestStepX] + originalGrid.ConnectionX[p + unestStepY, k]) / 4;
                        centerY[i, j] = (originalGrid.ConnectionY[p, k] + originalGrid.ConnectionY[p, k + unestStepX] + originalGrid.ConnectionY[p + unestStepY, k + unestStepX] + originalGrid.ConnectionY[p + unestStepY, k]) / 4;
                    }
                    j++;
                }
                i++;
            }

            // The coarse centres need at least two per direction for the extrapolation inside
            // BuildVariableGridGeneric.
            return BuildVariableGridGeneric(centerX, centerY, coordTip);
        }

        /// <summary>
        /// The arrays are stored by reference, so later writes by the caller change this grid.
        /// Bounds come from the arrays, the origin is corner [0, 0], and the proj4 string wins over
        /// the code as in the other factories.
        /// </summary>
        public static Grid BuildVariableGridFromConnections(double[,] connectionX, double[,] connectionY, int coordTip = 4, string proj4String = null)
        {
            Grid g = new Grid();
            g.iub = connectionX.GetUpperBound(0);
            g.jub = connectionX.GetUpperBound(1);
            g.ConnectionX = connectionX;
            g.ConnectionY = connectionY;

            g.OriginX = g.connectionX[0, 0];
            g.OriginY = g.ConnectionY[0, 0];
            g.GridType = GridTypes.Generic;

            if (!string.IsNullOrEmpty(proj4String))
            {
                g.ProjProjectionString = proj4String;
                g.coord_tip = coordTip;
            }
            else
            {
                g.Coord_tip = coordTip;
            }

            return g;
        }

        public static Grid BuildFromCenterCoordinates(IList<double> xx, IList<double> yy, int coordTip, string proj4String)
        {
            // Origin lies half the first step before the first centre; offsets go to midpoints
            // between consecutive centres, and the last lies half a step past the last centre.
            // Centres 5, 15, 30 give origin 0 and offsets 0, 10, 22.5, 37.5: 4 corners and 3
            // cells. At least two centres per direction are needed.
            double originX = xx[0] - (xx[1] - xx[0]) / 2;

            IList<double> VectorX = new List<double>();
            VectorX.Add(0);
            for (int i = 1; i < xx.Count; i++)
            {
                VectorX.Add(Math.Abs(((xx[i] + xx[i - 1]) / 2 - originX)));
            }
            VectorX.Add(Math.Abs(xx.Last() + (xx.Last() - xx[xx.Count - 2]) / 2 - originX));


            double originY = yy[0] - (yy[1] - yy[0]) / 2;

            IList<double> VectorY = new List<double>();
            VectorY.Add(0);
            for (int i = 1; i < yy.Count; i++)
            {
                VectorY.Add(Math.Abs((yy[i] + yy[i - 1]) / 2 - originY));
            }
            VectorY.Add(Math.Abs(yy.Last() + (yy.Last() - yy[yy.Count - 2]) / 2 - originY));



            // Unrotated, with -999 as the UTM zone.
            return Grid.BuildVariableGrid(originX, originY, 0, VectorX, VectorY, coordTip, proj4String, -999);
        }

        /// <summary>
        /// Validation method based on the contructor
        /// </summary>
        /// <param name="fileName">Full file path</param>
        /// <returns>An indication if the file can be read is a grid</returns>
        public static bool IsGridFile(string fileName)
        {
            // Parses the whole file, so the cost equals loading it; any exception means false.
            try
            {
                Grid g = new Grid(fileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool GridPointInGrid(Grid grid, GridPoint gp)
        {
            // IUB and JUB count corners, so valid cells run to IUB - 1 and JUB - 1: with IUB 10, I
            // = 9 passes and I = 10 fails.
            if (gp.I >= 0 && gp.J >= 0 && gp.I < grid.IUB && gp.J < grid.JUB)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Written first by Save when set; the Coord_tip setter overwrites it, and the factories
        /// keep a supplied value by bypassing that setter.
        /// </summary>
        public string ProjProjectionString
        {
            get;
            set;
        }

        /// <summary>
        /// Read and written as LATITUDE and LONGITUDE; the spacing factories fill them from the
        /// envelope centre for geographic and UTM codes.
        /// </summary>
        private double latitude;
        private double longitude;

        /// <summary>
        /// Method designed to clip a given grid based on a given bounding box
        /// </summary>
        /// <param name="clipilb">I lower bound</param>
        /// <param name="clipiub">I upper bound</param>
        /// <param name="clipjlb">J lower bound</param>
        /// <param name="clipjub">J upper bound</param>
        /// <returns>Clipped grid base on grid given as parameters</returns>
        public Grid ClipGrid(int clipilb, int clipiub, int clipjlb, int clipjub)
        {
            var inputGrid = this;

            // Clip bounds are cell indices, inclusive: clipilb 2 and clipiub 4 give iubOut 3,
            // copying corner rows 2 to 5, which bound cells 2, 3 and 4. The Math.Min caps only the
            // size, so the window must end within the source corners or indexing throws.
            var iubOut = Math.Min(clipiub - clipilb + 1, inputGrid.IUB);
            var jubOut = Math.Min(clipjub - clipjlb + 1, inputGrid.JUB);

            double[,] xConnectionOut = new double[iubOut + 1, jubOut + 1];
            double[,] yConnectionOut = new double[iubOut + 1, jubOut + 1];

            for (int i = 0; i <= iubOut; i++)
            {
                for (int j = 0; j <= jubOut; j++)
                {
                    xConnectionOut[i, j] = inputGrid.ConnectionX[clipilb + i, clipjlb + j];
                    yConnectionOut[i, j] = inputGrid.ConnectionY[clipilb + i, clipjlb + j];
                }
            }

            // The result is always Generic and owns the newly copied arrays, so the source grid is
            // not shared.
            return BuildVariableGridFromConnections(xConnectionOut, yConnectionOut, inputGrid.Coord_tip, inputGrid.ProjProjectionString);
        }


        /// <summary>
        /// Method to split a grid into a set of cell points (just in case the grid is not generic)
        /// </summary>
        /// <param name="originalGrid">Grid to be split</param>
        /// <param name="dxSplit">Number of spaces during dx (J dimension)</param>
        /// <param name="dySplit">Number of spaces during dy (I dimension)</param>
        /// <returns></returns>
        public static Grid CreateNestedGrid(Grid originalGrid, int dxSplit, int dySplit)
        {
            // Splits each parent cell into dxSplit by dySplit cells, keeping the parent's type
            // where it can be reproduced.
            Grid g = null;

            int jlb = originalGrid.JLB;
            int jub = originalGrid.JUB;
            int ilb = originalGrid.ILB;
            int iub = originalGrid.IUB;

            GridTypes type = originalGrid.GridType;

            switch (type)
            {
                case GridTypes.ConstantSpacing:
                    // deltaX comes from the first two corners of row 0 and deltaY from corner rows
                    // 1 and 2 of column 0, so IUB must be at least 2.
                    double deltaX = (originalGrid.ConnectionX[0, 1] - originalGrid.ConnectionX[0, 0]) / Convert.ToDouble(dxSplit);
                    double deltaY = (originalGrid.ConnectionY[2, 0] - originalGrid.ConnectionY[1, 0]) / Convert.ToDouble(dySplit);

                    if (originalGrid.GridAngle != 0)
                    {
                        double gridAngRad = originalGrid.GridAngle * Math.PI / 180;

                        // In a rotated constant grid the corner X step is dx * cos(angle) and the
                        // Y step is dy * cos(angle), so dividing by the cosine recovers the
                        // along-axis length. At 60 degrees, dx 10 and dxSplit 2, the X difference
                        // 5 split to 2.5 becomes 5.
                        deltaX /= Math.Cos(gridAngRad);
                        deltaY /= Math.Cos(gridAngRad);
                    }

                    // The child bounds are the parent cell counts times the split. Example:
                    // parent bounds jlb 0 and jub 10 (10 cells) with dxSplit 2 give 20.
                    g = BuildConstantGrid(originalGrid.ConnectionX[ilb, jlb], originalGrid.ConnectionY[ilb, jlb], originalGrid.GridAngle, deltaX, deltaY, (jub - jlb) * dxSplit, (iub - ilb) * dySplit, originalGrid.Coord_tip, originalGrid.ProjProjectionString, originalGrid.UtmZone);

                    break;
                case GridTypes.FromVector:
                    IList<double> vectorX = new List<double>();
                    IList<double> vectorY = new List<double>();


                    // Each parent column width, measured along row ilb, is cut into dxSplit equal
                    // parts and summed from 0. Parent corner X 0, 10, 25 with dxSplit 2 give 0, 5,
                    // 10, 17.5, 25.
                    vectorX.Add(0);
                    double accum = 0;
                    for (int j = jlb; j < jub; j++)
                    {
                        double tempDeltaX = (originalGrid.ConnectionX[ilb, j + 1] - originalGrid.ConnectionX[ilb, j]) / Convert.ToDouble(dxSplit);

                        //compute distance between corners
                        if (originalGrid.GridAngle != 0)
                        {
                            // Rotated grids measure the straight distance between corners rather
                            // than the X difference.
                            tempDeltaX = Math.Sqrt(Math.Pow(originalGrid.ConnectionX[ilb, j + 1] - originalGrid.ConnectionX[ilb, j], 2) + Math.Pow(originalGrid.ConnectionY[ilb, j + 1] - originalGrid.ConnectionY[ilb, j], 2)) / Convert.ToDouble(dxSplit);
                        }

                        for (int i = 0; i < Convert.ToInt32(dxSplit); i++)
                        {
                            accum += tempDeltaX;
                            vectorX.Add(accum);
                        }
                    }

                    // Same subdivision for rows, measured along column jlb.
                    vectorY.Add(0);
                    accum = 0;
                    for (int i = ilb; i < iub; i++)
                    {
                        double tempDeltaY = (originalGrid.ConnectionY[i + 1, jlb] - originalGrid.ConnectionY[i, jlb]) / Convert.ToDouble(dySplit);

                        //compute distance between corners
                        if (originalGrid.GridAngle != 0)
                        {
                            tempDeltaY = Math.Sqrt(Math.Pow(originalGrid.ConnectionX[i + 1, jlb] - originalGrid.ConnectionX[i, jlb], 2) + Math.Pow(originalGrid.ConnectionY[i + 1, jlb] - originalGrid.ConnectionY[i, jlb], 2)) / Convert.ToDouble(dySplit);
                        }
                        for (int j = 0; j < Convert.ToInt32(dySplit); j++)
                        {
                            accum += tempDeltaY;
                            vectorY.Add(accum);
                        }
                    }
                    g = Grid.BuildVariableGrid(originalGrid.ConnectionX[ilb, jlb], originalGrid.ConnectionY[ilb, jlb], originalGrid.GridAngle, vectorX, vectorY, originalGrid.Coord_tip, originalGrid.ProjProjectionString, -999);
                    break;
                case GridTypes.Generic:
                    // Each parent corner [i, j] seeds a patch of child corners at [i * dySplit +
                    // k, j * dxSplit + l]; neighbouring patches rewrite the corners they share.
                    double[,] xArray = new double[(iub) * Convert.ToInt32(dySplit) + 1, (jub) * Convert.ToInt32(dxSplit) + 1];
                    double[,] yArray = new double[(iub) * Convert.ToInt32(dySplit) + 1, (jub) * Convert.ToInt32(dxSplit) + 1];

                    for (int j = jlb; j < jub; j++)
                    {
                        for (int i = ilb; i < iub; i++)
                        {
                            double xCal = originalGrid.ConnectionX[i, j];
                            double yCal = originalGrid.ConnectionY[i, j];

                            // deltaXVert and deltaYVert are the X and Y change per child step
                            // along j. Along i, deltaYHoriz holds the X change and deltaXHoriz the
                            // Y change.
                            double deltaXVert = (originalGrid.ConnectionX[i, j + 1] - originalGrid.ConnectionX[i, j]) / Convert.ToDouble(dxSplit);
                            double deltaYVert = (originalGrid.ConnectionY[i, j + 1] - originalGrid.ConnectionY[i, j]) / Convert.ToDouble(dxSplit);

                            double deltaXHoriz = (originalGrid.ConnectionY[i + 1, j] - originalGrid.ConnectionY[i, j]) / Convert.ToDouble(dySplit);
                            double deltaYHoriz = (originalGrid.ConnectionX[i + 1, j] - originalGrid.ConnectionX[i, j]) / Convert.ToDouble(dySplit);

                            for (int l = 0; l <= Convert.ToInt32(dxSplit); l++)
                            {
                                for (int k = 0; k <= Convert.ToInt32(dySplit); k++)
                                {
                                    // Parent corner (0, 0) with j neighbour (10, 0), i neighbour
                                    // (0, 6) and both splits 2 puts child corner k = 1, l = 1 at
                                    // (5, 3).
                                    xArray[i * Convert.ToInt32(dySplit) + k, j * Convert.ToInt32(dxSplit) + l] = xCal + l * deltaXVert + k * deltaYHoriz;
                                    yArray[i * Convert.ToInt32(dySplit) + k, j * Convert.ToInt32(dxSplit) + l] = yCal + k * deltaXHoriz + l * deltaYVert;
                                }
                            }
                        }
                    }

                    g = BuildVariableGridFromConnections(xArray, yArray, originalGrid.Coord_tip, originalGrid.ProjProjectionString);
                    break;
            }


            return g;
        }

        public static void ComputeAndSetGridAngle(Grid inputGrid)
        {
            // Angle of the first corner row, from its first to its last corner, in degrees shifted
            // into 0 to 360. A row from (0, 0) to (10, -10) gives -45, stored as 315. Only the
            // field is set; connections are not rebuilt.
            double deltaX = inputGrid.ConnectionX[inputGrid.ILB, inputGrid.JUB] - inputGrid.ConnectionX[inputGrid.ILB, inputGrid.JLB];
            double deltaY = inputGrid.ConnectionY[inputGrid.ILB, inputGrid.JUB] - inputGrid.ConnectionY[inputGrid.ILB, inputGrid.JLB];

            double angleRad = Math.Atan2(deltaY, deltaX);
            double angleDeg = angleRad * 180 / Math.PI;
            if (angleDeg > 360)
                angleDeg -= 360;
            if (angleDeg < 0)
                angleDeg += 360;

            inputGrid.gridAngle = angleDeg;
        }
    }
}
