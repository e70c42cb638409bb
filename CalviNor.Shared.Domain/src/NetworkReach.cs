/*
 * Represents a straight link between two nodes of a drainage network, stored as the upstream and
 * downstream node IDs. The node objects are looked up lazily through the owning Network's
 * GetNodeByID and cached, and the ID setters clear that cache and the cached line so the next
 * access resolves again. Terrain extremes, slopes, length, name and render sizes all go through
 * those resolved nodes, so the network must hold both IDs before any of them is read. The file
 * constructor and WriteReachToFile exchange the same keys between <BeginReach> and <EndReach>.
 */
using System;
using CalviNor.Utils;
using CalviNor.Utils.HDF;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Distance;

namespace CalviNor.Shared.Domain
{
    public class NetworkReach
    {
        Network drainageNetwork;

        /// <summary>
        /// A new reach starts active, with base Strahler order 1 and subsystem 0; its nodes are not
        /// looked up until first used.
        /// </summary>
        public NetworkReach(Network network, int id, int upNode, int downNode)
        {
            this.ID = id;
            this.upStreamNodeID = upNode;
            this.downStreamNodeID = downNode;
            this.drainageNetwork = network;
            this.BaseStrahlerOrderOrder = 1;
            this.SubSystem = 0;
            this.Active = true;
        }

        #region Identification

        int id;

        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        public string ExternalID { get; set; }

        int upStreamNodeID;

        /// <summary>
        /// Changing the ID drops the cached node and line, so both are rebuilt from the new ID on
        /// the next read; DownStreamNodeID does the same for its side.
        /// </summary>
        public int UpStreamNodeID
        {
            get { return upStreamNodeID; }
            set
            {
                upStreamNodeID = value;
                this.upstreamNode = null;
                this.ntsLine = null;
            }
        }

        int downStreamNodeID;

        public int DownStreamNodeID
        {
            get { return downStreamNodeID; }
            set
            {
                downStreamNodeID = value;
                this.downstreamNode = null;
                this.ntsLine = null;
            }
        }

        NetworkNode upstreamNode;

        /// <summary>
        /// Resolves the node once through the network and caches it. If the lookup gives null,
        /// nothing is cached and the lookup repeats on every read; DownStreamNode works the same
        /// way.
        /// </summary>
        public NetworkNode UpStreamNode
        {
            get
            {
                if (upstreamNode == null)
                {
                    upstreamNode = drainageNetwork.GetNodeByID(upStreamNodeID);
                }
                return upstreamNode;
            }
        }

        NetworkNode downstreamNode;

        public NetworkNode DownStreamNode
        {
            get
            {
                if (downstreamNode == null)
                {
                    downstreamNode = drainageNetwork.GetNodeByID(downStreamNodeID);
                }
                return downstreamNode;
            }
        }

        /// <summary>
        /// Picks the lower of the two node terrain levels; when they are equal the upstream value
        /// is returned, which is the same number.
        /// </summary>
        public double MinimumTerrainLevel
        {
            get
            {
                if (DownStreamNode.TerrainValue < UpStreamNode.TerrainValue)
                {
                    return DownStreamNode.TerrainValue;
                }
                return UpStreamNode.TerrainValue;
            }
        }

        public double MaximumTerrainLevel
        {
            get
            {
                if (DownStreamNode.TerrainValue < UpStreamNode.TerrainValue)
                {
                    return UpStreamNode.TerrainValue;
                }
                return DownStreamNode.TerrainValue;
            }
        }

        /// <summary>
        /// Midpoint of the two terrain levels; for example, 12 and 8 give 10.
        /// </summary>
        public double AverageTerrainLevel
        {
            get
            {
                return (MinimumTerrainLevel + MaximumTerrainLevel) / 2.0;
            }
        }

        public int SubSystem { get; set; }
        public double MaxDepth { get; set; }
        /// <summary>
        /// Joins the two node names with " - ", so nodes named A and B give "A - B"; a node whose
        /// name was never set contributes an empty string.
        /// </summary>
        public string Name
        {
            get
            {
                return UpStreamNode.Name + " - " + DownStreamNode.Name ;
            }

        }

        #endregion

        #region Spatial Data

        ILineString ntsLine;

        /// <summary>
        /// Built on first read as a two-point LineString from the upstream to the downstream
        /// coordinate, then cached. Changing either node ID clears it, and a line can also be
        /// assigned directly.
        /// </summary>
        public ILineString NTSLine
        {
            get
            {
                if (ntsLine == null)
                {
                    Coordinate[] coordinateArray = new Coordinate[2];
                    coordinateArray[0] = UpStreamNode.Coordinate;
                    coordinateArray[1] = DownStreamNode.Coordinate;

                    ntsLine = new LineString(coordinateArray);
                }
                return ntsLine;
            }
            set { ntsLine = value; }
        }

        public int BaseStrahlerOrderOrder { get; set; }

        int strahlerOrder;

        public int StrahlerOrder
        {
            get { return strahlerOrder; }
            set { strahlerOrder = value; }
        }

        double renderSurfaceWidth;

