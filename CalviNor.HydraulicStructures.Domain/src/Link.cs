using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate.Mapping.Attributes;

namespace CalviNor.HydraulicStructures.Domain
{
    /// <summary>
    /// Stored as a joined subclass: its own table keyed by ID, joined to the WaterBaseElement row.
    /// DynamicUpdate makes NHibernate write only the columns that changed.
    /// </summary>
    [Serializable]
    [JoinedSubclass(0, ExtendsType = typeof (WaterBaseElement), DynamicUpdate = true)]
    [Key(Column = "ID")]
    public class Link : WaterBaseElement
    {
        /// <summary>
        ///     The downstream node
        /// </summary>
        public virtual Node StartNode { get; set; }
        /// <summary>
        ///     The upstream node
        /// </summary>
        public virtual Node EndNode { get; set; }
    }

    [Serializable]
    public class PumpCurve
    {
        /// <summary>
        /// Pairs xx[j] with yy[j] in order, and xx sets the point count. If yy is shorter, the
        /// indexer throws ArgumentOutOfRangeException; extra yy values are dropped. A null list
        /// throws.
        /// </summary>
        public PumpCurve(string name, string type, string description,
            List<double> xx, List<double> yy)
        {
            Name = name;
            Type = type;
            Description = description;
            CurveData = new List<KeyValuePair<double, double>>();

            // Example: xx {0, 10} and yy {50, 40} give the points (0, 50) and (10, 40).
            for (int j = 0; j < xx.Count; j++)
            {
                CurveData.Add(new KeyValuePair<double, double>(xx[j], yy[j]));
            }
        }

        public string Name { get; set; }

        public string Type { get; set; }

        public string Description { get; set; }

        public List<KeyValuePair<double, double>> CurveData { get; set; }
    }

    [Serializable]
    [JoinedSubclass(0, ExtendsType = typeof(Node), DynamicUpdate = true)]
    [Key(Column = "ID")]
    public class Junction : Node
    {
        /// <summary>
        ///     Maps to the SWMM_YMAX field in the Hydraulic Sewer Junctions shapefile
        /// </summary>
        public virtual double MaxDepth { get; set; }

        /// <summary>
        ///     Maps to the SWMM_Y0 field in the Hydraulic Sewer Junctions shapefile
        /// </summary>
        public virtual double InitialDepth { get; set; }

        /// <summary>
        ///     Maps to the SWMM_YSURCH field in the Hydraulic Sewer Junctions shapefile
        /// </summary>
        public virtual double SurchargeDepth { get; set; }

        /// <summary>
        ///     Maps to the SWMM_APOND field in the Hydraulic Sewer Junctions shapefile
        /// </summary>
        public virtual double PondedArea { get; set; }

        /// <summary>
        ///     Maps to the Demand Consumption Final field in the Demand Junctions shapefile
        /// </summary>
        public virtual double Demand { get; set; }

        /// <summary>
        ///     Maps to the EPANET_PAT field in the Demand Junctions shapefile
        /// </summary>
        public virtual string PatternName { get; set; }

        public virtual uint SearchId { get; set; }
    }

    /// <summary>
    /// Joined subclass of WaterBaseElement. Junction extends it again, so a junction row spans
    /// three tables joined on ID.
    /// </summary>
    [Serializable]
    [JoinedSubclass(0, ExtendsType = typeof(WaterBaseElement), DynamicUpdate = true)]
    [Key(Column = "ID")]
    public class Node : WaterBaseElement
    {
        /// <summary>
        ///     Maps to the SWMM_INVERT field in the Hydraulic Sewer Nodes shapefile
        /// </summary>
        [Property] public virtual double InvertLevel { get; set; }

        /// <summary>
        ///     Maps to the SWMM_ELEVATIO field in the Hydraulic Sewer Nodes shapefile
        /// </summary>
        [Property] public virtual double Elevation { get; set; }

