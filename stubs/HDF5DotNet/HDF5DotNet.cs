// Stand-in for HDF5DotNet (the .NET wrapper of the HDF5 C library), which no registry here serves and
// which only ever existed for Windows. Same names as the wrapper, only the members the code calls, each
// handing on to Debian's libhdf5 (1.10, serial) through P/Invoke. Failures throw HDFException, as the
// wrapper threw its H5*Exception classes.
using System;
using System.Runtime.InteropServices;

namespace HDF5DotNet
{
    public class HDFException : Exception
    {
        public HDFException(string message) : base(message) { }
    }

    public class H5Id
    {
        internal H5Id(long id) { Id = id; }
        public long Id { get; private set; }
    }

    public class H5LocId : H5Id
    {
        internal H5LocId(long id) : base(id) { }
    }

    public class H5FileId : H5LocId
    {
        internal H5FileId(long id) : base(id) { }
    }

    public class H5GroupId : H5LocId
    {
        internal H5GroupId(long id) : base(id) { }
    }

    public class H5DataSetId : H5Id
    {
        internal H5DataSetId(long id) : base(id) { }
    }

    public class H5DataSpaceId : H5Id
    {
        internal H5DataSpaceId(long id) : base(id) { }
    }

    public class H5DataTypeId : H5Id
    {
        internal H5DataTypeId(long id) : base(id) { }
        public H5DataTypeId(H5T.H5Type type) : base(H5T.NativeId(type)) { }
    }

    public class H5PropertyListId : H5Id
    {
        internal H5PropertyListId(long id) : base(id) { }
        public H5PropertyListId(H5P.Template template) : base(0) { }
    }

    /// <summary>An array handed to H5D.read/write; any rank, read and written in row-major order.</summary>
    public class H5Array<T>
    {
        internal readonly Array Data;
        public H5Array(Array data) { Data = data; }
    }

    public enum H5GType { UNKNOWN = -1, GROUP, DATASET, TYPE, LINK, UDLINK }

    // The wrapper's callers spell the members both ways.
    public enum H5IndexType { UNKNOWN = -1, NAME = 0, CRT_ORDER = 1, Name = 0, CrtOrder = 1 }

    public enum H5IterationOrder { UNKNOWN = -1, INCREASING = 0, DECREASING = 1, NATIVE = 2, Increasing = 0, Decreasing = 1, Native = 2 }

    public class ObjectInfo
    {
        public H5GType objectType;
    }

    internal static class Native
    {
        internal const string Lib = "libhdf5_serial.so.103";
        static IntPtr handle;

