/*
 * Holds one point of a drainage network: its identity, grid cell, map coordinate, channel
 * cross-section and roughness values, terrain elevation, and lists of the reaches that touch it. A
 * node is built either from an ID and coordinate, or by the constructor that pulls keyed values
 * from an EnterData reader. WriteNodeToFile emits the same keys between <BeginNode> and <EndNode>,
 * so a written node can be read back. Which cross-section keys are read or written depends on the
 * section type, so the type has to be known before the shape values. Equality and ToString rest on
 * the integer ID alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalviNor.Utils;
using CalviNor.Utils.HDF;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Distance;

namespace CalviNor.Shared.Domain
{
    public class NetworkNode
    {
        /// <summary>
        /// Leaves CrossSection null, so MinLevel and WriteNodeToFile need a section assigned before
        /// they are used on a node made here; SubSystem starts at 0 and SingCoef keeps its field
        /// default of 1.0.
        /// </summary>
        public NetworkNode(Network network, int id, Coordinate coord)
        {
            this.id = id;
            this.coordinate = coord;
            this.drainageNetwork = network;
            this.SubSystem = 0;
        }

        #region Identification

        int id;

        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        public string ExternalID { get; set; }

        int gridI;

        public int GridI
        {
            get { return gridI; }
            set { gridI = value; }
        }

        int gridJ;

        public int GridJ
        {
            get { return gridJ; }
            set { gridJ = value; }
        }

        public int SubSystem { get; set; }

        #endregion

        #region Spatial Data

        Coordinate coordinate;

        public Coordinate Coordinate
        {
            get { return coordinate; }
            set { coordinate = value; }
        }

        /// <summary>
        /// Builds a new NetTopologySuite Point from X and Y on every call, dropping any Z, and
        /// returns null when no coordinate is set; NetworkReach.Length measures the distance
        /// between two of these points.
        /// </summary>
        public IGeometry CoordinateAsGeometry
        {
            get
            {
                if (coordinate != null)
                {
                    return new Point(this.coordinate.X, this.coordinate.Y);
                }
                return null;
            }
        }

        #endregion Spatial Data

        #region Channel

        #region CrossSection

        public CrossSection CrossSection{ get; set; }

        #endregion CrossSection

        double manning;

        public double Manning
        {
            get { return manning; }
            set { manning = value; }
        }

        /// <summary>
        /// A value of 1.0 is treated as the default: WriteNodeToFile leaves SING_COEF out when the
        /// coefficient equals it.
        /// </summary>
        double singCoef = 1.0;

        public double SingCoef
        {
            get { return singCoef; }
            set { singCoef = value; }
        }

        double drainedArea;

        public double DrainedArea
        {
            get { return drainedArea; }
            set { drainedArea = value; }
        }

        /// <summary>
        /// Backs the Name property; it starts as an empty string so the Generic writer can compare
        /// it with string.Empty, and the reading constructor fills it from ASSOCIATEDSTATION_NAME.
        /// </summary>
        string associatedCrossSection = "";

        public string Name
        {
            get { return associatedCrossSection; }
            set { associatedCrossSection = value; }
        }

        /// <summary>
        /// Lowest channel level, chosen by section type: Undefined returns the terrain level,
        /// Trapezoidal returns the section's bottom level, and Generic returns the terrain level
        /// minus the smaller of the first and last station levels. For example, terrain 100 with
        /// end levels 2 and 3 gives 100 - 2 = 98. NetworkReach.BottomSlope divides the difference
        /// of two of these values by the reach length. CrossSection must be non-null here.
        /// </summary>
        public double MinLevel
        {
            get
            {
                switch (this.CrossSection.SectionType)
                {
                    case CrossSection.CrossSectionTypes.Undefined:
                        return terrainValue;
                    case CrossSection.CrossSectionTypes.Trapezoidal:
                        return this.CrossSection.BottomLevel;
                    case CrossSection.CrossSectionTypes.TrapezoidalFlood:
                        throw new NotImplementedException();
                    case CrossSection.CrossSectionTypes.Generic:
                        double min = Math.Min(this.CrossSection.SectionValues[0].Y, this.CrossSection.SectionValues[this.CrossSection.SectionValues.Count - 1].Y);
                        return terrainValue - min;
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        #endregion

        #region Topology

        private Network drainageNetwork;

        public Network DrainageNetwork
        {
            get { return drainageNetwork; }
            set { drainageNetwork = value; }
        }

        /// <summary>
        /// These reach lists are only stored on the node; filling them, and keeping DownStreamReach
        /// and DownStreamReaches consistent, is left to the callers.
        /// </summary>
        IList<NetworkReach> upStreamReaches = new List<NetworkReach>();

        public IList<NetworkReach> UpStreamReaches
        {
            get { return upStreamReaches; }
            set { upStreamReaches = value; }
        }

        NetworkReach downStreamReach;

        public NetworkReach DownStreamReach
        {
            get { return downStreamReach; }
            set { downStreamReach = value; }
        }

        IList<NetworkReach> downStreamReaches = new List<NetworkReach>();

        public IList<NetworkReach> DownStreamReaches
        {
            get { return downStreamReaches; }
            set { downStreamReaches = value; }
        }

        #endregion

        #region Elevation Management

        /// <summary>
        /// The reading constructor copies this value into CrossSection.TerrainLevel as well.
        /// Whenever it is rebuilt from bottom level plus height, both are set together again.
        /// </summary>
        double terrainValue;

        public double TerrainValue
        {
            get { return terrainValue; }
            set { terrainValue = value; }
        }

        double invertElevation;

        public double InvertElevation
        {
            get { return invertElevation; }
            set { invertElevation = value; }
        }

        double maxDepth;

        public double MaxDepth
        {
            get { return maxDepth; }
            set { maxDepth = value; }
        }

        #endregion

        #region File Reading and Writing

        /// <summary>
        /// Reads one node from an EnterData reader by key name, seeding each local before its
        /// GetData call and copying it to a field afterwards. CrossSection is created first because
        /// the type, origin and shape values are stored on it as they arrive.
        /// </summary>
        public NetworkNode(Network DrainageNetwork, EnterData DNet)
        {
            this.CrossSection = new CrossSection();

            int iD = default(int);
            DNet.GetData("ID", ref iD);
            this.id = iD;

            IList<double> darCoord = new List<double>();
            DNet.GetData("COORDINATES", ref darCoord);
            // COORDINATES is a list whose first two entries are X and Y, matching the
            // space-separated pair that WriteNodeToFile emits.
            this.coordinate = new Coordinate(darCoord[0], darCoord[1]);

            int gridIInt = 0;
            DNet.GetData("GRID_I", ref gridIInt);
            this.gridI = gridIInt;

            int gridJInt = 0;
            DNet.GetData("GRID_J", ref gridJInt);
            this.gridJ = gridJInt;

            double _TerrainValue = default(double);
            DNet.GetData("TERRAIN_LEVEL", ref _TerrainValue);
            this.terrainValue = _TerrainValue;
            this.CrossSection.TerrainLevel = _TerrainValue;

            int _SectionType = default(int);
            DNet.GetData("CROSS_SECTION_TYPE", ref _SectionType);
            // The integer is cast straight to the enum, so it must use the same numbering that
            // WriteNodeToFile writes with (int)SectionType.
            this.CrossSection.SectionType = (CrossSection.CrossSectionTypes)_SectionType;

            int _SectionOrigin = default(int);
            DNet.GetData("CROSS_SECTION_ORIGIN", ref _SectionOrigin);
            this.CrossSection.SectionOrigin = (CrossSection.CrossSectionOrigin)_SectionOrigin;

            double _DrainedArea = default(double);
            DNet.GetData("DRAINED_AREA", ref _DrainedArea);
            this.drainedArea = _DrainedArea;

            // The writer omits MANNING_CHANNEL when the value is 0, so this seed of 0 is the value
            // that pairs with a missing key.
            double _Manning = default(double);
            DNet.GetData("MANNING_CHANNEL", ref _Manning);
            this.manning = _Manning;

            // Seeded from the field's 1.0 rather than from zero, pairing with the writer, which
            // leaves SING_COEF out when it is 1.0.
            double _SingCoef = this.singCoef;
            DNet.GetData("SING_COEF", ref _SingCoef);
            this.singCoef = _SingCoef;

            // Read for every type but used only in the Trapezoidal and TrapezoidalFlood branches,
            // where it rebuilds a terrain level of zero.
            double bottomLevel = 0;
            DNet.GetData("BOTTOM_LEVEL", ref bottomLevel);

            if (this.CrossSection.SectionType == CrossSection.CrossSectionTypes.Trapezoidal)
            {
                // One local is reused for every shape value, so each GetData call overwrites the
                // previous value after it has been stored.
                double _Double = 0;

                DNet.GetData("BOTTOM_WIDTH", ref _Double);
                this.CrossSection.BottomWidth = _Double;
                DNet.GetData("TOP_WIDTH", ref _Double);
                this.CrossSection.TopWidth = _Double;
                DNet.GetData("HEIGHT", ref _Double);
                this.CrossSection.Height = _Double;

                // A terrain level of exactly zero is read as "not given" and is rebuilt from
                // the stored bottom level plus section height.
                if (this.terrainValue == 0)
                {
                    this.terrainValue = bottomLevel + CrossSection.Height;
                    this.CrossSection.TerrainLevel = this.terrainValue;
                }
            }
            else if (this.CrossSection.SectionType == CrossSection.CrossSectionTypes.TrapezoidalFlood)
            {
                double _Double = 0;

                DNet.GetData("BOTTOM_WIDTH", ref _Double);
                this.CrossSection.BottomWidth = _Double;
                DNet.GetData("TOP_WIDTH", ref _Double);
                this.CrossSection.TopWidth = _Double;
                DNet.GetData("HEIGHT", ref _Double);
                this.CrossSection.Height = _Double;

                if (this.terrainValue == 0)
                {
                    this.terrainValue = bottomLevel + CrossSection.Height;
                    this.CrossSection.TerrainLevel = this.terrainValue;
                }

                DNet.GetData("MIDDLE_WIDTH", ref _Double);
                this.CrossSection.MiddleWidth = _Double;
                DNet.GetData("MIDDLE_HEIGHT", ref _Double);
                this.CrossSection.MiddleHeight = _Double;
            }
            else if (this.CrossSection.SectionType == CrossSection.CrossSectionTypes.Generic)
            {
                // Station offsets and levels arrive as two parallel lists of numbers.
                IList<double> Coord = new List<double>();
                IList<double> Level = new List<double>();

                string _DarString = "";
                // GetData returns whether the key was found, and the name is replaced only in that
                // case, so otherwise it stays empty.
                if (DNet.GetData("ASSOCIATEDSTATION_NAME", ref _DarString))
                {
                    this.associatedCrossSection = _DarString;
                }

                //Station
                DNet.GetData("STATION", ref Coord);

                DNet.GetData("LEVEL", ref Level);

                if (Level.Count == 0) //There are older files that uses 'Elevation'
                {
                    DNet.GetData("ELEVATION", ref Level);
                }

                // The STATION count drives the loop. Each pair becomes a Point whose X is the
                // station and whose Y is the level, giving the profile that MinLevel reads from
                // its first and last entries.
                for (int i = 0; i < Coord.Count; i++)
                {
                    CrossSection.SectionValues.Add(new Point(Coord[i], Level[i]));
                }
            }

            this.drainageNetwork = DrainageNetwork;
        }

        /// <summary>
        /// Writes the node as keyed lines between &lt;BeginNode&gt; and &lt;EndNode&gt;, using the
        /// key names the reading constructor expects. Coordinates and station values are formatted
        /// with the invariant culture, so the decimal separator does not depend on the machine's
        /// locale.
        /// </summary>
        public void WriteNodeToFile(EnterData DNet)
        {
            DNet.WriteLine("<BeginNode>");

            DNet.WriteLine("ID", id);

            DNet.WriteLine("COORDINATES", coordinate.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + coordinate.Y.ToString(System.Globalization.CultureInfo.InvariantCulture));

            DNet.WriteLine("GRID_I", gridI);
            DNet.WriteLine("GRID_J", gridJ);

            DNet.WriteLine("CROSS_SECTION_TYPE", (int)CrossSection.SectionType);
            DNet.WriteLine("CROSS_SECTION_ORIGIN", (int)CrossSection.SectionOrigin);

            DNet.WriteLine("DRAINED_AREA", drainedArea);
            // Manning and SING_COEF are written only when they differ from 0 and 1.0, the values
            // the reader seeds them with.
            if (manning != 0)
            {
                DNet.WriteLine("MANNING_CHANNEL", manning);
            }

            if (singCoef != 1.0)
            {
                DNet.WriteLine("SING_COEF", singCoef);
            }
            
            DNet.WriteLine("TERRAIN_LEVEL", terrainValue);
            // BOTTOM_LEVEL is written for every type, but the reading constructor reads it back only for trapezoidal sections.
            DNet.WriteLine("BOTTOM_LEVEL", CrossSection.BottomLevel);

            if (CrossSection.SectionType == CrossSection.CrossSectionTypes.Trapezoidal)
            {
                DNet.WriteLine("BOTTOM_WIDTH", CrossSection.BottomWidth);
                DNet.WriteLine("TOP_WIDTH", CrossSection.TopWidth);
                DNet.WriteLine("HEIGHT", CrossSection.Height);
            }
            else if (CrossSection.SectionType == CrossSection.CrossSectionTypes.TrapezoidalFlood)
            {
                DNet.WriteLine("BOTTOM_WIDTH", CrossSection.BottomWidth);
                DNet.WriteLine("TOP_WIDTH", CrossSection.TopWidth);
                DNet.WriteLine("HEIGHT", CrossSection.Height);
                DNet.WriteLine("MIDDLE_WIDTH", CrossSection.MiddleWidth);
                DNet.WriteLine("MIDDLE_HEIGHT", CrossSection.MiddleHeight);
            }
            else if (CrossSection.SectionType == CrossSection.CrossSectionTypes.Generic)
            {
                // N_STATIONS is written, but the reading constructor does not read it; it takes
                // the count from the STATION list instead.
                DNet.WriteLine("N_STATIONS", CrossSection.SectionValues.Count);
                
                string _Coord = "";
                string _DarCoord = "";

                // Builds two space-separated lines, each value followed by a space; for example,
                // stations 0 and 5 with levels 2 and 1 give "0 5 " and "2 1 ".
                for (int i = 0; i < CrossSection.SectionValues.Count; i++)
                {
                    _Coord = _Coord + CrossSection.SectionValues[i].X.ToString(System.Globalization.CultureInfo.InvariantCulture) + " ";
                    _DarCoord = _DarCoord + CrossSection.SectionValues[i].Y.ToString(System.Globalization.CultureInfo.InvariantCulture) + " ";
                }

                // The name is written only when it is non-empty, which matches the reader keeping
                // an empty name when the key is absent.
                if (this.associatedCrossSection != string.Empty)
                {
                    DNet.WriteLine("ASSOCIATEDSTATION_NAME", this.associatedCrossSection);
                }

                DNet.WriteLine("STATION", _Coord);
                DNet.WriteLine("LEVEL", _DarCoord);
            }

            DNet.WriteLine("<EndNode>");
        }

        #endregion

        /// <summary>
        /// Two nodes are equal when their IDs match, regardless of coordinate, section or network.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }

            if (obj is NetworkNode)
            {
                if ((obj as NetworkNode).ID == ID) { return true; }
            }
            return false;
        }

        public override string ToString()
        {
            return this.ID.ToString();
        }
    }
}