        /// <summary>
        ///     Holds a list of Links connected to the Node.
        /// </summary>
        public virtual IList<Link> ConnectedLinks { get; set; }

        public virtual double BaseDemand { get; set; }
        public virtual double BaseDWF { get; set; }

        public virtual int GridI { get; set; }
        public virtual int GridJ { get; set; }

        /// <summary>
        /// Only this constructor starts ConnectedLinks as an empty list and GridI/GridJ at -99.
        /// </summary>
        public Node()
        {
            ConnectedLinks = new List<Link>();
            GridI = -99;
            GridJ = -99;
        }

        public Node(string description, IPoint geometry)
        {
            Name = description;
            Geometry = geometry;
        }

        public Node(int elementId, string description, IPoint geometry)
        {
            ElementId = elementId;
            Name = description;
            Geometry = geometry;
        }

    }

    /// <summary>
    /// Joined subclass of Link, so a pipe row spans the WaterBaseElement, Link and Pipe tables.
    /// </summary>
    [Serializable]
    [JoinedSubclass(0, ExtendsType = typeof (Link), DynamicUpdate = true)]
    [Key(Column = "ID")]
    public class Pipe : Link
    {
        /// <summary>
        /// Values are explicit; anything that stores these enums as numbers depends on them staying
        /// fixed.
        /// </summary>
        public enum SectionTypes
        {
            Circular = 1,
            Rectangular = 2,
            Undefined = 3,
            Arch = 4,
            Other = 5,
            Irregular = 6,
            RectangularOpen = 7
        }

        public enum WaterTypes
        {
            WasteWater = 1,
            StormWater = 2,
            WaterSupply = 3
        }

        public enum FunctionTypes
        {
            Main = 1,
            Distribution = 2,
            Fire = 3
        }

        public enum FlowTypes
        {
            FreeSurface = 1,
            Pressurized = 2
        }
        /// <summary>
        /// Exact, case-sensitive match on the label. 'Arco' maps to Arch and 'Outro' to Other. Only
        /// four labels are recognised, so Irregular and RectangularOpen are never returned here.
        /// </summary>
        public static SectionTypes GetSectionTypeValue(string name)
        {
            switch (name)
            {
                case ("Circular"):
                    return SectionTypes.Circular;
                case ("Rectangular"):
                    return SectionTypes.Rectangular;
                case ("Arco"):
                    return SectionTypes.Arch;
                case ("Outro"):
                    return SectionTypes.Other;
                // Null, empty or unknown labels fall through to Undefined rather than throwing.
                default:
                    return SectionTypes.Undefined;
            }
        }

        /// <summary>
        ///     Maps to the SWMM_SECTIO field in the Hydraulic Sewer Pipes shapefile
        /// </summary>
        public virtual SectionTypes SectionType { get; set; }

        /// <summary>
        ///     Maps to the SWMM_DIAMEte field in the Hydraulic Sewer Pipes shapefile
        /// </summary>
        public virtual double Diameter { get; set; }

        /// <summary>
        ///     Maps to the SWMM_ROUGHNE field in the Hydraulic Sewer Pipes shapefile
        /// </summary>
        public virtual double Rugosity { get; set; }

        /// <summary>
        ///     Maps to the SWMM_INOFFSE field in the Hydraulic Sewer Pipes shapefile
        /// </summary>
        public virtual double InOffset { get; set; }

        /// <summary>
        ///     Maps to the SWMM_OUTOFFS field in the Hydraulic Sewer Pipes shapefile
        /// </summary>
        public virtual double OutOffset { get; set; }

        /// <summary>
        ///     Maps to the SWMM_QINIT field in the Hydraulic Sewer Pipes shapefile
        /// </summary>
        public virtual double InitFlow { get; set; }

        /// <summary>
        ///     Maps to the SWMM_QMAX field in the Hydraulic Sewer Pipes shapefile
        /// </summary>
        public virtual double MaxFlow { get; set; }

        /// <summary>
        ///     Maps to the Material field in the Hydraulic Sewer Pipes shapefile
        /// </summary>
        public virtual string Material { get; set; }