        [DllImport(Lib)] internal static extern int H5open();
        [DllImport(Lib)] internal static extern int H5Eset_auto2(long estack, IntPtr func, IntPtr clientData);
        [DllImport(Lib)] internal static extern long H5Fopen(string name, uint flags, long fapl);
        [DllImport(Lib)] internal static extern long H5Fcreate(string name, uint flags, long fcpl, long fapl);
        [DllImport(Lib)] internal static extern int H5Fclose(long id);
        [DllImport(Lib)] internal static extern long H5Gopen2(long loc, string name, long gapl);
        [DllImport(Lib)] internal static extern long H5Gcreate2(long loc, string name, long lcpl, long gcpl, long gapl);
        [DllImport(Lib)] internal static extern int H5Gclose(long id);
        [DllImport(Lib)] internal static extern int H5Gget_info(long loc, out GroupInfo info);
        [DllImport(Lib)] internal static extern long H5Lget_name_by_idx(long loc, string group, int index, int order, ulong n, byte[] name, UIntPtr size, long lapl);
        [DllImport(Lib)] internal static extern int H5Lexists(long loc, string name, long lapl);
        [DllImport(Lib)] internal static extern long H5Oopen(long loc, string name, long lapl);
        [DllImport(Lib)] internal static extern int H5Oclose(long id);
        [DllImport(Lib)] internal static extern int H5Iget_type(long id);
        [DllImport(Lib)] internal static extern long H5Dopen2(long loc, string name, long dapl);
        [DllImport(Lib)] internal static extern long H5Dcreate2(long loc, string name, long type, long space, long lcpl, long dcpl, long dapl);
        [DllImport(Lib)] internal static extern int H5Dclose(long id);
        [DllImport(Lib)] internal static extern long H5Dget_space(long id);
        [DllImport(Lib)] internal static extern long H5Dget_type(long id);
        [DllImport(Lib)] internal static extern int H5Dread(long id, long memType, long memSpace, long fileSpace, long xfer, IntPtr buf);
        [DllImport(Lib)] internal static extern int H5Dwrite(long id, long memType, long memSpace, long fileSpace, long xfer, IntPtr buf);
        [DllImport(Lib)] internal static extern int H5Sget_simple_extent_ndims(long id);
        [DllImport(Lib)] internal static extern int H5Sget_simple_extent_dims(long id, ulong[] dims, ulong[] maxDims);
        [DllImport(Lib)] internal static extern long H5Screate_simple(int rank, ulong[] dims, ulong[] maxDims);
        [DllImport(Lib)] internal static extern int H5Sselect_hyperslab(long id, int op, ulong[] start, ulong[] stride, ulong[] count, ulong[] block);
        [DllImport(Lib)] internal static extern int H5Sclose(long id);
        [DllImport(Lib)] internal static extern int H5Tget_class(long id);
        [DllImport(Lib)] internal static extern int H5Tclose(long id);
        [DllImport(Lib)] internal static extern long H5Pcreate(long cls);
        [DllImport(Lib)] internal static extern int H5Pset_chunk(long plist, int rank, ulong[] dims);
        [DllImport(Lib)] internal static extern int H5Pset_deflate(long plist, uint level);
        [DllImport(Lib)] internal static extern int H5Pclose(long id);
        [DllImport("libdl.so.2")] static extern IntPtr dlopen(string file, int mode);
        [DllImport("libdl.so.2")] static extern IntPtr dlsym(IntPtr handle, string name);

        [StructLayout(LayoutKind.Sequential)]
        internal struct GroupInfo
        {
            public int StorageType;
            public ulong NLinks;
            public long MaxCorder;
            public int Mounted;
        }

        /// <summary>The value of one of the library's exported global ids (H5T_NATIVE_FLOAT_g, ...).</summary>
        internal static long Global(string name)
        {
            lock (typeof(Native))
            {
                if (handle == IntPtr.Zero)
                {
                    Check(H5open(), "H5open");
                    H5Eset_auto2(0, IntPtr.Zero, IntPtr.Zero);
                    handle = dlopen(Lib, 2);
                }
            }
            IntPtr address = dlsym(handle, name);
            if (address == IntPtr.Zero)
                throw new HDFException("Symbol not found: " + name);
            return Marshal.ReadInt64(address);
        }

        internal static void Init()
        {
            if (handle == IntPtr.Zero)
                Global("H5T_NATIVE_INT_g");
        }

        internal static long Check(long result, string function)
        {
            if (result < 0)
                throw new HDFException(function + " failed");
            return result;
        }

        internal static ulong[] ToNative(long[] values)
        {
            return values == null ? null : Array.ConvertAll(values, v => (ulong)v);
        }

        internal static void Transfer<T>(H5Array<T> array, Func<IntPtr, int> call, string function)
        {
            GCHandle pin = GCHandle.Alloc(array.Data, GCHandleType.Pinned);
            try
            {
                Check(call(pin.AddrOfPinnedObject()), function);
            }
            finally
            {
                pin.Free();
            }
        }
    }

    public static class H5F
    {
        public enum OpenMode : uint { ACC_RDONLY = 0, ACC_RDWR = 1 }
        public enum CreateMode : uint { ACC_TRUNC = 2, ACC_EXCL = 4 }

        public static H5FileId open(string filename, OpenMode mode)
        {
            Native.Init();
            return new H5FileId(Native.Check(Native.H5Fopen(filename, (uint)mode, 0), "H5Fopen " + filename));
        }

        public static H5FileId create(string filename, CreateMode mode)
        {
            Native.Init();
            return new H5FileId(Native.Check(Native.H5Fcreate(filename, (uint)mode, 0, 0), "H5Fcreate " + filename));
        }

        public static void close(H5FileId id)
        {
            Native.Check(Native.H5Fclose(id.Id), "H5Fclose");
        }
    }

