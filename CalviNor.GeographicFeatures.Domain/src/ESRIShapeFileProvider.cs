/*
 * Reads every feature from a shapefile, or only those that intersect a given geometry, and turns
 * each one into a GeoReferenceBase. The name and description of each object come from attribute
 * columns named in the provider settings. The constructor binds one ShapeFile to the settings'
 * FileName. Each query opens the file, runs a SharpMap intersection query into a FeatureDataSet,
 * closes the file and then maps the rows of the first table. GetAll may keep its list for later
 * calls, while GetAllInEnvelope reads the file again on every call.
 */
using GeoAPI.Geometries;
using SharpMap.Data.Providers;
using System.Collections.Generic;

namespace CalviNor.GeographicFeatures.Domain
{
    public class ESRIShapeFileProvider : IGeoReferenceBaseProvider
    {
        private ShapeFile shapeFile;

        private GeoReferenceBaseProviderInfo providerInfo;
        public ESRIShapeFileProvider(GeoReferenceBaseProviderInfo ProviderInfo)
        { 
            this.providerInfo = ProviderInfo;
            shapeFile = new ShapeFile(ProviderInfo.FileName);
        }

        /// <summary>
        /// Filled only by GetAll when CacheObjects is set; otherwise it stays null, so every GetAll
        /// call reads the file anew.
        /// </summary>
        private IList<GeoReferenceBase> cachedObjects;

        public IList<GeoReferenceBase> GetAll()
        {
            // With caching on, the first call reads the file and later calls return the same list
            // instance, so changes one caller makes to that list are seen by every later caller.
            if (!providerInfo.CacheObjects || this.cachedObjects == null)
            {
                SharpMap.Data.FeatureDataSet fds = new SharpMap.Data.FeatureDataSet();
                //open layers and query
                shapeFile.Open();
                // Querying with the file's own extents selects every feature in it.
                shapeFile.ExecuteIntersectionQuery(shapeFile.GetExtents(), fds);
                shapeFile.Close();

                //convert to our domain objects
                IList<GeoReferenceBase> lst = new List<GeoReferenceBase>();
                //iterate nodes
                foreach (SharpMap.Data.FeatureDataRow fr in fds.Tables[0].Rows)
                {
                    string name = System.Convert.ToString(fr[providerInfo.NameProperty]);
                    string description = "";
                    // A null DescriptionProperty gives each object an empty description instead of
                    // reading a column.
                    if (providerInfo.DescriptionProperty != null)
                        description = System.Convert.ToString(fr[providerInfo.DescriptionProperty]);

                    lst.Add(new GeoReferenceBase(name, description, providerInfo.Type, fr.Geometry));
                }
                if (providerInfo.CacheObjects)
                {
                    this.cachedObjects = lst;
                }
                return lst;
            }
            else
            {
                return this.cachedObjects;
            }
        }

        public IList<GeoReferenceBase> GetAllInEnvelope(IGeometry envelope)
        {
            SharpMap.Data.FeatureDataSet fds = new SharpMap.Data.FeatureDataSet();
            //open layers and query
            shapeFile.Open();
            // No cache is used here, so every call opens and reads the file.
            shapeFile.ExecuteIntersectionQuery(envelope, fds);
            shapeFile.Close();

            //convert to our domain objects
            IList<GeoReferenceBase> lst = new List<GeoReferenceBase>();
            //iterate nodes
            foreach (SharpMap.Data.FeatureDataRow fr in fds.Tables[0].Rows)
            {
                string name = System.Convert.ToString(fr[providerInfo.NameProperty]);
                string description = "";
                if (providerInfo.DescriptionProperty != null)
                    description = System.Convert.ToString(fr[providerInfo.DescriptionProperty]);

                lst.Add(new GeoReferenceBase(name, description, providerInfo.Type, fr.Geometry));
            }
            return lst;
        }
    }
}
