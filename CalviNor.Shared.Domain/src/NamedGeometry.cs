/*
 * Pairs a geometry with a name and an optional external identifier, and exposes it as a drawable
 * object labelled by its name. GeometryWKT converts the geometry to and from Well-Known Text.
 * Unparseable text clears the geometry instead of throwing.
 */
using CalviNor.Generic.Interfaces;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using System;

namespace CalviNor.Shared.Domain
{
    [Serializable]
    public class NamedGeometry : IDrawableBusinessObject
    {
        /// <summary>
        /// Each instance has its own factory, which it passes to the WKT reader.
        /// </summary>
        private GeometryFactory geometryFactory = new GeometryFactory();

        public int ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Especifica um ID de ligacao a outros sistemas.
        /// </summary>
        public string ExternalID { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public IGeometry Geometry { get; set; }
        /// <summary>
        /// A null geometry reads as "". Setting "" or any invalid text yields a null Geometry,
        /// because the catch swallows every exception.
        /// </summary>
        public string GeometryWKT
        {
            get 
            {
                if (this.Geometry != null)
                    return (new NetTopologySuite.IO.WKTWriter()).Write(this.Geometry);
                else
                    return "";
            }
            set
            {
                try
                {
                    this.Geometry = (new NetTopologySuite.IO.WKTReader(geometryFactory)).Read(value);
                }
                catch (Exception)
                {
                    this.Geometry = null;
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public NamedGeometryCollection NamedGeometryCollection { get; set; }

        public NamedGeometry()
        { }

        public NamedGeometry(string Name, IGeometry Geometry)
        {
            this.Name = Name;
            this.Geometry = Geometry;
        }

        public NamedGeometry(string name, IGeometry geometry, string externalID)
        {
            this.Name = name;
            this.Geometry = geometry;
            this.ExternalID = externalID;
        }

        #region IDrawableBusinessObject
        /// <summary>
        /// The map label is the Name, so a null Name gives a null label.
        /// </summary>
        public string LabelProperty
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Indica se o objecto esta seleccionado
        /// </summary>
        public virtual bool IsSelected { get; set; }
        #endregion
    }
}
