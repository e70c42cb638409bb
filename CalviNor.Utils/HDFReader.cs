// Read-only access to an
// HDF5 file (MOHID results: /Grid, /Results, /Time), over HDF5DotNet. Arrays come back in the shape
// the file holds them ([i, j] and [i, j, k], as HDFWriter writes them); mappings are stored as integers
// and read as bool (non-zero = true). Slices of 3D data sets are 1-based indices of the last dimension.
using System;
using System.Collections.Generic;
using System.Linq;
using CalviNor.Utils.HDF;
using HDF5DotNet;

namespace CalviNor.Utils
{
    public class HDFReader : IDisposable
    {
        /// <summary>The one lock around every call into the HDF5 library, for this class and its callers.</summary>
        public static object HdfLocker = new object();

        public H5FileId FileId { get; private set; }

        public string FileName { get; private set; }

        public HDFReader(string fileName)
        {
            FileName = fileName;
            lock (HdfLocker)
                FileId = H5F.open(fileName, H5F.OpenMode.ACC_RDONLY);
        }

        public void Dispose()
        {
            lock (HdfLocker)
            {
                if (FileId != null)
                    H5F.close(FileId);
                FileId = null;
            }
        }

        public bool CheckIfDataSetExists(string dataSetName)
        {
            return ObjectType(dataSetName) == H5GType.DATASET;
        }

        public bool CheckIfGroupExists(string groupName)
        {
            return ObjectType(groupName) == H5GType.GROUP;
        }

        /// <summary>
        /// The /Grid members that map cells (names holding "Points": WaterPoints2D, WaterPoints3D, BasinPoints,
        /// the OpenPoints group, ...), in name order; is3D and layers come from the first 3D one (a group is
        /// judged by its first data set); a 2D grid has one layer.
        /// </summary>
        public IList<string> GetMappingElements(out bool is3D, out int layers)
        {
            is3D = false;
            layers = 1;
            IList<string> elements = new List<string>();
            lock (HdfLocker)
            {
                foreach (string name in ChildNames("/Grid").Where(n => n.Contains("Points")))
                {
                    string path = HDFPath.Combine("/Grid", name);
                    if (ObjectType(path) == H5GType.GROUP)
                        path = ChildNames(path).Select(n => HDFPath.Combine(path, n)).FirstOrDefault(p => ObjectType(p) == H5GType.DATASET);
                    elements.Add(name);
                    if (!is3D && path != null && GetDataSetRank(path) == 3)
                    {
                        is3D = true;
                        layers = GetDimensions(path)[2];
                    }
                }
            }
            return elements;
        }

        public int GetDataSetRank(string dataSetName)
        {
            return GetDimensions(dataSetName).Length;
        }

        public int[] GetDimensions(string dataSetName)
        {
            lock (HdfLocker)
            {
                H5DataSetId dataSet = H5D.open(FileId, dataSetName);
                H5DataSpaceId space = H5D.getSpace(dataSet);
                long[] dims = H5S.getSimpleExtentDims(space);
                H5S.close(space);
                H5D.close(dataSet);
                return dims.Select(d => (int)d).ToArray();
            }
        }

        public double[] ReadDataSet1D_D(string dataSetName)
        {
            return (double[])Read<double>(dataSetName, H5T.H5Type.NATIVE_DOUBLE, false, 0);
        }

        public int[] ReadDataSet1D_I(string dataSetName)
        {
            return (int[])Read<int>(dataSetName, H5T.H5Type.NATIVE_INT, false, 0);
        }

        /// <summary>A 2D data set whole; of a 3D one, its top layer (the last index).</summary>
        public double[,] ReadDataSet2D_D(string dataSetName)
        {
            return ReadDataSet2D_D(dataSetName, 0);
        }

        /// <summary>Layer slice (1-based) of a 3D data set; slice 0 as the one-argument overload.</summary>
        public double[,] ReadDataSet2D_D(string dataSetName, int slice)
        {
            return (double[,])Read<double>(dataSetName, H5T.H5Type.NATIVE_DOUBLE, true, slice);
        }

        public bool[,] ReadDataSet2D_B(string dataSetName)
        {
            return ReadDataSet2D_B(dataSetName, 0);
        }

        public bool[,] ReadDataSet2D_B(string dataSetName, int slice)
        {
            return (bool[,])ToBool(Read<int>(dataSetName, H5T.H5Type.NATIVE_INT, true, slice));
        }

