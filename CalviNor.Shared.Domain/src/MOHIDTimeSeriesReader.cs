/*
 * Reads and writes MOHID-style ASCII time-series files through EnterData. Each file has a keyword
 * header (coordinates, station name, start date, time units), then a column-name line, then a data
 * block between <BeginTimeSerie> and <EndTimeSerie>. The read constructor loads the file and its
 * header fields. Every query then rewinds the buffer and re-parses the whole block: column 0
 * becomes an instant, using SERIE_INITIAL_DATA and TIME_UNITS, and each later column becomes one
 * TimeSeries. The static writers produce the same layout, so their output can be read back, and
 * ExportToCSV rewrites a loaded file as semicolon-separated text.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CalviNor.Utils;
using NetTopologySuite.Geometries;

#endregion

namespace CalviNor.Shared.Domain
{
    public class MOHIDTimeSeriesReader
    {
        
        private String myFileName;
        private double CoordX;
        private double CoordY;
        private double CoordZ;
        private String modelDomainName;
        private String monitoringStationName;
        /// <summary>
        /// Holds SERIE_INITIAL_DATA, the reference instant that every first-column offset is added
        /// to.
        /// </summary>
        private DateTime startDate;
        /// <summary>
        /// Set only by GetParameterList, from the line at the end of the data block; until then it
        /// keeps its default value.
        /// </summary>
        private DateTime endDate;
        /// <summary>
        /// Holds the TIME_UNITS text. GetInstantFomLine switches on it to turn the first column
        /// into an instant, so an unrecognised value makes every data read throw.
        /// </summary>
        private String units;
        /// <summary>
        /// Holds the TIME_CYCLE flag, which ReadASCIIData copies onto every TimeSeries it builds as
        /// IsCyclic.
        /// </summary>
        private bool timeCycle;
        /// <summary>
        /// The parsed file buffer. Only the Read constructor creates it, and every read method
        /// rewinds and scans it.
        /// </summary>
        private EnterData myEnterData;

        public String FileName
        {
            get { return myFileName; }
            set { myFileName = value; }
        }
        public double X
        {
            get { return CoordX; }
            set { CoordX = value; }
        }
        public double Y
        {
            get { return CoordY; }
            set { CoordY = value; }
        }

        public double Z
        {
            get { return CoordZ; }
            set { CoordZ = value; }
        }

        public String ModelDomainName
        {
            get { return modelDomainName; }
            set { modelDomainName = value; }
        }

        public String MonitoringStationName
        {
            get { return monitoringStationName; }
            set { monitoringStationName = value; }
        }
        
        public DateTime StartDate
        {
            get { return startDate; }
            set { startDate = value; }
        }
        
        public DateTime EndDate
        {
            get { return endDate; }
            set { endDate = value; }
        }

        public MOHIDTimeSeriesReader()
        {
        }

        /// <summary>
        /// Read opens the file and loads the header fields at once. Write creates no buffer, so the
        /// read methods work only on a reader opened with Read.
        /// </summary>
        public MOHIDTimeSeriesReader(String FileName, FileAccess FileAccess): this()
        {
            this.FileName = FileName;
            switch (FileAccess)
            {
                case FileAccess.Read:
                    myEnterData = new EnterData(FileName, FileAccess.Read, false);
                    ReadHeader();
                    break;
                case FileAccess.ReadWrite:
                    throw new Exception("ReadWrite access for MOHID ASCII time series not implemented");
                case FileAccess.Write:
                    break;
                default:
                    throw new Exception("Invalid File access");
            }
           
        }

        /// <summary>
        /// Builds a station placed at the header's X, Y and depth, holding every series over the
        /// whole file.
        /// </summary>
        public MonitoringStation GetMonitoringStation()
        {
            var station = new MonitoringStation();
            station.Location = new Point(CoordX, CoordY, CoordZ);
            station.Name = monitoringStationName;
            foreach (TimeSeries ts in GetTimeSeries())
            {
                station.AddTimeSeries(ts);
            }
            return station;
        }

        public IList<TimeSeries> GetTimeSeries()
        {
							
            // DateTime.MinValue to MaxValue lets every row pass the inclusive range test in
            // ReadASCIIData.
            return ReadASCIIData(DateTime.MinValue, DateTime.MaxValue);

        }
		
        /// <summary>
        /// Matches on Parameter.Name with an invariant-culture comparison. It returns the first
        /// match after putting the caller's Parameter object on it, or null when no column has that
        /// name. Each call re-reads and re-parses the whole file.
        /// </summary>
        public TimeSeries GetTimeSeries(Parameter Property)
        {
            foreach (TimeSeries timeserie in GetTimeSeries())
            {
                if (timeserie.Parameter.Name.Equals(Property.Name, StringComparison.InvariantCulture))
                {
                    timeserie.Parameter = Property;
                    return timeserie;

                }
            }

            return null;
        }

        public IList<TimeSeries> GetTimeSeries(DateTime StartTime, DateTime EndTime)
        {
						
            return ReadASCIIData(StartTime, EndTime);
        }

        /// <summary>
        /// Uses the same name match as the single-parameter overload, but keeps only rows whose
        /// instant lies within StartTime and EndTime, inclusive.
        /// </summary>
        public TimeSeries GetTimeSeries(DateTime StartTime, DateTime EndTime, Parameter Property)
        {
            
            foreach (TimeSeries timeserie in GetTimeSeries(StartTime, EndTime))
            {
                if (timeserie.Parameter.Name.Equals(Property.Name, StringComparison.InvariantCulture))
                {
                    timeserie.Parameter = Property;
                    return timeserie;

                }
            }

            return null;

        }


       
        /// <summary>
        /// Linear interpolation in ticks between the first sample later than time and the sample
        /// before it. With (t0, 10) and (t0+100 ticks, 20), time t0+25 ticks gives 12.5. It returns
        /// null when no sample at or after time exists, so times after the last sample give nothing.
        /// Times before the first sample are extrapolated from the first pair.
        /// </summary>
        public TimeSeriesValue GetTimeSeriesValue(DateTime time, Parameter Property)
        {
            foreach (TimeSeries timeserie in GetTimeSeries())
            {
                if (timeserie.Parameter.Name.Equals(Property.Name, StringComparison.InvariantCulture))
                {
                    // Starting at 1 gives each sample a predecessor, so a series with fewer than
                    // two samples gives no value.
                    for(int serieI = 1; serieI < timeserie.Values.Count; serieI++)
                    {
                        TimeSeriesValue value = timeserie.Values[serieI];
                        
                        TimeSeriesValue previousValue = timeserie.Values[serieI-1];

                        if (value.Instant >= time)
                        {
                            TimeSeriesValue toReturn = new TimeSeriesValue();
                            // The result instant copies only the requested ticks, so its Kind is
                            // Unspecified.
                            toReturn.Instant = new DateTime(time.Ticks);
                            // This is the slope per tick between the two samples. The intercept
                            // below makes the line pass through the later sample, and the line is
                            // then evaluated at the requested ticks.
                            var m = (value.Value - previousValue.Value) / (value.Instant.Ticks - previousValue.Instant.Ticks);
                            var n = value.Value - m * value.Instant.Ticks;

                            toReturn.Value = m * toReturn.Instant.Ticks + n;
                            return toReturn;

                        }

                    }

                }
            }

            return null;
        }

        /// <summary>
        /// Parses the data block into one TimeSeries per value column, keeping rows whose instant
        /// lies in [StartTime, EndTime]. A series is returned even when no row falls in range. The
        /// list is empty when no block is extracted and no line contains &lt;BeginTimeSerie&gt;.
        /// </summary>
        private IList<TimeSeries> ReadASCIIData(DateTime StartTime, DateTime EndTime)
        {
            List<TimeSeries> toReturn = new List<TimeSeries>();
            // Rewinding first makes each call search from the top of the buffer, whatever earlier
            // lookups did.
            myEnterData.RewindBuffer(); 
            double NullValue = -99;
            // NODATA_VALUE is optional. hasNulls records whether it was found, and only then are
            // cells equal to it dropped.
            bool hasNulls = myEnterData.GetData("NODATA_VALUE", ref NullValue);

           
            int Start = -99;
            int End = -99;
            // When a complete begin/end block is extracted, its reading limits give the data line
            // range directly.
            if (myEnterData.ExtractBlock("<BeginTimeSerie>", "<EndTimeSerie>"))
            {
                EnterDataBlock blockResult = myEnterData.GetReadingLimits();
                Start = blockResult.StartLine;
                End = blockResult.EndLine;
            }
            else
            {
                {
                    EnterDataBlock result = myEnterData.GetReadingLimits();
                    // Fallback when no complete block is extracted: scan for the begin marker,
                    // then read from the line after it to the end of the buffer.
                    for (int line = 0; line < result.EndLine; line++)
                    {
                        if (myEnterData.GetFullLine(line).Contains("<BeginTimeSerie>"))
                        {
                            Start = line + 1;
                            break;
                        }

                    }



                    if (Start < 0)
                    {
                        return toReturn;
                    }
                    End = result.EndLine;
                }
            }


            // The column-name line is taken from two lines above Start. In the fallback that is
            // the line just above <BeginTimeSerie>, which is where the writers put their header.
            // Underscores become spaces because the writers encode spaces in names as underscores,
            // so each name stays one token.
            string[] propertiesLine = Regex.Split(this.myEnterData.GetFullLine(Start-2), @"\s+");
            for (int i = 0; i <= propertiesLine.GetUpperBound(0); i++)
            {
                propertiesLine[i] = propertiesLine[i].Replace("_", " ");
            }

            bool hasExtraColumns = false;

            // A header whose tokens 1 to 3 read YY, MM and DD, with more than seven tokens in all,
            // has six calendar columns after the time column. Values then start at index 7;
            // otherwise they start at index 1.
            if (propertiesLine.GetUpperBound(0) > 6 && propertiesLine[1].Trim().Equals("YY") &&
                propertiesLine[2].Trim().Equals("MM") && propertiesLine[3].Trim().Equals("DD"))
                hasExtraColumns = true;

            int Cols = 1;

            if (hasExtraColumns)
                Cols = 7;

            // Creates one series per remaining header token, in column order. The row loop below
            // depends on this order to pair cells with series.
            for (int i = Cols; i <= propertiesLine.GetUpperBound(0); i++)
            {
                TimeSeries myTimeSerie = new TimeSeries(new Parameter(propertiesLine[i]), new Point(CoordX, CoordY, CoordZ), modelDomainName);

                myTimeSerie.IsCyclic = this.timeCycle;
                toReturn.Add(myTimeSerie);
            }


            // End is inclusive.
            for (int lineCount = Start; lineCount <= End; lineCount++)
            {
                string[] propertiesSeriesValues = Regex.Split(this.myEnterData.GetFullLine(lineCount), @"\s+");

                // Only column 0 sets the instant. The calendar columns, when present, are skipped
                // rather than parsed.
                DateTime currentInstant = GetInstantFomLine(propertiesSeriesValues);


                if (currentInstant >= StartTime && currentInstant <= EndTime)
                {

                    var enumerator = toReturn.GetEnumerator();
                    ((IEnumerator<TimeSeries>)enumerator).Reset();

                    int dataColumn = Cols;
                    while (enumerator.MoveNext())
                    {
                        // Cells are taken by position, so each data row must have at least as many
                        // cells as the header has tokens.
                        double currentValue = EnterData.ConvertToDouble(propertiesSeriesValues[dataColumn]);

                        // For example, with NODATA_VALUE -999 a cell holding -999 is left out. So
                        // the series of one file can end up with different sample counts.
                        if (!hasNulls || currentValue != NullValue)
                        {
                            enumerator.Current.AddSeriesValue(new TimeSeriesValue(currentInstant, currentValue));
                        }

                        dataColumn++;

                    }
                }

            }

            return toReturn;
        }

        /// <summary>
        /// Adds the first cell to StartDate in TIME_UNITS; with HOURS, the cell '36' gives one and
        /// a half days after StartDate. SECONDS through DAYS accept fractions, but MONTHS needs an
        /// integer string, because Convert.ToInt32 does not parse '1.5'.
        /// </summary>
        private DateTime GetInstantFomLine(string[] LineValues)
        {
            DateTime currentInstant;

            switch (this.units)
            {
                case "SECONDS" : currentInstant = this.StartDate.AddSeconds(EnterData.ConvertToDouble(LineValues[0]));
                    break;

                case "MINUTES": currentInstant = this.StartDate.AddMinutes(EnterData.ConvertToDouble(LineValues[0]));
                    break;

                case "HOURS": currentInstant = this.StartDate.AddHours(EnterData.ConvertToDouble(LineValues[0]));
                    break;

                case "DAYS": currentInstant = this.StartDate.AddDays(EnterData.ConvertToDouble(LineValues[0]));
                    break;

                case "MONTHS" : currentInstant = this.StartDate.AddMonths(Convert.ToInt32(LineValues[0]));
                    break;

                default: throw new Exception("Invalid TIME_UNITS");
            }

            return currentInstant;
        }


        /// <summary>
        /// Returns only the column names, found with the same block and header rules as
        /// ReadASCIIData. As a side effect it sets endDate from the line at End.
        /// </summary>
        public IList<Parameter> GetParameterList()
        {
            List<Parameter> toReturn = new List<Parameter>();

            myEnterData.RewindBuffer();
            int Start = -99;
            int End = -99;
            if (myEnterData.ExtractBlock("<BeginTimeSerie>", "<EndTimeSerie>"))
            {

                EnterDataBlock result = myEnterData.GetReadingLimits();
                Start = result.StartLine;
                End = result.EndLine;
            }
            else
            {
                {
                    EnterDataBlock result = myEnterData.GetReadingLimits();
                    for (int line = 0; line < result.EndLine; line++)
                    {
                        if (myEnterData.GetFullLine(line).Contains("<BeginTimeSerie>"))
                        {
                            Start = line + 1;
                            break;
                        }

                    }
                    if (Start < 0)
                    {
                        return toReturn;
                    }
                    End = result.EndLine;
                }
            }

            string[] propertiesLine = Regex.Split(this.myEnterData.GetFullLine(Start - 2), @"\s+");
            for (int i = 0; i <= propertiesLine.GetUpperBound(0); i++)
            {
                propertiesLine[i] = propertiesLine[i].Replace("_", " ");
            }

            bool hasExtraColumns = false;

            if (propertiesLine.GetUpperBound(0) > 6 && propertiesLine[1].Trim().Equals("YY") &&
                propertiesLine[2].Trim().Equals("MM") && propertiesLine[3].Trim().Equals("DD"))
                hasExtraColumns = true;

            int colCount = 1;

            if (hasExtraColumns)
                colCount = 7;

            for (int i = colCount; i <= propertiesLine.GetUpperBound(0); i++)
            {
                toReturn.Add(new Parameter(propertiesLine[i]));
            }



            // The line at End must begin with a time offset, or the conversion throws.
            string[] endSeriesLine = Regex.Split(this.myEnterData.GetFullLine(End), @"\s+");
            endDate = GetInstantFomLine(endSeriesLine);

            return toReturn;
        }
		
        /// <summary>
        /// Loads the header keywords into fields. startDate and units read here drive every later
        /// instant conversion, and timeCycle starts from false before TIME_CYCLE is looked up.
        /// </summary>
        private void ReadHeader()
        {
            this.myEnterData.GetData("COORD_X", ref this.CoordX);
            this.myEnterData.GetData("COORD_Y", ref this.CoordY);
            this.myEnterData.GetData("DEPTH_LEVEL", ref this.CoordZ);
            this.myEnterData.GetData("NAME", ref this.monitoringStationName);
            this.myEnterData.GetData("MODEL_DOMAIN", ref this.modelDomainName);
            this.myEnterData.GetData("SERIE_INITIAL_DATA", ref this.startDate);
            this.myEnterData.GetData("TIME_UNITS", ref this.units);
            this.timeCycle = false;
            this.myEnterData.GetData("TIME_CYCLE", ref this.timeCycle);
        }

		
        /// <summary>
        /// Writes one parameter in SECONDS. Values are sorted by instant, the earliest becomes
        /// SERIE_INITIAL_DATA, and each row holds the seconds since it, so samples at 10:00:00 and
        /// 10:01:30 give rows starting 0 and 90. The list needs at least one value, and no depth is
        /// written.
        /// </summary>
        public static void WriteTimeSeries(String MonitoringStationName, IPoint Localization, Parameter Parameter,  String ModelDomain, IList<TimeSeriesValue> SeriesValues, String FileName)
        {
            // Sorting builds a new list, so the caller's list keeps its order.
            SeriesValues = SeriesValues.OrderBy(x => x.Instant).ToList();
            EnterData enterData = new EnterData(FileName, FileAccess.Write, true);
            enterData.WriteLine("TIME_UNITS", "SECONDS");
            enterData.WriteLine("SERIE_INITIAL_DATA", SeriesValues[0].Instant);
            enterData.WriteLine("NAME", MonitoringStationName);
            if (Localization != null ) 
            {
                enterData.WriteLine("COORD_X", Localization.X);
                enterData.WriteLine("COORD_Y", Localization.Y);
            }

            if (ModelDomain != null)
            {
                enterData.WriteLine("MODEL_DOMAIN", ModelDomain);
            }
            // The blank line ends the keyword header. The column-name line then sits directly
            // above the begin marker, where the reader looks for it.
            enterData.WriteLine(" ");

            if (Parameter != null)
            {
                // Spaces become underscores so the name survives the reader's whitespace split;
                // the reader turns them back into spaces.
                enterData.WriteLine("Date " + Parameter.Name.Replace(" ", "_"));

            }
            enterData.WriteLine("<BeginTimeSerie>");

            foreach (TimeSeriesValue seriesValue in SeriesValues)
            {
                TimeSpan totDiff = seriesValue.Instant - SeriesValues[0].Instant;
                // Numbers are concatenated using the current culture's formatting.
                enterData.WriteLine(totDiff.TotalSeconds + " " + seriesValue.Value);
            }
            enterData.WriteLine("<EndTimeSerie>");

            enterData.Save(true);


        }

        /// <summary>
        /// Writes several series as a monthly cycle: TIME_UNITS is MONTHS, TIME_CYCLE is true, the
        /// initial date is fixed, and row i's time cell is simply i. Rows follow timeSeries[0]'s
        /// count and take values by index, so every series needs at least that many values, and the
        /// instants in the series are not used.
        /// </summary>
        public static void WriteTimeSeriesCyclicMonth(String MonitoringStationName, IPoint Localization, String ModelDomain, IList<String> names, IList<TimeSeries> timeSeries, String FileName)
        {
            
            EnterData enterData = new EnterData(FileName, FileAccess.Write, true);
            enterData.WriteLine("TIME_UNITS", "MONTHS");
            enterData.WriteLine("TIME_CYCLE", true);
            enterData.WriteLine("SERIE_INITIAL_DATA", new DateTime(1900, 1,1));
            enterData.WriteLine("NAME", MonitoringStationName);
            if (Localization == null)
            {
                // A missing location is written as 0, 0, so COORD_X and COORD_Y are always
                // present, as IsValidTimeSeriesFile requires.
                Localization = new Point(0,0);
            }
            enterData.WriteLine("COORD_X", Localization.X);
            enterData.WriteLine("COORD_Y", Localization.Y);


            if (ModelDomain != null)
            {
                enterData.WriteLine("MODEL_DOMAIN", ModelDomain);
            }
            enterData.WriteLine(" ");

            string headerLine = "Date ";

            // The names are written in list order and must line up with timeSeries, because values
            // are written in timeSeries order.
            foreach (string name in names)
            {
                headerLine += name.Replace(" ", "_") + " ";

            }
            
            enterData.WriteLine(headerLine);
            enterData.WriteLine("<BeginTimeSerie>");

            for (int i = 0; i < timeSeries[0].Values.Count; i++)
            {

                string lineTowrite = i + " ";

                foreach (TimeSeries timeSerie in timeSeries)
                {

                    lineTowrite += timeSerie.Values[i].Value + " ";

                }

                enterData.WriteLine(lineTowrite);
            }

            enterData.WriteLine("<EndTimeSerie>");

            enterData.Save(true);


        }

        /// <summary>
        /// Multi-series SECONDS writer. The time column comes only from timeSeries[0], as seconds
        /// since its first value. Every other series contributes its value at the same index, not
        /// at the same instant, so each needs at least as many values as the first.
        /// </summary>
        public static void WriteTimeSeries(String MonitoringStationName, IPoint Localization,   String ModelDomain, IList<String> names, IList<TimeSeries> timeSeries,   String FileName)
        {
            EnterData enterData = new EnterData(FileName, FileAccess.Write, true);
            enterData.WriteLine("TIME_UNITS", "SECONDS");
            enterData.WriteLine("SERIE_INITIAL_DATA", timeSeries[0].Values[0].Instant);
            enterData.WriteLine("NAME", MonitoringStationName);
            if (Localization == null)
            {
                Localization = new Point(0,0);
            }
            enterData.WriteLine("COORD_X", Localization.X);
            enterData.WriteLine("COORD_Y", Localization.Y);


            if (ModelDomain != null)
            {
                enterData.WriteLine("MODEL_DOMAIN", ModelDomain);
            }
            enterData.WriteLine(" ");

            string headerLine = "Date ";

            foreach (string name in names)
            {
                headerLine += name.Replace(" ", "_") + " ";

            }
            
            enterData.WriteLine(headerLine);
            enterData.WriteLine("<BeginTimeSerie>");

            for (int i = 0; i < timeSeries[0].Values.Count; i++)
            {
                TimeSpan totDiff = timeSeries[0].Values[i].Instant - timeSeries[0].Values[0].Instant;
                string lineTowrite = totDiff.TotalSeconds + " ";

                foreach (TimeSeries timeSerie in timeSeries)
                {

                    lineTowrite += timeSerie.Values[i].Value + " ";

                }

                enterData.WriteLine(lineTowrite);
            }

            enterData.WriteLine("<EndTimeSerie>");

            enterData.Save(true);
        }

        /// <summary>
        /// Turns each dictionary into a TimeSeries in its enumeration order, without sorting, then
        /// passes them to the multi-series writer. The first entry of the first dictionary becomes
        /// the start instant.
        /// </summary>
        public static void WriteTimeSeries(String MonitoringStationName, IPoint Localization, String ModelDomain, IList<string> names, IList<Dictionary<DateTime, double>> timeSeries, string FileName)
        {
            IList<TimeSeries> result = new List<TimeSeries>();
            foreach (Dictionary<DateTime,double> dict in timeSeries)
            {
                TimeSeries resultSerie = new TimeSeries();
                foreach (KeyValuePair<DateTime,double> kv in dict)
	            {
                    resultSerie.AddSeriesValue(new TimeSeriesValue(kv.Key, kv.Value));
		        }
                result.Add(resultSerie);
            }

            WriteTimeSeries(MonitoringStationName, Localization, ModelDomain, names, result, FileName);
        }

        /// <summary>
        /// Writes a station with longitude as X and latitude as Y. Column names come from the
        /// parameters of its series, in series order.
        /// </summary>
        public static void WriteTimeSeries(MonitoringStation station, string modelDomainName, string fileName)
        {
            WriteTimeSeries(station.Name,
                            new Point(station.Longitude, station.Latitude),
                            modelDomainName,
                            station.TimeSeries.Select(x => x.Parameter.Name).ToList(),
                            station.TimeSeries,
                            fileName);
        }

        /// <summary>
        /// Returns true when the required header keywords and a complete begin/end block are
        /// present. Any exception while opening or reading makes it return false.
        /// </summary>
        public static bool IsValidTimeSeriesFile(string file)
        {
            try
            {
                var ourFile = new EnterData(file, FileAccess.Read, true);
                double tempDouble = 0;
                var tempString = "";
                var tempDate = DateTime.Now;
                if (ourFile.GetData("COORD_X", ref tempDouble) == false) return false;
                if (ourFile.GetData("COORD_Y", ref tempDouble) == false) return false;
                if (ourFile.GetData("NAME", ref tempString) == false) return false;
                if (ourFile.GetData("NAME", ref tempString) == false) return false;
                if (ourFile.GetData("SERIE_INITIAL_DATA", ref tempDate) == false) return false;
                if (ourFile.GetData("TIME_UNITS", ref tempString) == false) return false;
                // Rewinding makes the block search start from the top after the keyword lookups.
                ourFile.RewindBuffer();
                if (!ourFile.ExtractBlock("<BeginTimeSerie>", "<EndTimeSerie>"))
                {
                    return false;
                }


                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void WriteTimeSeries(TimeSeries TimeSeries, String FileName)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Writes the loaded file as semicolon-separated text: four header rows, a column row, then
        /// one row per sample. Rows follow series[0]'s sample count and pair values by index, so
        /// every series needs at least that many values. Instants use the round-trip 'o' format,
        /// and numbers use the current culture.
        /// </summary>
        public void ExportToCSV(String destinationFile)
        {
            var series = GetTimeSeries();   
            StringBuilder sb = new StringBuilder();
            // Re-reads the header after the data has been parsed; the fields it reloads are the
            // ones printed below.
            ReadHeader();

            sb.AppendLine(string.Format("TIME_UNITS;{0}", units));
            sb.AppendLine(string.Format("COORD_X;{0}", CoordX));
            sb.AppendLine(string.Format("COORD_Y;{0}", CoordY));
            sb.AppendLine(string.Format("NAME;{0}", monitoringStationName));

            if (series.Count > 0)
            {
                sb.Append(string.Format("{0};", "Instant"));
                foreach (var timeSeries in series)
                {
                    sb.Append(string.Format("{0};", timeSeries.Parameter.Name));

                }
                sb.AppendLine();

                for (int i = 0; i < series[0].Values.Count; i++)
                {
                    sb.Append(string.Format("{0};", series[0].Values[i].Instant.ToString("o")));
                    foreach (var timeSeries in series)
                    {
                        sb.Append(string.Format("{0};", timeSeries.Values[i].Value));
                    }
                    sb.AppendLine();
                }
            }

            // Overwrites any existing file at destinationFile.
            File.WriteAllText(destinationFile, sb.ToString());
        }
    }
}
