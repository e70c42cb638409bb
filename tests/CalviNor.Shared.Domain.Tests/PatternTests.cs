/*
 * Round-trips two patterns through Pattern.WritePatterns and ReadPatterns, one counted in hours
 * and one in minutes, checking identifiers, units, base values, factors and the written time
 * format.
 */
using System.Collections.Generic;
using System.Linq;
using CalviNor.Shared.Domain;
using Xunit;

namespace CalviNor.Shared.Domain.Tests
{
    public class PatternTests
    {
        [Fact]
        public void Patterns_WrittenAndReadBack()
        {
            // An hours pattern with base value and units, so both are checked after the round
            // trip.
            var hourly = new Pattern { Oid = "domestic", TimeUnits = Pattern.PatternTimeUnits.Hours, BaseValue = 2.5, BaseValueUnits = "L/s" };
            hourly.AddPatternData(new PatternData { Sequence = 1, Factor = 0.5 });
            hourly.AddPatternData(new PatternData { Sequence = 2, Factor = 1.5 });
            var byMinute = new Pattern { Oid = "industry", TimeUnits = Pattern.PatternTimeUnits.Minutes, BaseValue = 1 };
            byMinute.AddPatternData(new PatternData { Sequence = 90, Factor = 2 });
            byMinute.AddPatternData(new PatternData { Sequence = 1500, Factor = 3 });

            using (var dir = new TestFolder())
            {
                var file = dir.File(System.IO.Path.Combine("sub", "patterns.txt"));
                Pattern.WritePatterns(file, new List<Pattern> { hourly, byMinute });

                var read = Pattern.ReadPatterns(file);

                Assert.Equal(new[] { "domestic", "industry" }, read.Select(p => p.Oid));
                Assert.Equal(Pattern.PatternTimeUnits.Minutes, read[1].TimeUnits);
                Assert.Equal(2.5, read[0].BaseValue);
                Assert.Equal("L/s", read[0].BaseValueUnits);
                Assert.Equal(new[] { 0.5, 1.5 }, read[0].DataValues.Select(d => d.Factor));
                // Sequences written as 1 and 2 come back as 0 and 1.
                Assert.Equal(new[] { 0, 1 }, read[0].DataValues.Select(d => d.Sequence));
                Assert.Equal(new[] { 2.0, 3.0 }, read[1].DataValues.Select(d => d.Factor));
                // Minute sequences are written as hours and minutes, 90 as 01:30 and 1500 as
                // 25:00, each followed by the factor and a 0.
                Assert.Contains("01:30 2 0", System.IO.File.ReadAllText(file));
                Assert.Contains("25:00 3 0", System.IO.File.ReadAllText(file));
            }
        }
    }
}
