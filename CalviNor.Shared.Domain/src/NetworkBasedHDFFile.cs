/*
 * Reads per-network results from an HDF file whose path comes from the base class. One-dimensional
 * double datasets are cached in a process-wide memory cache keyed by file path plus dataset name.
 * Each entry expires after six hours or when the file changes on disk. Vector fields are read
 * fresh on each call. The time list walks the file's /Time group, reading one six-float dataset
 * per instant while holding the shared HDF lock.
 */
using CalviNor.Utils;
using System;
using System.Collections.Generic;
using System.Runtime.Caching;
using System.IO;

namespace CalviNor.Shared.Domain
{
    public class NetworkBasedHDFFile : HDFFile
    {
        private static readonly object _cacheLocker = new object();

        /// <summary>
        /// Static, so every instance shares the cache and its entries.
        /// </summary>
        private static System.Runtime.Caching.MemoryCache _networkCache;

        /// <summary>
        /// Returns/Set the associated Network.
        /// </summary>
        public virtual Network Network { get; set; }
       

        public NetworkBasedHDFFile()
        {
            // The first instance created makes the cache; later instances reuse it.
            if (_networkCache == null)
                _networkCache = new System.Runtime.Caching.MemoryCache("Network Cache", null);
        }
                
        /// <summary>
        /// Returns the network data stored in the given DataSet.
        /// </summary>
        public virtual NetworkData GetNetworkData(string datasetName)
        {
            NetworkData myNetworkData = new NetworkData();
            myNetworkData.Network = Network;

            // Plain concatenation: path "run.hdf5" and dataset "Flow" give the key "run.hdf5Flow".
            string CacheItemId = this.path + datasetName;
            // Null on a cache miss, including after expiry or a file change removed the entry.
            IList<Double> networkData = _networkCache[CacheItemId] as IList<Double>;
            if (networkData == null)
            {
                using (HDFReader hdff = new HDFReader(this.path))
                    networkData = hdff.ReadDataSet1D_D(datasetName);
                myNetworkData.DataValues = networkData;

                lock (_cacheLocker)
                {
                    // file dependency
                    List<String> FilePaths = new List<string>();
                    // The file change monitor needs a full path, so a relative path is resolved
                    // against the current directory.
                    if (!System.IO.Path.IsPathRooted(this.path))
                        FilePaths.Add(System.IO.Path.GetFullPath(this.path));
                    else
                        FilePaths.Add(this.path);

                    CacheItemPolicy policy = new CacheItemPolicy
                    {
                        AbsoluteExpiration = DateTime.Now.AddHours(6),
                        ChangeMonitors = { new HostFileChangeMonitor(FilePaths) }
                    };
                    // Set replaces any entry already stored under the same key.
                    _networkCache.Set(CacheItemId, networkData, policy);
                }
            }
            else
            {
                // The list object held by the cache is handed out, so every caller of the same key
                // shares one list.
                myNetworkData.DataValues = networkData;
            }
            return myNetworkData;
        }

        /// <summary>
        /// Returns the node vector field stored in the given data set.
        /// </summary>
        public virtual NodeVectorField GetVectorField(string DSName)
        {
            NodeVectorField vectorField = new NodeVectorField(Network);
            using (HDFReader hdff = new HDFReader(path))
            {
                vectorField.Modulus = hdff.ReadDataSet1D_D(DSName);
                // Called after Modulus is set and while the reader is still open.
                vectorField.CalculateRotation();
            }
            return vectorField;
        }

        /// <summary>
        /// Lists the instants in a Mohid Hdf Results file, whose Time group must contain a dataset for each instant.
        /// </summary>
        public virtual IList<System.DateTime> GetInstantsInFileInstant()
        {
            // HdfLocker serializes this raw HDF5 access with other code that takes the same lock.
            lock (HDFReader.HdfLocker)
            {
                IList<System.DateTime> lista = new List<System.DateTime>();

                try
                {
                    HDF5DotNet.H5FileId file = HDF5DotNet.H5F.open(Path, HDF5DotNet.H5F.OpenMode.ACC_RDONLY);

                    HDF5DotNet.H5GroupId timeGrp = HDF5DotNet.H5G.open(file, "/Time");
                    long timeno = HDF5DotNet.H5G.getNumObjects(timeGrp);
                    // Index order follows increasing dataset names, so instants come back in name
                    // order.
                    for (ulong L = 0; L < (ulong)timeno; L++)
                    {
                        string timename = HDF5DotNet.H5L.getNameByIndex(timeGrp, "/Time", HDF5DotNet.H5IndexType.NAME, HDF5DotNet.H5IterationOrder.INCREASING, L);
                        HDF5DotNet.H5DataSetId TsetId = HDF5DotNet.H5D.open(timeGrp, timename);
                        float[] timebuff = new float[6];
                        HDF5DotNet.H5D.read(TsetId, new HDF5DotNet.H5DataTypeId(HDF5DotNet.H5T.H5Type.NATIVE_FLOAT), new HDF5DotNet.H5Array<float>(timebuff));
                        HDF5DotNet.H5D.close(TsetId);

                        lista.Add(TimeFunctions.MohidToDotNetTime(timebuff));
                    }
                    HDF5DotNet.H5G.close(timeGrp);
                    HDF5DotNet.H5F.close(file);
                }
                catch (Exception ex)
                {
                    // Any failure opening the file, the group or a dataset is rethrown with the
                    // file path, keeping the original as the inner exception.
                    throw new ApplicationException("Time Group Invalid in file " + this.path + "'", ex);
                }

                return lista;
            }
        }
    }
}
