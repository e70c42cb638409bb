/*
 * Keeps a list of georeference provider descriptions, builds a live provider object for each, and
 * answers queries by merging results from every provider that started. The configuration comes
 * from an XML file: Load deserializes the list and then starts any entry that has no provider, and
 * Save writes the list back. Instance loads the default file once and caches the result for later
 * calls. An entry takes part in queries only after StartProvider has given it a provider object.
 * Entries whose type has no matching case, or whose construction threw, keep a null provider and
 * are passed over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using GeoAPI.Geometries;
using CalviNor.GeographicFeatures.Domain;
using CalviNor.Utils;

namespace CalviNor.GeographicFeatures.Business
{
    public sealed class GeoReferenceBaseManager
    {
        /// <summary>
        /// Starts with an empty list; XmlSerializer needs this parameterless constructor to create
        /// the object during Load.
        /// </summary>
        public GeoReferenceBaseManager()
        { }
        private static GeoReferenceBaseManager _instance = null;
        private List<GeoReferenceBaseProviderInfo> providers = new List<GeoReferenceBaseProviderInfo>();

        public static GeoReferenceBaseManager Instance
        {
            get
            {
                if (_instance == null)
                {      
                    // Built only on the first read; a missing or unreadable file gives a manager
                    // with no providers instead of an exception.
                    _instance = Load(DefaultConfigFile);
                }
                return (_instance);
            }
        }
        [XmlElement(IsNullable = true)]
        public static string DefaultConfigFile
        { 
            get 
            {
                return Path.Combine(ConfigurationBase.ApplicationConfigurationFolder, "GeoReferenceBaseManager.config");
            }
        }

        public List<GeoReferenceBaseProviderInfo> Providers
        {
            get { return providers; }
            set { providers = value; }
        }

        public GeoReferenceBaseManager(List<GeoReferenceBaseProviderInfo> providers)
        {
            // Keeps the caller's list itself, not a copy, so later changes to that list show up in
            // queries.
            this.providers = providers;

            foreach (GeoReferenceBaseProviderInfo p in this.providers)
            {
                // Starts only entries whose provider is still null, so entries that already hold
                // one are left as they are.
                if (p.GeoReferenceBaseProvider == null)
                    StartProvider(p);
            }
        }
        public void AddProvider(GeoReferenceBaseProviderInfo ProviderInfo)
        {
            providers.Add(ProviderInfo);
            // Started right after adding, so the entry can answer queries at once if its type is
            // supported.
            StartProvider(ProviderInfo);
        }

        /// <summary>
        /// Only the ESRIShapeFile type gets a provider; any other type, or a constructor that
        /// throws, leaves GeoReferenceBaseProvider as it was, normally null.
        /// </summary>
        private static void StartProvider(GeoReferenceBaseProviderInfo ProviderInfo)
        {
            try
            {
                switch (ProviderInfo.ProviderType)
                {
                    case GeoReferenceBaseProviderInfo.ProviderTypes.ESRIShapeFile:
                        ProviderInfo.GeoReferenceBaseProvider = new ESRIShapeFileProvider(ProviderInfo);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {

            }
        }
        public void ResetProviders()
        {
            // Only empties the in-memory list; the config file stays unchanged until Save is
            // called.
            providers.Clear();
        }
        #region Metodos Serializacion

        public static GeoReferenceBaseManager Load(string FileName)
        {
            FileStream Fs = null;
            GeoReferenceBaseManager provMgr = new GeoReferenceBaseManager();
            try
            {
                Fs = File.OpenRead(FileName);
                XmlSerializer xs = new XmlSerializer(typeof(GeoReferenceBaseManager));
                provMgr = (GeoReferenceBaseManager)xs.Deserialize(Fs);
                // Provider objects are made at runtime, so each entry that came back from the XML
                // without one is started here.
                foreach (GeoReferenceBaseProviderInfo info in provMgr.providers)
                {
                    if (info.GeoReferenceBaseProvider == null)
                    {
                        StartProvider(info);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
                // Any failure, such as a missing file or bad XML, discards whatever was read and
                // returns an empty manager.
                provMgr = new GeoReferenceBaseManager();
            }
            finally
            {
                if (Fs != null)
                    Fs.Close();
        }
            return provMgr;

        }
        public void Save(string FileName)
        {
            Stream F = null;

            try
            {
                // File.Create truncates an existing file, so the previous configuration is gone
                // even if serialization then fails.
                F = File.Create(FileName);
            XmlSerializer xs = new XmlSerializer(typeof(GeoReferenceBaseManager));
                xs.Serialize(F, this);
            }
            catch
            {
                // Errors from creating or writing the file surface as this one exception type.
                throw new InvalidOperationException("Unable to serialize GeoReferenceBaseManager");
        }
        finally
        {
                if (F != null)
                    F.Close();
            }
        }

        public void Save()
        {
            // Writes to the same path that Instance reads from.
            Save(GeoReferenceBaseManager.DefaultConfigFile);
        }
        #endregion

        /// <summary>
        /// Queries skip an entry whose provider failed to start.
        /// </summary>
        public IList<GeoReferenceBase> GetByType(GeoReferenceBase.GeoReferenceBaseTypes Type)
        {
            IList<GeoReferenceBase> resultado = new List<GeoReferenceBase>();
            foreach (GeoReferenceBaseProviderInfo info in providers)
            {
                if (info.Type == Type && info.GeoReferenceBaseProvider != null)
                {
                    foreach (GeoReferenceBase geoRef in info.GeoReferenceBaseProvider.GetAll())
                    {
                        resultado.Add(geoRef);
                    }                    
                }
            }
            return resultado;
        }
        public IList<GeoReferenceBase> GetByTypeInEnvelope(GeoReferenceBase.GeoReferenceBaseTypes Type, IGeometry envelope)
        {
            IList<GeoReferenceBase> resultado = new List<GeoReferenceBase>();
            foreach (GeoReferenceBaseProviderInfo info in providers)
            {
                if (info.Type == Type && info.GeoReferenceBaseProvider != null)
                {
                    foreach (GeoReferenceBase geoRef in info.GeoReferenceBaseProvider.GetAllInEnvelope(envelope))
                    {
                        resultado.Add(geoRef);
                    }
                }
            }
            return resultado;
        }
        public IList<GeoReferenceBase> GetInEnvelope(IGeometry envelope)
        {
            IList<GeoReferenceBase> resultado = new List<GeoReferenceBase>();
            foreach (GeoReferenceBaseProviderInfo info in providers)
            {
                // Unlike the typed queries, this uses every started provider whatever its Type,
                // appending results in list order, so duplicates across providers are kept.
                if (info.GeoReferenceBaseProvider == null)
                    continue;
                foreach (GeoReferenceBase geoRef in info.GeoReferenceBaseProvider.GetAllInEnvelope(envelope))
                    {
                        resultado.Add(geoRef);
                    }
            }
            return resultado;
        }
        public IList<GeoReferenceBase> GetByTypeAndByName(GeoReferenceBase.GeoReferenceBaseTypes Type, string Name)
        {
            IList<GeoReferenceBase> resultado = new List<GeoReferenceBase>();
            foreach (GeoReferenceBaseProviderInfo info in providers)
            {
                if (info.Type == Type && info.GeoReferenceBaseProvider != null)
                {
                    foreach (GeoReferenceBase geoRef in info.GeoReferenceBaseProvider.GetAll())
                    {
                        // Exact, case-sensitive match: with Name "Lisboa", an entry named "lisboa"
                        // or "Lisboa " is not returned.
                        if (geoRef.Name == Name)
                        {
                            resultado.Add(geoRef);
                        }
                    }
                }
            }
            return resultado;
        }
    }
}