        /// <summary>
        ///     Maps to the Installation Year field in the Hydraulic Sewer Pipes shapefile
        /// </summary>
        public virtual int InstallationYear { get; set; }

        /// <summary>
        ///     Maps to the Length field in the Hydraulic Sewer Pipes shapefile
        /// </summary>
        public virtual double Length { get; set; }

        /// <summary>
        ///     Maps to the SWMM_BARRELS field in the Hydraulic Sewer Pipes shapefile
        /// </summary>
        public virtual double Width { get; set; }

        /// <summary>
        ///     Maps to the Barrels field in the Hydraulic Sewer Pipes shapefile
        /// </summary>
        public virtual double Height { get; set; }

        /// <summary>
        ///     Maps to the Transect Name field in the Hydraulic Sewer Pipes shapefile
        /// </summary>
        public virtual string TransectName { get; set; }

        /// <summary>
        ///     Maps to the EPASWMM system code in the sections shapefile
        /// </summary>
        public virtual int TypeCode { get; set; }

        /// <summary>
        ///     Maps to the water system
        /// </summary>
        public virtual WaterTypes WaterType { get; set; }

        /// <summary>
        ///     Maps to the function of the water system
        /// </summary>
        public virtual FunctionTypes Function { get; set; }

        /// <summary>
        ///     Maps to the Water Flow system
        /// </summary>
        public virtual FlowTypes FlowType { get; set; }

        public virtual bool Service { get; set; }

        public virtual string Description { get; set; }

        public virtual double ElevationStartInvert { get; set; }
        public virtual double ElevationStopInvert { get; set; }

        public virtual uint SearchId { get; set; }

        public Pipe()
        {

        }

        /// <summary>
        /// Node references are copied as given; null nodes are accepted.
        /// </summary>
        public Pipe(string description, Node startNode, Node endNode): this()
        {
            Name = description;
            StartNode = startNode;
            EndNode = endNode;
        }
    }

