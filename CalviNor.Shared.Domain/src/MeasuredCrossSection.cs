/*
 * Represents a cross section as a localisation point plus a list of profile points. It is read
 * from and written to a keyword-based file through EnterData. The constructor reads the keys NAME,
 * SINGULARITY, COORD_X/Y/Z, X_VALUES and Y_VALUES. WriteSectionToFile writes the same keys between
 * section markers, so a written section can be read back. SectionValueX and SectionValueY expose
 * the point coordinates as space-separated text with a "." decimal separator.
 */
using CalviNor.Utils;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CalviNor.Shared.Domain
{
    public class MeasuredCrossSection
    {
        private int id;
        private string name;
        private IPoint localization;         // coordenadas do measured cross section
        private bool isSingularity;

        /// <summary>
        /// Holds profile point i, built from the i-th entries of X_VALUES and Y_VALUES.
        /// </summary>
        IList<IPoint> sectionValues = new List<IPoint>();

        /// <summary>
        /// Identificador na Base de Dados.
        /// </summary>
        public int Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// Nome.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// Localização no sistemada coordenadas do respetivo projeto.
        /// </summary>
        public IPoint Localization
        {
            get { return this.localization; }
            set { this.localization = value; }
        }

        /// <summary>
        /// Indica se corresponde a uma secção singular.
        /// </summary>
        public bool IsSingularity
        {
            get { return this.isSingularity; }
            set { this.isSingularity = value; }
        }

        public IList<IPoint> SectionValues
        {
            get { return sectionValues; }
            set { this.sectionValues = value; }
        }

        /// <summary>
        /// Each value is followed by a space, so the text ends with one. For example, points (0,5)
        /// and (1.5,4) give "0 1.5 ".
        /// </summary>
        public string SectionValueX
        {
            get {
                StringBuilder sectionStrX = new StringBuilder();
                for (int i = 0; i < this.sectionValues.Count; i++)
                {
                    sectionStrX.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0} ", sectionValues[i].X);
                }
                return sectionStrX.ToString();
            }
            set {
                string[] valuesX = Regex.Split(value, @"\s+");
                // Fixes "." as the decimal separator so parsing matches the invariant-culture
                // getter, whatever the current culture.
                System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
                provider.NumberDecimalSeparator = ".";
                for (int i = 0; i < this.sectionValues.Count; i++)
                {
                    this.sectionValues[i].X = Convert.ToDouble(valuesX[i], provider);
                }
            }
        }

        /// <summary>
        /// Mirrors SectionValueX for the Y coordinates, with the same parsing rules.
        /// </summary>
        public string SectionValueY
        {
            get {
                StringBuilder sectionStrY = new StringBuilder();
                for (int i = 0; i < this.sectionValues.Count; i++)
                {
                    sectionStrY.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0} ", sectionValues[i].Y);
                }
                return sectionStrY.ToString();
            }
            set {
                string[] valuesY = Regex.Split(value, @"\s+");
                System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
                provider.NumberDecimalSeparator = ".";
                for (int i = 0; i < this.sectionValues.Count; i++)
                {
                    this.sectionValues[i].Y = Convert.ToDouble(valuesY[i], provider);
                }
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public MeasuredCrossSection() { }

        /// <summary>
        /// Criar m.x.s quando se lê de um ficheiro.
        /// </summary>
        /// <param name="MXSFile"> ficheiro no disco </param>
        public MeasuredCrossSection(EnterData MXSFile)
        {
            MXSFile.GetData("NAME", ref name);            
            MXSFile.GetData("SINGULARITY", ref isSingularity);
            double coordX = 0;
            double coordY = 0;
            double coordZ = 0;
            MXSFile.GetData("COORD_X", ref coordX);
            MXSFile.GetData("COORD_Y", ref coordY);
            MXSFile.GetData("COORD_Z", ref coordZ);
            // The localisation is a 3D point, unlike the 2D profile points.
            localization = new NetTopologySuite.Geometries.Point(coordX, coordY, coordZ);

            IList<double> valuesX = new List<double>();
            IList<double> valuesY = new List<double>();
            MXSFile.GetData("X_VALUES", ref valuesX);
            MXSFile.GetData("Y_VALUES", ref valuesY);

            // The loop follows the X count, so Y_VALUES needs at least as many entries as
            // X_VALUES. Extra Y values are ignored.
            for (int i = 0; i < valuesX.Count; i++)
                this.sectionValues.Add(new NetTopologySuite.Geometries.Point(valuesX[i], valuesY[i]));
        }

        /// <summary>
        /// Uses the keys the file constructor reads, so the output can be read back. It
        /// dereferences localization, which the parameterless constructor leaves null.
        /// </summary>
        internal void WriteSectionToFile(EnterData NewFile)
        {
            NewFile.WriteLine("<BeginSection>");
            NewFile.WriteLine("NAME", name);
            NewFile.WriteLine("SINGULARITY", isSingularity);
            NewFile.WriteLine("COORD_X", localization.X);
            NewFile.WriteLine("COORD_Y", localization.Y);
            NewFile.WriteLine("COORD_Z", localization.Z);
            System.Text.StringBuilder XValues = new System.Text.StringBuilder();
            System.Text.StringBuilder YValues = new System.Text.StringBuilder();
            for (int j = 0; j < this.sectionValues.Count; j++)
            {
                // Invariant culture keeps "." as the separator, matching the parsing in the
                // setters.
                XValues.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} ", this.sectionValues[j].X));
                YValues.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} ", this.sectionValues[j].Y));
            }
            NewFile.WriteLine("X_VALUES", XValues.ToString());
            NewFile.WriteLine("Y_VALUES", YValues.ToString());
            NewFile.WriteLine("<EndSection>");
        }

    }
}
