/*
 * Compares a time series against a threshold, greater or less, over a window set by backward and
 * forward steps and a duration, stored as an NHibernate joined subclass of LogicalTest. Steps are
 * persisted as minutes in doubles and exposed through TimeSpan wrappers. The duration is persisted
 * as a DateTime offset from the fixed RefDate, so the mapping only deals with DateTime.
 * FullTestString formats the comparison for display.
 */
namespace CalviNor.LogicalTests.Domain
{
    using System;
    using CalviNor.Shared.Domain;
    using NHibernate.Mapping.Attributes;
    using CalviNor.Generic;
    using System.ComponentModel;

    [System.ComponentModel.TypeConverter(typeof(ListExpandableConverter))]
    [JoinedSubclass(ExtendsType = typeof(LogicalTest), Lazy = false)]
    [Key(Column = "ID")]
    public class LogicalTimeSeriesTest : LogicalTest
    {
        TimeSeries timeSeries;
        [ManyToOne(Column = "TIMESERIES_ID", ClassType = typeof(TimeSeries))]
        public virtual TimeSeries TimeSeries
        {
            get
            {
                return timeSeries;
            }
            set
            {
                timeSeries = value;
            }
        }

        public enum RelationTypes {Greater_Than = 0, Less_Than = 1};

        RelationTypes relationType;
        [Property(NotNull = true)]
        public virtual RelationTypes RelationType
        {
            get { return relationType; }
            set { relationType = value; }
        }

        /// <summary>
        /// Epoch for Duration: a length of d minutes is stored as RefDate plus d minutes, so 90
        /// minutes becomes RefDate.AddMinutes(90).
        /// </summary>
        public static DateTime RefDate = new DateTime(2000, 1, 1);

        [Property(NotNull = true)]
        public virtual double BackwardStepMinutes { get; set; }

        [Property(NotNull = true)]
        public virtual double ForwardStepMinutes { get; set; }

        /***** Auxiliary property to be seen by the NHibernate *****/
        DateTime duration = RefDate;

        /// <summary>
        /// Starts at RefDate, which reads as zero minutes; a value earlier than RefDate gives a
        /// negative DurationInMinutes.
        /// </summary>
        [Property(NotNull = true)]
        public virtual DateTime Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        double thresholdValue;
        [Property(NotNull = true)]
        public virtual double ThresholdValue
        {
            get { return thresholdValue; }
            set { thresholdValue = value; }
        }

        /***** Indicates if the search must be obtained from an accumulation or an instant value *****/
        [Property()]
        public bool AccumulatedValues
        {
            get;
            set;
        }

        public LogicalTimeSeriesTest() 
        {
            AccumulatedValues = false;
        }

        /// <summary>
        /// Chains to the parameterless constructor, so AccumulatedValues starts false. The TimeSpan
        /// steps go through their wrapper setters to become minutes, while Duration is taken as an
        /// already-offset DateTime, not a length.
        /// </summary>
        public LogicalTimeSeriesTest(string Description, double ThresholdValue, TimeSpan BackwardStep,
                                        TimeSpan ForwardStep, DateTime Duration, RelationTypes RelationType) : this()
        {
            this.Description = Description;
            thresholdValue = ThresholdValue;
            BackwardStepTimeSpan = BackwardStep;
            ForwardStepTimeSpan = ForwardStep;
            relationType = RelationType;
            duration = Duration;
        }

        public override string FullTestString
        {
            get
            {
                string name = "";
                string rel = "";
                string threshold = thresholdValue.ToString();
                string dur = "";

                // The cast to object makes this a reference null check, bypassing any == operator
                // TimeSeries may define.
                if ((object)timeSeries != null)
                    name = timeSeries.ToString();

                if (relationType == RelationTypes.Greater_Than)
                    rel = " > ";
                else
                    rel = " < ";

                // Example: threshold 5, Greater_Than, Duration at RefDate plus 30 minutes and a
                // series printing S give "S > 5 during 30 minutes". Without a series, the name
                // part is empty.
                TimeSpan d = duration - RefDate;
                dur = d.TotalMinutes.ToString();

                return name + rel + threshold + " during " + dur + " minutes";
            }
        }

        public override LogicalTestTypes LogicalTestType
        {
            get { return LogicalTestTypes.TimeSeriesTest; }
        }

        /***** Uses the exhisting properties to transfer the meaning to NHibernate level *****/
        public virtual double DurationInMinutes
        {
            // Reads and writes the same field as Duration, so setting either one changes both.
            get { return (duration - RefDate).TotalMinutes; }
            set { duration = RefDate.AddMinutes(value); }
        }

        public virtual TimeSpan BackwardStepTimeSpan 
        {
            get { return TimeSpan.FromMinutes(BackwardStepMinutes); }
            set { BackwardStepMinutes = value.TotalMinutes; }
        }
        
        public virtual TimeSpan ForwardStepTimeSpan
        {
            get { return TimeSpan.FromMinutes(ForwardStepMinutes); }
            set { ForwardStepMinutes = value.TotalMinutes; }
        }

        public override string ToString()
        {
            return Description;
        }

        /***** Override of Equals so that it will be easier to remove elements from a list *****/
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // Equality rests on the ID alone, so two instances that both still have ID 0 compare
            // equal.
            if (obj is LogicalTimeSeriesTest && ((LogicalTimeSeriesTest)obj).ID == ID)
                return true;

            return false;
        }
    }
}