    /// <summary>
    /// Joined subclass of WaterStructure. Browsable(false) hides a member from property grids but
    /// does not change how it is stored.
    /// </summary>
    [Serializable]
    [JoinedSubclass(0, ExtendsType = typeof (CalviNor.HydraulicStructures.Domain.IrrigationNetwork.WaterStructure),
        DynamicUpdate = true)]
    [Key(Column = "ID")]
    [System.ComponentModel.TypeConverter(typeof (CalviNor.Generic.ListExpandableConverter))]
    public class Pump : HydraulicStructures.Domain.IrrigationNetwork.WaterStructure,
        HydraulicStructures.Domain.IrrigationNetwork.IManageableObject
    {
        public enum PumpStatusTypes
        {
            Active = 1,
            Reserve = 2,
            Undefined = 99
        }

        public enum PumpSpeedTypes
        {
            Continued = 1,
            Variable = 2,
            Undefined = 99
        }

        public enum PumpStates
        {
            Pumping = 1,
            Stopped = 2
        }

        /// <summary>
        /// Accepts both 'Activa'/'Reserva' and 'Active'/'Reserve', matched exactly and
        /// case-sensitively. Anything else, including null, gives Undefined (99).
        /// </summary>
        public static PumpStatusTypes GetPumpStatusTypeValue(string name)
        {
            switch (name)
            {
                case "Activa":
                case "Active":
                    return PumpStatusTypes.Active;
                case "Reserva":
                case "Reserve":
                    return PumpStatusTypes.Reserve;
                default:
                    return PumpStatusTypes.Undefined;
            }
        }

        /// <summary>
        /// Same pattern: 'Continua'/'Continue' give Continued and 'Variavel'/'Variable' give
        /// Variable. Anything else, including null, gives Undefined (99).
        /// </summary>
        public static PumpSpeedTypes GetPumpSpeedTypeValue(string name)
        {
            switch (name)
            {
                case "Continua":
                case "Continue":
                    return PumpSpeedTypes.Continued;
                case "Variavel":
                case "Variable":
                    return PumpSpeedTypes.Variable;
                default:
                    return PumpSpeedTypes.Undefined;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual IList<HydraulicStructures.Domain.IrrigationNetwork.EnergyBalance> EnergyBalances { get; set; }

        /// <summary>
        ///     Maps to the SWMM_QNOM field in the Pumps shapefile
        /// </summary>
        [Property]
        public virtual double NominalFlow { get; set; }

        /// <summary>
        ///     Maps to the SWMM_YNOM field in the Pumps shapefile
        /// </summary>
        [Property]
        public virtual double NominalHeight { get; set; }

        [Property]
        public virtual PumpStatusTypes PumpStatusType { get; set; }

        [Property]
        public virtual double HeadLoss { get; set; }

        /// <summary>
        ///     Maps to the SWMM_EFFIC field in the Pumps shapefile
        /// </summary>
        [Property]
        public virtual double Efficiency { get; set; }

        public virtual double CoeficientA { get; set; }

        public virtual double CoeficientB { get; set; }

        public virtual double CoeficientC { get; set; }

        public virtual string WorkParameters { get; set; }

        public virtual string PumpCurve { get; set; }

        public virtual bool PumpStatus { get; set; }

        /// <summary>
        ///     Nivel da albufeira que está associado à desconexão da bomba
        /// </summary>
        public virtual double PumpShutdownDepth { get; set; }

        /// <summary>
        ///     Nivel da albufeira que está associado à conexão da bomba
        /// </summary>
        public virtual double PumpStartDepth { get; set; }

        [ManyToOne(Column = "STARTOPERATIONCONDITION_ID")]
        [System.ComponentModel.Browsable(false)]
        public virtual CalviNor.LogicalTests.Domain.LogicalTest StartOperationCondition { get; set; }

        [ManyToOne(Column = "STOPOPERATIONCONDITION_ID")]
        public virtual CalviNor.LogicalTests.Domain.LogicalTest StopOperationCondition { get; set; }

        [System.ComponentModel.Browsable(false)]
        public virtual PumpStates PumpState { get; set; }

        /// <summary>
        /// Owning side of the station relation. PUMP_ID is written from this property because
        /// PumpingStation.Pumps is inverse. NotNull means a pump cannot be saved without a station.
        /// Proxy laziness loads the station only on first access.
        /// </summary>
        [ManyToOne(Column = "PUMP_ID", ClassType = typeof(PumpingStation), NotNull = true, Lazy = Laziness.Proxy)]
        [System.ComponentModel.Browsable(false)]
        public virtual PumpingStation PumpingStation { get; set; }

        [System.ComponentModel.Browsable(false)]
        public virtual double CurrentEnergyConsumption { get; set; }

        [System.ComponentModel.Browsable(false)]
        public virtual bool IsOptimized { get; set; }

        [System.ComponentModel.Browsable(false)]
        public virtual double OptimizedFlow { get; set; }

        [System.ComponentModel.Browsable(false)]
        public virtual double OptimizedLevel { get; set; }

        public virtual Node StartNode { get; set; }

        public virtual Node EndNode { get; set; }

        /// <summary>
        ///     Maps to the EPASWMM system code in the sections shapefile
        /// </summary>
        public virtual int TypeCode { get; set; }

        public virtual double Diameter { get; set; }
        public virtual double Length { get; set; }
        public virtual uint SearchId { get; set; }

        /// <summary>
        /// New pumps start Stopped with an empty energy-balance list.
        /// </summary>
        public Pump()
        {
            PumpState = PumpStates.Stopped;
            EnergyBalances = new List<HydraulicStructures.Domain.IrrigationNetwork.EnergyBalance>();
        }

        /// <summary>
        /// Takes the pipe's end nodes by reference, and a null pipe throws NullReferenceException.
        /// Description and Name both get the same text.
        /// </summary>
        public Pump(string description, Pipe pipe)
            : this()
        {
            Description = description;
            Name = description;
            StartNode = pipe.StartNode;
            EndNode = pipe.EndNode;
        }

        public Pump(string description, Pipe pipe, string parameters)
            : this(description, pipe)
        {
            WorkParameters = parameters;
            Description = description;
        }

        public Pump(string id, Node start, Node end, string parameters)
            : this()
        {
            ExternalId = id;
            StartNode = start;
            EndNode = end;
            WorkParameters = parameters;
        }

        public Pump(int id, string description, IPoint geometry)
            : this()
        {
            ElementId = id;
            Description = description;
            Geometry = geometry;
        }
    }

    /// <summary>
    /// Joined subclass of WaterObjectConnector; owns its pumps through the Pumps bag.
    /// </summary>
    [Serializable]
    [JoinedSubclass(0,
        ExtendsType = typeof (CalviNor.HydraulicStructures.Domain.IrrigationNetwork.WaterObjectConnector),
        DynamicUpdate = true)]
    [Key(Column = "ID")]
    [System.ComponentModel.TypeConverter(typeof (CalviNor.Generic.ListExpandableConverter))]
    public class PumpingStation : HydraulicStructures.Domain.IrrigationNetwork.WaterObjectConnector,
        HydraulicStructures.Domain.IrrigationNetwork.IEnergy
    {
        #region BaseProperties

        /// <summary>
        /// Inverse, so NHibernate ignores this list when writing PUMP_ID; each Pump.PumpingStation
        /// must point here. all-delete-orphan saves and deletes pumps with the station, and deletes
        /// a pump removed from this list on flush.
        /// </summary>
        [Bag(0, Name = "Pumps", Inverse = true, Cascade = "all-delete-orphan")]
        [Key(1, Column = "PUMP_ID")]
        [OneToMany(2, ClassType = typeof (Pump))]
        [System.ComponentModel.Browsable(false)]
        public virtual IList<Pump> Pumps { get; set; }

        [Property]
        [System.ComponentModel.DisplayName(@"Pumps to fixed level")]
        [System.ComponentModel.Description(@"If the pump pumps to a fixed height")]
        public virtual bool PumpsToFixedLevel { get; set; }

        [Property]
        [System.ComponentModel.DisplayName(@"Fixed Level [m]")]
        [System.ComponentModel.Description(@"The fixed level to which the water is elevated")]
        public virtual double FixedLevel { get; set; }

        [System.ComponentModel.Browsable(false)]
        public virtual double AccumlateEnergyKWh { get; set; }

        [System.ComponentModel.Browsable(false)]
        public virtual double AccumulateEnergyEuros { get; set; }

        [System.ComponentModel.Browsable(false)]
        public virtual CalviNor.Shared.Domain.TimeSeries EnergyPricesSeries { get; set; }

        [System.ComponentModel.Browsable(false)]
        public virtual bool ExternalReforcingOn { get; set; }

        [System.ComponentModel.Browsable(false)]
        public virtual string EnergyTariffName { get; set; }

        /// <summary>
        /// Rebuilt from Pumps on every read. Adding to or removing from the returned list does not
        /// change Pumps, but edits to the pump objects themselves do carry through.
        /// </summary>
        [System.ComponentModel.DisplayName(@"Active Pumps")]
        [System.ComponentModel.Description(@"The pumps inside of the Pumping Station")]
        [System.ComponentModel.TypeConverter(typeof (Generic.ListConverter<HydraulicStructures.Domain.Pump>))]
        public virtual System.ComponentModel.BindingList<HydraulicStructures.Domain.Pump> ActivePumpsBinding
        {
            get
            {
                // Only pumps whose PumpStatusType is Active are included; Reserve and Undefined
                // pumps are left out. Throws if Pumps is null.
                return new System.ComponentModel.BindingList<HydraulicStructures.Domain.Pump>(
                    Pumps.Where(x => x.PumpStatusType == Pump.PumpStatusTypes.Active).ToList<HydraulicStructures.Domain.Pump>());
            }
        }

        #endregion

        /// <summary>
        /// A new station starts with an empty Pumps list and zero energy totals, so AddPump and
        /// ActivePumpsBinding work straight away.
        /// </summary>
        public PumpingStation()
        {
            Pumps = new List<Pump>();
            AccumulateEnergyEuros = 0;
            AccumlateEnergyKWh = 0;
            WriteTimeSeries = true;
            PumpsToFixedLevel = false;
        }

        public PumpingStation(string name)
            : this()
        {
            Name = name;
        }

        #region "Methods"

        /// <summary>
        /// Sets both sides of the relation. Adding to Pumps alone leaves Pump.PumpingStation unset,
        /// and because the bag is inverse the pump would go to the database without PUMP_ID and
        /// break the not-null rule. Adding the same pump twice puts it in the list twice.
        /// </summary>
        public virtual void AddPump(Pump pump)
        {
            Pumps.Add(pump);
            pump.PumpingStation = this;
        }

        #endregion
    }

    /// <summary>
    /// Root of the joined-subclass hierarchy; its table holds ID, Name, ExternalId and Geometry for
    /// every element.
    /// </summary>
    [Serializable] 
    [Class(0, DynamicUpdate = true)] 
    [System.ComponentModel.TypeConverter(typeof (CalviNor.Generic.ListExpandableConverter))]
    public class WaterBaseElement : CalviNor.Generic.Interfaces.IDrawableBusinessObject
    {
        #region NHibernate Specific Properties

        /// <summary>
        /// With the native generator the database picks the key strategy; ID stays 0 until the
        /// first save.
        /// </summary>
        [Id(0, Name = "ID")]
        [Generator(1, Class = "native")]
        [System.ComponentModel.DisplayName("")]
        [System.ComponentModel.Browsable(false)]
        public virtual long ID { get; set; }

        [Property]
        [System.ComponentModel.Category("Base Properties")]
        [System.ComponentModel.DisplayName(@"Name")]
        [System.ComponentModel.Description(@"The name of the Water Structure")]
        public virtual string Name { get; set; }

        [Property]
        [System.ComponentModel.Category("Base Properties")]
        [System.ComponentModel.DisplayName(@"External ID")]
        [System.ComponentModel.Description(@"The External ID of the Water Structure. Links to an External DataSource. ")]
        [System.ComponentModel.Browsable(false)]
        public virtual string ExternalId { get; set; }

        public virtual int ElementId { get; set; }

        /// <summary>
        /// Persisted as WKT through GeometryWKTMapper. WktGeometry is an unmapped text view of this
        /// same value.
        /// </summary>
        [System.ComponentModel.DisplayName("")]
        [System.ComponentModel.Browsable(false)]
        [Property(TypeType = typeof(PT.FrameworkIntegration.DAL.GeometryWKTMapper))]
        public virtual IGeometry Geometry { get; set; }

        /// <summary>
        /// Round trip in WKT: a point at x=1, y=2 reads back as 'POINT (1 2)'. A null Geometry
        /// reads as an empty string.
        /// </summary>
        public virtual string WktGeometry
        {
            get
            {
                if (Geometry != null)
                    return Geometry.AsText();
                else
                    return string.Empty;
            }
            set
            {
                // Null or empty text clears the geometry instead of being parsed.
                if (string.IsNullOrEmpty(value))
                {
                    Geometry = null;
                    return;
                }

                // Malformed WKT is swallowed and clears the geometry, so the previous value is
                // lost without an error.
                try
                {
                    Geometry = new NetTopologySuite.IO.WKTReader().Read(value);
                }
                catch (System.Exception)
                {
                    Geometry = null;
                }
            }
        }

        /// <summary>
        /// The label is the element's Name, and it is null while Name is unset.
        /// </summary>
        public virtual string LabelProperty
        {
            get { return this.Name; }
        }

        public virtual bool IsSelected
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        #endregion
    }

}
