/*
 * Checks CrossSection and CrossSectionSurvey. The tests cover writing and reading section survey
 * files, and the bottom level and vertical area of a surveyed section and a trapezoidal flood
 * section. They also cover interpolating values along a section and its banks, and reading,
 * searching and saving the measured format with X_VALUES and Y_VALUES lines. Files live in a
 * TestFolder; where File is given text, the tests then read that text from the file. The pt-PT
 * test writes under a culture with a comma decimal separator and reads back under the previous
 * culture.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CalviNor.Shared.Domain;
using NetTopologySuite.Geometries;
using Xunit;

namespace CalviNor.Shared.Domain.Tests
{
    public class CrossSectionTests
    {
        [Fact]
        public void SectionSurvey_WrittenReadAndMeasured()
        {
            var section = new CrossSection
            {
                Name = "XS 1",
                SectionType = CrossSection.CrossSectionTypes.Generic,
                TerrainLevel = 10,
                SectionValues = new List<IPoint> { new Point(0, 5, 1), new Point(2, 1, 2), new Point(4, 5, 3) }
            };
            using (var dir = new TestFolder())
            {
                var file = dir.File("survey.txt");
                // The second section has no values; it still round-trips, as an empty list.
                CrossSection.WriteSectionSurvey(file, new[] { section, new CrossSection { Name = "XS 2" } });

                var read = CrossSection.ReadSectionSurvey(file);

                Assert.Equal(new[] { "XS 1", "XS 2" }, read.Select(s => s.Name));
                Assert.Equal(section.SectionValues.Select(p => p.Coordinate), read[0].SectionValues.Select(p => p.Coordinate));
                Assert.Equal(new[] { 1.0, 2.0, 3.0 }, read[0].SectionValues.Select(p => p.Z));
                Assert.Empty(read[1].SectionValues);
            }
            Assert.Equal(5.0, section.BottomLevel);
            // Y values 5, 1, 5 over widths 0 to 4 form a V 4 deep and 4 wide: 4 * 4 / 2 = 8.
            Assert.Equal(8.0, section.VerticalArea);
            Assert.Equal(0.0, new CrossSection { SectionType = CrossSection.CrossSectionTypes.Generic }.VerticalArea);

            var flood = new CrossSection
            {
                SectionType = CrossSection.CrossSectionTypes.TrapezoidalFlood,
                TerrainLevel = 10, Height = 3, MiddleHeight = 2, BottomWidth = 2, MiddleWidth = 4, TopWidth = 10
            };
            // TerrainLevel 10 less Height 3 gives 7.
            Assert.Equal(7.0, flood.BottomLevel);
            // The lower trapezoid is (2 + 4) / 2 * 2 = 6 up to the middle height, and the upper
            // one is (4 + 10) / 2 * (3 - 2) = 7 above it.
            Assert.Equal(6.0 + 7.0, flood.VerticalArea);
        }

        [Fact]
        public void SurveysSavedUnderPortugueseCulture_ReadBack()
        {
            var section = new CrossSection { Name = "XS", SectionValues = new List<IPoint> { new Point(0.5, 1.5, 2.5) } };
            var culture = CultureInfo.CurrentCulture;
            using (var dir = new TestFolder())
            {
                var measured = new CrossSectionSurvey(dir.File("measured.txt",
                    "<BeginSection>\nNAME : up\nCOORD_X : 0\nCOORD_Y : 0\nX_VALUES : 0.5 1\nY_VALUES : 3 1.5\n<EndSection>\n"));
                // Under pt-PT, culture-aware number formatting uses a comma; the finally block
                // restores the culture so later tests are not affected.
                CultureInfo.CurrentCulture = new CultureInfo("pt-PT");
                try
                {
                    CrossSection.WriteSectionSurvey(dir.File("survey.txt"), new[] { section });
                    measured.Save();
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }

                var point = CrossSection.ReadSectionSurvey(dir.File("survey.txt"))[0].SectionValues[0];
                // Non-integer values survive being written under pt-PT and read under the previous
                // culture.
                Assert.Equal(new[] { 0.5, 1.5, 2.5 }, new[] { point.X, point.Y, point.Z });
                Assert.Equal(new[] { 3.0, 1.5 }, new CrossSectionSurvey(dir.File("measured.txt")).GetNodeByName("up").SectionValues.Select(p => p.Y));
            }
        }

        [Fact]
        public void Section_InterpolatesAlongItsLineAndBanks()
        {
            var section = new CrossSection
            {
                SectionValues = new List<IPoint> { new Point(0, 0, 10), new Point(10, 0, 20), new Point(20, 0, 30) },
                RiverIntersectionPoint = new Point(10, 0)
            };

            // The point (5,3) is 3 m off the line at x = 5, halfway between 10 and 20.
            Assert.Equal(15.0, section.GetValueAtLocation(new Point(5, 3)), 9);
            Assert.Equal(30.0, section.GetValueAtLocation(new Point(20, 3)), 9);
            Assert.Equal(15.0, section.GetValueAtDistance(5), 9);
            // 20 + 7.5 / 10 * (30 - 20) = 27.5.
            Assert.Equal(27.5, section.GetValueAtDistance(17.5), 9);
            // 21 lies past the section's 20 m length.
            Assert.True(double.IsNaN(section.GetValueAtDistance(21)));
            // Half of the left bank, from 0 to the river at 10, is x = 5, value 15.
            Assert.Equal(15.0, section.GetValueOnLeftBank(0.5), 9);
            Assert.Equal(30.0, section.GetValueOnRight(2), 9);
        }

        [Fact]
        public void MeasuredSurveyFile_ReadSavedAndSearched()
        {
            using (var dir = new TestFolder())
            {
                var file = dir.File("measured.txt",
                    "<BeginSection>\nNAME : up\nSINGULARITY : 0\nCOORD_X : 0\nCOORD_Y : 0\nX_VALUES : 0 1 2\nY_VALUES : 3 1 3\n<EndSection>\n" +
                    "<BeginSection>\nNAME : down\nSINGULARITY : 1\nCOORD_X : 100\nCOORD_Y : 0\nX_VALUES : 0 2\nY_VALUES : 4 4\n<EndSection>\n");
                var survey = new CrossSectionSurvey(file);

                // (80,5) lies about 20.6 from down at (100,0) and about 80.2 from up at (0,0).
                Assert.Equal("down", survey.GetNearestSection(new Point(80, 5)).Name);
                Assert.True(survey.GetNodeByName("down").IsSingularity);
                Assert.Equal(new[] { 3.0, 1.0, 3.0 }, survey.GetNodeByName("up").SectionValues.Select(p => p.Y));

                survey.Save();
                var again = new CrossSectionSurvey(file);
                // Saving and reading again keeps the sections in file order.
                Assert.Equal(new[] { "up", "down" }, again.CrossSections.Select(s => s.Name));
                Assert.Equal(new[] { 0.0, 2.0 }, again.GetNodeByName("down").SectionValues.Select(p => p.X));
            }
        }
    }
}
