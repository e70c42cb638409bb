/*
 * Static helpers for time series. They read MOHID-format ASCII files and replace each parsed
 * parameter with the one ParameterManager holds under the same name. They merge and write files,
 * and store series in the database through a caller's session scope, committing or rolling back on
 * it without closing it. They also interpolate in time or value, aggregate to hourly, daily or
 * monthly steps, build and extract day patterns, trim outliers, and find measured series near a
 * point. The only shared state is the ParameterManager and BDManagerBaseClass singletons, so the
 * methods can be called in any order.
 */
#pragma warning disable 1591

namespace CalviNor.Shared.Business
{
    using CalviNor.Shared.DAL;
    using CalviNor.Shared.Domain;
    using CalviNor.Utils;
    using Common.Logging;
    using GeoAPI.Geometries;
    using MathNet.Numerics.Statistics;
    using NetTopologySuite.Geometries;
    using PT.FrameworkIntegration.DAL;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Class to handle monitoring stations 
    /// </summary>
    public static class TimeSeriesHandler
    {
        /// <summary>
        /// Returns the stored values between StartInstant and FinalInstant, padded so the list
        /// reaches both ends exactly. Missing ends are linearly interpolated from the neighbouring
        /// values fetched at each boundary. Example: StartInstant 10:00, the neighbour at 09:00
        /// holds 2 and the first stored value is 11:00 with 4, so a value of 3 at 10:00 is put at
        /// the front.
        /// </summary>
        public static IList<TimeSeriesValue> GetTimeSeriesWithBoundaries(ISessionScope sc, TimeSeries TimeSeries, DateTime StartInstant, DateTime FinalInstant)
        {
            SharedDAL sharedDAL = new SharedDAL(sc);
            var timeSeriesValues = sharedDAL.TimeSeriesValue.GetByStartDateAndEndDate(TimeSeries, StartInstant, FinalInstant);
            var startValues = sharedDAL.TimeSeriesValue.GetTimeSeriesValue(TimeSeries, StartInstant, true);
            var finalValues = sharedDAL.TimeSeriesValue.GetTimeSeriesValue(TimeSeries, FinalInstant, false);

            // With values inside the window, each end is padded independently, and only when a
            // neighbour beyond it was found.
            if (timeSeriesValues.Count > 0)
            {
                // No value is added when the first stored value already sits exactly on
                // StartInstant.
                if (timeSeriesValues[0].Instant > StartInstant && startValues != null)
                {
                    timeSeriesValues.Insert(0, InterpolateInTime(StartInstant, startValues, timeSeriesValues[0]));
                }

                if (timeSeriesValues[timeSeriesValues.Count - 1].Instant < FinalInstant && finalValues != null)
                {
                    // The interpolation runs between the last stored value and the neighbour after
                    // FinalInstant.
                    timeSeriesValues.Add(InterpolateInTime(FinalInstant, timeSeriesValues[timeSeriesValues.Count - 1], finalValues));
                }
            }
            else
            {
                // An empty window gets both boundary points from the two neighbours, or nothing at
                // all if either neighbour is missing.
                if (startValues != null && finalValues != null)
                {
                    timeSeriesValues.Add(InterpolateInTime(StartInstant, startValues, finalValues));
                    timeSeriesValues.Add(InterpolateInTime(FinalInstant, startValues, finalValues));
                }
            }

            return timeSeriesValues;
        }

