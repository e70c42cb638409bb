/*
 * Loads a set of measured cross sections from a block-structured text file, keeps them in a list
 * and writes them back through the same file reader. The constructor reads every section block,
 * and Save later writes the list in its current order to the stored file name. The geometry for
 * GIS use is a multipoint built from the sections' locations. Lookups find a section by exact name
 * or by nearest location.
 */
using System.Collections.Generic;

using CalviNor.Utils;
using System.IO;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;

namespace CalviNor.Shared.Domain
{
    public class CrossSectionSurvey : IGisDataItem
    {
        private IList<MeasuredCrossSection> crossSections = new List<MeasuredCrossSection>();
        private string fileName;
        private IGeometry geometry;

        public IList<MeasuredCrossSection> CrossSections
        {
            get { return crossSections; }
            set { crossSections = value; }
        }
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
        public IGeometry Geometry
        {
            get {
                // Built on first read from each section's location, in list order, and then kept
                // for all later reads.
                if (geometry == null)
                {
                    IPoint[] loc = new Point[crossSections.Count];
                    for (int i = 0; i < crossSections.Count; i++)
		                loc[i] = crossSections[i].Localization;
                    geometry = new NetTopologySuite.Geometries.MultiPoint(loc);
                }
                return geometry;
            }
        }

        public CrossSectionSurvey()
        {
            
        }

        public CrossSectionSurvey(string fileName)
        {
            this.fileName = fileName;
            EnterData Enter = new CalviNor.Utils.EnterData(fileName, FileAccess.Read, true);

            // Loops while ExtractBlock reports another block between the section markers; each
            // section is built from Enter, so the list keeps the file's order.
            while (Enter.ExtractBlock("<BeginSection>", "<EndSection>"))
                crossSections.Add(new MeasuredCrossSection(Enter));
        }

        public void Save()
        {
            // Uses the stored file name, which is null after the parameterless constructor unless
            // FileName was set.
            EnterData Enter = new CalviNor.Utils.EnterData(fileName, FileAccess.Write, true);
            
            foreach (MeasuredCrossSection section in crossSections)
                section.WriteSectionToFile(Enter);

            Enter.Save(true);
        }
        /// <summary>
        /// Linear search by exact name; the first match wins, and null means no section has that
        /// name.
        /// </summary>
        public MeasuredCrossSection GetNodeByName(string p)
        {
            foreach (MeasuredCrossSection section in crossSections)
                if (section.Name == p)
                    return section;

            return null;
        }

        public MeasuredCrossSection GetNearestSection(IPoint Point1)
        {
            MeasuredCrossSection ResultSection = null;

            // Starting at MaxValue lets the first section win the first comparison; strict
            // less-than keeps the earlier one on ties (distances 5, 3, 3 pick the second); an
            // empty list gives null.
            double MinDistance = double.MaxValue;
            foreach (MeasuredCrossSection section in crossSections)
            {
                double distance = section.Localization.Distance(Point1);

               if (distance < MinDistance)
                {
                    MinDistance = distance;
                    ResultSection = section;
                }
            }

            

            return ResultSection;
        }

        #region IGisDataItem Members


        public GisDataItemTypes GisDataItemType
        {
            get { return GisDataItemTypes.MeasuredCrossSection; }

        }

        #endregion
    }
}
