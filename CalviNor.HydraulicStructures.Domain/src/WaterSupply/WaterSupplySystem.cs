/*
 * Defines the persisted WaterSupplySystem aggregate, which holds district meter areas, pipes,
 * junctions, tanks, reservoirs, valves, patterns, controls and curves, plus four time-series
 * settings. The constructor creates every list empty and fills each required time-series reference
 * with a constant-zero provider, so a new instance already meets its not-null mappings. Items are
 * added through Add methods that append to the matching list. AddDistrictMeterArea and AddValve
 * also point the added item back at this system.
 */
using System.Collections.Generic;
using CalviNor.Shared.Domain;
using NHibernate.Mapping.Attributes;

namespace CalviNor.HydraulicStructures.Domain.WaterSupply
{
    /// <summary>
    /// NHibernate entity with a database-generated ID; DynamicUpdate limits UPDATE statements to
    /// the columns that changed.
    /// </summary>
    [Class(DynamicUpdate = true)]
    public class WaterSupplySystem
    {

        [Id(Name = "ID")]
        [Generator(1, Class = "native")]
        public virtual long ID { get; set; }

        [Property]
        public virtual string Name { get; set; }

        [Property]
        public virtual string Description { get; set; }

        /// <summary>
        /// Inverse bag: NHibernate takes WATERSUPPLYSYSTEM_ID from each area's own side of the
        /// relation, which AddDistrictMeterArea sets.
        /// </summary>
        [Bag(Name = "DistrictMeterAreas", Inverse = true,Cascade = "all-delete-orphan")]
        [Key(1, Column = "WATERSUPPLYSYSTEM_ID")]
        [OneToMany(2, ClassType = typeof(DistrictMeterArea))]
        public virtual IList<DistrictMeterArea> DistrictMeterAreas { get; set; }


        /// <summary>
        /// NotNull makes this column required, and save-update cascades the save to the provider,
        /// so the default provider built in the constructor is stored without a separate save.
        /// </summary>
        [ManyToOne(Column = "DEFAULTDOMESTICCONSUMPTION_ID", NotNull = true, Cascade = "save-update")]
        public virtual TimeSeriesProviderInfo DefaultDomesticConsumption { get; set; }

        [ManyToOne(Column = "DEFAULTINDUSTRIALCONSUMPTION_ID", NotNull = true, Cascade = "save-update")]
        public virtual TimeSeriesProviderInfo DefaultIndustrialConsumption { get; set; }

        [ManyToOne(Column = "DEFAULTSERVICECONSUMPTION_ID", NotNull = true, Cascade = "save-update")]
        public virtual TimeSeriesProviderInfo DefaultServiceConsumption { get; set; }

        [ManyToOne(Column = "SYSTEMINPUTVOLUME_ID", NotNull = true, Cascade = "save-update")]
        public virtual TimeSeriesProviderInfo SystemInputVolume { get; set; }

        [Bag(Name = "Pipes", Inverse = true, Cascade = "all-delete-orphan")]
        [Key(1, Column = "WATERSUPPLYSYSTEM_ID")]
        [OneToMany(2, ClassType = typeof(Pipe))]
        public virtual IList<Pipe> Pipes { get; set; }

        [Bag(Name = "Junctions", Inverse = true, Cascade = "all-delete-orphan")]
        [Key(1, Column = "WATERSUPPLYSYSTEM_ID")]
        [OneToMany(2, ClassType = typeof(Junction))]
        public virtual IList<Junction> Junctions { get; set; }

        /// <summary>
        /// These lists carry no mapping attributes, unlike the bags above; Tanks and Reservoirs
        /// share the Tank type and differ only by the list an item is in.
        /// </summary>
        public virtual IList<Tank> Tanks { get; set; }
        public virtual IList<Tank> Reservoirs { get; set; }
        public virtual IList<Valve> Valves { get; set; }
        public virtual IList<Pattern> Patterns { get; set; }
        public virtual IList<Control> Controls { get; set; }
        public virtual IList<DataCurve> Curves { get; set; }

        /// <summary>
        /// A domain object to handle the mass balance of the system
        /// </summary>
        public virtual MassBalance MassBalance { get; set; }

        public virtual string Proj4String { get; set; }


        public WaterSupplySystem()
        {

            DistrictMeterAreas = new List<DistrictMeterArea>();
            Pipes = new List<Pipe>();
            Junctions = new List<Junction>();
            Tanks = new List<Tank>();
            Reservoirs = new List<Tank>();
            Valves = new List<Valve>();
            Patterns = new List<Pattern>();
            Controls = new List<Control>();
            Curves = new List<DataCurve>();

            // Each default is a constant provider with value 0; unlike the three consumption
            // defaults, SystemInputVolume below is given no Name.
            DefaultDomesticConsumption = new TimeSeriesProviderInfo()
            {
                Name = "name", DataSourceType = TimeSeriesProviderInfo.DataSourceTypes.ConstantValue,
                ConstantValue = 0
            };

            DefaultIndustrialConsumption = new TimeSeriesProviderInfo()
            {
                Name = "name", DataSourceType = TimeSeriesProviderInfo.DataSourceTypes.ConstantValue,
                ConstantValue = 0
            };

            DefaultServiceConsumption = new TimeSeriesProviderInfo()
            {
                Name = "name", DataSourceType = TimeSeriesProviderInfo.DataSourceTypes.ConstantValue,
                ConstantValue = 0
            };

            SystemInputVolume = new TimeSeriesProviderInfo()
            {
                 DataSourceType = TimeSeriesProviderInfo.DataSourceTypes.ConstantValue, ConstantValue = 0
            };

        }

        /// <summary>
        /// Appends the area and sets its back-reference in one call, keeping both sides of the
        /// inverse relation in step; adding the same area twice lists it twice.
        /// </summary>
        public virtual void AddDistrictMeterArea(DistrictMeterArea dma)
        {
            DistrictMeterAreas.Add(dma);
            dma.WaterSupplySystem = this;
        }

        /// <summary>
        /// Unlike AddDistrictMeterArea, this sets no back-reference, so the pipe's own side of the
        /// inverse Pipes bag is left as it was.
        /// </summary>
        public virtual void AddPipe(Pipe pipe)
        {
            Pipes.Add(pipe);
        }

        public virtual void AddJunction(Junction junction)
        {
            Junctions.Add(junction);
        }

        public virtual void AddTank(Tank tank)
        {
            Tanks.Add(tank);
        }

        public virtual void AddReservoir(Tank tank)
        {
            Reservoirs.Add(tank);
        }

        /// <summary>
        /// Also sets valve.WaterSupplySystem to this system; apart from AddDistrictMeterArea, the
        /// other Add methods here only append.
        /// </summary>
        public virtual void AddValve(Valve valve)
        {
            Valves.Add(valve);
            valve.WaterSupplySystem = this;
        }


        public virtual void AddPattern(Pattern pattern)
        {
            Patterns.Add(pattern);
        }

        public virtual void AddControl(Control control)
        {
            Controls.Add(control);
        }

        public virtual void AddCurve(DataCurve curve)
        {
            Curves.Add(curve);
        }
    }

}
