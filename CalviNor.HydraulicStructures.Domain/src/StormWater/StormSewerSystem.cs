/*
 * Holds the storm-water model's data types: cross sections, curves, transects, catchments, flow
 * dividers, orifices, and a WaterDrainageSystem aggregate that gathers them in lists. The curve
 * and divider types each pair an enum with static methods that convert between the enum and
 * keyword text in both directions. WaterDrainageSystem creates every list empty in its
 * constructor, and its Add methods only append to those lists. Of those lists, only Pipes and
 * Junctions carry NHibernate mapping attributes. Catchment and Orifice build on the Node and Link
 * bases, with constructors that set a name plus either a geometry or two end nodes.
 */
using System;
using System.Collections.Generic;
using CalviNor.HydraulicStructures.Domain.IrrigationNetwork;
using CalviNor.Shared.Domain;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using NHibernate.Mapping.Attributes;
using Pattern = CalviNor.Shared.Domain.Pattern;

namespace CalviNor.HydraulicStructures.Domain.StormWater
{
    /// <summary>
    /// Plain data holder with four numeric shape dimensions, a text Type, a barrel count and a
    /// culvert code; nothing here checks which of Geometry1 to Geometry4 matter for a given Type.
    /// </summary>
    public class CrossSection
    {
        public virtual double Geometry1 { get; set; }
        public virtual double Geometry2 { get; set; }
        public virtual double Geometry3 { get; set; }
        public virtual double Geometry4 { get; set; }
        public virtual Link Link { get; set; }
        public virtual string Type { get; set; }
        public virtual int Barrels { get; set; }
        public virtual string CulvertCode { get; set; }
    }

    /// <summary>
    /// Adds a CurveType tag to DataCurve; the two static methods map each of the ten enum members
    /// to a short keyword and back, so GetTypeFromString(GetStringFromType(x)) returns x for every
    /// member.
    /// </summary>
    public class StromWaterDataCurve : DataCurve
    {
        public enum CurveTypes
        {
            ControlCurve,
            DiversionCurve,
            PumpCurve1,
            PumpCurve2,
            PumpCurve3,
            PumpCurve4,
            RatingCurve,
            ShapeCurve,
            StorageCurve,
            TidalCurves
        }

        public CurveTypes CurveType { get; set; }

        /// <summary>
        /// Gives the keyword without the Curve suffix, e.g. PumpCurve3 gives "Pump3" and
        /// TidalCurves gives "Tidal"; the default branch is reached only by a value cast from an
        /// int outside the enum.
        /// </summary>
        public static string GetStringFromType(CurveTypes curveCurveType)
        {
            switch (curveCurveType)
            {
                case CurveTypes.ControlCurve:
                    return "Control";
                case CurveTypes.DiversionCurve:
                    return "Diversion";
                case CurveTypes.PumpCurve1:
                    return "Pump1";
                case CurveTypes.PumpCurve2:
                    return "Pump2";
                case CurveTypes.PumpCurve3:
                    return "Pump3";
                case CurveTypes.PumpCurve4:
                    return "Pump4";
                case CurveTypes.RatingCurve:
                    return "Rating";
                case CurveTypes.ShapeCurve:
                    return "Shape";
                case CurveTypes.StorageCurve:
                    return "Storage";
                case CurveTypes.TidalCurves:
                    return "Tidal";
                default:
                    throw new ArgumentOutOfRangeException("curveCurveType", curveCurveType, null);
            }
        }

        public static CurveTypes GetTypeFromString(string curveType)
        {
            // Trim allows padding, so " Storage " gives StorageCurve, but matching is
            // case-sensitive: "storage" throws ArgumentOutOfRangeException, and a null argument
            // throws NullReferenceException at Trim.
            switch (curveType.Trim())
            {
                case "Control":  return CurveTypes.ControlCurve;
                case "Diversion": return CurveTypes.DiversionCurve;
                case "Pump1": return CurveTypes.PumpCurve1;
                case "Pump2": return CurveTypes.PumpCurve2;
                case "Pump3": return CurveTypes.PumpCurve3;
                case "Pump4": return CurveTypes.PumpCurve4;
                case "Rating": return CurveTypes.RatingCurve;
                case "Shape": return CurveTypes.ShapeCurve;
                case "Storage": return CurveTypes.StorageCurve;
                case "Tidal": return CurveTypes.TidalCurves;
                default: throw new ArgumentOutOfRangeException("curveType", curveType, null);
            }
        }
    }

