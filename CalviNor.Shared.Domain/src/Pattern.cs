using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate.Mapping;

using CalviNor.Utils;
using NHibernate.Mapping.Attributes;

namespace CalviNor.Shared.Domain
{
    [Class(DynamicUpdate = true)]
    public class Pattern
    {
        #region NH persited Properties

        /// <summary>
        /// Gets or sets a unique identifier
        /// </summary>
        [Id(1, Name = "ID")]
        [Generator(1, Class = "native")]
        public virtual long ID { get; set; }

        /// <summary>
        /// Gets or sets an user defined identifier
        /// </summary>
        [Property]
        public virtual string Oid { get; set; }

        /// <summary>
        /// Gets or sets the pattern label (optional)
        /// </summary>
        [Property]
        public virtual string Label { get; set; }

        #region DataValues Mapping

        /// <summary>
        /// The inverse one-to-many means each PatternData.Pattern owns the foreign key. Items must
        /// point back to their parent, or PATTERN_ID is left unset.
        /// </summary>
        private IList<PatternData> _dataValues;

        /// <summary>
        /// Gets or sets the pattern data values list
        /// </summary>
        [Bag(Name="DataValues",Inverse=true,Cascade="all-delete-orphan")]
        [Key(1, Column = "PATTERN_ID")]
        [OneToMany(2, ClassType = typeof(PatternData))]
        public virtual IList<PatternData> DataValues
        {
            get { return _dataValues; }
            set { _dataValues = value; }
        }

        #endregion

        /// <summary>
        /// Gets or sets the time step units
        /// </summary>
        [Property]
        public virtual double TimeStep { get; set; }

        /// <summary>
        /// Gets or sets the pattern time units
        /// </summary>
        [Property]
        public virtual PatternTimeUnits TimeUnits { get; set; }

        /// <summary>
        /// Gets or sets the current time span, computed on the fly
        /// </summary>
        public virtual TimeSpan TimeFromStart { get; set; }

        #region extra internal properties (id do not save)

        /// <summary>
        /// Gets or sets the pattern type
        /// </summary>
        [Property]
        public virtual PatternTypes PatternType { get; set; }
        /// <summary>
        /// Category (where is used)
        /// </summary>
		[Property]
        public virtual PatternCategories PatternCategory { get; set; }

        //link to where it comes

        /// <summary>
        /// Gets or sets the WATERGEMS/MAKAI identifier, if any
        /// </summary>
		public virtual int WaterGemsId { get; set; }

        /// <summary>
        /// Gets or sets the base demand/flow/quality value for the pattern demand nodes/reservoirs/quality sources
        /// </summary>
        [Property]
        public virtual double BaseValue { get; set; }

        /// <summary>
        /// Gets or sets the base value units
        /// </summary>
        [Property]
        public virtual string BaseValueUnits { get; set; }

        #endregion

        #endregion

        #region constructors

        public Pattern()
        {
            // DataValues starts as an empty list, so AddPatternData and ReadPatterns can append
            // without a null check.
            this.DataValues = new List<PatternData>();
        }

        public Pattern(PatternTimeUnits timeUnits) : this()
        {
            this.TimeUnits = timeUnits;
        }

        #endregion

        #region methods

        /// <summary>
        /// Sets the back-reference before adding the item. The inverse mapping and the non-null
        /// PATTERN_ID column both depend on that link.
        /// </summary>
        public virtual void AddPatternData(PatternData newValue)
        {
            newValue.Pattern = this;
            this.DataValues.Add(newValue);
        }
        
        /// <summary>
        /// Creates a 24 Hours pattern used to perform sanity pattern checks
        /// </summary>
        /// <returns>The created pattern</returns>
        public static Pattern DefaultHouryPattern()
        {
            Pattern hourlyPattern = new Pattern() { TimeUnits = PatternTimeUnits.Hours, Oid = "Default Hourly Pattern"};
            // Sequence values are 1-based here, running from 1 to 24, and each has a neutral
            // factor of 1.
            for (int j = 0; j < 24; j++)
            {
                hourlyPattern.AddPatternData(new PatternData() { Sequence = j + 1, Factor = 1 });
            }
            return hourlyPattern;
        }

        /// <summary>
        /// Creates a 7 day week pattern used to perform sanity pattern checks
        /// </summary>
        /// <returns>The created pattern</returns>
        public static Pattern DefaultDailyPattern()
        {
            Pattern dailyPattern = new Pattern() { TimeUnits = PatternTimeUnits.Days,Oid="Default Daily Pattern" };
            for (int j = 0; j < 7; j++)
            {
                dailyPattern.AddPatternData(new PatternData() { Sequence = j + 1, Factor = 1 });
            }
            return dailyPattern;
        }

        /// <summary>
        /// Creates a 12 month calendar year pattern used to perform sanity pattern checks
        /// </summary>
        /// <returns>The created pattern</returns>
        public static Pattern DefaultMontlyPattern()
        {
            Pattern monthlyPattern = new Pattern() { TimeUnits = PatternTimeUnits.Months, Oid="Default Monthly Pattern" };
            for (int j = 0; j < 12; j++)
            {
                monthlyPattern.AddPatternData(new PatternData() { Sequence = j + 1, Factor = 1 });
            }
            return monthlyPattern;
        }

