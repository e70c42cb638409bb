/*
 * Defines a water consumption point that NHibernate persists through mapping attributes. It
 * carries an address, consumption and billing types, connection and meter identifiers, a required
 * district meter area, and optional time-series providers for meter readings and billed values.
 * The geometry lives in Point as an IGeometry and is stored as text through GeometryWkt, which
 * converts between the two with NetTopologySuite's WKT reader. The constructors chain, so each
 * richer overload first sets the address and the two types. ConsumptionPointView is a separate
 * flat holder that pairs a point's identifiers and geometry with a total flow and its district
 * meter area.
 */
using System;
using System.ComponentModel;
using PT.FrameworkIntegration.DAL;
using GeoAPI.Geometries;
using NetTopologySuite.IO;
using NHibernate.Mapping.Attributes;
using CalviNor.Generic.Interfaces;
using CalviNor.HydraulicStructures.Domain.IrrigationNetwork;

namespace CalviNor.HydraulicStructures.Domain.WaterSupply
{
    [NHibernate.Mapping.Attributes.Class(0, DynamicUpdate = true)]
    public class ConsumptionPoint
    {
        public enum ConsumptionTypes
        {
            [System.ComponentModel.Description("Domestic")]
            Domestic = 0,
            [System.ComponentModel.Description("Industrial")]
            Industrial = 1,
            [System.ComponentModel.Description("Services")]
            Services = 2,
        }

        public enum BillingTypes
        {
            Billed = 0,
            UnBilled = 1
        }

        [Id(0, Name = "ID")]
        [Generator(1, Class = "native")]
        public virtual long ID { get; set; }

        [Property]
        public virtual string Address { get; set; }

        [Property]
        public virtual ConsumptionTypes ConsumptionType { get; set; }

        /// <summary>
        /// Stored in its own column, and no code here derives it from ConsumptionType or keeps the
        /// two in step.
        /// </summary>
        [Property]
        public virtual int ConsumptionTypeId { get; set; }

        [Property]
        public virtual BillingTypes BillingType { get; set; }

        [Property]
        public virtual string NetworkConnectionID { get; set; }

        [Property]
        public virtual string HouseNumberConnectionID { get; set; }

        [Property]
        public virtual string CounterID { get; set; }

        /// <summary>
        /// NotNull makes the district meter area required in the mapping, and Laziness.Proxy defers
        /// loading it until first access.
        /// </summary>
        [ManyToOne(Column = "DISTRICTMETERAREA_ID", ClassType = typeof(DistrictMeterArea), NotNull = true, Lazy = Laziness.Proxy)]
        public virtual DistrictMeterArea DistrictMeterArea { get; set; }

        /// <summary>
        /// With save-update cascade, saving the consumption point also saves a new or changed
        /// provider, and null is allowed.
        /// </summary>
        [ManyToOne(Column = "METERREADINGSPROVIDER_ID", ClassType = typeof(TimeSeriesProviderInfo), NotNull = false, Cascade = "save-update")]
        public virtual TimeSeriesProviderInfo MeterReadingsProvider { get; set; }

        [ManyToOne(Column = "BILLEDVALUESPROVIDER_ID", ClassType = typeof(TimeSeriesProviderInfo), NotNull = false, Cascade = "save-update")]
        public virtual TimeSeriesProviderInfo BilledValuesProvider { get; set; }

        /// <summary>
        /// Has no mapping attribute, so it is persisted only through GeometryWkt and is rebuilt
        /// whenever that property is set on load.
        /// </summary>
        public virtual IGeometry Point { get; set; }

        [Property]
        public virtual string GeometryWkt 
        { 
            get 
            {
                // A point without geometry reads as empty text, so the mapped column gets an empty
                // string rather than null.
                if (Point == null)
                    return string.Empty;

                return this.Point.AsText(); 
            }

            set
            {
                // Null clears Point, and non-null text that fails to parse also leaves Point null
                // rather than throwing, so a bad stored value loads as a point with no geometry.
                if (value != null)
                    try
                    {
                        Point = new WKTReader().Read(value);
                    }
                    catch (Exception)
                    {
                        Point = null;
                    }
                else
                    Point = null;
            }
        }


        public ConsumptionPoint()
        { }

        public ConsumptionPoint(string address, ConsumptionTypes consumptionType, BillingTypes billingType)
            : this()
        {
            Address = address;
            ConsumptionType = consumptionType;
            BillingType = billingType;
        }

        public ConsumptionPoint(string address, ConsumptionTypes consumptionType, BillingTypes billingType, string networkConnectionId, string counterId)
            : this(address, consumptionType, billingType)
        {
            NetworkConnectionID = networkConnectionId;
            CounterID = counterId;
        }

        /// <summary>
        /// Sets only the meter readings provider, leaving BilledValuesProvider and the connection
        /// and counter identifiers unset.
        /// </summary>
        public ConsumptionPoint(string address, ConsumptionTypes consumptionType, BillingTypes billingType,
                                TimeSeriesProviderInfo meterReadingProvider)
            : this(address, consumptionType, billingType)
        {
            MeterReadingsProvider = meterReadingProvider;
        }
    }

    public class ConsumptionPointView
    {
        public double TotalFlow { get; set; }
        public string ConsumptionPointId { get; set; }
        public string HouseNumberId { get; set; }
        public IGeometry Point { get; set; }
        public DistrictMeterArea DistrictMeterArea { get; set; }
    }
}
