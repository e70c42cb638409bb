/*
 * Defines the persisted time series model: TimeSeries owns a list of TimeSeriesValue entries, a
 * point Location, a Parameter and a MonitoringStation, all mapped for NHibernate through
 * attributes and exposed through data contracts. Each value holds a reference back to its series,
 * which the add and insert methods set, and those mutators also drop the cached array copy of the
 * list. TimeSeriesValue stores readings below or above a limit as the limit number times a large
 * negative constant, and static helpers and a text property turn these back into numbers or
 * labels. MonthlyCiclicTimeSeriesHelper reads and writes a cyclic series as one scaled value per
 * calendar month.
 */
using CalviNor.Utils.HDF;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// DynamicUpdate makes NHibernate write only the changed columns on update.
    /// </summary>
    [NHibernate.Mapping.Attributes.ClassAttribute(DynamicUpdate = true)]
    [DataContract]
    public class TimeSeries
    {
        // Members
        private TimeSeriesTypes timeSeriesType;

        // Time Series Types
        [DataContract]
        public enum TimeSeriesTypes
        {
            [EnumMember]
            Surface,
            [EnumMember]
            Middle,
            [EnumMember]
            Bottom,
            [EnumMember]
            Composed,
            [EnumMember]
            NotDefine,
            [EnumMember]
            Unknown
        }

        /// <summary>
        /// Looks up display text in the resources; a value outside the enum also falls back to the
        /// Unknown text.
        /// </summary>
        public static string GetTypeDescription(TimeSeriesTypes type)
        {
            switch (type)
            {
                case TimeSeriesTypes.Bottom:
                    return Domain.Properties.Resources.StrTimeSeriesTypeBottom;
                case TimeSeriesTypes.Composed:
                    return Domain.Properties.Resources.StrTimeSeriesTypeComposed;
                case TimeSeriesTypes.Middle:
                    return Domain.Properties.Resources.StrTimeSeriesTypeMiddle;
                case TimeSeriesTypes.NotDefine:
                    return Domain.Properties.Resources.StrTimeSeriesTypeNotDefine;
                case TimeSeriesTypes.Surface:
                    return Domain.Properties.Resources.StrTimeSeriesTypeSurface;
                case TimeSeriesTypes.Unknown:
                    return Domain.Properties.Resources.StrTimeSeriesTypeUnknown;
                default:
                    return Domain.Properties.Resources.StrTimeSeriesTypeUnknown;
            }

        }
        /// <summary>
        /// Builds one entry per enum member, keyed by the member, with its resource text as the
        /// value.
        /// </summary>
        public static Dictionary<TimeSeriesTypes, string> GetAllTypesValues()
        {
            Dictionary<TimeSeriesTypes, string> values = new Dictionary<TimeSeriesTypes, string>();
            foreach (TimeSeriesTypes val in Enum.GetValues(typeof(TimeSeriesTypes)))
            {
                values.Add(val, GetTypeDescription(val));
            }

            return values;
        }
        /// <summary>
        /// Accepts either the English name or an alternate label for each type, matched exactly and
        /// case-sensitively. 'Not Define' has a space, so the text NotDefine falls through to
        /// Unknown like any other unmatched string.
        /// </summary>
        public static TimeSeriesTypes GetTypesValue(string type)
        {
            switch (type)
            {
                case "Fundo":
                case "Bottom":
                    return TimeSeriesTypes.Bottom;
                case "Composta":
                case "Composed":
                    return TimeSeriesTypes.Composed;
                case "Meio":
                case "Middle":
                    return TimeSeriesTypes.Middle;
                case "Superfície":
                case "Surface":
                    return TimeSeriesTypes.Surface;
                case "Não definido":
                case "Not Define":
                    return TimeSeriesTypes.NotDefine;
                default:
                    return TimeSeriesTypes.Unknown;
            }
        }

        /// <summary>
        /// Turns a one-letter code or English name into the alternate label, which GetTypesValue
        /// maps back to the same member; unmatched input gives 'Desconhecido', which GetTypesValue
        /// maps to Unknown.
        /// </summary>
        public static string GetStringTypesValue(string type)
        {
            switch (type)
            {
                case "F":
                case "Bottom":
                    return "Fundo";
                case "C":
                case "Composed":
                    return "Composta";
                case "M":
                case "Middle":
                    return "Meio";
                case "S":
                case "Surface":
                    return "Superfície";
                case "Not Define":
                    return "Não definido";
                default:
                    return "Desconhecido";
            }
        }
        // Properties
        [NHibernate.Mapping.Attributes.Id(Name = "ID")]
        [DataMember]
        [NHibernate.Mapping.Attributes.Generator(1, Class = "native")]
        [Browsable(false)]
        public virtual long ID
        { get; set; }

        [NHibernate.Mapping.Attributes.ManyToOne(Column = "PARAMETER_ID", ClassType = typeof(Parameter), NotNull = true)]
        [Category("Time Serie")]
        [DisplayName("Parameter")]
        [Description("The Parameter of the Time Serie")]
        [DataMember]
        public virtual Parameter Parameter
        { get; set; }

        [NHibernate.Mapping.Attributes.Property()]
        [Category("Time Serie")]
        [DisplayName("Type")]
        [Description("The Time Series Type")]
        [DataMember]
        public virtual TimeSeriesTypes TimeSeriesType
        { 
            get
            {
                return timeSeriesType;
            }
            set
            {
                timeSeriesType = value;
            }
        }
        
        public virtual string TimeSeriesTypeName
        {
            get
            { 
                return GetTypeDescription(timeSeriesType); 
            }
        }
        
        /// <summary>
        /// Reads DisplayName from Parameter and falls back to an empty string when there is none;
        /// ToString depends on this.
        /// </summary>
        public virtual string ParameterName 
        {
            get
            {
                if (this.Parameter != null)
                    return this.Parameter.DisplayName;
                else return string.Empty;
            }
        }
        
        public virtual string MonitoringStationName
        {
            get
            {
                if (this.MonitoringStation != null)
                    return this.MonitoringStation.Name;
                else return string.Empty;
            }
        }

        /// <summary>
        /// Serialized but computed from ToString; it has no setter and no mapped column.
        /// </summary>
        [DataMember]
        public virtual string Name
        {
            get
            {
                return this.ToString();
            }
        }
        public virtual string DefaultFileName
        {
            get
            {
                // Brackets become underscores and one trailing underscore is dropped, so 'Station
                // [Temp]' becomes 'Station _Temp_', then 'Station _Temp', and finally 'Station
                // _Temp.srm'.
                string fileName = this.ToString().Replace('[', '_').Replace(']', '_');
                if (fileName.EndsWith("_"))
                    fileName = fileName.Substring(0, fileName.Length - 1);
                fileName += ".srm";
                return fileName;
            }
        }
        
        public virtual string NameWithoutParameter
        {
            get
            {
                // Same layout as ToString without the parameter segment, for example 'Station
                // [Domain] [Surface]'; a NotDefine type adds no segment.
                string _fullName = this.MonitoringStationName; ;
                if (!string.IsNullOrEmpty(this.ModelDomainName))
                    _fullName += " [" + this.ModelDomainName + "]";
                
                if (this.TimeSeriesType != TimeSeriesTypes.NotDefine)
                    _fullName += " [" + this.TimeSeriesType.ToString() + "]";

                return _fullName;
            }
        }

        [NHibernate.Mapping.Attributes.Property(NotNull = false)]
        [DataMember]
        [Category("Time Serie")]
        [DisplayName("Model Domain Name")]
        [Description("Name of the model domain which generates the time series")]
        public virtual string ModelDomainName
        { get; set; }

        /// <summary>
        /// With cascade none, saving the series does not save or delete the scenario.
        /// </summary>
        [NHibernate.Mapping.Attributes.ManyToOne(Column = "SCENARIO_ID", ClassType = typeof(SimulationScenario), Cascade = "none")]
        [IgnoreDataMember]
        public virtual SimulationScenario SimulationScenario
        { get; set; }

        [NHibernate.Mapping.Attributes.Property()]
        [Category("Time Serie")]
        [DisplayName("Same location as MonitoringStation ?")]
        [Description("Same location as Monitoring Station (true = same location; false = use Latitude and Longitude)")]
        [IgnoreDataMember]
        public virtual bool SameMonitoringStationLocation
        {
            get;
            set;
        }

        [NHibernate.Mapping.Attributes.Property()]
        [Category("Time Serie")]
        [DisplayName("Cyclic ?")]
        [Description("Flag indicating if the Time Serie is Cyclic")]
        [IgnoreDataMember]
        public virtual bool IsCyclic
        {
            get;
            set;
        }

        /// <summary>
        /// Has no NHibernate property of its own; it is stored through Longitude, Latitude and
        /// Depth, which read and write its point coordinates.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public virtual IGeometry Location
        {
            get;
            set;
        }

        [NHibernate.Mapping.Attributes.Property()]
        [IgnoreDataMember]
        public virtual double Longitude
        {
            get
            {
                
                // Works only while Location is an IPoint; the setter changes the existing point in
                // place rather than replacing it.
                return (Location as IPoint).X;
            }
            set
            {
                (this.Location as IPoint).X = value;
            }
        }

        /// <summary>
        /// Carries the location through data contracts, since Location itself is ignored there; a
        /// null Location becomes an empty string.
        /// </summary>
        [DataMember]
        public virtual string LocationGeoJSON
        {
            get
            {
                if (this.Location == null)
                    return string.Empty;
                else
                    return CalviNor.Utils.SharpMapConvertionsExtensions.ToGeoJSON(this.Location);
            }
            set
            {
                this.Location = CalviNor.Utils.SharpMapConvertionsExtensions.ToGeoAPIGeometry(value);
            }
        }

        [NHibernate.Mapping.Attributes.Property()]
        [IgnoreDataMember]
        public virtual double Latitude
        {
            get
            {
                return (Location as IPoint).Y;
            }
            set
            {
                (Location as IPoint).Y = value;
            }
        }

        [NHibernate.Mapping.Attributes.Property()]
        [IgnoreDataMember]
        public virtual double Depth
        {
            get
            {
                IPoint point = this.Location as IPoint;
                // A NaN Z, as on a point without elevation, is reported as depth 0.
                if (double.IsNaN(point.Z))
                    return 0;
                return point.Z;
            }
            set
            {
                (Location as IPoint).Z = value;
            }
        }

        /// <summary>
        /// Inverse bag: TIMESERIES_ID is written from each value's TimeSeries reference, so every
        /// value must point back to this series, and all-delete-orphan deletes values removed from
        /// the list.
        /// </summary>
        [NHibernate.Mapping.Attributes.Bag(Name = "Values", Inverse = true, Cascade = "all-delete-orphan")]
        [NHibernate.Mapping.Attributes.Key(1, Column = "TIMESERIES_ID")]
        [NHibernate.Mapping.Attributes.OneToMany(2, ClassType = typeof(TimeSeriesValue))]
        [XmlIgnore]
        [IgnoreDataMember]
        public virtual IList<TimeSeriesValue> Values
        {
            get;
            set;
        }

        [Category("Time Serie")]
        [DisplayName("Values")]
        [Description("The timeseries values")]
        [IgnoreDataMember]
        public virtual BindingList<TimeSeriesValue> ValuesBinding
        {
            get
            {
                // Builds a new BindingList wrapping Values on every read; edits made through it
                // change Values but set no back reference and leave ValuesAsArray unchanged.
                return new BindingList<TimeSeriesValue>(Values);
            }
        }

        [IgnoreDataMember]
        [NHibernate.Mapping.Attributes.ManyToOne(Column = "MONITORINGSTATION_ID", ClassType = typeof(MonitoringStation), NotNull = true, Lazy = NHibernate.Mapping.Attributes.Laziness.Proxy)]
        [Category("Time Serie")]
        [DisplayName("MonitoringStation")]
        [Description("The TimeSeries Monitoring Station")]
        public virtual MonitoringStation MonitoringStation
        {
            get;
            set;
        }

        public virtual DateTime? StartInstant
        {
            get
            {
                // Start and end are the first and last entries in list order, which are the
                // earliest and latest instants only when Values is kept sorted; an empty list
                // gives null.
                if (Values.Count > 0)
                    return this.Values[0].Instant;
                else
                    return null;
            }
        }

        public virtual DateTime? EndInstant
        {
            get
            {
                if (Values.Count > 0)
                    return this.Values[this.Values.Count - 1].Instant;
                else
                    return null;
            }
        }

        /// <summary>
        /// Cached copy of Values. The add, insert, remove and clear methods below reset it to null
        /// so the next read copies again; changes made directly on Values leave the old copy in
        /// place.
        /// </summary>
        private TimeSeriesValue[] valuesAsArray;
        public virtual TimeSeriesValue[] ValuesAsArray
        {
            get
            {
                if (valuesAsArray == null)
                    valuesAsArray = Values.ToArray();

                return valuesAsArray;
            }
        }

        // Constructors
        public TimeSeries()
        {
            Values = new List<TimeSeriesValue>();
            // A default point at 0,0,0 gives the Longitude, Latitude and Depth setters a point to
            // write into.
            Location = new Point(0, 0, 0);
            TimeSeriesType = TimeSeriesTypes.NotDefine;
            ModelDomainName = null;
            IsCyclic = false;
        }

        public TimeSeries(MonitoringStation monitoringStation) : this()
        {
            MonitoringStation = monitoringStation;
        }

        public TimeSeries(Parameter parameter, IGeometry location)
            : this()
        {
            Parameter = parameter;
            Location = location;
        }

        public TimeSeries(Parameter parameter, IGeometry location, string modelDomainName)
            : this(parameter, location)
        {
            this.ModelDomainName = modelDomainName;
        }

        public TimeSeries(Parameter parameter, IGeometry location, TimeSeriesTypes timeSeriesType)
            : this()
        {
            Parameter = parameter;
            Location = location;
            TimeSeriesType = timeSeriesType;
        }

        public TimeSeries(Parameter parameter, TimeSeriesTypes timeSeriesType, double locationXX, double locationYY, double locationZZ)
            : this()
        {
            Parameter = parameter;
            Location = new Point(locationXX, locationYY, locationZZ);
            TimeSeriesType = timeSeriesType;
        }

        public TimeSeries(Parameter parameter, TimeSeriesTypes timeSeriesType)
            : this()
        {
            // This overload keeps the default point from the parameterless constructor.
            Parameter = parameter;
            TimeSeriesType = timeSeriesType;
        }

        // Functions

        public virtual void AddSeriesValue(TimeSeriesValue NewValue)
        {
            Values.Add(NewValue);
            // Setting the back reference is what gives the value its TIMESERIES_ID under the
            // inverse mapping.
            NewValue.TimeSeries = this;
            valuesAsArray = null;
        }

        public virtual void RemoveSeriesValues(TimeSeriesValue ValueToRemove)
        {
            // Only removes the value from the list; its TimeSeries reference is left unchanged,
            // and all-delete-orphan treats it as an orphan.
            Values.Remove(ValueToRemove);
            valuesAsArray = null;
        }

        public virtual void AddSeriesValues(IList<TimeSeriesValue> NewValues)
        {
            foreach (TimeSeriesValue newValue in NewValues)
            {
                Values.Add(newValue);
                newValue.TimeSeries = this;
            }
            valuesAsArray = null;
        }

        public virtual void InsertSeriesValue( int index, TimeSeriesValue NewValue)
        {
            // Position matters because StartInstant and EndInstant read by position, not by time.
            Values.Insert(index, NewValue);
            NewValue.TimeSeries = this;
            valuesAsArray = null;
        }

        public virtual void ClearAllValues()
        {
            Values.Clear();
            valuesAsArray = null;
        }

        /// <summary>
        /// Compares decoded values (GetLimitValue), so "> 100" counts as 100.
        /// </summary>
        public virtual TimeSeriesValue MaxValue
        {
            get
            {
                if (Values.Count > 0)
                {
                    TimeSeriesValue max = Values[0];
                    foreach (TimeSeriesValue val in Values)
                        if (TimeSeriesValue.GetLimitValue(val.Value) > TimeSeriesValue.GetLimitValue(max.Value))
                            max = val;
                    return max;
                }
                else return null;

            }
        }

        /// <summary>
        /// Same scan as MaxValue with the comparison reversed; in both, only a strictly smaller or
        /// larger value replaces the current one, so on ties the earlier entry is kept.
        /// </summary>
        public virtual TimeSeriesValue MinValue
        {
            get
            {
                if (Values.Count > 0)
                {
                    TimeSeriesValue min = Values[0];
                    foreach (TimeSeriesValue val in Values)
                        if (TimeSeriesValue.GetLimitValue(val.Value) < TimeSeriesValue.GetLimitValue(min.Value))
                            min = val;
                    return min;
                }
                else return null;
            }
        }

        public override string ToString()
        {
            // With no station, no domain and a NotDefine type, only the parameter name is
            // returned; otherwise the result reads like 'Station [Param] [Domain] [Surface]',
            // using the enum member name rather than the resource text.
            if (string.IsNullOrEmpty(this.MonitoringStationName) && string.IsNullOrEmpty(this.ModelDomainName) && this.TimeSeriesType == TimeSeriesTypes.NotDefine)
                return this.ParameterName;

            string _fullName = MonitoringStationName + " [" + ParameterName + "]";
            if (!string.IsNullOrEmpty(this.ModelDomainName))
                _fullName += " [" + this.ModelDomainName + "]";

            if (TimeSeriesType != TimeSeriesTypes.NotDefine)
                _fullName += " [" + this.TimeSeriesType.ToString() + "]";

            return _fullName;
        }

        /// <summary>
        /// Types of integration
        /// </summary>
        public enum IntegrationTypes
        {
            Hourly,
            Daily,
            Monthly
        }

        /// <summary>
        /// Integration methods
        /// </summary>
        public enum IntegrationMethods
        {
            Sum,
            Average
        }
    }

    /// <summary>
    /// Presents a cyclic TimeSeries as twelve monthly values, each stored as one TimeSeriesValue
    /// whose month is the only part of the instant that is read.
    /// </summary>
    public class MonthlyCiclicTimeSeriesHelper
    {
        /// <summary>
        /// Scale between stored and shown values: reads multiply and writes divide, so with factor
        /// 1000 a stored 2.5 reads as 2500 and writing 2500 stores 2.5.
        /// </summary>
        private double factor = 1;
        public string Name
        {
            get;
            set;
        }
        [Browsable(false)]
        public TimeSeries BaseTimeSeries
        {
            get;
            set;
        }
        public double January
        {
            get
            {
                return GetMonthValue(1);
            }
            set
            {
                SetMonthValue(1, value);
            }
        }
        public double February
        {
            get
            {
                return GetMonthValue(2);
            }
            set
            {
                SetMonthValue(2, value);
            }
        }
        public double March
        {
            get
            {
                return GetMonthValue(3);
            }
            set
            {
                SetMonthValue(3, value);
            }
        }
        public double April
        {
            get
            {
                return GetMonthValue(4);
            }
            set
            {
                SetMonthValue(4, value);
            }
        }
        public double May
        {
            get
            {
                return GetMonthValue(5);
            }
            set
            {
                SetMonthValue(5, value);
            }
        }
        public double June
        {
            get
            {
                return GetMonthValue(6);
            }
            set
            {
                SetMonthValue(6, value);
            }
        }
        public double July
        {
            get
            {
                return GetMonthValue(7);
            }
            set
            {
                SetMonthValue(7, value);
            }
        }
        public double August
        {
            get
            {
                return GetMonthValue(8);
            }
            set
            {
                SetMonthValue(8, value);
            }
        }
        public double September
        {
            get
            {
                return GetMonthValue(9);
            }
            set
            {
                SetMonthValue(9, value);
            }
        }
        public double October
        {
            get
            {
                return GetMonthValue(10);
            }
            set
            {
                SetMonthValue(10, value);
            }
        }
        public double November
        {
            get
            {
                return GetMonthValue(11);
            }
            set
            {
                SetMonthValue(11, value);
            }
        }
        public double December
        {
            get
            {
                return GetMonthValue(12);
            }
            set
            {
                SetMonthValue(12, value);
            }
        }
        public double GlobalValue
        {
            get
            {
                // Sums the raw stored value of every entry and scales the total; limit-encoded
                // values are added as stored, not decoded.
                return BaseTimeSeries.Values.Sum(x => x.Value) * factor;
            }
        }
        public MonthlyCiclicTimeSeriesHelper(TimeSeries ts, string name, double factor = 1)
        {
            // Only cyclic series are accepted; null or a non-cyclic series throws
            // ApplicationException.
            if (ts == null || !ts.IsCyclic)
            {
                throw new ApplicationException("Invalid TimeSeries");
            }
            BaseTimeSeries = ts;
            this.factor = factor;
            Name = name;
        }
        public double GetMonthValue(int month)
        {
            // SingleOrDefault throws InvalidOperationException when two values fall in the same
            // month of any year, so each month must appear at most once; a missing month reads as
            // 0.
            TimeSeriesValue value = this.BaseTimeSeries.Values.SingleOrDefault(x => x.Instant.Month == month);
            if (value != null)
                return value.Value * factor;
            else
                return 0;
        }
        public void SetMonthValue(int month, double value)
        {
            // An existing value for the month is updated in place; otherwise a new one is appended
            // through AddSeriesValue, which sets the back reference and resets the cache.
            TimeSeriesValue monthValue = this.BaseTimeSeries.Values.SingleOrDefault(x => x.Instant.Month == month);
            if (monthValue != null)
            {
                monthValue.Value = value / factor;
                return;
            }
            // The year 1900 is only a placeholder here, since only the month is read.
            this.BaseTimeSeries.AddSeriesValue(new TimeSeriesValue(new DateTime(1900, month, 1), value / factor));
        }
    }

    [Serializable]
    [NHibernate.Mapping.Attributes.ClassAttribute(DynamicUpdate = true)]
    [DataContract]
    public class TimeSeriesValue : IComparable
    {
        //Constants for limit meanings
        public const double LimitOfQuantification = -1e50;
        /// <summary>
        /// A reading below a limit is stored as the limit number times one of these negative
        /// multipliers, so 5 below the detection limit is stored as -5e100.
        /// </summary>
        public const double LimitOfDetection = -1e100;
        public const double LimitAbove = -1e150;
        /// <summary>
        /// Each boundary sits between two multipliers, so limit numbers from about 1e-25 to 1e25
        /// stay in their own band: LQ codes fall in (-1e75, -1e25], LD codes in (-1e125, -1e75],
        /// above-limit codes at or below -1e125, and anything above -1e25 is read as a plain value.
        /// </summary>
        public const double LimitOfQuantificationBoundary = -1e25;
        public const double LimitOfDetectionBoundary = -1e75;
        public const double LimitAboveBoundary = -1e125;

        //Properties
        [NHibernate.Mapping.Attributes.Id(Name = "ID")]
        [NHibernate.Mapping.Attributes.Generator(1, Class = "native")]
        [DataMember]
        public virtual long ID
        { get; set; }

        [NHibernate.Mapping.Attributes.Property(NotNull = true, Column = "DateTime")]
        [DataMember]
        public virtual DateTime Instant
        { get; set; }

        /// <summary>
        /// Text form of Instant; the setter ignores text that DateTime.TryParse rejects, so Instant
        /// keeps its old value, and parsing follows the current culture.
        /// </summary>
        public virtual string DateTimeFilter
        {
            get
            {
                return CalviNor.Utils.DateTimeManager.FormattedDate(this.Instant, CalviNor.Utils.DateTimeManager.DateTimeFormats.yyyy_MM_dd_HH_mm_ss);
            }
            set
            {
                DateTime val;
                if(DateTime.TryParse(value, out val))
                    this.Instant = val;
            }
        }

        /// <summary>
        /// Holds either a plain reading or a limit encoded with the constants above; GetLimitValue
        /// returns the number behind either kind.
        /// </summary>
        [NHibernate.Mapping.Attributes.Property(NotNull = true)]
        [DataMember]
        public virtual double Value
        { get; set; }

        public virtual string ValueFilter
        {
            get
            {
                // Needs TimeSeries and its Parameter to be set, because the display format comes
                // from the parameter.
                return GetLimitValueAndText(this.Value,this.TimeSeries.Parameter.NumericDisplayFormat);
            }
            set
            {
                // Clearing first means text that matches none of the cases below leaves Value at
                // 0.
                Value = 0;
                
                double doubleFilter = 0;
                // Plain numbers, parsed with the current culture, are stored as they are.
                if (Double.TryParse(value, out doubleFilter))
                {
                    this.Value = doubleFilter;
                    return;
                }
                
                if (value.Contains("LQ") || value.Contains("L.Q") || value.Contains("lq") || value.Contains("l.q"))
                {
                    // The number is the second-to-last space-separated token: '< 5 (LQ)' splits
                    // into '<', '5' and '(LQ)', so 5 is stored as 5 * -1e50 = -5e50. LQ is checked
                    // before LD, so text containing both markers is treated as LQ.
                    string[] partsFilter = value.Split(' ');
                    if ((partsFilter.Length > 1) && (Double.TryParse(partsFilter[partsFilter.Length - 2].ToString(), out doubleFilter)))
                    {
                        this.Value = doubleFilter * LimitOfQuantification;
                        return;
                    }
                }
                else if (value.Contains("LD") || value.Contains("L.D") || value.Contains("ld") || value.Contains("l.d"))
                {
                    String[] partsFilter = value.Split(' ');
                    if ((partsFilter.Length > 1) && (Double.TryParse(partsFilter[partsFilter.Length - 2].ToString(), out doubleFilter)))
                    {
                        this.Value = doubleFilter * LimitOfDetection;
                        return;
                    }
                }
                else if (value.Contains(">"))
                {
                    String[] partsFilter = value.Split(' ');
                    // Here the number must be the second token, so '> 100' stores 100 * -1e150,
                    // while '>100' is a single token and leaves 0.
                    if ((partsFilter.Length > 1) && (Double.TryParse(partsFilter[1].ToString(), out doubleFilter)))
                    {
                        this.Value = doubleFilter * LimitAbove;
                        return;
                    }
                }
                else
                    Value = 0;
            }
        }
         
        /// <summary>
        /// Owning side of the Values relation: this reference supplies the TIMESERIES_ID column.
        /// </summary>
        [IgnoreDataMember]
        [NHibernate.Mapping.Attributes.ManyToOne(Column = "TIMESERIES_ID", NotNull = true, ClassType = typeof(TimeSeries), Lazy = NHibernate.Mapping.Attributes.Laziness.Proxy)]
        public virtual TimeSeries TimeSeries
        { get; set; }

        public virtual string Description
        { get; set; }

        //Constructors
        public TimeSeriesValue() { }

        public TimeSeriesValue(DateTime dateTime, double value)
        {
            Instant = dateTime;
            Value = value;
        }

        public TimeSeriesValue(DateTime dateTime, string value)
        {
            Instant = dateTime;
            // Routes the text through ValueFilter, so text such as '< 5 (LD)' is encoded during
            // construction.
            this.ValueFilter = value;
        }

        public static double GetLimitValue(double value)
        {
            // Decodes by band: -5e50 lies in the LQ band and divides back to 5, and a plain 12.3
            // comes back unchanged. A limit number of 0 encodes to -0, which lands in the plain
            // band and decodes as 0.
            if (value > LimitOfQuantificationBoundary)
                return value;
            else if ((value <= LimitOfQuantificationBoundary) && (value > LimitOfDetectionBoundary))
                return value / LimitOfQuantification;
            else if ((value <= LimitOfDetectionBoundary) && (value > LimitAboveBoundary))
                return value / LimitOfDetection;
            else
                return value / LimitAbove;
        }

        /// <summary>
        /// Uses the same bands as GetLimitValue and formats the number with the given format
        /// string: with format '0.0', -5e50 becomes '&lt; 5.0 (LQ)' and -1e152 becomes '&gt;
        /// 100.0'.
        /// </summary>
        public static string GetLimitValueAndText(double value, string numericDisplayFormat)
        {
            if (value > LimitOfQuantificationBoundary)
            {
                return value.ToString(numericDisplayFormat);
            }
            else if ((value <= LimitOfQuantificationBoundary) && (value > LimitOfDetectionBoundary))
            {
                return "< " + (value / LimitOfQuantification).ToString(numericDisplayFormat) + " (LQ)";
            }
            else if ((value <= LimitOfDetectionBoundary) && (value > LimitAboveBoundary))
            {
                return "< " + (value / LimitOfDetection).ToString(numericDisplayFormat) + " (LD)";
            }
            else
            {
                return "> " + (value / LimitAbove).ToString(numericDisplayFormat);
            }
        }

        public virtual int CompareTo(Object obj)
        {
            // Orders values by Instant only; obj must be a TimeSeriesValue, or the cast throws
            // InvalidCastException.
            return this.Instant.CompareTo(((TimeSeriesValue)obj).Instant);
        }
    }
}
