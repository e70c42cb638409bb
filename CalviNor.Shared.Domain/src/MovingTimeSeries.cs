/*
 * Holds a dated series of measured values for one parameter, optionally tied to a monitoring
 * station. NHibernate attributes map it to the database, and a data contract exposes it. Values
 * are MovingTimeSeriesValue children that point back to their series, and the Add and Insert
 * methods set that back reference. The inverse mapping reads the back reference for the foreign
 * key. Derived members read the list as it stands: its first and last entries for the time span,
 * and a scan for the minimum and maximum.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NHibernate.Mapping.Attributes;
using System.Runtime.Serialization;
using CalviNor.Utils;


namespace CalviNor.Shared.Domain
{
    [Serializable]
    [Class(DynamicUpdate = true)]
    [DataContract]
    public class MovingTimeSeries
    {
        string description;
        string name;

        [Id(Name = "ID")]
        [Generator(1, Class = "native")]
        [DataMember]
        public virtual long ID { get; set; }

        [ManyToOne(Column = "PARAMETER_ID", ClassType = typeof(Parameter), NotNull = true)]
        [DataMember]
        public virtual Parameter Parameter { get; set; }

        public virtual string ParameterName
        {
            get
            {
                if (Parameter != null)
                    return Parameter.DisplayName;
                return string.Empty;
            }
        }

        /// <summary>
        /// Optional, unlike Parameter, which is mapped NotNull; left out of the data contract.
        /// </summary>
        [ManyToOne(Column = "MONITORINGSTATION_MTS_ID", ClassType = typeof(MonitoringStation))]
        [IgnoreDataMember]
        public virtual MonitoringStation MonitoringStation { get; set; }
        public virtual string MonitoringStationName
        {
            get
            {
                if (MonitoringStation != null)
                    return MonitoringStation.Name;
                return string.Empty;
            }
        }


        /// <summary>
        /// When no name was set, the composed name is cached on first read, so later changes to
        /// station, parameter or date do not alter it; assigning null makes the next read compose
        /// it again.
        /// </summary>
        [Property]
        [DataMember]
        public virtual string Name
        {
            get
            {
                if (name == null)
                {
                    name = MonitoringStationName + " (" + ParameterName + ") " + DateFormatted;
                }
                return name;
            }
            set { name = value; }
        }

        [Property]
        [DataMember]
        public virtual DateTime Date { get; set; }

        public virtual string DateFormatted
        {
            get { return DateTimeManager.FormattedDate(Date, DateTimeManager.DateTimeFormats.DateTime); }
        }

        /// <summary>
        /// Returns the same text as DateFormatted.
        /// </summary>
        public virtual string DateFormattedDGV
        {
            get { return DateTimeManager.FormattedDate(Date, DateTimeManager.DateTimeFormats.DateTime); }
        }

        /// <summary>
        /// Longer input is cut to its first 3999 characters to fit the mapped column length; null
        /// is stored as null.
        /// </summary>
        [Property(Length = 3999)]
        [IgnoreDataMember]
        public virtual string Description
        {
            get { return description; }
            set
            {
                if (value != null)
                    description = value.Substring(0, Math.Min(value.Length, 3999));
                else
                    description = value;
            }
        }

        /// <summary>
        /// Inverse means each child's MovingTimeSeries reference sets the foreign key.
        /// all-delete-orphan makes NHibernate save values with the series and delete those taken
        /// out of this list when the session flushes.
        /// </summary>
        [Bag(Name = "Values", Inverse = true, Cascade = "all-delete-orphan")]
        [Key(1, Column = "MOVINGTIMESERIES_ID")]
        [OneToMany(2, ClassType = typeof(MovingTimeSeriesValue))]
        [IgnoreDataMember]
        public virtual IList<MovingTimeSeriesValue> Values { get; set; }

        /// <summary>
        /// Uses list position, not the smallest DateTime, so it matches the time span only while
        /// values are kept in time order; none of the add methods sort. EndInstant likewise takes
        /// the last entry.
        /// </summary>
        public virtual DateTime? StartInstant
        {
            get
            {
                if (Values.Count > 0)
                    return Values[0].DateTime;
                return null;
            }
        }

        public virtual DateTime? EndInstant
        {
            get
            {
                if (Values.Count > 0)
                    return Values[Values.Count - 1].DateTime;
                return null;
            }
        }

        public virtual string LabelProperty
        {
            get
            {
                return Name;
            }
        }

        public MovingTimeSeries()
        {
            Values = new List<MovingTimeSeriesValue>();
        }

        public MovingTimeSeries(MonitoringStation monitoringStation) : this()
        {
            MonitoringStation = monitoringStation;
        }

        public MovingTimeSeries(MonitoringStation monitoringStation, Parameter parameter)
            : this()
        {
            MonitoringStation = monitoringStation;
            Parameter = parameter;
        }

        public MovingTimeSeries(MonitoringStation monitoringStation, Parameter parameter,
                                DateTime date)
            : this()
        {
            MonitoringStation = monitoringStation;
            Parameter = parameter;
            Date = date;
            Name = MonitoringStationName + " (" + ParameterName + ") " + DateFormatted;
        }

        public virtual void AddSeriesValue(MovingTimeSeriesValue NewValue)
        {
            Values.Add(NewValue);
            NewValue.MovingTimeSeries = this;
        }

        /// <summary>
        /// Only takes the value out of the list; its back reference stays as it is, and the
        /// orphan-delete cascade removes it on flush.
        /// </summary>
        public virtual void RemoveSeriesValues(MovingTimeSeriesValue ValueToRemove)
        {
            Values.Remove(ValueToRemove);
        }

        public virtual void AddSeriesValues(IList<MovingTimeSeriesValue> NewValues)
        {
            foreach (var value in NewValues)
            {
                Values.Add(value);
                value.MovingTimeSeries = this;
            }
        }

        public virtual void InsertSeriesValue(int index, MovingTimeSeriesValue NewValue)
        {
            Values.Insert(index, NewValue);
            NewValue.MovingTimeSeries = this;
        }

        /// <summary>
        /// Returns the entry with the highest Value, keeping the first one on ties because the
        /// comparison is strict; null for an empty series. MinValue works the same way.
        /// </summary>
        public virtual MovingTimeSeriesValue MaxValue
        {
            get
            {
                if (Values.Count > 0)
                {
                    MovingTimeSeriesValue maxValue = Values[0];

                    foreach (MovingTimeSeriesValue v in Values)
                    {
                        if (v.Value > maxValue.Value)
                            maxValue = v;
                    }

                    return maxValue;
                }

                return null;
            }
        }

        public virtual MovingTimeSeriesValue MinValue
        {
            get
            {
                if (Values.Count > 0)
                {
                    MovingTimeSeriesValue minValue = Values[0];

                    foreach (MovingTimeSeriesValue v in Values)
                    {
                        if (v.Value < minValue.Value)
                            minValue = v;
                    }

                    return minValue;
                }

                return null;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Equality rests on ID alone, so two series not yet saved, both with ID 0, compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (obj is MovingTimeSeries && ((MovingTimeSeries) obj).ID == this.ID)
                return true;

            return false;
        }
    }
}
