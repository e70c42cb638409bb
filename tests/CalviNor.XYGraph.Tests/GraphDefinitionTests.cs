/*
 * Round-trips graph definitions through XmlSerializer, using the SmallGraph base type, to check
 * which settings survive. The template name and time window must survive, and no time series is
 * written for a graph built without a database.
 */
using System.IO;
using System.Xml.Serialization;
using CalviNor.Shared.Domain;
using CalviNor.XYGraph.Manager;
using Xunit;

namespace CalviNor.XYGraph.Tests
{
    public class GraphDefinitionTests
    {
        /// <summary>
        /// Serializes to a random temp file and deserializes from it. The finally block removes the
        /// file whether or not either step throws.
        /// </summary>
        private static SmallGraph RoundTrip(SmallGraph graph)
        {
            var serializer = new XmlSerializer(typeof(SmallGraph));
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            try
            {
                using (var writer = new StreamWriter(file))
                    serializer.Serialize(writer, graph);
                using (var reader = new StreamReader(file))
                    return (SmallGraph)serializer.Deserialize(reader);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TimeSeriesGraph_ReadsBackItsTypeAndWindowButNotTheSeries()
        {
            var graph = new TimeSeriesGraph(@"templates/Level.xml", new TimeSeries()) { BackHours = 12 };

            var loaded = Assert.IsType<TimeSeriesGraph>(RoundTrip(graph));

            // ToString gives the template file name without its folder or extension.
            Assert.Equal("Level", loaded.ToString());
            Assert.Equal(12, loaded.BackHours);
            // ForwardHours was not set, so 6 is the default that must survive the round trip.
            Assert.Equal(6, loaded.ForwardHours);
            Assert.Null(loaded.TimeSeries);
        }

        [Fact]
        public void RealTimeGraph_WithoutSeries_ReadsBackWithoutADatabase()
        {
            // With null series, the graph must deserialize without any database lookup, and
            // BackHours keeps its default of 48.
            var loaded = Assert.IsType<RealTimeGraph>(RoundTrip(new RealTimeGraph("Flow.xml", null, null)));

            Assert.Equal(48, loaded.BackHours);
            Assert.Null(loaded.MeasuredSeries);
            Assert.Null(loaded.ModelledSeries);
        }
    }
}