        /// <summary>
        /// A stored magnitude below 1e-10 counts as unset, so the getter fills it from the upstream
        /// node's TopWidth, or 1 when that node has no cross-section. If TopWidth is itself 0 the
        /// value stays unset and the fill repeats on each read. RenderBottomWidth and RenderHeight
        /// follow the same rule using BottomWidth and Height.
        /// </summary>
        public double RenderSurfaceWidth
        {
            get
            {
                if (Math.Abs(renderSurfaceWidth) < 1e-10)
                {
                    renderSurfaceWidth = UpStreamNode.CrossSection != null ? UpStreamNode.CrossSection.TopWidth : 1;
                }
                return renderSurfaceWidth; }
            set { renderSurfaceWidth = value; }
        }

        double renderBottomWidth;

        public double RenderBottomWidth
        {
            get 
            {
                if (Math.Abs(renderBottomWidth) < 1e-10)
                {
                    renderBottomWidth = UpStreamNode.CrossSection != null ? UpStreamNode.CrossSection.BottomWidth : 1;
                }
                return renderBottomWidth; 
            }
            set { renderBottomWidth = value; }
        }

        double renderHeight;

        public double RenderHeight
        {
            get 
            {
                if (Math.Abs(renderHeight) < 1e-10)
                {
                    renderHeight = UpStreamNode.CrossSection != null ? UpStreamNode.CrossSection.Height : 1;
                }
                return renderHeight; 
            }
            set { renderHeight = value; }
        }

        /// <summary>
        /// Drop in MinLevel from the upstream to the downstream node, divided by Length; for
        /// example, 10 and 8 over 400 give 0.005. When both nodes sit at one point Length is 0, and
        /// the double division then yields infinity or NaN rather than an exception.
        /// </summary>
        public double BottomSlope
        {
            get
            {
                double upst = this.UpStreamNode.MinLevel;
                double downst = this.DownStreamNode.MinLevel;

                return (upst - downst) / Length;
            }
        }

        /// <summary>
        /// Same form as BottomSlope, but uses the nodes' terrain levels instead of their MinLevel.
        /// </summary>
        public double TerrainSlope
        {
            get
            {
                double upst = this.UpStreamNode.TerrainValue;
                double downst = this.DownStreamNode.TerrainValue;

                return (upst - downst) / Length;
            }
        }

        /// <summary>
        /// Uses GPSUtility when the network is flagged as geographic; otherwise it returns the
        /// planar distance between the two node points from NetTopologySuite.
        /// </summary>
        public double Length
        {
            get
            {
                if (drainageNetwork.GeographicCoordinates)
                {
                    return GPSUtility.CalculateDistanceBetweenGPSCoordinates(this.UpStreamNode.CoordinateAsGeometry as IPoint, this.DownStreamNode.CoordinateAsGeometry as IPoint);
                }
                return UpStreamNode.CoordinateAsGeometry.Distance(DownStreamNode.CoordinateAsGeometry);
            }
        }
        
        #endregion

        public bool Active { get; set; }

        #region File Reading and Writing

        /// <summary>
        /// Reads a reach by key and stores only the node IDs; the node objects are resolved later
        /// through the network. ACTIVE is seeded with true and BASE_STRAHLER with 1, matching the
        /// defaults of the other constructor.
        /// </summary>
        public NetworkReach(Network DrainageNetwork, EnterData DNet)
        {
            int iD = default(int);
            DNet.GetData("ID", ref iD);
            this.id = iD;

            int upStream = default(int);
            DNet.GetData("UPSTREAM_NODE", ref upStream);
            this.upStreamNodeID = upStream;

            int downStream = default(int);
            DNet.GetData("DOWNSTREAM_NODE", ref downStream);
            this.downStreamNodeID = downStream;

            bool active = true;
            DNet.GetData("ACTIVE", ref active);
            this.Active = active;

            int baseStrahlerOrder = 1;
            DNet.GetData("BASE_STRAHLER", ref baseStrahlerOrder);
            this.BaseStrahlerOrderOrder = baseStrahlerOrder;

            this.drainageNetwork = DrainageNetwork;
        }

        /// <summary>
        /// Writes ID, both node IDs and ACTIVE on every call, but BASE_STRAHLER only when it
        /// differs from 1, the value the reader seeds it with.
        /// </summary>
        public void WriteReachToFile(EnterData NewFile)
        {
            NewFile.WriteLine("<BeginReach>");

            NewFile.WriteLine("ID", id);
            NewFile.WriteLine("UPSTREAM_NODE", upStreamNodeID);
            NewFile.WriteLine("DOWNSTREAM_NODE", downStreamNodeID);

            if (this.BaseStrahlerOrderOrder != 1)
            {
                NewFile.WriteLine("BASE_STRAHLER", this.BaseStrahlerOrderOrder);
            }

            NewFile.WriteLine("ACTIVE", Active);

            NewFile.WriteLine("<EndReach>");
        }

        #endregion

        /// <summary>
        /// Reaches compare equal by ID alone, whatever their node IDs or network.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }

            if (obj is NetworkReach)
            {
                if ((obj as NetworkReach).ID == ID) { return true; }
            }
            return false;
        }

        public override string ToString()
        {
            return this.ID.ToString();
        }
    }
}