    /// <summary>
    /// Serializable profile with three Manning values, two overbank end stations and a list of
    /// number pairs; NumberStations is a separate field and is not derived from the list's count.
    /// </summary>
    [Serializable]
    public class Transect
    {
        public double ManningRight { get; set; }
        public double ManningLeft { get; set; }
        public double ManningChannel { get; set; }
        public string Name { get; set; }
        public int NumberStations { get; set; }
        public double StationEndLeftOverbank { get; set; }
        public double StationEndRightOverbank { get; set; }

        public List<KeyValuePair<double, double>> ElevationStationPairs { get; set; }

        /// <summary>
        /// Creates the pair list empty so callers can add to it at once without a null check.
        /// </summary>
        public Transect()
        {
            ElevationStationPairs = new List<KeyValuePair<double, double>>();
        }
    }

    /// <summary>
    /// NHibernate entity with a database-generated ID; DynamicUpdate makes UPDATE statements carry
    /// only the columns that changed.
    /// </summary>
    [Class(DynamicUpdate = true)]
    public class WaterDrainageSystem
    {
        [Id(Name = "ID")]
        [Generator(1, Class = "native")]
        public virtual long ID { get; set; }

        [Property]
        public virtual string Name { get; set; }

        [Property]
        public virtual string Description { get; set; }

        /// <summary>
        /// Inverse means the Pipe side owns the WATERDRAINAGESYSTEM_ID column, so adding to this
        /// list alone does not set it; all-delete-orphan cascades saves and deletes to the pipes
        /// and deletes a pipe that is removed from the list.
        /// </summary>
        [Bag(Name = "Pipes", Inverse = true, Cascade = "all-delete-orphan")]
        [Key(1, Column = "WATERDRAINAGESYSTEM_ID")]
        [OneToMany(2, ClassType = typeof(Pipe))]
        public virtual IList<Pipe> Pipes { get; set; }

        [Bag(Name = "Junctions", Inverse = true, Cascade = "all-delete-orphan")]
        [Key(1, Column = "WATERDRAINAGESYSTEM_ID")]
        [OneToMany(2, ClassType = typeof(Junction))]
        public virtual IList<Junction> Junctions { get; set; }

        /// <summary>
        /// These lists carry no mapping attributes, unlike Pipes and Junctions above.
        /// </summary>
        public virtual IList<Catchment> Catchments { get; set; }
        public virtual IList<NamedGeometry> Vertices { get; set; }
        public virtual IList<OutFall> Outfalls { get; set; }
        public virtual IList<Outlet> Outlets { get; set; }
        public virtual IList<StorageUnit> StorageUnits { get; set; }
        public virtual IList<Pump> Pumps { get; set; }
        public virtual IList<PumpCurve> PumpCurves { get; set; }
        /// <summary>
        /// AddLateralInflows appends here and not to Junctions, so a junction appears in both lists
        /// only if it is also passed to AddJunction.
        /// </summary>
        public virtual IList<Junction> Lateralnflows { get; set; }
        public virtual IList<Pattern> Patterns { get; set; }
        public virtual IList<Transect> Transects { get; set; }

        /// <summary>
        /// Every collection starts as an empty List so the Add methods never meet a null list; the
        /// virtual setters let NHibernate put its own collections in Pipes and Junctions when
        /// loading.
        /// </summary>
        public WaterDrainageSystem()


        {
            Pipes = new List<Pipe>();
            Junctions = new List<Junction>();
            Catchments = new List<Catchment>();
            Vertices = new List<NamedGeometry>();
            Outfalls = new List<OutFall>();
            Outlets = new List<Outlet>();
            StorageUnits = new List<StorageUnit>();
            Pumps = new List<Pump>();
            PumpCurves = new List<PumpCurve>();
            Lateralnflows = new List<Junction>();
            Patterns = new List<Pattern>();
            Transects = new List<Transect>();
        }
        /// <summary>
        /// Like every Add method in this class, this appends with no null or duplicate check and
        /// sets no back-reference on the added item.
        /// </summary>
        public virtual void AddPipe(Pipe pipe)
        {
            Pipes.Add(pipe);
        }

        public virtual void AddJunction(Junction junction)
        {
            Junctions.Add(junction);
        }

        public virtual void AddCachement(Catchment catchement)
        {
            Catchments.Add(catchement);
        }