    public static class H5G
    {
        public static H5GroupId open(H5LocId loc, string name)
        {
            return new H5GroupId(Native.Check(Native.H5Gopen2(loc.Id, name, 0), "H5Gopen " + name));
        }

        public static H5GroupId create(H5LocId loc, string name)
        {
            return new H5GroupId(Native.Check(Native.H5Gcreate2(loc.Id, name, 0, 0, 0), "H5Gcreate " + name));
        }

        public static void close(H5GroupId id)
        {
            Native.Check(Native.H5Gclose(id.Id), "H5Gclose");
        }

        public static long getNumObjects(H5GroupId id)
        {
            Native.GroupInfo info;
            Native.Check(Native.H5Gget_info(id.Id, out info), "H5Gget_info");
            return (long)info.NLinks;
        }

        /// <summary>
        /// followLink is ignored in this stub: H5Oopen resolves links by itself, so a soft link
        /// reports the type of the object it points to and a dangling link throws. The wrapper
        /// instead passes the flag on to the library.
        /// </summary>
        public static ObjectInfo getObjectInfo(H5LocId loc, string name, bool followLink)
        {
            long obj = Native.Check(Native.H5Oopen(loc.Id, name, 0), "H5Oopen " + name);
            int type = Native.H5Iget_type(obj);
            Native.H5Oclose(obj);
            // In HDF5, identifier types 2, 3 and 5 are group, named datatype and dataset. Any
            // other type, or a failed H5Iget_type (a negative result), gives UNKNOWN here instead
            // of the exception the wrapper throws on failure.
            return new ObjectInfo { objectType = type == 2 ? H5GType.GROUP : type == 5 ? H5GType.DATASET : type == 3 ? H5GType.TYPE : H5GType.UNKNOWN };
        }
    }

    public static class H5L
    {
        public static string getNameByIndex(H5LocId loc, string groupName, H5IndexType index, H5IterationOrder order, ulong position)
        {
            long size = Native.Check(Native.H5Lget_name_by_idx(loc.Id, groupName, (int)index, (int)order, position, null, UIntPtr.Zero, 0), "H5Lget_name_by_idx");
            byte[] name = new byte[size + 1];
            Native.Check(Native.H5Lget_name_by_idx(loc.Id, groupName, (int)index, (int)order, position, name, (UIntPtr)name.Length, 0), "H5Lget_name_by_idx");
            return System.Text.Encoding.UTF8.GetString(name, 0, (int)size);
        }

        public static bool Exists(H5LocId loc, string name)
        {
            return Native.Check(Native.H5Lexists(loc.Id, name, 0), "H5Lexists " + name) > 0;
        }
    }

    public static class H5D
    {
        public static H5DataSetId open(H5LocId loc, string name)
        {
            return new H5DataSetId(Native.Check(Native.H5Dopen2(loc.Id, name, 0), "H5Dopen " + name));
        }

        public static H5DataSetId create(H5LocId loc, string name, H5T.H5Type type, H5DataSpaceId space,
            H5PropertyListId linkCreatePropertyList, H5PropertyListId createPropertyList, H5PropertyListId accessPropertyList)
        {
            return new H5DataSetId(Native.Check(Native.H5Dcreate2(loc.Id, name, H5T.NativeId(type), space.Id,
                linkCreatePropertyList.Id, createPropertyList.Id, accessPropertyList.Id), "H5Dcreate " + name));
        }

        public static void close(H5DataSetId id)
        {
            Native.Check(Native.H5Dclose(id.Id), "H5Dclose");
        }

        public static H5DataSpaceId getSpace(H5DataSetId id)
        {
            return new H5DataSpaceId(Native.Check(Native.H5Dget_space(id.Id), "H5Dget_space"));
        }

        public static H5DataTypeId getType(H5DataSetId id)
        {
            return new H5DataTypeId(Native.Check(Native.H5Dget_type(id.Id), "H5Dget_type"));
        }

        public static void read<T>(H5DataSetId id, H5DataTypeId type, H5Array<T> data)
        {
            Native.Transfer(data, p => Native.H5Dread(id.Id, type.Id, 0, 0, 0, p), "H5Dread");
        }

