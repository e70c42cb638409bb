// Read-only access to a
// netCDF file (classic or netCDF-4) through Debian's libnetcdf (P/Invoke). Values come as doubles,
// raw as stored (no scale_factor/add_offset applied); numeric attributes as double, text ones as string.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace CalviNor.Utils.NetCDF
{
    /// <summary>
    /// Wraps a netCDF id opened by the constructor; every public call uses that id, so calls after
    /// Dispose pass -1 to the library and fail there.
    /// </summary>
    public class NetCDFReader : IDisposable
    {
        /// <summary>
        /// DllImport loads the shared library by this exact file name, so the host needs that
        /// soname installed.
        /// </summary>
        private const string Lib = "libnetcdf.so.19";
        /// <summary>
        /// netCDF type codes for classic text and netCDF-4 variable-length strings; GetAttribute
        /// matches them against the type nc_inq_att reports.
        /// </summary>
        private const int NC_CHAR = 2;
        private const int NC_STRING = 12;

        /// <summary>
        /// Every import returns the library's int status, where 0 means success; Check turns the
        /// rest into exceptions.
        /// </summary>
        [DllImport(Lib)] private static extern int nc_open(string path, int mode, out int ncid);
        [DllImport(Lib)] private static extern int nc_close(int ncid);
        [DllImport(Lib)] private static extern int nc_inq_ndims(int ncid, out int ndims);
        [DllImport(Lib)] private static extern int nc_inq_nvars(int ncid, out int nvars);
        [DllImport(Lib)] private static extern int nc_inq_dimname(int ncid, int dimid, byte[] name);
        [DllImport(Lib)] private static extern int nc_inq_dimlen(int ncid, int dimid, out UIntPtr length);
        [DllImport(Lib)] private static extern int nc_inq_varid(int ncid, string name, out int varid);
        [DllImport(Lib)] private static extern int nc_inq_varname(int ncid, int varid, byte[] name);
        [DllImport(Lib)] private static extern int nc_inq_varndims(int ncid, int varid, out int ndims);
        [DllImport(Lib)] private static extern int nc_inq_vardimid(int ncid, int varid, int[] dimids);
        [DllImport(Lib)] private static extern int nc_get_var_double(int ncid, int varid, double[] values);
        [DllImport(Lib)] private static extern int nc_inq_att(int ncid, int varid, string name, out int type, out UIntPtr length);
        [DllImport(Lib)] private static extern int nc_get_att_text(int ncid, int varid, string name, byte[] value);
        [DllImport(Lib)] private static extern int nc_get_att_string(int ncid, int varid, string name, IntPtr[] value);
        [DllImport(Lib)] private static extern int nc_free_string(UIntPtr length, IntPtr[] value);
        [DllImport(Lib)] private static extern int nc_get_att_double(int ncid, int varid, string name, double[] value);
        [DllImport(Lib)] private static extern IntPtr nc_strerror(int status);

        /// <summary>
        /// -1 marks no open file; Dispose resets to it, so a second Dispose does not close again.
        /// </summary>
        private int ncid = -1;
        /// <summary>
        /// Iterator state shared by SelectArrayIterator and GetNextValue: the whole variable is
        /// read at selection and then handed out by position.
        /// </summary>
        private double[] iteratorValues;
        private int iteratorPosition;

        public NetCDFReader(string fileName)
        {
            // Mode 0 opens read-only; a failed open throws with the file name in the message.
            Check(nc_open(fileName, 0, out ncid), fileName);
        }

        public void Dispose()
        {
            if (ncid >= 0)
                nc_close(ncid);
            ncid = -1;
        }

        /// <summary>All values of a variable in row-major order; empty where the file has no such variable.</summary>
        public IList<double> GetVariableVector(string variableName)
        {
            int varid;
            // Any nonzero status counts as not found and gives an empty list, while
            // GetVariableShape and SelectArrayIterator throw for the same name.
            if (nc_inq_varid(ncid, variableName, out varid) != 0)
                return new List<double>();
            return ReadVariable(varid).ToList();
        }

        /// <summary>The data variables: every variable but the coordinate ones (named as a dimension).</summary>
        public IList<string> GetVariableNames()
        {
            int count;
            Check(nc_inq_nvars(ncid, out count), "nc_inq_nvars");
            IList<string> dimensions = GetDimensionNames();
            // With dimensions time, lat, lon and variables time, lat, lon, temp, this keeps only
            // temp.
            return Enumerable.Range(0, count).Select(VariableName).Where(n => !dimensions.Contains(n)).ToList();
        }

        public IList<string> GetDimensionNames()
        {
            int count;
            Check(nc_inq_ndims(ncid, out count), "nc_inq_ndims");
            var names = new List<string>();
            for (int i = 0; i < count; i++)
            {
                // 257 bytes hold a name of up to 256 bytes plus the terminating zero that Text
                // looks for.
                var name = new byte[257];
                Check(nc_inq_dimname(ncid, i, name), "nc_inq_dimname");
                names.Add(Text(name));
            }
            return names;
        }

        /// <summary>The length of each of the variable's dimensions, slowest varying first.</summary>
        public int[] GetVariableShape(string variableName)
        {
            int varid, count;
            Check(nc_inq_varid(ncid, variableName, out varid), variableName);
            Check(nc_inq_varndims(ncid, varid, out count), variableName);
            var dimids = new int[count];
            Check(nc_inq_vardimid(ncid, varid, dimids), variableName);
            return dimids.Select(d =>
            {
                UIntPtr length;
                Check(nc_inq_dimlen(ncid, d, out length), variableName);
                // The size_t length comes back as UIntPtr and is narrowed to int.
                return (int)length;
            }).ToArray();
        }

        /// <summary>A text attribute as string, a numeric one as double (double[] for several values); null when absent.</summary>
        public object GetAttribute(string variableName, string attributeName)
        {
            int varid, type;
            UIntPtr size;
            // The || stops at a missing variable, so nc_inq_att only runs with a valid varid;
            // either failure gives null.
            if (nc_inq_varid(ncid, variableName, out varid) != 0 || nc_inq_att(ncid, varid, attributeName, out type, out size) != 0)
                return null;
            int length = (int)size;
            if (type == NC_CHAR)
            {
                // nc_get_att_text writes exactly length bytes without a terminator, so the extra
                // zero byte ends the text for Text; "units" needs a 6-byte buffer.
                var text = new byte[length + 1];
                Check(nc_get_att_text(ncid, varid, attributeName, text), attributeName);
                return Text(text);
            }
            if (type == NC_STRING)
            {
                var strings = new IntPtr[length];
                Check(nc_get_att_string(ncid, varid, attributeName, strings), attributeName);
                // The strings are copied to managed memory before nc_free_string releases the
                // library's copies, so this order must stay.
                string value = string.Join(" ", strings.Select(s => Marshal.PtrToStringAnsi(s)));
                nc_free_string(size, strings);
                return value;
            }
            // The library converts any numeric attribute type to double here.
            var values = new double[length];
            Check(nc_get_att_double(ncid, varid, attributeName, values), attributeName);
            // Callers must test the result type: one value comes boxed as double, two or more as
            // double[].
            return length == 1 ? (object)values[0] : values;
        }

        /// <summary>Starts reading the variable's values one by one with GetNextValue, in row-major order.</summary>
        public void SelectArrayIterator(string variableName)
        {
            int varid;
            Check(nc_inq_varid(ncid, variableName, out varid), variableName);
            iteratorValues = ReadVariable(varid);
            iteratorPosition = 0;
        }

        public double GetNextValue()
        {
            // Throws NullReferenceException before any SelectArrayIterator call and
            // IndexOutOfRangeException past the last value.
            return iteratorValues[iteratorPosition++];
        }

        private double[] ReadVariable(int varid)
        {
            string name = VariableName(varid);
            // The element count is the product of the dimension lengths, so shape [2, 3, 4] gives
            // 24 and a scalar variable (no dimensions) gives the seed 1.
            int count = GetVariableShape(name).Aggregate(1, (a, b) => a * b);
            var values = new double[count];
            Check(nc_get_var_double(ncid, varid, values), name);
            return values;
        }

        private string VariableName(int varid)
        {
            var name = new byte[257];
            Check(nc_inq_varname(ncid, varid, name), "nc_inq_varname");
            return Text(name);
        }

        private static string Text(byte[] bytes)
        {
            // Decoding stops at the first zero byte, or uses the whole buffer when none is found.
            int end = Array.IndexOf(bytes, (byte)0);
            return Encoding.UTF8.GetString(bytes, 0, end < 0 ? bytes.Length : end);
        }

        private static void Check(int status, string what)
        {
            // what names the file, variable, attribute or library call that failed; nc_strerror
            // supplies the library's message.
            if (status != 0)
                throw new InvalidOperationException("NetCDF: " + what + ": " + Marshal.PtrToStringAnsi(nc_strerror(status)));
        }
    }
}