        public virtual void AddVertice(NamedGeometry vertice)
        {
            Vertices.Add(vertice);
        }

        public virtual void AddOutfall(OutFall outfall)
        {
            Outfalls.Add(outfall);
        }

        public virtual void AddOutlets(Outlet outlet)
        {
            Outlets.Add(outlet);
        }

        public virtual void AddStorageUnits(StorageUnit storage)
        {
            StorageUnits.Add(storage);
        }

        public virtual void AddPumps(Pump pump)
        {
            Pumps.Add(pump);
        }

        public virtual void AddPumpCurves(PumpCurve pumpCurve)
        {
            PumpCurves.Add(pumpCurve);
        }

        public virtual void AddLateralInflows(Junction junction)
        {
            Lateralnflows.Add(junction);
        }

        public virtual void AddPattern(Pattern pattern)
        {
            Patterns.Add(pattern);
        }

        public virtual void AddTransect(Transect transect)
        {
            Transects.Add(transect);
        }
    }
    /// <summary>
    /// Serializable node with a rainfall choice and a list of extra geometries; the constructor
    /// does not create GeometryPoints, so it stays null until assigned.
    /// </summary>
    [Serializable]
    public class Catchment : Node
    {
        public virtual bool UseLocalRainfall { get; set; }
        public virtual int LocalStormEventId { get; set; }
        public virtual List<IGeometry> GeometryPoints { get; set; }

        /// <summary>
        /// The description becomes the node's Name and the point becomes its Geometry; this is the
        /// only constructor, so every Catchment starts with both set.
        /// </summary>
        public Catchment( string description, IPoint geometry)
        {
            Name = description;
            Geometry = geometry;
        }
    }

    /// <summary>
    /// Node that stores a link name, a DividerTypes kind and its remaining settings as one raw
    /// Parameters string, which is not parsed here.
    /// </summary>
    public class Divider : Node
    {
        public string DivertedLink { get; set; }
        public DividerTypes DividerType { get; set; }
        public string Parameters { get; set; }

        public enum DividerTypes
        {
            Cutoff,
            Tabular,
            Weir,
            Overflow
        }

        /// <summary>
        /// Matches case-insensitively but without trimming, so "weir" and "WEIR" give Weir while "
        /// Weir" or null throw NotImplementedException; the upper-case text from GetDividerString
        /// parses back to the same value.
        /// </summary>
        public static DividerTypes ParseDividerType(string value)
        {
            if (StringComparer.InvariantCultureIgnoreCase.Equals(value, "Cutoff"))
                return DividerTypes.Cutoff;
            if (StringComparer.InvariantCultureIgnoreCase.Equals(value, "Tabular"))
                return DividerTypes.Tabular;
            if (StringComparer.InvariantCultureIgnoreCase.Equals(value, "Weir"))
                return DividerTypes.Weir;
            if (StringComparer.InvariantCultureIgnoreCase.Equals(value, "Overflow"))
                return DividerTypes.Overflow;
            throw new NotImplementedException("Unable to parse SWMM divider type: " + value);
        }

        /// <summary>
        /// Always returns upper-case keywords, e.g. Tabular gives "TABULAR".
        /// </summary>
        public static string GetDividerString(DividerTypes dividerType)
        {
            switch (dividerType)
            {
                case DividerTypes.Cutoff: return "CUTOFF";
                case DividerTypes.Tabular: return "TABULAR";
                case DividerTypes.Weir: return "WEIR";
                case DividerTypes.Overflow: return "OVERFLOW";
                default: throw new ArgumentOutOfRangeException("dividerType", dividerType, null);
            }
        }
    }

    /// <summary>
    /// Link with a discharge coefficient, type text, offset, gate flag and close time; both
    /// constructors leave the numbers at zero and Gated false.
    /// </summary>
    public class Orifice : Link
    {
        public virtual double DischargeCoefficient { get; set; }
        public virtual string OrificeType { get; set; }
        public virtual double Offset { get; set; }
        public virtual bool Gated { get; set; }
        public virtual double CloseTime { get; set; }

        public Orifice()
        {
        }

        /// <summary>
        /// Sets only the name and the two end nodes, storing the nodes as given, null included.
        /// </summary>
        public Orifice(string description, Node startNode, Node endNode)


        {
            Name = description;
            StartNode = startNode;
            EndNode = endNode;
        }
    }
}
