/*
 * Saves a measured and a modelled flow series for one station into a freshly reset database
 * schema. It serializes a real-time graph that refers to them and expects deserialization to load
 * both series back by ID with their values and names.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CalviNor.Shared.Domain;
using CalviNor.XYGraph.Manager;
using PT.FrameworkIntegration.DAL;
using CalviNor.Tests;
using Xunit;

namespace CalviNor.XYGraph.Tests
{
    public class RealTimeGraphTests
    {
        [Fact]
        public void ReadBack_ReloadsMeasuredAndModelledSeriesById()
        {
            // The "xygraph" schema keeps these tables apart from other test assemblies that reset
            // the database.
            IBDManagerBaseClass db = TestDatabase.Reset("xygraph");
            var station = new MonitoringStation("Bridge");
            var flow = new Parameter("Q", "Flow", "m3/s");
            var measured = new TimeSeries(station) { Parameter = flow };
            var modelled = new TimeSeries(station) { Parameter = flow, ModelDomainName = "River" };
            measured.AddSeriesValue(new TimeSeriesValue(new DateTime(2020, 1, 1, 1, 0, 0), 3.5));
            // Added after the 1:00 value so the chart points below must come out sorted, 2.5 then
            // 3.5.
            measured.AddSeriesValue(new TimeSeriesValue(new DateTime(2020, 1, 1, 0, 0, 0), 2.5));
            modelled.AddSeriesValue(new TimeSeriesValue(new DateTime(2020, 1, 1, 0, 0, 0), 4.0));
            using (ISessionScope scope = db.NewISessionScope(true))
            {
                // The parameter and station are saved before the series that refer to them.
                scope.Save(flow);
                scope.Save(station);
                scope.Save(measured);
                scope.Save(modelled);
                scope.CommitAndClose();
            }

            var serializer = new XmlSerializer(typeof(SmallGraph));
            var xml = new StringWriter();
            serializer.Serialize(xml, new RealTimeGraph("Bridge.xml", measured, modelled));
            // The XML holds the series IDs, and deserializing looks the series up again in the
            // database.
            var loaded = (RealTimeGraph)serializer.Deserialize(new StringReader(xml.ToString()));

            Assert.Equal(measured.ID, loaded.MeasuredSeries.ID);
            Assert.Equal(modelled.ID, loaded.ModelledSeries.ID);
            var series = SeriesFactory.CreateSeriesFromTimeSeries(loaded.MeasuredSeries);
            Assert.Equal("Bridge [Flow]", series.Name);
            Assert.Equal(new[] { 2.5, 3.5 }, series.Points.Select(p => p.YValues[0]));
            // The modelled name adds the model domain as a third bracketed part.
            Assert.Equal("Bridge [Flow] [River]", loaded.ModelledSeries.ToString());
        }
    }
}
