/*
 * Domain object for a named geographic feature of one category, stored through NHibernate
 * attribute mapping and drawable as a business object. Its geometry is persisted only through the
 * WKB byte property, which converts to and from Geometry on each access. Setting Name or the
 * category rebuilds UniqueName from both, so UniqueName stays in step with them as long as they
 * are set through these properties. Static helpers map categories to localized resource labels and
 * back. Equality and hashing rest on the database ID alone, while sorting uses Name.
 */
using CalviNor.Generic.Interfaces;
using NHibernate.Mapping.Attributes;
using GeoAPI.Geometries;
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.IO;
using CalviNor.GeographicFeatures.Domain.Properties;

namespace CalviNor.GeographicFeatures.Domain
{
    [ClassAttribute(DynamicUpdate = true)]
    public class GeoReferenceBase : IComparable, IDrawableBusinessObject
    {
        public enum GeoReferenceBaseTypes
        {
            Buildings,
            Roads,
            NaturalReserves,
            SmallPopulation,
            Farm,
            Education,
            MedicalCenter,
            FireDepartment,
            PoliceDepartment,
            PeopleAglomeration,
            Transportation,
            DistrictLimits,
            CountyLimits,
            ParishLimits,
            WaterBodies,
            WaterSupplyNetwork,
            IrrigationZones,
            Other
        }

        /// <summary>
        /// Returns the localized label for a category; the default branch is reached only for
        /// numeric values outside the enum.
        /// </summary>
        public static string GetTypeDescription(GeoReferenceBaseTypes type)
        {
            switch (type)
            {
                case GeoReferenceBaseTypes.Buildings:
                    return Resources.StrGeoTypeBuildings;
                case GeoReferenceBaseTypes.Roads:
                    return Resources.StrGeoTypeRoads;
                case GeoReferenceBaseTypes.NaturalReserves:
                    return Resources.StrGeoTypeNaturalReserves;
                case GeoReferenceBaseTypes.SmallPopulation:
                    return Resources.StrGeoTypeSmallPopulation;
                case GeoReferenceBaseTypes.Farm:
                    return Resources.StrGeoTypeFarm;
                case GeoReferenceBaseTypes.Education:
                    return Resources.StrGeoTypeEducation;
                case GeoReferenceBaseTypes.MedicalCenter:
                    return Resources.StrGeoTypeMedicalCenter;
                case GeoReferenceBaseTypes.FireDepartment:
                    return Resources.StrGeoTypeFireDepartment;
                case GeoReferenceBaseTypes.PoliceDepartment:
                    return Resources.StrGeoTypePoliceDepartment;
                case GeoReferenceBaseTypes.PeopleAglomeration:
                    return Resources.StrGeoTypePeopleAglomeration;
                case GeoReferenceBaseTypes.Transportation:
                    return Resources.StrGeoTypeTransportation;
                case GeoReferenceBaseTypes.DistrictLimits:
                    return Resources.StrGeoTypeDistrictLimits;
                case GeoReferenceBaseTypes.CountyLimits:
                    return Resources.StrGeoTypeCountyLimits;
                case GeoReferenceBaseTypes.ParishLimits:
                    return Resources.StrGeoTypeParishLimits;
                case GeoReferenceBaseTypes.WaterBodies:
                    return Resources.StrGeoTypeWaterPoints;
                case GeoReferenceBaseTypes.WaterSupplyNetwork:
                    return Resources.StrGeoTypeWaterSupplyNetwork;
                case GeoReferenceBaseTypes.IrrigationZones:
                    return Resources.StrIrrigationZones;
                case GeoReferenceBaseTypes.Other:
                    return Resources.StrGeoTypeOther;
                default:
                    return Resources.StrGeoTypeDefault;
            }
        }