        /// <summary>Reads the selection of fileSpace into memSpace.</summary>
        public static void read<T>(H5DataSetId id, H5DataTypeId type, H5DataSpaceId memSpace, H5DataSpaceId fileSpace,
            H5PropertyListId transferPropertyList, H5Array<T> data)
        {
            Native.Transfer(data, p => Native.H5Dread(id.Id, type.Id, memSpace.Id, fileSpace.Id, transferPropertyList.Id, p), "H5Dread");
        }

        public static void write<T>(H5DataSetId id, H5DataTypeId type, H5Array<T> data)
        {
            Native.Transfer(data, p => Native.H5Dwrite(id.Id, type.Id, 0, 0, 0, p), "H5Dwrite");
        }
    }

    public static class H5S
    {
        public enum SelectOperator { SET = 0 }

        public static int getSimpleExtentNDims(H5DataSpaceId id)
        {
            return (int)Native.Check(Native.H5Sget_simple_extent_ndims(id.Id), "H5Sget_simple_extent_ndims");
        }

        public static long[] getSimpleExtentDims(H5DataSpaceId id)
        {
            ulong[] dims = new ulong[getSimpleExtentNDims(id)];
            Native.Check(Native.H5Sget_simple_extent_dims(id.Id, dims, null), "H5Sget_simple_extent_dims");
            return Array.ConvertAll(dims, d => (long)d);
        }

        public static H5DataSpaceId create_simple(int rank, long[] dims)
        {
            return new H5DataSpaceId(Native.Check(Native.H5Screate_simple(rank, Native.ToNative(dims), null), "H5Screate_simple"));
        }

        public static void selectHyperslab(H5DataSpaceId id, SelectOperator op, long[] start, long[] count)
        {
            Native.Check(Native.H5Sselect_hyperslab(id.Id, (int)op, Native.ToNative(start), null, Native.ToNative(count), null), "H5Sselect_hyperslab");
        }

        public static void close(H5DataSpaceId id)
        {
            Native.Check(Native.H5Sclose(id.Id), "H5Sclose");
        }
    }

    public static class H5T
    {
        public enum H5Type { NATIVE_INT, NATIVE_FLOAT, NATIVE_DOUBLE }

        public enum H5TClass { NO_CLASS = -1, INTEGER = 0, FLOAT = 1, TIME, STRING, BITFIELD, OPAQUE, COMPOUND, REFERENCE, ENUM, VLEN, ARRAY }

        internal static long NativeId(H5Type type)
        {
            return Native.Global("H5T_" + type + "_g");
        }

        /// <summary>
        /// H5Tget_class is not passed through Check in this stub. A failure therefore comes back as
        /// NO_CLASS (-1) rather than as an HDFException, unlike the wrapper, which throws when a
        /// call fails.
        /// </summary>
        public static H5TClass getClass(H5DataTypeId id)
        {
            return (H5TClass)Native.H5Tget_class(id.Id);
        }

        public static void close(H5DataTypeId id)
        {
            Native.Check(Native.H5Tclose(id.Id), "H5Tclose");
        }
    }

    public static class H5P
    {
        public enum PropertyListClass { DATASET_CREATE, DATASET_ACCESS, LINK_CREATE }

        public enum Template { DEFAULT }

        public static H5PropertyListId create(PropertyListClass cls)
        {
            string name = cls == PropertyListClass.DATASET_CREATE ? "H5P_CLS_DATASET_CREATE_ID_g"
                : cls == PropertyListClass.DATASET_ACCESS ? "H5P_CLS_DATASET_ACCESS_ID_g" : "H5P_CLS_LINK_CREATE_ID_g";
            return new H5PropertyListId(Native.Check(Native.H5Pcreate(Native.Global(name)), "H5Pcreate"));
        }

        public static void setChunk(H5PropertyListId id, long[] dims)
        {
            Native.Check(Native.H5Pset_chunk(id.Id, dims.Length, Native.ToNative(dims)), "H5Pset_chunk");
        }

        public static void setDeflate(H5PropertyListId id, uint level)
        {
            Native.Check(Native.H5Pset_deflate(id.Id, level), "H5Pset_deflate");
        }

        public static void close(H5PropertyListId id)
        {
            Native.Check(Native.H5Pclose(id.Id), "H5Pclose");
        }
    }
}
