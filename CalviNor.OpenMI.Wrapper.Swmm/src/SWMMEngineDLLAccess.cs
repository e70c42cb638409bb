/*
 * Declares the native entry points of the SWMM engine library as static P/Invoke methods, grouped
 * into running, inspecting, changing and locating model objects. Every function returns an int
 * status, which SWMMEngineDotNetAccess treats as a failure when it is nonzero. Results come back
 * through ref parameters or caller-allocated StringBuilder buffers, not through the return value.
 * All imports use stdcall with ExactSpelling, so each C# name, or its EntryPoint where one is
 * given, must match an exported symbol exactly. The class keeps no state of its own;
 * SWMMEngineDotNetAccess calls the runtime functions in the order open, start, repeated step, end,
 * close.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace CalviNor.OpenMI.Wrapper.Swmm
{
    public class SWMMEngineDLLAccess
    {
        /// <summary>
        /// This is a bare file name, so Windows resolves it through its DLL search path.
        /// SWMMEngineDotNetAccess loads the same name with LoadLibrary, and these imports then bind
        /// to that already loaded module.
        /// </summary>
        private const string dllPath = @"SWMM.dll";

        #region Runtime API
        /// <summary>
        /// Runs a whole simulation in one call from three file names, which the managed caller
        /// passes as input, report and output file. LPStr marshals each StringBuilder as an ANSI,
        /// null-terminated string.
        /// </summary>
        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_run([MarshalAs(UnmanagedType.LPStr)] StringBuilder file1, [MarshalAs(UnmanagedType.LPStr)] StringBuilder file2, [MarshalAs(UnmanagedType.LPStr)] StringBuilder file3);

        /// <summary>
        /// Takes the same three file names as swmm_run. SWMMEngineDotNetAccess follows this call
        /// with swmm_start and then advances the model itself through swmm_step.
        /// </summary>
        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_open([MarshalAs(UnmanagedType.LPStr)] StringBuilder file1, [MarshalAs(UnmanagedType.LPStr)] StringBuilder file2, [MarshalAs(UnmanagedType.LPStr)] StringBuilder file3);

        /// <summary>
        /// Called after swmm_open, with the flag passed as a plain int.
        /// </summary>
        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_start(int saveResults);

        /// <summary>
        /// The time is passed by reference, so the engine reads the value it is given and may write
        /// back into the same double. The managed caller supplies the elapsed time in days since
        /// the start instant.
        /// </summary>
        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_step(ref double dateTime);

        /// <summary>
        /// Called before swmm_close when a stepped run finishes.
        /// </summary>
        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_end();

        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_report();

        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_close();

        /// <summary>
        /// Returns three mass-balance errors through ref float, which marshals as a pointer to a
        /// 4-byte single. The native side must write single-precision values here, unlike the
        /// doubles used by the other getters.
        /// </summary>
        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_getMassBalErr(ref float runoffErr, ref float flowErr, ref float qualErr);

        /// <summary>
        /// EntryPoint maps the lower-case C# name onto the exported swmm_getVersion, which
        /// ExactSpelling requires to match exactly.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "swmm_getVersion", SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_getversion();
        #endregion

        #region Inspection API
        /// <summary>
        /// Fills the caller's StringBuilder with the model title. The marshaler copies back only up
        /// to the first null, so the buffer's capacity must cover the longest title the engine
        /// writes.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "swmm_getModelTitle", SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_model_title([MarshalAs(UnmanagedType.LPStr)] StringBuilder title);

        /// <summary>
        /// Writes the start and end date and time as four separate strings. The managed code joins
        /// a date and its time with a space and parses the result with the invariant culture. The
        /// initial text of each buffer sets how much room the engine gets.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "swmm_getTimeLimits", SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_time_limits([MarshalAs(UnmanagedType.LPStr)] StringBuilder startDate, [MarshalAs(UnmanagedType.LPStr)] StringBuilder startTime,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder endDate, [MarshalAs(UnmanagedType.LPStr)] StringBuilder endTime);

        /// <summary>
        /// The C# name differs from the export, swmm_getRouteTimestep, so EntryPoint names the
        /// symbol explicitly.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "swmm_getRouteTimestep", SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_getTimeStep(ref double timeStep);

        /// <summary>
        /// The count arrives through the ref parameter; the int return value is only the status.
        /// </summary>
        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_getNumberOfNodes(ref int numberOfNodes);

        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_getNumberOfOutfalls(ref int numberOfOutfalls);

        /// <summary>
        /// Here i selects the node by integer index, as it does in every node getter, setter and
        /// coordinate call below.
        /// </summary>
        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_getNodeType(int i, ref int nodeType);

        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_getNodeHasLateralInflow(int i, ref int nodeHasLateralInflow);

        /// <summary>
        /// The name is copied into the caller's buffer, so the buffer's capacity bounds the longest
        /// name that can be returned.
        /// </summary>
        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_getNodeName(int i, [MarshalAs(UnmanagedType.LPStr)] StringBuilder nodeName);

        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_getNodeXSectionType(int i, ref int xsectionType);

        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_getOutflowByNode(int i, ref double outflow);

        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_getInflowByNode(int i, ref double inflow);

        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_getLevelByNode(int i, ref double waterLevel);
        #endregion

        #region Manipulation API
        /// <summary>
        /// Each setter sends one double for node i and reports only a status, with nothing written
        /// back.
        /// </summary>
        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_setPondedWaterColumn(int i, double waterDepth);

        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_setStormWaterPotentialInflow(int i, double inletInflow);

        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_setLateralInflow(int i, double flow);

        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_setOpenXSectionInflow(int i, double flow);

        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_setDownstreamWaterLevel(int i, double level);
        #endregion


        #region Spatial API
        /// <summary>
        /// Coordinates come back one axis per call, so locating a node takes both swmm_getNodeX and
        /// swmm_getNodeY with the same index.
        /// </summary>
        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_getNodeX(int i, ref double xCoordinate);

        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_getNodeY(int i, ref double yCoordinate);
        #endregion






        #region Other
        /// <summary>
        /// The managed wrapper treats this value as milliseconds after the start instant.
        /// </summary>
        [DllImport(dllPath, SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int swmm_getCurrentRoutingTime(ref double routingTime);
        #endregion Other
    }
}