        /// <summary>
        /// Gets the monitoring station from the file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>The monitoring station.</returns>
        public static MonitoringStation GetStationFromASCIIFile(string fileName)
        {
            // The station and its series come straight from the file reader.
            MonitoringStation result = new MOHIDTimeSeriesReader(fileName, FileAccess.Read).GetMonitoringStation();

            foreach (TimeSeries ts in result.TimeSeries)
            {
                // Matches by the name read from the file, so each series ends up sharing the
                // registered Parameter object; an unknown name keeps the parameter that was
                // parsed.
                Parameter param = ParameterManager.Instance.GetByName(ts.Parameter.Name);

                if (param != null)
                {
                    ts.Parameter = param;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the time series from an ASCII file
        /// </summary>
        public static IList<TimeSeries> GetFromASCIIFile(string fileName)
        {
            // Same parameter swap as for a station file, applied to every series in the file.
            IList<TimeSeries> result = new MOHIDTimeSeriesReader(fileName, FileAccess.Read).GetTimeSeries();

            foreach (TimeSeries ts in result)
            {
                Parameter param = ParameterManager.Instance.GetByName(ts.Parameter.Name);

                if (param != null)
                {
                    ts.Parameter = param;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the time series from an ASCII file
        /// </summary>
        public static TimeSeries GetTimeSeriesFromASCIIFile(string fileName, string parameterName)
        {
            IList<TimeSeries> file = new MOHIDTimeSeriesReader(fileName, FileAccess.Read).GetTimeSeries();
            TimeSeries result = null;

            // The first series whose parameter name equals parameterName exactly (case-sensitive)
            // is returned with its parameter swapped; the method returns null if none matches.
            foreach (TimeSeries ts in file)
            {
                if (ts.Parameter.Name == parameterName)
                {
                    result = ts;
                    Parameter param = ParameterManager.Instance.GetByName(ts.Parameter.Name);

                    if (param != null)
                    {
                        ts.Parameter = param;
                    }

                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// MErge Time Series from a list of combined timeseries files
        /// </summary>
        /// <param name="timeSeriesFiles"></param>
        /// <param name="outputFile"></param>
        public static void MergeTimeSeries(IList<string> timeSeriesFiles, string outputFile)
        {
            // The first file is the base: its station, series and parameter names are what gets
            // written, and the values from every later file are appended to it.
            MonitoringStation stationToProcess = TimeSeriesHandler.GetStationFromASCIIFile(timeSeriesFiles[0]);

            IList<TimeSeries> seriesToProcess = stationToProcess.TimeSeries;
            IList<string> parameterNames = new List<string>();
            foreach (var ts in stationToProcess.TimeSeries)
            {
                parameterNames.Add(ts.ParameterName);
            }

            // A later file is skipped entirely when its series count differs from the base file's.
            for (int i = 1; i < timeSeriesFiles.Count(); i++)
            {
                MonitoringStation stationToAdd = TimeSeriesHandler.GetStationFromASCIIFile(timeSeriesFiles[i]);

                //check if number of parameters match
                if (stationToAdd.TimeSeries.Count() == stationToProcess.TimeSeries.Count())
                {
                    for (int j = 0; j < stationToAdd.TimeSeries.Count(); j++)
                    {
                        TimeSeries tsToAdd = stationToAdd.TimeSeries[j];

                        // Series are paired by position, and a pair is merged only when the names
                        // at that index agree, so a file listing the same parameters in another
                        // order adds nothing for the mismatched positions.
                        if (seriesToProcess[j].ParameterName == tsToAdd.ParameterName)
                        {
                            seriesToProcess[j].AddSeriesValues(tsToAdd.Values);
                        }
                    }
                }
            }

            foreach (var ts in stationToProcess.TimeSeries)
            {
                // Sorting is needed because appended values from later files may be earlier than
                // those already in the base series.
                ts.Values = ts.Values.OrderBy(x => x.Instant).ToList();
            }

            // The location is passed only if it is an IPoint; otherwise the cast yields null.
            MOHIDTimeSeriesReader.WriteTimeSeries(stationToProcess.Name, stationToProcess.Location as IPoint, null, parameterNames, stationToProcess.TimeSeries, outputFile);
        }

        /// <summary>
        /// Replaces the stored values of the matching database series from the end of a spin-up
        /// period onward. Values inside the spin-up are dropped from newSeries, and every stored
        /// value at or after that point is deleted, however late. Example: newSeries starts at
        /// 00:00 with SpinUpPeriod 6 h, so startInsert is 06:00; stored values from 06:00 on are
        /// removed and the new values from 06:00 on are added. All errors are logged and rolled
        /// back, never rethrown.
        /// </summary>
        public static void BestTimeSeriesToDataBase(ISessionScope sc, MonitoringStation station, TimeSeries newSeries, TimeSpan SpinUpPeriod)
        {
            ILog log = LogManager.GetLogger(typeof(TimeSeriesHandler));

            try
            {
                var stopwatch = Stopwatch.StartNew();
                SharedDAL dal = new SharedDAL(sc);
                // The station is reloaded through this session so its series collection is
                // attached. If the lookup finds nothing, a new station built from the name takes
                // its place, and the ID check below then aborts when that ID is 0.
                station = dal.MonitoringStation.GetByID(station.ID) ?? new MonitoringStation(station.Name);
                // StartInstant must have a value; otherwise the exception lands in the catch and
                // the transaction is rolled back.
                var startInsert = newSeries.StartInstant.Value.Add(SpinUpPeriod);
                var valuesToInsert = newSeries.Values.Where(obj => obj.Instant >= startInsert).ToList();
                //station to save values..these values must exist
                if (station.ID == 0)
                {
                    log.Error("Monitoring Station {0} must exist! Aborting insertion.");
                    throw new NotSupportedException("Monitoring Station must exist");
                }

                if (newSeries.Parameter == null)
                {
                    log.Error("Parameter must exist! Aborting insertion.");
                    throw new NotSupportedException("Parameter must exist");
                }

                // The parameter is swapped for what CheckParameterExistenceInDb returns, so the
                // name comparison and any new series use that object.
                newSeries.Parameter = ParameterManager.Instance.CheckParameterExistenceInDb(sc, newSeries.Parameter);

                // The parameter name is compared case-insensitively, while the model domain and
                // type must match exactly. SingleOrDefault throws if two stored series match,
                // which also ends in a rollback.
                var dbSeries = station.TimeSeries.Where(ts => ts.Parameter.Name.ToLower() == newSeries.Parameter.Name.ToLower()
                                                            && ts.ModelDomainName == newSeries.ModelDomainName
                                                            && ts.TimeSeriesType == newSeries.TimeSeriesType).SingleOrDefault();

                if (dbSeries == null)
                {
                    log.InfoFormat("Creating a new TimeSeries for this values.");

                    // A missing series is created with the station's location and added to the
                    // station. The station is saved so the series is persisted before values are
                    // attached.
                    dbSeries = new TimeSeries(newSeries.Parameter, station.Location, newSeries.ModelDomainName) { TimeSeriesType = newSeries.TimeSeriesType };
                    station.AddTimeSeries(dbSeries);
                    sc.SaveOrUpdate(station);
                }

                if (dbSeries.Values.Count > 0)
                {
                    // Deletion and insertion use the same cutoff, so the stored values after
                    // startInsert are wholly replaced by the new ones.
                    var valuesToDelete = dbSeries.Values.Where(obj => obj.Instant >= startInsert).ToList();
                    foreach (var val in valuesToDelete)
                    {
                        dbSeries.RemoveSeriesValues(val);
                    }
                }

                foreach (TimeSeriesValue value in valuesToInsert)
                {
                    dbSeries.AddSeriesValue(value);
                }

                sc.SaveOrUpdate(dbSeries);
                // The commit leaves the scope open, so the caller can keep using the same session.
                sc.CommitWithoutClose();

                // The logged count is of every value in newSeries, including those skipped as
                // spin-up.
                log.InfoFormat("Inserted {0} values to station {1} in {2} ms.", newSeries.Values.Count, station.Name, stopwatch.ElapsedMilliseconds);
            }
            catch (Exception exc)
            {
                // Failures are visible only in the log; the caller gets no exception and the
                // session is rolled back.
                log.Error("Error inserting best time series at station " + station.Name, exc);
                sc.RollbackWithoutClose();
            }
        }

        /// <summary>
        /// Replaces stored values only inside the new series' own span, inclusive at both ends, and
        /// keeps everything outside it. Example: new values cover 1–3 Jan and stored ones cover 31
        /// Dec–5 Jan; stored values from 1 to 3 Jan are removed, those on 31 Dec and 4–5 Jan
        /// remain, and all new values are added. StartInstant and EndInstant must both have values,
        /// or the catch rolls back.
        /// </summary>
        public static void BestTimeSeriesToDataBase(ISessionScope sc, MonitoringStation station, TimeSeries newSeries)
        {
            ILog log = LogManager.GetLogger(typeof(TimeSeriesHandler));

            try
            {
                SharedDAL dal = new SharedDAL(sc);
                station = dal.MonitoringStation.GetByID(station.ID) ?? new MonitoringStation(station.Name);
                var startInsert = newSeries.StartInstant.Value;
                var endInsert = newSeries.EndInstant.Value;
                log.InfoFormat("Inserting {0} values to station {1}.", newSeries.Values.Count, station.Name);
                //station to save values..these values must exist
                if (station.ID == 0)
                {
                    log.Error("Monitoring Station {0} must exist! Aborting insertion.");
                    throw new NotSupportedException("Monitoring Station must exist");
                }

                if (newSeries.Parameter == null)
                {
                    log.Error("Parameter must exist! Aborting insertion.");
                    throw new NotSupportedException("Parameter must exist");
                }

                newSeries.Parameter = ParameterManager.Instance.CheckParameterExistenceInDb(sc, newSeries.Parameter);
                var getAllSeries = station.TimeSeries;
                TimeSeries dbSeries = null;

                // The station's series collection is read only when it is not null; otherwise a
                // new series is created below.
                if (getAllSeries != null)
                {
                    dbSeries = station.TimeSeries.Where(ts => ts.Parameter.Name.ToLower() == newSeries.Parameter.Name.ToLower()
                                                              && ts.ModelDomainName == newSeries.ModelDomainName
                                                              && ts.TimeSeriesType == newSeries.TimeSeriesType).SingleOrDefault();
                }

                if (dbSeries == null)
                {
                    log.InfoFormat("Creating a new TimeSeries for this values.");

                    // This overload passes the type to the constructor and sets the domain
                    // afterwards, the reverse of the spin-up overload.
                    dbSeries = new TimeSeries(newSeries.Parameter, station.Location, newSeries.TimeSeriesType) { ModelDomainName = newSeries.ModelDomainName };
                    station.AddTimeSeries(dbSeries);
                    sc.SaveOrUpdate(station);
                }

                if (dbSeries.Values.Count > 0)
                {
                    // The overlap is materialized before the loop, so removing from
                    // dbSeries.Values does not alter the sequence being iterated.
                    IList<TimeSeriesValue> overlapValues = dbSeries.Values.ToList().Where(obj => obj.Instant >= startInsert && obj.Instant <= endInsert).ToList<TimeSeriesValue>();
                    log.InfoFormat("Overlapp values to delete {0}.", overlapValues.Count);

                    foreach (var val in overlapValues)
                    {
                        dbSeries.RemoveSeriesValues(val);
                    }
                }

                // All new values are added, with no spin-up cut.
                dbSeries.AddSeriesValues(newSeries.Values);
                sc.SaveOrUpdate(dbSeries);
                sc.CommitWithoutClose();
            }
            catch (Exception exc)
            {
                log.Error("Error inserting best time series at station " + station.Name, exc);
                sc.RollbackWithoutClose();
            }
        }

        /// <summary>
        /// Writes the time series to ASCII file
        /// </summary>
        public static void WriteToASCIIFile(TimeSeries ts, string fileName)
        {
            ILog log = Common.Logging.LogManager.GetLogger(typeof(TimeSeriesHandler));

            // ToString() of the series is the header name unless the series carries a station
            // name.
            string station = ts.ToString();
            if (!string.IsNullOrEmpty(ts.MonitoringStationName))
            {
                station = ts.MonitoringStationName;
            }

            log.Info("Writting TS to file from monitoring station " + station);

            MOHIDTimeSeriesReader.WriteTimeSeries(
                station,
                ts.Location as IPoint,
                ts.Parameter,
                ts.ModelDomainName,
                ts.Values,
                fileName);
        }

        public static void WriteToASCIIFile(MonitoringStation monitoringStation, string fileName)
        {
            // A whole station is written through the reader's station overload; the null argument
            // is passed as it stands.
            MOHIDTimeSeriesReader.WriteTimeSeries(monitoringStation, null, fileName);
        }

        /// <summary>
        /// Writes the time series to SWMM ASCII file
        /// </summary>
        public static void WriteToSWMMASCIIFile(TimeSeries ts, string fileName)
        {
            // Delegates to the SWMM line writer.
            WriteSWMMTimeSeries(ts, fileName);
        }

        /// <summary>
        /// Writes a list of time series in one text file
        /// </summary>
        /// <param name="timeSeries"></param>
        /// <param name="fileName"></param>
        private static void WriteSWMMTimeSeries(TimeSeries timeSeries, string fileName)
        {
            // Writes one line per value: station name, year, month, day, hour and minute separated
            // by spaces, then the value, with seconds dropped and no zero padding. Example:
            // station S1 at 2020-03-05 07:30:45 gives "S1 2020 3 5 7 30 " followed by the
            // formatted value.
            EnterData swmmFile = new EnterData(fileName, FileAccess.Write, true);

            for (int i = 0; i < timeSeries.Values.Count; ++i)
            {
                DateTime instant = timeSeries.Values[i].Instant;
                string lineToWrite = timeSeries.MonitoringStationName + " " +
                                     instant.Year + " " +
                                     instant.Month + " " +
                                     instant.Day + " " +
                                     instant.Hour + " " +
                                     instant.Minute + " " +
                                     EnterData.ConvertToString(timeSeries.Values[i].Value);

                swmmFile.WriteLine(lineToWrite);
            }

            // Nothing reaches the file until Save is called after the loop.
            swmmFile.Save(true);
        }

        /// <summary>
        /// Interpolates the value in the given instant.
        /// </summary>
        /// <param name="Instant">Intercept instant to interpolate.</param>
        /// <param name="T1">First date and value to interpolate.</param>
        /// <param name="T2">Second date and value to interpolate.</param>
        /// <returns>Interpolated TimeSeriesValue</returns>
        public static TimeSeriesValue InterpolateInTime(DateTime Instant, TimeSeriesValue T1, TimeSeriesValue T2)
        {
            // Linear interpolation that accepts the two points in either order. Each value is
            // weighted by the time from the other point. Example: T1 00:00 = 10, T2 02:00 = 20,
            // Instant 00:30 gives (1800·20 + 5400·10) / 7200 = 12.5. An Instant outside the pair
            // extrapolates: with the same points, 03:00 gives 25.
            if (T1.Instant > T2.Instant)
            {
                TimeSpan between = T1.Instant - T2.Instant;
                TimeSpan interceptdif = Instant - T2.Instant;
                TimeSpan interceptdif2 = T1.Instant - Instant;

                double Result = ((interceptdif.TotalSeconds * T1.Value) + (interceptdif2.TotalSeconds * T2.Value)) / (between.TotalSeconds);
                return new TimeSeriesValue(Instant, Result);
            }

            if (T2.Instant > T1.Instant)
            {
                TimeSpan between2 = T2.Instant - T1.Instant;
                TimeSpan interceptdif = Instant - T1.Instant;
                TimeSpan interceptdif2 = T2.Instant - Instant;

                double Result2 = ((interceptdif.TotalSeconds * T2.Value) + (interceptdif2.TotalSeconds * T1.Value)) / (between2.TotalSeconds);
                return new TimeSeriesValue(Instant, Result2);
            }

            // When both points share an instant, a copy of T1 is returned at T1's instant, not at
            // the requested one.
            return new TimeSeriesValue(T1.Instant, T1.Value);
        }

        /// <summary>
        /// Interpolates the value in the given instant.
        /// </summary>
        /// <param name="Value">Intercept instant to interpolate.</param>
        /// <param name="T1">First date and value to interpolate.</param>
        /// <param name="T2">Second date and value to interpolate.</param>
        /// <returns>Value for first or second date</returns>
        public static TimeSeriesValue InterpolateInTime(double Value, TimeSeriesValue T1, TimeSeriesValue T2)
        {
            // Inverse interpolation that finds when the line from T1 to T2 reaches Value, measured
            // forward from T1's instant. Example: T1 00:00 = 10, T2 01:00 = 20, Value 15 gives dt
            // = 3600 / 10 · 5 = 1800 s, so 00:30. Duration() makes the time span positive whatever
            // the order of the points.
            TimeSpan timeDiff = (T2.Instant - T1.Instant).Duration();
            double valueSpan = T2.Value - T1.Value;
            double valueOffset = Value - T1.Value;

            if (valueSpan != 0.0)
            {
                double dt = (timeDiff.TotalSeconds / valueSpan) * valueOffset;
                return new TimeSeriesValue(T1.Instant.AddSeconds(dt), Value);
            }
            else
            {
                // Equal values make the instant undefined, so null is returned.
                return null;
            }
        }

        /// <summary>
        /// Interpolates for a given ts
        /// </summary>
        public static TimeSeriesValue InterpolateInTime(DateTime instant, TimeSeries timeSeries)
        {
            // Returns null for an empty series.
            if (!timeSeries.Values.Any())
            {
                return null;
            }

            DateTime tsStartDate = timeSeries.Values[0].Instant;

            // A first value in year 1900 switches to a yearly cycle of exactly 12 values. The
            // instant is mapped onto 1900, and the series is interpolated across the cycle's
            // values, wrapping from December into January.
            if (tsStartDate.Year == 1900)
            {
                if (timeSeries.Values.Count != 12)
                {
                    throw new InvalidOperationException("Time series must have 12 values");
                }

                DateTime date;
                if (instant.Month != 2 || instant.Day != 29)
                {
                    date = new DateTime(1900, instant.Month, instant.Day, instant.Hour, instant.Minute, instant.Second);
                }
                else
                { //29 February
                    // 1900 is not a leap year, so 29 February is mapped to the 28th to keep the
                    // DateTime valid.
                    date = new DateTime(1900, instant.Month, 28, instant.Hour, instant.Minute, instant.Second);
                }

                // Mapped dates earlier than the first cycle value cannot be bracketed and throw.
                if (date < timeSeries.Values[0].Instant)
                {
                    throw new InvalidOperationException("Can't interpolate for the given date");
                }

                if (instant.Month < 12)
                {
                    // Finds the first cycle value at or after the mapped date and interpolates
                    // with its predecessor. Example: with values on the 15th of each month, 20 Mar
                    // maps to 20 Mar 1900 and is interpolated between 15 Mar and 15 Apr.
                    for (int i = 1; i < timeSeries.Values.Count; i++)
                    {
                        if (date <= timeSeries.Values[i].Instant)
                        {
                            return InterpolateInTime(date, timeSeries.Values[i - 1], timeSeries.Values[i]);
                        }
                    }
                }
                else
                {
                    // December interpolates from the twelfth value toward the first value moved to
                    // 1901, so the cycle closes back onto January.
                    return InterpolateInTime(date, timeSeries.Values[11], new TimeSeriesValue(tsStartDate.AddYears(1), timeSeries.Values[0].Value));
                }

                // Reached only when no cycle value lies at or after the mapped date.
                return null;
            }
            else
            {
                // Ordinary series return null outside their first-to-last range, with no
                // extrapolation.
                if (instant < timeSeries.Values[0].Instant || instant > timeSeries.Values[timeSeries.Values.Count - 1].Instant)
                {
                    return null;
                }

                TimeSeriesValue val = new TimeSeriesValue(instant, 0);
                // The search probe carries value 0 and only the instant matters. ValuesAsArray
                // must be sorted in the order TimeSeriesValue compares by.
                int index = Array.BinarySearch(timeSeries.ValuesAsArray, val);

                if (index < 0)
                {
                    // A miss returns the complement of the first larger element's index, so ~index
                    // - 1 is the value just before the instant. Example: instants 00:00, 01:00,
                    // 02:00 searched for 01:30 give ~2, so index 1.
                    index = ~index - 1;
                }

                if (index < timeSeries.Values.Count - 1)
                {
                    return InterpolateInTime(instant, timeSeries.Values[index], timeSeries.Values[index + 1]);
                }
                else
                {
                    // Only an exact hit on the last value lands here, and that stored value itself
                    // is returned.
                    return timeSeries.Values[timeSeries.Values.Count - 1];
                }
            }
        }

        /// <summary>
        /// Get the Maximum value of a time series in a given period of time
        /// </summary>
        /// <param name="inputSeries"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public static double GetMaximumValue(TimeSeries inputSeries, DateTime startDate, DateTime endDate)
        {
            // Returns double.MinValue when no value falls in the inclusive date range.
            double result = double.MinValue;

            IList<TimeSeriesValue> valuesBetweenDates = inputSeries.Values.Where(x => x.Instant >= startDate && x.Instant <= endDate).ToList();
            foreach (TimeSeriesValue value in valuesBetweenDates)
            {
                if (value.Value > result)
                {
                    result = value.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Format a time series in average hourly series
        /// </summary>
        /// <param name="inputSeries"></param>
        /// <returns></returns>
        public static TimeSeries HourlyAverageSeries(TimeSeries inputSeries)
        {
            // Groups values by calendar date and hour and stamps each average at the start of that
            // hour, in time order. Example: 10:05 = 2 and 10:50 = 4 give one value of 3 at 10:00.
            // Hours without data get no value, and the location is not carried over.
            TimeSeries output = new TimeSeries(inputSeries.Parameter, inputSeries.TimeSeriesType);

            var q = from x in inputSeries.Values
                    group x by new { x.Instant.Date, x.Instant.Hour } into g
                    orderby g.Key.Date.AddHours(g.Key.Hour)
                    select new
                    {
                        Instant = g.Key.Date.AddHours(g.Key.Hour),
                        HourAverage = g.Average(x => x.Value),
                    };

            foreach (var avgValue in q.ToList())
            {
                output.AddSeriesValue(new TimeSeriesValue(avgValue.Instant, avgValue.HourAverage));
            }

            return output;
        }

        /// <summary>
        /// Format a time series in accumulated hourly series
        /// </summary>
        /// <param name="inputSeries"></param>
        /// <returns></returns>
        public static TimeSeries HourlyAccumulatedSeries(TimeSeries inputSeries)
        {
            // Same hourly grouping as the average, but sums each hour. For example, rainfall
            // readings of 1 and 2 in the same hour give 3 at the hour's start.
            TimeSeries output = new TimeSeries(inputSeries.Parameter, inputSeries.TimeSeriesType);

            var q = from x in inputSeries.Values
                    group x by new { x.Instant.Date, x.Instant.Hour } into g
                    orderby g.Key.Date.AddHours(g.Key.Hour)
                    select new
                    {
                        Instant = g.Key.Date.AddHours(g.Key.Hour),
                        HourAcc = g.Sum(x => x.Value),
                    };

            foreach (var accValue in q.ToList())
            {
                output.AddSeriesValue(new TimeSeriesValue(accValue.Instant, accValue.HourAcc));
            }

            return output;
        }

        /// <summary>
        /// Format a time series in average daily series
        /// </summary>
        /// <param name="inputSeries"></param>
        /// <returns></returns>
        public static TimeSeries DailyAverageSeries(TimeSeries inputSeries)
        {
            // One average per calendar day, stamped at midnight and ordered by date; days without
            // data are absent.
            TimeSeries output = new TimeSeries(inputSeries.Parameter, inputSeries.TimeSeriesType);

            var q = from x in inputSeries.Values
                    group x by x.Instant.Date into g
                    orderby g.Key.Date
                    select new
                    {
                        Instant = g.Key,
                        DayAverage = g.Average(x => x.Value),
                    };

            foreach (var avgValue in q.ToList())
            {
                output.AddSeriesValue(new TimeSeriesValue(avgValue.Instant, avgValue.DayAverage));
            }

            return output;
        }

        /// <summary>
        /// Format a time series in accumulate daily series
        /// </summary>
        public static TimeSeries DailyAccumulatedSeries(TimeSeries inputSeries)
        {
            // One sum per calendar day, stamped at midnight and ordered by date.
            TimeSeries output = new TimeSeries(inputSeries.Parameter, inputSeries.TimeSeriesType);

            var q = from x in inputSeries.Values
                    group x by x.Instant.Date into g
                    orderby g.Key.Date
                    select new
                    {
                        Instant = g.Key,
                        DayAcc = g.Sum(x => x.Value),
                    };

            foreach (var accValue in q.ToList())
            {
                output.AddSeriesValue(new TimeSeriesValue(accValue.Instant, accValue.DayAcc));
            }

            return output;
        }

        /// <summary>
        /// Format a time series in average monthly series
        /// </summary>
        public static TimeSeries MonthlyAverageSeries(TimeSeries inputSeries)
        {
            // One average per year and month, stamped on the first of the month. No ordering is
            // applied, so output follows the order in which each month first appears in the input.
            TimeSeries output = new TimeSeries(inputSeries.Parameter, inputSeries.TimeSeriesType);

            var q = from x in inputSeries.Values
                    group x by new { Year = x.Instant.Date.Year, Month = x.Instant.Date.Month } into g
                    select new
                    {
                        Instant = new DateTime(g.Key.Year, g.Key.Month, 01),
                        MonthAverage = g.Average(x => x.Value),
                    };

            foreach (var avgValue in q.ToList())
            {
                output.AddSeriesValue(new TimeSeriesValue(avgValue.Instant, avgValue.MonthAverage));
            }

            return output;
        }

        /// <summary>
        /// Format a time series in accumulate monthly series
        /// </summary>
        /// <param name="inputSeries"></param>
        public static TimeSeries MonthlyAccumulatedSeries(TimeSeries inputSeries)
        {
            // Monthly sums stamped on the first of the month, in order of each month's first
            // appearance in the input.
            TimeSeries output = new TimeSeries(inputSeries.Parameter, inputSeries.TimeSeriesType);

            var q = from x in inputSeries.Values
                    group x by new { Year = x.Instant.Date.Year, Month = x.Instant.Date.Month } into g
                    select new
                    {
                        Instant = new DateTime(g.Key.Year, g.Key.Month, 01),
                        MonthAcc = g.Sum(x => x.Value),
                    };

            foreach (var accValue in q.ToList())
            {
                output.AddSeriesValue(new TimeSeriesValue(accValue.Instant, accValue.MonthAcc));
            }

            return output;
        }
        /// <summary>
        /// Builds an hourly series from start to end inclusive, each value the product of
        /// baseFactor and three factors. The factors come from the hour of day (0–23), the day of
        /// week (Sunday = 0) and the month (January = 0), so the patterns need at least 24, 7 and
        /// 12 entries. Example: base 100 with factors 1.2, 0.9 and 1.1 gives 118.8.
        /// </summary>
        public static TimeSeries CreateTimeSeriesFromPattern(DateTime start, DateTime end, double baseFactor, Pattern hourlyPattern, Pattern dailyPattern, Pattern monthlyPattern)
        {
            TimeSeries result = new TimeSeries(ParameterManager.Instance.GetByName("Pattern"), TimeSeries.TimeSeriesTypes.NotDefine);

            for (DateTime instant = start; instant <= end; instant = instant.AddHours(1))
            {
                result.AddSeriesValue(new TimeSeriesValue(instant, baseFactor * hourlyPattern.DataValues[instant.Hour].Factor * dailyPattern.DataValues[(int)instant.DayOfWeek].Factor * monthlyPattern.DataValues[instant.Month - 1].Factor));
            }

            return result;
        }

        public static TimeSeries CreateConstantTimeSeries(DateTime start, DateTime end, Parameter parameter, double constantValue)
        {
            // One value per hour from start to end inclusive, all equal to constantValue; end is
            // included only if it lies a whole number of hours after start.
            TimeSeries result = new TimeSeries(parameter, TimeSeries.TimeSeriesTypes.NotDefine);

            for (DateTime instant = start; instant <= end; instant = instant.AddHours(1))
            {
                result.AddSeriesValue(new TimeSeriesValue(instant, constantValue));
            }

            return result;
        }

        /// <summary>
        /// Computes a time serie flux of a rainfall or flow ts square by square
        /// </summary>
        /// <param name="originalTimeSerie"></param>
        /// <param name="conversionFactor"></param>
        /// <returns></returns>
        public static TimeSeries ComputeTimeSerieFlux(TimeSeries originalTimeSerie, string parameterName, string parameterUnits, double conversionFactor, double filterVariationPerc = 999999999)
        {
            // Returns the per-second rate of change between consecutive values, scaled by
            // conversionFactor and stamped at the earlier instant of each pair. The result
            // therefore has at most one value fewer than the input.
            TimeSeries result = new TimeSeries(new Parameter(parameterName, parameterName, parameterUnits), originalTimeSerie.Location, originalTimeSerie.TimeSeriesType);

            if (originalTimeSerie.Values.Count < 2)
            {
                // At least two values are needed to form a rate, so shorter input gives null.
                return null;
            }

            // The mean absolute rate over the series is the reference for the filter; each
            // step's rate is kept while its size is at most this rate times filterVariationPerc.
            double numberOfSeconds = (originalTimeSerie.Values.Last().Instant - originalTimeSerie.Values.First().Instant).TotalSeconds;
            double approximateTimeVariation = (originalTimeSerie.Values.Skip(1).Select((v, i) => Math.Abs(v.Value - originalTimeSerie.Values[i].Value)).Sum() / numberOfSeconds) * conversionFactor;

            for (int i = 1; i < originalTimeSerie.Values.Count; i++)
            {
                // Example: 0 at 00:00 and 3600 at 01:00 with conversionFactor 1 give a rate of 1
                // at 00:00. With the default filterVariationPerc, the threshold is so large that
                // such rates are kept.
                double timeDiff = (originalTimeSerie.Values[i].Instant - originalTimeSerie.Values[i - 1].Instant).TotalSeconds;
                double variation = ((originalTimeSerie.Values[i].Value - originalTimeSerie.Values[i - 1].Value) / timeDiff) * conversionFactor;

                if (Math.Abs(variation) <= approximateTimeVariation * filterVariationPerc)
                {
                    result.AddSeriesValue(new TimeSeriesValue(originalTimeSerie.Values[i - 1].Instant, variation));
                }
            }

            return result;
        }


        /// <summary>
        /// Slices the day into intervals of intervalMinutes and reduces all values whose time of
        /// day falls in a slice, on the listed weekdays, with the chosen operation. It then
        /// expresses each slice as a factor of the mean of the slice results. Dates are ignored, so
        /// every day's values pool into the same slices.
        /// </summary>
        public static Pattern GetPatternFromTimeSeries(TimeSeries timeserie, int intervalMinutes, string name, IList<DayOfWeek> daysToProcess, Pattern.PatternOperation patternOperation = Pattern.PatternOperation.Average)
        {
            TimeSpan timeSpanStart = new TimeSpan(0, 0, 0);
            List<PatternHelper> dataValuesToReturn = new List<PatternHelper>();

            // Intervals that do not divide 1440 leave the tail of the day unsampled: 7 minutes
            // gives 205 slices covering 1435 minutes. An intervalMinutes of 0 throws on the
            // division.
            int numIntervals = (1 * 24 * 60) / intervalMinutes;  //full day basis

            int timeStep = 1;
            Pattern.PatternTimeUnits patternUnits = Pattern.PatternTimeUnits.Hours;
            if (intervalMinutes % 60 != 0)
            {
                // Example: 30 minutes gives sequences 0, 30, 60… in minutes, while 120 minutes
                // gives 0, 2, 4… in hours.
                timeStep = intervalMinutes;
                patternUnits = Pattern.PatternTimeUnits.Minutes;
            }
            else
            {
                // Whole hours are counted in hours; any other interval, such as 90 minutes, is
                // counted in minutes above.
                timeStep = intervalMinutes / 60;
                patternUnits = Pattern.PatternTimeUnits.Hours;
            }

            for (int i = 0; i < numIntervals; ++i)
            {
                var timespanEnd = timeSpanStart.Add(TimeSpan.FromMinutes(intervalMinutes));

                // Each slice is half-open, from its start inclusive to its end exclusive.
                IList<TimeSeriesValue> subSerie = timeserie.Values.Where(x => x.Instant.TimeOfDay >= timeSpanStart &&
                                                         x.Instant.TimeOfDay < timespanEnd &&
                                                         daysToProcess.Contains(x.Instant.DayOfWeek)).ToList();

                // Empty slices add no entry, so the sequence numbers can have gaps.
                if (subSerie.Count > 0)
                {
                    // The -99 start value is overwritten by every branch of the switch.
                    double subSerieOperation = -99;

                    switch (patternOperation)
                    {
                        case Pattern.PatternOperation.Average:
                            subSerieOperation = subSerie.Average(x => x.Value);
                            break;

                        case Pattern.PatternOperation.Maximum:
                            subSerieOperation = subSerie.Max(x => x.Value);
                            break;

                        case Pattern.PatternOperation.Minimum:
                            subSerieOperation = subSerie.Min(x => x.Value);
                            break;

                        case Pattern.PatternOperation.LowerQuartile:
                            {
                                var values = subSerie.Select(x => x.Value);
                                // Quartiles and the median come from MathNet.Numerics over the
                                // slice's raw values.
                                subSerieOperation = MathNet.Numerics.Statistics.Statistics.LowerQuartile(values);
                            }

                            break;

                        case Pattern.PatternOperation.UpperQuartile:
                            {
                                var values = subSerie.Select(x => x.Value);
                                subSerieOperation = MathNet.Numerics.Statistics.Statistics.UpperQuartile(values);
                            }

                            break;

                        case Pattern.PatternOperation.Median:
                            {
                                var values = subSerie.Select(x => x.Value);
                                subSerieOperation = MathNet.Numerics.Statistics.Statistics.Median(values);
                            }

                            break;

                        default:
                            subSerieOperation = subSerie.Average(x => x.Value);
                            break;
                    }

                    dataValuesToReturn.Add(new PatternHelper()
                    {
                        Sequence = i * timeStep,
                        Value = subSerieOperation,
                        NumRecords = subSerie.Count,
                    });
                }

                timeSpanStart = timespanEnd;
            }

            Pattern resultPattern;
            if (dataValuesToReturn.Count > 0)
            {
                // The base is the mean of the slice results, not of the raw values, so a slice
                // with many records weighs no more than one with few.
                var avgValue = dataValuesToReturn.Average(x => x.Value);
                resultPattern = new Pattern()
                {
                    TimeUnits = patternUnits,
                    TimeStep = timeStep,
                    Oid = name,
                    BaseValue = avgValue,
                    BaseValueUnits = timeserie.Parameter.Units
                };

                foreach (var p in dataValuesToReturn)
                {
                    double factor = 0;
                    // Example: slice results 2, 4 and 6 average 4 and give factors 0.5, 1 and 1.5.
                    // A zero average cannot divide, so the raw slice values are stored as factors.
                    if (avgValue > 0 || avgValue < 0)
                    {
                        factor = p.Value / avgValue;
                    }
                    else
                    {
                        factor = p.Value;
                    }

                    resultPattern.AddPatternData(new PatternData()
                    {
                        Sequence = p.Sequence,
                        Factor = factor,
                        NumRecords = p.NumRecords
                    });
                }
            }
            else
            {
                // With no matching data, the pattern has BaseValue -99, no data entries and
                // TimeStep left unset.
                resultPattern = new Pattern()
                {
                    TimeUnits = patternUnits,
                    Oid = name,
                    BaseValue = -99,
                    BaseValueUnits = timeserie.Parameter.Units
                };
            }

            return resultPattern;
        }

        /// <summary>
        /// Removes the tops and the bottoms of the time serie
        /// </summary>
        /// <param name="ts"></param>
        /// <param name="minValue"></param>
        /// <param name="minPercentil"></param>
        /// <param name="maxValue"></param>
        /// <param name="maxPercentil"></param>
        /// <returns></returns>
        public static TimeSeries RemoveOutliersFromTimeSeries(TimeSeries ts, double minValue = double.MinValue, int minPercentil = 5, double maxValue = double.MaxValue, int maxPercentil = 95)
        {
            // The result holds only the kept values; parameter, location and type are not copied.
            TimeSeries res = new TimeSeries();

            // Only the default limits, or ones more extreme than a tenth of the double range,
            // count as unset and are replaced by percentiles of the values. Passing an explicit
            // limit bypasses its percentile.
            if (minValue < double.MinValue / 10)
            {
                minValue = Statistics.Percentile(ts.Values.Select(x => x.Value), minPercentil);
            }

            if (maxValue > double.MaxValue / 10)
            {
                maxValue = Statistics.Percentile(ts.Values.Select(x => x.Value), maxPercentil);
            }

            // Both limits are inclusive, so by default values from the 5th to the 95th percentile
            // are kept.
            res.Values = ts.Values.Where(x => x.Value >= minValue && x.Value <= maxValue).ToList();

            return res;
        }

        /// <summary>
        /// Opens its own session and returns the series without a model domain from stations within
        /// distanceTolerance of the point, optionally limited to station types and to series
        /// overlapping a date window. Any exception is logged, and the series gathered so far are
        /// returned.
        /// </summary>
        public static IList<TimeSeries> GetMeasuredTimeSeriesForAreaAndDates(double locationX, double locationY, double distanceTolerance, DateTime? start = null, DateTime? end = null, IList<MonitoringStation.MonitoringStationTypes> monitoringStationTypes = null, int hoursTolerance = 2)
        {
            IList<TimeSeries> result = new List<TimeSeries>();
            // The point's Z coordinate is set to 0.
            IPoint location = new Point(locationX, locationY, 0);

            try
            {
                using (ISessionScope sc = BDManagerBaseClass.Instance.NewISessionScope(false))
                {
                    // All stations are loaded and sorted by name, and the type and distance
                    // filters then run in memory.
                    IList<MonitoringStation> stationsToFilter = new SharedDAL(sc).MonitoringStation.GetAll().OrderBy(x => x.Name).ToList();

                    if (monitoringStationTypes != null)
                    {
                        stationsToFilter = stationsToFilter.Where(x => monitoringStationTypes.Contains(x.StationType)).ToList();
                    }

                    foreach (var ms in stationsToFilter)
                    {
                        if (ms.Location.Distance(location) <= distanceTolerance)
                        {
                            // A null ModelDomainName is what selects a series here.
                            foreach (TimeSeries tss in ms.TimeSeries.Where(x => x.ModelDomainName == null))
                            {
                                // The date filter applies only when both start and end are given;
                                // otherwise every series that passed the station filters is
                                // returned.
                                if (start.HasValue && end.HasValue)
                                {
                                    // The third test alone covers any overlap of the series span
                                    // with the window, and the first two are cases of it. A series
                                    // whose StartInstant or EndInstant is null fails every
                                    // comparison and is left out.
                                    if (((tss.StartInstant < start) && (tss.EndInstant > end)) ||
                                        ((tss.StartInstant >= start) && (tss.StartInstant <= end)) ||
                                        ((tss.EndInstant >= start) && (tss.StartInstant <= end)))
                                    {
                                        result.Add(tss);
                                    }
                                }
                                else
                                {
                                    result.Add(tss);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(typeof(TimeSeriesHandler)).Error("Error getting timeseries from location ", ex);
            }

            return result;
        }
    }
}
