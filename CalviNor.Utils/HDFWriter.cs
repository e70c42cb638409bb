// Writes HDF5 files (MOHID
// layout: groups made by the caller, data sets written whole), over HDF5DotNet. Group paths may be given
// with or without a leading "/". Arrays keep their shape; doubles are stored as 64-bit floats, float[]
// (the MOHID times of TimeFunctions.FloatFromTime) as 32-bit floats, ints and bools (0/1) as integers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalviNor.Utils.HDF;
using HDF5DotNet;

namespace CalviNor.Utils
{
    public class HDFWriter : IDisposable
    {
        public H5FileId FileId { get; private set; }

        /// <summary>Full paths ("/Results/x") of the groups in the file.</summary>
        public ICollection<string> Groups { get; private set; }

        /// <summary>The instants the caller has written, kept for it.</summary>
        public IList<DateTime> Instants { get; private set; }

        public HDFWriter(string fileName) : this(fileName, true)
        {
        }

        /// <summary>
        /// overwrite true makes a new, empty file; false opens an existing file to add to it (making it
        /// when there is none).
        /// </summary>
        public HDFWriter(string fileName, bool overwrite)
        {
            Groups = new List<string>();
            Instants = new List<DateTime>();
            lock (HDFReader.HdfLocker)
            {
                if (overwrite || !File.Exists(fileName))
                    FileId = H5F.create(fileName, H5F.CreateMode.ACC_TRUNC);
                else
                {
                    FileId = H5F.open(fileName, H5F.OpenMode.ACC_RDWR);
                    AddGroups("/");
                }
            }
        }

        public void CreateGroup(string parent, string name)
        {
            string path = HDFPath.Combine(parent, name);
            lock (HDFReader.HdfLocker)
                H5G.close(H5G.create(FileId, path));
            Groups.Add(path);
        }

        public void WriteDataSet(string group, string name, double[] values)
        {
            Write<double>(group, name, values, values, H5T.H5Type.NATIVE_DOUBLE);
        }

        public void WriteDataSet(string group, string name, double[,] values)
        {
            Write<double>(group, name, values, values, H5T.H5Type.NATIVE_DOUBLE);
        }

        public void WriteDataSet(string group, string name, double[,,] values)
        {
            Write<double>(group, name, values, values, H5T.H5Type.NATIVE_DOUBLE);
        }

        public void WriteDataSet(string group, string name, float[] values)
        {
            Write<float>(group, name, values, values, H5T.H5Type.NATIVE_FLOAT);
        }

        public void WriteDataSet(string group, string name, int[] values)
        {
            Write<int>(group, name, values, values, H5T.H5Type.NATIVE_INT);
        }

        public void WriteDataSet(string group, string name, bool[,] values)
        {
            Write<int>(group, name, values, ToInt(values), H5T.H5Type.NATIVE_INT);
        }

        public void WriteDataSet(string group, string name, bool[,,] values)
        {
            Write<int>(group, name, values, ToInt(values), H5T.H5Type.NATIVE_INT);
        }

        public void Close()
        {
            lock (HDFReader.HdfLocker)
            {
                if (FileId != null)
                    H5F.close(FileId);
                FileId = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>Writes data (as many elements as shape holds) as a data set of shape's dimensions.</summary>
        private void Write<T>(string group, string name, Array shape, Array data, H5T.H5Type type)
        {
            long[] dims = Enumerable.Range(0, shape.Rank).Select(r => (long)shape.GetLength(r)).ToArray();
            var defaults = new H5PropertyListId(H5P.Template.DEFAULT);
            lock (HDFReader.HdfLocker)
            {
                H5DataSpaceId space = H5S.create_simple(dims.Length, dims);
                H5DataSetId dataSet = H5D.create(FileId, HDFPath.Combine(group, name), type, space, defaults, defaults, defaults);
                H5D.write(dataSet, new H5DataTypeId(type), new H5Array<T>(data));
                H5D.close(dataSet);
                H5S.close(space);
            }
        }

        private static int[] ToInt(Array values)
        {
            return values.Cast<bool>().Select(v => v ? 1 : 0).ToArray();
        }

        private void AddGroups(string path)
        {
            H5GroupId group = H5G.open(FileId, path);
            long count = H5G.getNumObjects(group);
            for (ulong i = 0; i < (ulong)count; i++)
            {
                string child = HDFPath.Combine(path, H5L.getNameByIndex(group, ".", H5IndexType.NAME, H5IterationOrder.INCREASING, i));
                if (H5G.getObjectInfo(FileId, child, false).objectType == H5GType.GROUP)
                {
                    Groups.Add(child);
                    AddGroups(child);
                }
            }
            H5G.close(group);
        }
    }
}
