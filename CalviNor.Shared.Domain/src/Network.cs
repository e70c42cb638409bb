/*
 * Represents a drainage network of nodes and reaches, read from and written to a block-structured
 * text file through EnterData. It derives each node's links, each reach's Strahler order and a
 * cached line geometry. The file constructor reads the header keys, then all node blocks, rewinds,
 * reads all reach blocks and calls ConnectNetwork. ConnectNetwork links nodes to reaches by ID and
 * then assigns Strahler orders. Geometry and the order pass look nodes up by position ID - 1, so
 * node IDs are expected to run 1, 2, 3… in list order. Geometry is built once and kept until
 * ResetDerivatedMatrixes clears it.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.IO;
using CalviNor.Utils;
using System.Linq;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using DotSpatial.Projections;
#endregion

namespace CalviNor.Shared.Domain
{   
    public class Network : IGisDataItem
    {
        #region GIS Data Item implementation 

        /// <summary>
        /// Setting through the property also replaces ProjProjectionString. Type 1 gives the WGS
        /// 1984 PROJ4 text and any other value clears it, so assigning this discards a projection
        /// read from file.
        /// </summary>
        public int Coord_tip
        {
            get { return coord_tip; }
            set {
                coord_tip = value;
                switch(coord_tip)
                {
                    case 1:
                        ProjProjectionString = KnownCoordinateSystems.Geographic.World.WGS1984.ToProj4String();
                        break;
                    default:
                        ProjProjectionString = null;
                        break;
                } 
            }
        }

        private string fileName;
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public GisDataItemTypes GisDataItemType
        {
            get { return GisDataItemTypes.DrainageNetwork; }
        }

        public IList<NetworkNode> Nodes
        {
            get { return nodes; }
            set { nodes = value; }
        }

        public IList<NetworkReach> Reaches
        {
            get { return reaches; }
            set { reaches = value; }
        }

        #endregion

        #region Properties

        bool dataChanged = true;

        public bool DataChanged
        {
            get { return dataChanged; }
            set { dataChanged = value; }
        }

        /// <summary>
        /// Cache for the Geometry property; null means it is rebuilt from the current nodes and
        /// reaches on next read.
        /// </summary>
        private IMultiLineString geometry;

        public IMultiLineString Geometry
        {
            get
            {
                if (geometry == null)
                {
                    GeometryFactory g = new GeometryFactory(new PrecisionModel(PrecisionModels.FloatingSingle));

                    ILineString[] lines = new LineString[reaches.Count];
                    for (int i = 0; i < reaches.Count; i++)
                    {
                        // Each reach becomes a two-point line from its downstream node to its
                        // upstream node, found by position: DownStreamNodeID 5 reads nodes[4]. Z
                        // values are dropped.
                        Coordinate[] c = new Coordinate[2];
                        c[0] = new Coordinate(nodes[reaches[i].DownStreamNodeID-1].Coordinate.X, nodes[reaches[i].DownStreamNodeID - 1].Coordinate.Y);
                        c[1] = new Coordinate(nodes[reaches[i].UpStreamNodeID - 1].Coordinate.X, nodes[reaches[i].UpStreamNodeID - 1].Coordinate.Y);

                        lines[i] = g.CreateLineString(c);

                        // Associate the Node with the its geometry. Used in the vector renderer
                        lines[i].UserData = nodes[reaches[i].UpStreamNodeID - 1];
                    }

                    g.CreateMultiLineString(lines);
                    // The cached result is not refreshed when Nodes or Reaches change; call
                    // ResetDerivatedMatrixes after editing them.
                    geometry = new MultiLineString(lines);
                }

                return geometry;
            }
        }

        private int maxStrahlerOrder;
        public int MaxStrahlerOrder 
        {
            get { return maxStrahlerOrder; }
            set { maxStrahlerOrder = value; }
        }

        #endregion

        #region Spatial Information Properties

        public Envelope Envelope
        {
            // Reading the envelope builds the geometry cache if it is empty.
            get { return Geometry.EnvelopeInternal; }
        }

        private IList<NetworkNode> nodes = new List<NetworkNode>();
        private IList<NetworkReach> reaches = new List<NetworkReach>();

        #endregion

        #region Properties

        private int coord_tip;

        #endregion
        
        #region Constructors

        public Network()
        {

        }

        public Network(string DrainageNetworkFile)
        {
            this.fileName = DrainageNetworkFile;

            try
            {
                EnterData ed = new EnterData(DrainageNetworkFile, FileAccess.Read, true);

                // check for and read projection string
                string proj = string.Empty;
                ed.GetData("PROJ4_STRING", ref proj);
                ProjProjectionString = proj;

                // Starts at 1, which is the type used when GetData does not replace it.
                int coord_tip = 1;
                ed.GetData("COORDINATE_TYPE", ref coord_tip);
                // Written to the field, not the property, so the setter does not overwrite the
                // PROJ4 string just read. The property is used only when the file gave no PROJ4
                // string, to derive one from the type.
                this.coord_tip = coord_tip;

                // if there is no text provided in the input file, use default parameters
                if (string.IsNullOrEmpty(proj))
                    Coord_tip = coord_tip;

                utmZone = 29;
                if (this.coord_tip == 2)
                {
                    ed.GetData("ZONE", ref utmZone);    // if no zone specified for UTM coordinates, set to zone 29
                }

                while (ed.ExtractBlock("<BeginNode>", "<EndNode>"))
                    nodes.Add(new NetworkNode(this, ed));

                // The node loop has already passed through the file; rewinding makes the reach
                // search start again from the top.
                ed.RewindBuffer();

                while (ed.ExtractBlock("<BeginReach>", "<EndReach>"))
                    reaches.Add(new NetworkReach(this, ed));

                // Runs only after every node is loaded, because ConnectNetwork indexes nodes by ID
                // - 1.
                ConnectNetwork();
            }
            catch (Exception ex)
            {
                // Any failure while reading, including one from ConnectNetwork, surfaces as
                // InvalidDataException; IsNetworkFile turns it into false.
                throw new InvalidDataException(string.Format("The specified file {0} is not a valid network file", DrainageNetworkFile), ex);
            }
        }

        #endregion

        #region Other Properties

        public bool GeographicCoordinates
        {
            // Types 1 and 4 count as geographic, which is also how Save chooses the type it
            // writes.
            get
            {
                // coord_tip == 4 -> MOHID Lagrangian.
                return ((coord_tip == 1) || (coord_tip == 4));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Define upstream and downstream nodes and reaches
        /// and compute streahler order
        /// </summary>
        public void ConnectNetwork()
        {
            // assemble oriented network using node ids.
            
            foreach (NetworkNode N in nodes)
            {
                // Clearing first lets ConnectNetwork run again after edits without duplicate
                // links. A reach whose DownStreamNodeID equals this node's ID ends here, so it is
                // upstream of the node.
                N.UpStreamReaches.Clear();

                foreach (NetworkReach R in reaches)
                {
                    if (N.ID == R.DownStreamNodeID) N.UpStreamReaches.Add(R);
                }
            }
            
            foreach (NetworkNode N in nodes)
            {
                N.DownStreamReach = null;
                // DownStreamReach keeps the first matching reach in Reaches order.
                // DownStreamReaches keeps every match, so a splitting node has more than one.
                N.DownStreamReaches.Clear();

                int Number_DownStream_Reaches = 0;

                foreach (NetworkReach R in reaches)
                {
                    if (N.ID == R.UpStreamNodeID)
                    {
                        Number_DownStream_Reaches++;
                        if (Number_DownStream_Reaches == 1) N.DownStreamReach = R;
                        N.DownStreamReaches.Add(R);
                    }
                }
            }

            // parse network to set up streahler order values
            
            maxStrahlerOrder = 0;
            foreach (NetworkReach R in reaches)
            {
                R.StrahlerOrder = 0;
            }

            foreach (NetworkReach R in reaches)
            {
                // A reach whose upstream node has no incoming reaches is a source and takes its
                // base order.
                if (nodes[R.UpStreamNodeID - 1].UpStreamReaches.Count == 0)
                {
                    R.StrahlerOrder = R.BaseStrahlerOrderOrder;
                    maxStrahlerOrder = Math.Max(maxStrahlerOrder, R.StrahlerOrder);
                }
            }

            bool ok = true;

            // Repeats passes until one assigns nothing. A reach is assigned only once every reach
            // entering its upstream node has a non-zero order, and the value given is then at
            // least 1. Each repeating pass therefore lowers the number of zero orders and the loop
            // ends. Reaches in a cycle, or fed by one left at 0, stay at 0.
            while (ok)
            {
                ok = false;

                foreach (NetworkReach R in reaches)
                {
                    NetworkNode N = nodes[R.UpStreamNodeID - 1];

                    int Min_UpStream = int.MaxValue;
                    int Max_UpStream = int.MinValue;

                    foreach (NetworkReach Rup in N.UpStreamReaches)
                    {
                        Min_UpStream = Math.Min(Rup.StrahlerOrder, Min_UpStream);
                        Max_UpStream = Math.Max(Rup.StrahlerOrder, Max_UpStream);
                    }

                    // With no incoming reaches, Min_UpStream stays int.MaxValue. A source whose
                    // base order is 0 therefore enters here, and the final branch throws because
                    // it counts no upstream maxima.
                    if ((R.StrahlerOrder == 0) && (Min_UpStream > 0))
                    {
                        ok = true;

                        // One inflow inherits its order. Two equal inflows add one, so 2 and 2
                        // give 3. Two unequal inflows keep the larger, so 1 and 2 give 2.
                        if (N.UpStreamReaches.Count == 1)
                            R.StrahlerOrder = Max_UpStream;
                        else if (N.UpStreamReaches.Count == 2)
                        {
                            if (Min_UpStream == Max_UpStream)
                            {
                                R.StrahlerOrder = Max_UpStream + 1;
                                // maxStrahlerOrder changes only where an order can exceed every
                                // upstream one, since inherited values are already counted.
                                maxStrahlerOrder = Math.Max(maxStrahlerOrder, R.StrahlerOrder);
                            }
                            else
                            {
                                R.StrahlerOrder = Max_UpStream;
                            }
                        }
                        else
                        {
                            // With three or more inflows, the order rises only if the largest
                            // value occurs at least twice: 2,2,1 gives 3 while 2,1,1 gives 2.
                            int Cnt_Max_UpStream = 0;
                            foreach (NetworkReach Rup in N.UpStreamReaches)
                            {
                                if (Rup.StrahlerOrder == Max_UpStream)
                                    Cnt_Max_UpStream++;
                            }

                            if (Cnt_Max_UpStream == 0)
                                throw new InvalidOperationException("Internal error - ConnectNetwork");
                            if (Cnt_Max_UpStream == 1)
                                R.StrahlerOrder = Max_UpStream;
                            else
                            {
                                R.StrahlerOrder = Max_UpStream + 1;
                                maxStrahlerOrder = Math.Max(maxStrahlerOrder, R.StrahlerOrder);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Get Methods

        /// <summary>
        /// Get Node by ID
        /// </summary>
        /// <param name="NodeID">Node ID</param>
        /// <returns>The Node</returns>
        public NetworkNode GetNodeByID(int NodeID)
        {
            // Linear search by ID value, returning the first match or null; unlike the indexing
            // above, it does not depend on list position.
            foreach (NetworkNode N in nodes)
            {
                if (N.ID == NodeID) return N;
            }

            return null;
        }

        /// <summary>
        /// Get Node by External ID
        /// </summary>
        /// <param name="NodeID">Node ExternalID</param>
        /// <returns>The Node</returns>
        public NetworkNode GetNodeByExternalID(string NodeID)
        {
            foreach (NetworkNode N in nodes)
            {
                // Uses ordinal, case-sensitive string equality; the first match wins.
                if (N.ExternalID == NodeID) return N;
            }

            return null;
        }

        /// <summary>
        /// Get Reach by ID
        /// </summary>
        /// <param name="ReachID">Reach ID</param>
        /// <returns>The Reach</returns>
        public NetworkReach GetReachByID(int ReachID)
        {
            foreach (NetworkReach R in reaches)
            {
                if (R.ID == ReachID) return R;
            }

            return null;
        }

        /// <summary>
        /// Get Reach by External ID
        /// </summary>
        /// <param name="ReachID">Reach ExternalID</param>
        /// <returns>The Reach</returns>
        public NetworkReach GetReachByExternalID(string ReachID)
        {
            foreach (NetworkReach R in reaches)
            {
                if (R.ExternalID == ReachID) return R;
            }

            return null;
        }
        #endregion

        #region Save Methods

        /// <summary>
        /// Save the object to a File
        /// </summary>
        public void Save()
        {
            EnterData ed = new EnterData(fileName, FileAccess.Write,true);

            if (!String.IsNullOrEmpty(ProjProjectionString))
            {
                ed.WriteLine("PROJ4_STRING", ProjProjectionString);
            }

            // Writes 1 for types 1 and 4 and 2 for any other type, so a type 4 network reloads as
            // type 1.
            ed.WriteLine("COORDINATE_TYPE", (GeographicCoordinates ? 1 : 2));

            // ZONE is written only for type 2, the only type for which the constructor reads it
            // back.
            if (coord_tip == 2)
            {
                ed.WriteLine("ZONE", this.utmZone);
            }

            // Nodes are written before reaches, the order in which the constructor reads them.
            foreach (NetworkNode N in Nodes)
                N.WriteNodeToFile(ed);

            foreach (NetworkReach R in Reaches)
                R.WriteReachToFile(ed);

            ed.Save(true);
        }

        #endregion

        #region Geographic Methods

        /// <summary>
        /// Finds the node nearest to a point given on the network coordinates
        /// </summary>
        /// <param name="Point2">Point to check in the network coordinates</param>
        /// <returns>The nearest Node. Returns null if the network has no nodes.</returns>
        public NetworkNode GetNearestNode(IPoint Point2)
        {
            NetworkNode nearestNode = null;

            double mindist = double.MaxValue;
            foreach (NetworkNode n in nodes)
            {
                // Planar distance in the network's own coordinates, so in degrees for geographic
                // networks. The strict comparison keeps the first of equally near nodes.
                double dist = n.CoordinateAsGeometry.Distance(Point2);
                if (dist < mindist)
                {
                    mindist = dist;
                    nearestNode = n;
                }
            }

            return nearestNode;
        }

        /// <summary>
        /// Finds the reach nearest to a point
        /// </summary>
        /// <param name="Point2">Point to check for</param>
        /// <returns>The nearest Reach. Returns null if the network has no reaches.</returns>
        public NetworkReach GetNearestReach(IPoint Point2)
        {
            NetworkReach nearestReach = null;

            double mindist = double.MaxValue;
            foreach (NetworkReach r in reaches)
            {
                // Measures to each reach's NTSLine rather than to the cached Geometry, so a stale
                // cache does not affect it.
                double dist = r.NTSLine.Distance(Point2);
                if (dist < mindist)
                {
                    mindist = dist;
                    nearestReach = r;
                }
            }

            return nearestReach;  
        }

        /// <summary>
        /// Saves the Project as
        /// </summary>
        /// <param name="fileName">Path</param>
        public void SaveAs(string fileName)
        {
            this.fileName = fileName;
            Save();
        }

        /// <summary>
        /// Check if a file is a Network File
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool IsNetworkFile(string fileName)
        {
            try
            {
                // Parses the whole file and runs ConnectNetwork, so the check costs a full load.
                Network netw = new Network(fileName);

                return true;
            }

            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region Derivated Matrixes

        public void ResetDerivatedMatrixes()
        {
            // Clears only the Geometry cache; node links and Strahler orders need a separate call
            // to ConnectNetwork.
            geometry = null;
        }

        #endregion

        #region Projection Methods

        /// <summary>
        /// Stays 0 unless the file constructor sets it to 29 or to the file's ZONE; Save writes it
        /// only for type 2.
        /// </summary>
        int utmZone = 0;

        /// <summary>
        /// Projection text stored and exported as PROJ4 string
        /// </summary>
        public string ProjProjectionString { get; set; }
        #endregion
    }
}