        public double[,,] ReadDataSet3D_D(string dataSetName)
        {
            return (double[,,])Read<double>(dataSetName, H5T.H5Type.NATIVE_DOUBLE, false, 0);
        }

        public bool[,,] ReadDataSet3D_B(string dataSetName)
        {
            return (bool[,,])ToBool(Read<int>(dataSetName, H5T.H5Type.NATIVE_INT, false, 0));
        }

        /// <summary>The one value at [i, j] (2D) or [i, j, k] (3D, k 0-based), as a 1 x 1 array.</summary>
        public double[,] ReadSubDataSet2D_D(string dataSetName, int i, int j, int k)
        {
            var value = new double[1, 1];
            lock (HdfLocker)
            {
                H5DataSetId dataSet = H5D.open(FileId, dataSetName);
                H5DataSpaceId space = H5D.getSpace(dataSet);
                long[] start = H5S.getSimpleExtentNDims(space) == 3 ? new long[] { i, j, k } : new long[] { i, j };
                ReadSelection<double>(dataSet, space, start, start.Select(s => 1L).ToArray(), H5T.H5Type.NATIVE_DOUBLE, value);
                H5S.close(space);
                H5D.close(dataSet);
            }
            return value;
        }

        /// <summary>
        /// A whole data set in the file's shape; with layer2D, a 3D data set gives its layer slice
        /// (1-based; 0 = the top layer, the last index).
        /// </summary>
        private Array Read<T>(string dataSetName, H5T.H5Type type, bool layer2D, int slice)
        {
            lock (HdfLocker)
            {
                H5DataSetId dataSet = H5D.open(FileId, dataSetName);
                H5DataSpaceId space = H5D.getSpace(dataSet);
                long[] dims = H5S.getSimpleExtentDims(space);
                Array data;
                if (layer2D && dims.Length == 3)
                {
                    data = Array.CreateInstance(typeof(T), dims[0], dims[1]);
                    long layer = (slice == 0 ? dims[2] : slice) - 1;
                    ReadSelection<T>(dataSet, space, new long[] { 0, 0, layer }, new long[] { dims[0], dims[1], 1 }, type, data);
                }
                else
                {
                    data = Array.CreateInstance(typeof(T), dims);
                    H5D.read(dataSet, new H5DataTypeId(type), new H5Array<T>(data));
                }
                H5S.close(space);
                H5D.close(dataSet);
                return data;
            }
        }

        /// <summary>Reads the block of count elements from start into data, an array of as many.</summary>
        private static void ReadSelection<T>(H5DataSetId dataSet, H5DataSpaceId space, long[] start, long[] count, H5T.H5Type type, Array data)
        {
            H5S.selectHyperslab(space, H5S.SelectOperator.SET, start, count);
            H5DataSpaceId memorySpace = H5S.create_simple(count.Length, count);
            H5D.read(dataSet, new H5DataTypeId(type), memorySpace, space, new H5PropertyListId(H5P.Template.DEFAULT), new H5Array<T>(data));
            H5S.close(memorySpace);
        }

        private static Array ToBool(Array values)
        {
            var flat = new bool[values.Length];
            int n = 0;
            foreach (int value in values)
                flat[n++] = value != 0;
            var result = Array.CreateInstance(typeof(bool), Enumerable.Range(0, values.Rank).Select(values.GetLength).ToArray());
            Buffer.BlockCopy(flat, 0, result, 0, flat.Length);
            return result;
        }

        private IEnumerable<string> ChildNames(string groupName)
        {
            H5GroupId group = H5G.open(FileId, groupName);
            long count = H5G.getNumObjects(group);
            var names = new List<string>();
            for (ulong i = 0; i < (ulong)count; i++)
                names.Add(H5L.getNameByIndex(group, ".", H5IndexType.NAME, H5IterationOrder.INCREASING, i));
            H5G.close(group);
            return names;
        }

        /// <summary>The type of the object at path, UNKNOWN where the path leads nowhere.</summary>
        private H5GType ObjectType(string path)
        {
            lock (HdfLocker)
            {
                string current = "";
                foreach (string part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    current += "/" + part;
                    if (!H5L.Exists(FileId, current))
                        return H5GType.UNKNOWN;
                }
                return H5G.getObjectInfo(FileId, current == "" ? "/" : current, false).objectType;
            }
        }
    }
}