        /// <summary>
        /// Writes patterns to disk
        /// </summary>
        /// <param name="outputFile">The patterns destination file</param>
        /// <param name="patterns">The patterns collection</param>
        public static void WritePatterns( string outputFile, IList<Pattern> patterns )
        {
            // Writes an empty string to the file first. EnterData then opens an existing file
            // instead of appending to old content.
            FileHandler.WriteFileSafe( outputFile, "" );
            EnterData ed = new EnterData( outputFile, System.IO.FileAccess.Write, true );
            foreach ( Pattern p in patterns )
            {
                ed.WriteLine( "<BeginPattern>" );
                ed.WriteLine( "NAME", p.Oid );
                ed.WriteLine( "TIME_UNIT", p.TimeUnits.ToString() );
                ed.WriteLine( "BASE_DEMAND", p.BaseValue );
                ed.WriteLine( "BASE_DEMAND_UNITS", p.BaseValueUnits );
                // This header line is written as-is and is not read back by ReadPatterns.
                ed.WriteLine( "hour  fractionOfBaseDemand" );
                ed.WriteLine( "<<BeginPatternValues>>" );
                // Only Hours and Minutes patterns get value lines. Any other unit writes an empty
                // values block.
                if ( p.TimeUnits == PatternTimeUnits.Hours )
                {
                    foreach ( PatternData pd in p.DataValues )
                    {
                        // Hour values are written as a two-digit sequence plus ":00". For example,
                        // Sequence 7 with factor 0.5 and 2 records gives "07:00 0.5 2".
                        ed.WriteLine( pd.Sequence.ToString( "00" ) + ":00 " + pd.Factor + " " + pd.NumRecords );
                    }
                }
                else
                {
                    if ( p.TimeUnits == PatternTimeUnits.Minutes )
                    {
                        foreach ( PatternData pd in p.DataValues )
                        {
                            TimeSpan ts = new TimeSpan( 0, 0, 0 );
                            // The sequence is read as minutes and split into hours and minutes.
                            // For example, 90 becomes "01:30" and 1500 becomes "25:00".
                            ts = ts.Add( TimeSpan.FromMinutes( pd.Sequence ) );
                            ed.WriteLine( ( (int)ts.TotalHours ).ToString( "00" ) + ":" + ts.Minutes.ToString( "00" ) + " " + pd.Factor + " " + pd.NumRecords );
                        }
                    }
                }
                ed.WriteLine( "<<EndPatternValues>>" );
                ed.WriteLine( "<EndPattern>" );
            }
            ed.Save( false );
        }

        /// <summary>
        /// Reads all patterns from disk
        /// </summary>
        /// <param name="inputFile">The patterns source file</param>
        /// <returns>The patterns collection</returns>
        public static IList<Pattern> ReadPatterns(string inputFile)
        {
            IList<Pattern> patterns = new List<Pattern>();
            EnterData ed = new EnterData(inputFile, System.IO.FileAccess.Read, true);
            // Each <BeginPattern>…<EndPattern> block becomes one Pattern. A missing key leaves
            // that property at its default.
            while (ed.ExtractBlock("<BeginPattern>", "<EndPattern>"))
            {
                Pattern p = new Pattern();
                string line = "";
                // line and value are reused across the GetData calls, so a key that is not found
                // leaves the earlier content in them.
                double value=0;
                if (ed.GetData("NAME", ref line))
                {
                    p.Oid = line;
                }
                PatternTimeUnits tp;
                if (ed.GetData("TIME_UNIT", ref line) && Enum.TryParse<PatternTimeUnits>(line, out tp))
                {
                    p.TimeUnits = tp;
                }
                if ( ed.GetData( "BASE_DEMAND", ref value ) )
                {
                    p.BaseValue = value;
                }
                if ( ed.GetData( "BASE_DEMAND_UNITS", ref line ) )
                {
                    p.BaseValueUnits = line;
                }
                // Every values block found inside the pattern appends to DataValues, and seq is
                // reset to 0 for each block.
                while (ed.ExtractBlock("<<BeginPatternValues>>", "<<EndPatternValues>>"))
                {
                    //read values
                    int seq = 0;
                    for (int i = ed.GetReadingLimits().StartLine; i <= ed.GetReadingLimits().EndLine; i++)
                    {
                        // Split() with no arguments splits on any whitespace. Column 1 is the
                        // factor, and a line with fewer than two tokens throws.
                        string[] lineDatas = ed.GetFullLine(i).Split();//spaces
                        // Sequence is 0-based on read, while the default patterns use 1-based
                        // values. NumRecords is not set here.
                        p.AddPatternData( new PatternData() { Sequence = seq,Factor=EnterData.ConvertToDouble(lineDatas[1]) } );
                        seq++;
                    }
                }
                
                patterns.Add(p);
            }
            return patterns;
        }
        #endregion

        #region Enums
        public enum PatternCategories
        {
            Demand,
            ReservoirLevel,
            WaterQualitySource,
            Energy
        }
        public enum PatternOperation
        {
            Average,
            Maximum,
            Minimum,
            LowerQuartile,
            UpperQuartile,
            Median
        }

        public enum PatternTimeUnits
        {
            Seconds,
            Minutes,
            Hours,
            Days,
            Months
        }

        public enum PatternTypes
        {
            Stepwise,
            Continuous
        }
        #endregion

        
    }
}
