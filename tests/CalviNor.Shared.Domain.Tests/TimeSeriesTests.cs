/*
 * Exercises the shared time series model. The MOHID series file format is checked by writing a
 * file, or hand-writing one, and reading it back. In-memory series are checked for limit-coded
 * values, extremes, derived names and station links. Monthly cyclic series are checked through the
 * helper that stores one value per month.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalviNor.Shared.Domain;
using NetTopologySuite.Geometries;
using Xunit;

namespace CalviNor.Shared.Domain.Tests
{
    public class TimeSeriesTests
    {
        private static readonly DateTime T0 = new DateTime(2020, 3, 1, 12, 0, 0);

        [Fact]
        public void MohidTimeSeriesFile_WrittenAndReadBack()
        {
            using (var dir = new TestFolder())
            {
                var file = dir.File("station.srm");
                // The values are added out of time order on purpose. The read-back below expects
                // them sorted by instant, with the earliest (T0) as the file's start date.
                var values = new List<TimeSeriesValue>
                {
                    new TimeSeriesValue(T0.AddHours(1), 20.0),
                    new TimeSeriesValue(T0, 10.0),
                    new TimeSeriesValue(T0.AddHours(2), 5.5),
                };
                MOHIDTimeSeriesReader.WriteTimeSeries("Gauge 1", new Point(-8.5, 41.2), new Parameter("water level"), "Douro", values, file);

                Assert.True(MOHIDTimeSeriesReader.IsValidTimeSeriesFile(file));
                var reader = new MOHIDTimeSeriesReader(file, FileAccess.Read);
                Assert.Equal("Gauge 1", reader.MonitoringStationName);
                Assert.Equal("Douro", reader.ModelDomainName);
                Assert.Equal(-8.5, reader.X);
                Assert.Equal(41.2, reader.Y);
                Assert.Equal(T0, reader.StartDate);

                var series = reader.GetTimeSeries().Single();
                Assert.Equal("water level", series.Parameter.Name);
                // After sorting, the values are T0 → 10, T0+1h → 20 and T0+2h → 5.5.
                Assert.Equal(new[] { 10.0, 20.0, 5.5 }, series.Values.Select(v => v.Value));
                Assert.Equal(T0.AddHours(2), series.EndInstant);

                // Half an hour lies halfway between 10 and 20, so the expected interpolated value
                // is 15.
                var half = reader.GetTimeSeriesValue(T0.AddMinutes(30), new Parameter("water level"));
                Assert.Equal(15.0, half.Value, 9);
                Assert.Equal(5.5, reader.GetTimeSeriesValue(T0.AddHours(2), new Parameter("water level")).Value, 6);
                // An instant after the last stored value is expected to give null rather than an
                // extrapolated value.
                Assert.Null(reader.GetTimeSeriesValue(T0.AddHours(3), new Parameter("water level")));
            }
        }

        [Fact]
        public void MohidTimeSeriesFile_ManyColumnsWithNoData()
        {
            using (var dir = new TestFolder())
            {
                // Hand-written file in which column times count hours from SERIE_INITIAL_DATA and
                // -99 marks missing data in any column.
                var file = dir.File("two.srm",
                    "SERIE_INITIAL_DATA : 2020 03 01 12 00 00\n" +
                    "TIME_UNITS         : HOURS\n" +
                    "NODATA_VALUE       : -99\n" +
                    "NAME               : Buoy\n" +
                    "COORD_X : 1\nCOORD_Y : 2\n\n" +
                    "Hours temperature salinity\n" +
                    "<BeginTimeSerie>\n" +
                    "0 15.5 35\n" +
                    "1 -99 36\n" +
                    "2 16.5 -99\n" +
                    "<EndTimeSerie>\n");

                var reader = new MOHIDTimeSeriesReader(file, FileAccess.Read);
                // With the window from hour 1 to hour 2 taken as inclusive at both ends,
                // temperature keeps only 16.5, because hour 1 is -99. Salinity keeps only 36,
                // because hour 2 is -99.
                var series = reader.GetTimeSeries(T0.AddHours(1), T0.AddHours(2));
                Assert.Equal(new[] { "temperature", "salinity" }, reader.GetParameterList().Select(p => p.Name));
                // EndDate comes from the last row (2 hours after the initial date) even though
                // that row holds a no-data cell.
                Assert.Equal(T0.AddHours(2), reader.EndDate);

                Assert.Equal(new[] { 16.5 }, series[0].Values.Select(v => v.Value));
                Assert.Equal(new[] { 36.0 }, series[1].Values.Select(v => v.Value));
            }
        }

        [Fact]
        public void CyclicMonthFile_ReadsBackAsACyclicSeries()
        {
            var monthly = new TimeSeries();
            // Month m gets m × 1.5, so December holds 18.
            for (int m = 1; m <= 12; m++)
                monthly.AddSeriesValue(new TimeSeriesValue(new DateTime(2019, m, 1), m * 1.5));
            using (var dir = new TestFolder())
            {
                var file = dir.File("monthly.srm");
                MOHIDTimeSeriesReader.WriteTimeSeriesCyclicMonth("Dam", null, null, new[] { "inflow" }, new[] { monthly }, file);

                var series = new MOHIDTimeSeriesReader(file, FileAccess.Read).GetTimeSeries().Single();

                Assert.True(series.IsCyclic);
                // The cyclic month file is expected to read back with its months placed in 1900,
                // so the last one is 1900-12-01.
                Assert.Equal(new DateTime(1900, 12, 1), series.EndInstant);
                Assert.Equal(18.0, new MonthlyCiclicTimeSeriesHelper(series, "inflow").GetMonthValue(12));
            }
        }

        [Fact]
        public void TimeSeriesInMemory_ValuesLimitsAndNames()
        {
            var station = new MonitoringStation("Ponte", MonitoringStation.MonitoringStationTypes.WaterQuality);
            var ts = new TimeSeries(new Parameter("Nitrate", "Nitrate", "mg/L", true, "0.0"), TimeSeries.TimeSeriesTypes.Surface);
            station.AddTimeSeries(ts);
            ts.AddSeriesValue(new TimeSeriesValue(T0, 3.0));
            // A "< 5 (LQ)" text is stored as 5 multiplied by the LimitOfQuantification marker, and
            // GetLimitValue recovers the 5.
            ts.AddSeriesValue(new TimeSeriesValue(T0.AddDays(1), "< 5 (LQ)"));
            ts.AddSeriesValue(new TimeSeriesValue(T0.AddDays(2), 7.0));

            Assert.Equal(5 * TimeSeriesValue.LimitOfQuantification, ts.Values[1].Value);
            Assert.Equal(5.0, TimeSeriesValue.GetLimitValue(ts.Values[1].Value));
            // The maximum is expected to be the plain 7.0, not the coded below-limit entry.
            Assert.Equal(7.0, ts.MaxValue.Value);
            Assert.Same(ts.Values[0], ts.MinValue);
            Assert.Equal(T0, ts.StartInstant);
            Assert.Equal(T0.AddDays(2), ts.EndInstant);
            // A "> 100" entry is expected to become the new maximum.
            ts.AddSeriesValue(new TimeSeriesValue(T0.AddDays(3), "> 100"));
            Assert.Same(ts.Values[3], ts.MaxValue);
            Assert.Equal("Ponte [Nitrate] [Surface]", ts.Name);
            // The file name is the series name with its brackets turned into underscores, except
            // that the final one is dropped, followed by ".srm".
            Assert.Equal("Ponte _Nitrate_ _Surface.srm", ts.DefaultFileName);
            Assert.Equal("Surface", ts.TimeSeriesTypeName);
            Assert.Equal("Water Quality", station.StationTypeName);
            Assert.Same(ts, station.GetTimeSeriesByParameter(ts.Parameter));

            station.Location = new Point(-8.61, 41.15);
            // Copying only the GeoJSON text must rebuild an equal point.
            var copy = new MonitoringStation { LocationGeoJSON = station.LocationGeoJSON };
            Assert.Equal(station.Location, copy.Location);
        }

        [Fact]
        public void CyvolorStation_KeepsItsAltitude()
        {
            // Only the expected coordinate shows the argument order: the fourth argument ends up
            // as Y, the fifth as X and the sixth as Z.
            var station = new CalviNor.EnvironmentalMonitoring.Domain.CyvolorMonitoringStation("S", "C1", 7, 41.1, -8.6, 120.0, true, true);

            Assert.Equal(new CoordinateZ(-8.6, 41.1, 120.0), station.Location.Coordinate);
            Assert.Equal(120.0, station.Location.Coordinate.Z);
        }

        [Fact]
        public void ValueFilter_ParsesLimitTexts()
        {
            var value = new TimeSeriesValue(T0, "< 0.5 (LD)");
            Assert.Equal(0.5 * TimeSeriesValue.LimitOfDetection, value.Value);
            // Setting ValueFilter re-parses the text, and "> 100" is stored as 100 times the
            // LimitAbove marker.
            value.ValueFilter = "> 100";
            Assert.Equal(100 * TimeSeriesValue.LimitAbove, value.Value);
            Assert.Equal("> 100", TimeSeriesValue.GetLimitValueAndText(value.Value, "0"));
            // Text with no number gives a value of 0.
            value.ValueFilter = "nothing";
            Assert.Equal(0.0, value.Value);
        }

        [Fact]
        public void MonthlyCyclicSeries_StoresValuesDividedByTheFactor()
        {
            var ts = new TimeSeries { IsCyclic = true };
            // With a factor of 1000, each month value is stored divided by 1000 and multiplied
            // back on reading.
            var helper = new MonthlyCiclicTimeSeriesHelper(ts, "flow", 1000);
            Assert.Empty(ts.ValuesAsArray);

            helper.SetMonthValue(2, 5.0);
            // Setting the same month twice replaces the entry instead of adding a second one, so a
            // single stored value of 6 / 1000 = 0.006 remains.
            helper.SetMonthValue(2, 6.0);

            Assert.Same(ts, ts.ValuesAsArray.Single().TimeSeries);
            Assert.Equal(0.006, ts.Values.Single().Value, 12);
            Assert.Equal(6.0, helper.GetMonthValue(2), 9);
            // A month that was never set reads as 0.
            Assert.Equal(0.0, helper.GetMonthValue(3));
            // The helper rejects a series whose IsCyclic flag is not set.
            Assert.Throws<ApplicationException>(() => new MonthlyCiclicTimeSeriesHelper(new TimeSeries(), "x"));
        }
    }
}