        /// <summary>
        /// Builds a new map from every category to its label, in ascending enum order, on each
        /// call.
        /// </summary>
        public static Dictionary<GeoReferenceBaseTypes, string> GetAllTypesValues()
        {
            Dictionary<GeoReferenceBaseTypes, string> aux = new Dictionary<GeoReferenceBaseTypes, string>();
            foreach (GeoReferenceBaseTypes value in Enum.GetValues(typeof(GeoReferenceBaseTypes)))
                aux.Add(value, GetTypeDescription(value));

            return aux;
        }

        public static GeoReferenceBaseTypes GetTypeByString(string str)
        {
            // Reverse lookup by exact label match. An unknown string yields the enum default,
            // Buildings, and two categories sharing one label would make SingleOrDefault throw
            // InvalidOperationException.
            return GetAllTypesValues().Where(dicEntries => dicEntries.Value == str).Select(dicEntries => dicEntries.Key).SingleOrDefault();
        } 

        [IdAttribute(Name = "ID")]
        [GeneratorAttribute(1, Class = "native")]
        public virtual long ID { get; set; }

        [PropertyAttribute]
        public virtual string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
                // UniqueName uses the enum member name rather than the localized label: Name
                // "North Road" with type Roads gives "North Road (Roads)".
                UniqueName = name + " (" + georeferenceBaseType.ToString() + ")";
            }
        }

        [PropertyAttribute]
        public virtual string UniqueName
        {
            get;
            set;
        }

        [PropertyAttribute]
        public virtual string Description { get; set; }

        [PropertyAttribute]
        public virtual GeoReferenceBaseTypes GeoReferenceBaseType { get { return georeferenceBaseType; } 
            set { georeferenceBaseType = value;
            // Rebuilds UniqueName with the current name; while the name is still null, type Roads
            // yields " (Roads)", because concatenating null adds nothing.
            UniqueName = name + " (" + georeferenceBaseType.ToString() + ")"; }
        }
        
        private GeoReferenceBaseTypes georeferenceBaseType;
        private string name;

        /// <summary>
        /// Carries no mapping attribute, so it is saved and loaded only through WKB.
        /// </summary>
        public virtual IGeometry Geometry { get; set; }

        /// <summary>
        /// Each get serializes the geometry anew, and each set parses the bytes into a new geometry
        /// object; null maps to null in both directions.
        /// </summary>
        [PropertyAttribute(Type = "BinaryBlob", Length = Int32.MaxValue)]
        public virtual byte[] WKB
        {
            get
            {
                if (this.Geometry == null)
                    return null;
                else
                    return this.Geometry.AsBinary();
            }
            set
            {
                if (value != null)
                {
                    WKBReader reader = new WKBReader();
                    this.Geometry = reader.Read(value);
                }
                else
                    this.Geometry = null;
            }
        }

        public GeoReferenceBase()
        {
        }

        public GeoReferenceBase(string name)
        {
            this.Name = name;
        }

        public GeoReferenceBase(string name, string desc, GeoReferenceBaseTypes type, IGeometry geo)
        {
            // Name is set before the type, so UniqueName is first built with the default type
            // Buildings and then rebuilt when the type is assigned.
            this.Name = name;
            this.Description = desc;
            this.GeoReferenceBaseType = type;
            this.Geometry = geo;
        }

        public virtual string LabelProperty
        {
            get { return Name; }
        }

        public virtual bool IsSelected { get; set; }

        /// <summary>
        /// Orders alphabetically by Name through string.CompareTo; obj must be a GeoReferenceBase,
        /// or the cast throws.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            return this.Name.CompareTo(((GeoReferenceBase)obj).Name);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // Identity is the ID alone, so two objects that have not yet been given an ID (both 0)
            // compare equal whatever their name or geometry.
            if (obj is GeoReferenceBase && ((GeoReferenceBase)obj).ID == this.ID)
                return true;
            else
                return false;
        }

        public override int GetHashCode()
        {
            // Hashes only the ID, matching Equals.
            return this.ID.GetHashCode();
        }

        public override string ToString()
        {
            return this.Name;
        }

    }
}
