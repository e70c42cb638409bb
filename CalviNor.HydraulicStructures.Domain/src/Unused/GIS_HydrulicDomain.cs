/*
 * Defines network element classes in the Unused namespace, most of them thin subclasses of Node,
 * Valve, Tank, Pump, WaterStructure or WaterContainer. Each class has a parameterless constructor.
 * The point-based classes can also take an element id, a description and a point, which they copy
 * into ElementId, Name and Geometry. Gutter and PressurePipe instead put the description into
 * Description and take two end nodes or points, reading their X and Y. Valve is the base for the
 * valve subclasses here and holds their shared type, diameter and elevation data, while CheckValve
 * and SurgeValve derive from Node instead.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using System;
using CalviNor.HydraulicStructures.Domain.IrrigationNetwork;
using CalviNor.HydraulicStructures.Domain.WaterSupply;

namespace CalviNor.HydraulicStructures.Domain.Unused
{
    /// <summary>
    /// Adds nothing to Valve and has only a parameterless constructor, so id, name and geometry
    /// must be set after construction.
    /// </summary>
    public class AirValve : Valve
    {
        public AirValve()


        {
        }
    }

    /// <summary>
    /// Serializable node holding ground, rim and diameter values plus inlet and shape text;
    /// SetRimToGroundElevation is only stored, and nothing here copies ElevationGround into
    /// RimElevation.
    /// </summary>
    [Serializable]
    public class CatchBasin : Node


    {
        public virtual double ElevationGround { get; set; }
        public virtual bool SetRimToGroundElevation { get; set; }
        public virtual double RimElevation { get; set; }
        public virtual string StructureShapeType { get; set; }
        public virtual double Diameter { get; set; }
        public virtual string InletType { get; set; }

        public virtual double Flow { get; set; }

        public CatchBasin()
        {
        }
    }

    /// <summary>
    /// Derives from Node, not Valve, so it has none of Valve's ValveType, Diameter or Elevation.
    /// </summary>
    [Serializable]
    public class CheckValve : Node
    {
        public CheckValve()
        {
        }

        /// <summary>
        /// Copies the id into ElementId, the description into Name and the point into Geometry; the
        /// other point-based constructors in this namespace repeat the same three assignments.
        /// </summary>
        public CheckValve(int id, String description, IPoint geometry)


        {
            ElementId = id;
            Name = description;
            Geometry = geometry;
        }
    }

    public class DischargeToATM : Node
    {
        public DischargeToATM()


        {
        }
    }


    /// <summary>
    /// Like the other valve subclasses, FCV adds no members; its kind is carried by the class
    /// itself, separately from Valve's ValveType string.
    /// </summary>
    [Serializable]
    public class FCV : Valve
    {
        public FCV()


        {
        }
    }

    [Serializable]
    public class GPV : Valve
    {
        public GPV()
        {
        }

        public GPV(int elementId, String description, IPoint geometry)


        {
            ElementId = elementId;
            Name = description;
            Geometry = geometry;
        }
    }

    /// <summary>
    /// Serializable open-channel segment between two nodes, with a trapezoid's bottom width, side
    /// slopes and depth and a Manning value, all zero until set.
    /// </summary>
    [Serializable]
    public class Gutter : WaterStructure
    {
        public virtual Node StartNode { get; set; }
        public virtual Node EndNode { get; set; }
        public virtual String OpenCrossSection { get; set; }
        public virtual double BottomWidth { get; set; }
        public virtual double SloppeRightSide { get; set; }
        public virtual double SloppeLeftSide { get; set; }
        public virtual double TrapezoidalChannelDepth { get; set; }
        public virtual double Mannings { get; set; }

        public Gutter()
        {
        }

        /// <summary>
        /// Chains to the parameterless constructor and then stores the id, description and nodes;
        /// both nodes must be non-null and have IPoint geometry, because their X and Y are read
        /// through a cast that throws InvalidCastException for other geometry types.
        /// </summary>
        public Gutter(int elementID, String description, Node startNode, Node endNode) : this()


        {
            ElementId = elementID;
            Description = description;
            StartNode = startNode;
            EndNode = endNode;

            var startCoordinates = new Coordinate(((IPoint)StartNode.Geometry).X, ((IPoint)StartNode.Geometry).Y);
            var endCoordinates = new Coordinate(((IPoint)EndNode.Geometry).X, ((IPoint)EndNode.Geometry).Y);
        }
    }

    public class Hydrant : Node
    {
        public Hydrant()


        {
        }
    }

    /// <summary>
    /// HydropneumaticTank and HydroTank are both empty Tank subclasses; only HydropneumaticTank is
    /// marked Serializable.
    /// </summary>
    [Serializable]
    public class HydropneumaticTank : Tank
    {
        public HydropneumaticTank()


        {
        }
    }   

    public class HydroTank : Tank
    {
        public HydroTank()


        {
        }
    }

    [Serializable]
    public class IsolationValve : Valve
    {
        public IsolationValve()
        {
        }

        public IsolationValve(int elementID, String description, IPoint geometry)


        {
            ElementId = elementID;
            Name = description;
            Geometry = geometry;
        }
    }

    public class LACValve : Valve
    {
        public LACValve()
        {
        }
    }

    /// <summary>
    /// Serializable node with ground, rim and invert elevations, a diameter, a cover flag and a
    /// shape choice; as in CatchBasin, SetRimToGroundElevation is only stored.
    /// </summary>
    [Serializable]
    public class Manhole : Node
    {
        public virtual double ElevationGround { get; set; }
        public virtual bool SetRimToGroundElevation { get; set; }
        public virtual double RimElevation { get; set; }
        public virtual double ElevationInvert { get; set; }
        public virtual double Diameter { get; set; }
        public virtual bool BoltedCover { get; set; }
        /// <summary>
        /// The shape enum starts at 1, so a new Manhole's StructureShape is 0, which names neither
        /// member until a value is set.
        /// </summary>
        public virtual StructureShapeType StructureShape { get; set; }


        public Manhole()


        {
        }

        public Manhole(int elementID, String description, IPoint geometry)


        {
            ElementId = elementID;
            Name = description;
            Geometry = geometry;
        }

        public enum StructureShapeType
        {
            CircularStrucutre = 1,
            RectangularStructure = 2
        }
    }

    [Serializable]
    public class PBV : Valve
    {
        public PBV()
        {
        }

        public PBV(int elementId, String description, IPoint geometry)


        {
            ElementId = elementId;
            Name = description;
            Geometry = geometry;
        }
    }

    public class PeriodicHeadFlow : Node
    {
        public PeriodicHeadFlow()


        {
        }
    }

    [Serializable]
    public class PressureJunction : Node
    {
        public virtual double ElevationGround { get; set; }
        public virtual double Elevation { get; set; }

        public PressureJunction()


        {
        }

        public PressureJunction(int elementID, String description, IPoint geometry)


        {
            ElementId = elementID;
            Name = description;
            Geometry = geometry;
        }
    }

    /// <summary>
    /// Serializable pressurized segment with a diameter, two invert elevations and a Manning value;
    /// SetInvertToStopNode is only stored, and nothing here derives an invert from a node.
    /// </summary>
    [Serializable]
    public class PressurePipe : WaterStructure
    {
        public virtual Node StartNode { get; set; }
        public virtual Node EndNode { get; set; }

        public virtual double Diameter { get; set; }
        public virtual bool SetInvertToStopNode { get; set; }
        public virtual double ElevationStartInvert { get; set; }
        public virtual double ElevationStopInvert { get; set; }
        public virtual double Mannings { get; set; }

        public PressurePipe()


        {
        }

        /// <summary>
        /// Follows the same steps as Gutter's node constructor: both end nodes must be non-null and
        /// carry IPoint geometry, or the casts throw.
        /// </summary>
        public PressurePipe(int elementID, String description, Node startNode, Node endNode) : this()


        {
            ElementId = elementID;
            Description = description;
            StartNode = startNode;
            EndNode = endNode;

            var startCoordinates = new Coordinate(((IPoint)StartNode.Geometry).X, ((IPoint)StartNode.Geometry).Y);
            var endCoordinates = new Coordinate(((IPoint)EndNode.Geometry).X, ((IPoint)EndNode.Geometry).Y);
        }

        /// <summary>
        /// Takes end points instead of nodes and reads only their X and Y, so StartNode and EndNode
        /// stay null; a null point throws NullReferenceException.
        /// </summary>
        public PressurePipe(int elementID, String description, IPoint startP, IPoint endP) : this()


        {
            ElementId = elementID;
            Description = description;

            var startCoordinates = new Coordinate(startP.X, startP.Y);
            var endCoordinates = new Coordinate(endP.X, endP.Y);

        }
    }

    [Serializable]
    public class PRV : Valve
    {
        public PRV()


        {
        }

        public PRV(int elementId, String description, IPoint geometry)


        {
            ElementId = elementId;
            Name = description;
            Geometry = geometry;
        }
    }

    [Serializable]
    public class PSV : Valve
    {
        public PSV()


        {
        }

        public PSV(int elementId, String description, IPoint geometry)


        {
            ElementId = elementId;
            Name = description;
            Geometry = geometry;
        }
    }

    [Serializable]
    public class RuptureDisk : Node
    {
        public RuptureDisk()


        {
        }

        public RuptureDisk(int id, String description, IPoint geometry)


        {
            ElementId = id;
            Name = description;
            Geometry = geometry;
        }
    }

    /// <summary>
    /// Node with a single Elevation value that the constructors do not set, so it is zero until
    /// assigned.
    /// </summary>
    [Serializable]
    public class SpotElevation : Node
    {
        public virtual double Elevation { get; set; }

        public SpotElevation()


        {
        }

        public SpotElevation(int elementID, String description, IPoint geometry)


        {
            ElementId = elementID;
            Name = description;
            Geometry = geometry;
        }
    }


    [Serializable]
    public class SurgeTank : Tank
    {
        public SurgeTank()


        {
        }

        public SurgeTank(int elementId, String description, IPoint geometry)


        {
            ElementId = elementId;
            Name = description;
            Geometry = geometry;
        }
    }

    /// <summary>
    /// Like CheckValve, derives from Node rather than Valve.
    /// </summary>
    [Serializable]
    public class SurgeValve : Node
    {
        public SurgeValve()


        {
        }

        public SurgeValve(int id, String description, IPoint geometry)


        {
            ElementId = id;
            Name = description;
            Geometry = geometry;
        }
    }

    [Serializable]
    public class TCV : Valve
    {
        public TCV()


        {
        }

        public TCV(int elementId, String description, IPoint geometry)


        {
            ElementId = elementId;
            Name = description;
            Geometry = geometry;
        }
    }

    /// <summary>
    /// WaterContainer with minimum and maximum volume, connector lists and volume storages; the
    /// constructor gives none of these an initial value.
    /// </summary>
    [Serializable]
    public class TreatmentPlant : WaterContainer
    {
        public virtual double MaximumVolume { get; set; }
        public virtual double MinimumVolume { get; set; }

        public virtual IList<WaterObjectConnector> InflowConnections
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public virtual IList<WaterObjectConnector> OutflowConnections { get; set; }

        public virtual IList<VolumeStorage> VolumeStorages { get; set; }

        public override double GetSurfaceAreaFromVolume(double volume)
        {
            throw new NotImplementedException();
        }

        public override double GetLevelFromVolume(double volume)
        {
            throw new NotImplementedException();
        }

        public override double GetDepthFromVolume(double volume)
        {
            throw new NotImplementedException();
        }

        public override double GetVolumeFromLevel(double level)
        {
            throw new NotImplementedException();
        }

        #region                                                      Constructors

        public TreatmentPlant()


        {
        }

        #endregion
    }

    /// <summary>
    /// Base for the valve types in this namespace, adding a downstream pipe id, an initial-status
    /// flag, an elevation, a diameter and a free-text ValveType that no subclass here sets.
    /// </summary>
    [Serializable]
    public class Valve : Node
    {
        /// <summary>
        /// Refers to the downstream pipe by int id rather than by object, so reaching the pipe
        /// needs a lookup elsewhere.
        /// </summary>
        public virtual int DownstreamPipeID { get; set; }
        public virtual bool IsInitialStatusActive { get; set; }

        public virtual double Elevation { get; set; }

        public virtual double Diameter
        {
            get; set;
        }
        /// <summary>
        /// FCV
        /// PRV
        /// PSV
        /// PBV
        /// TCV
        /// GPV
        /// IsolationValve
        /// PipeBreakValve
        /// PumpStationCloseDownValve
        /// CheckValve
        /// PumpStationStartUpValve
        /// PressureReliefValve
        /// AirReleaseValve
        /// FireHydrant
        /// WM/WWTP Operation/Maintanance/FireFight Valves
        /// PRV + check Valve
        /// DualFireHydrant
        ///     Priority valves
        /// </summary>
        public virtual string ValveType
        {
            get; set;
        }

        public Valve()


        {
        }

        /// <summary>
        /// Makes the same ElementId, Name and Geometry assignments as the subclass constructors,
        /// which repeat them instead of chaining here.
        /// </summary>
        public Valve(int elementId, String description, IPoint geometry)
        {
            ElementId = elementId;
            Name = description;
            Geometry = geometry;
        }
    }

    public class VaribleSpeedPump : Pump
    {
        public VaribleSpeedPump()


        {
        }
    }

    /// <summary>
    /// Mirrors TreatmentPlant's volume and connector members, but as non-virtual auto-properties
    /// that the constructor leaves at zero or null.
    /// </summary>
    [Serializable]
    public class WaterBody : WaterContainer
    {
        public double MaximumVolume { get; set; }
        public double MinimumVolume { get; set; }

        public IList<WaterObjectConnector> InflowConnections { get; set; }
        public IList<WaterObjectConnector> OutflowConnections { get; set; }
        public IList<VolumeStorage> VolumeStorages { get; set; }

        public override double GetSurfaceAreaFromVolume(double volume)
        {
            throw new NotImplementedException();
        }

        public override double GetLevelFromVolume(double volume)
        {
            throw new NotImplementedException();
        }

        public override double GetDepthFromVolume(double volume)
        {
            throw new NotImplementedException();
        }

        public override double GetVolumeFromLevel(double level)
        {
            throw new NotImplementedException();
        }

        #region                                                      Constructors

        public WaterBody()


        {
        }

        #endregion
    }

    /// <summary>
    /// Serializable node with a volume-type choice, a list of depth-area points and an invert
    /// elevation.
    /// </summary>
    [Serializable]
    public class WetWell : Node
    {
        /// <summary>
        /// WetWellVolumeType starts at 1, so a new WetWell holds 0 here, which matches no member
        /// until it is set.
        /// </summary>
        public virtual WetWellVolumeType WWVolumeType { get; set; }
        /// <summary>
        /// Neither constructor creates this list, so it is null until assigned.
        /// </summary>
        public virtual IList<DepthAreaCurve> WWDepthAreaCurve { get; set; }
        public virtual double ElevationInvert { get; set; }
        #region                                                      WET WELL constructors

        public WetWell()


        {
        }

        public WetWell(int idElement, String description, IPoint geometry)


        {
            ElementId = idElement;
            Name = description;
            Geometry = geometry;
        }

        #endregion

        public enum WetWellVolumeType
        {
            WettWellDepth_AreaCurve = 1,
            WetWellConstantArea = 2,
            WetWellAreaFunction = 3
        }

        /// <summary>
        /// Value-type pair with public mutable fields; reading list[i] gives a copy, so assigning
        /// list[i].depth does not compile and the whole item must be replaced.
        /// </summary>
        public struct DepthAreaCurve
        {
            public double depth;
            public double area;
        }
    }

}
