/*
 * Drives the native SWMM engine from managed code and turns its status codes into exceptions.
 * Initialize loads the library, opens the input, report and output files from a given working
 * directory, and starts the run. PerformTimeStep then advances the run one step at a time, and
 * Finish ends and closes it before unloading the library so that a later Initialize starts from a
 * freshly loaded copy. Each query or setter forwards to the matching SWMMEngineDLLAccess function
 * and throws through CreateAndThrowException when the engine returns a nonzero status. Times are
 * rebuilt from the engine's start date and time strings plus its current routing time.
 */
using System;
using System.Text;
using System.Globalization;

namespace CalviNor.OpenMI.Wrapper.Swmm
{
    public class SWMMEngineDotNetAccess
    {
        /// <summary>
        /// Handle returned by LoadLibrary in Initialize and released by the FreeLibrary loop in
        /// Finish.
        /// </summary>
        IntPtr _SWMMDllHandle;
        private const string dllPath = @"SWMM.dll";

        public void Initialize(string workingDir, string inputFile, string reportFile, string outputFile)
        {
            // Loading the library explicitly adds a reference to the module and yields the handle
            // Finish needs to unload it. The P/Invoke calls below bind to this same module.
            _SWMMDllHandle = Kernel32Wrapper.LoadLibrary(dllPath);

            // Each file name is marshaled as an ANSI, null-terminated copy because the imports
            // declare StringBuilder parameters.
            StringBuilder input = new StringBuilder(inputFile);
            StringBuilder report = new StringBuilder(reportFile);
            StringBuilder output = new StringBuilder(outputFile);

            // The engine opens the given file names itself, so relative names resolve against
            // workingDir while the current directory is switched. The saved directory is restored
            // once the run has started.
            string saveDir = Environment.CurrentDirectory;
            Environment.CurrentDirectory = workingDir;

            if (SWMMEngineDLLAccess.swmm_open(input, report, output) != 0)
            {
                CreateAndThrowException();
            }

            if (SWMMEngineDLLAccess.swmm_start(1 /* === TRUE Save summary to binary Output File*/) != 0)
            {
                CreateAndThrowException();
            }

            Environment.CurrentDirectory = saveDir;
        }

        public void PerformTimeStep()
        {
            // The step receives the elapsed simulation time in days; for example, 6 hours after
            // the start instant gives 0.25. Both GetCurrentTime and GetStartInstant query the
            // engine's time limits again.
            double elapsedTime = (GetCurrentTime() - GetStartInstant()).TotalDays;
            if (SWMMEngineDLLAccess.swmm_step(ref elapsedTime) != 0)
            {
                CreateAndThrowException();
            }
        }


        /// <summary>
        /// Each FreeLibrary call drops one reference to the module, counting the one held by
        /// P/Invoke binding as well as the one from Initialize. The loop repeats until a call
        /// fails, which happens once the module is gone and the handle is no longer valid.
        /// </summary>
        public void Finish()
        {
            if (SWMMEngineDLLAccess.swmm_end() != 0)
                CreateAndThrowException();
            // swmm_close is reached only after swmm_end succeeded, because a failing swmm_end
            // throws first.
            if (SWMMEngineDLLAccess.swmm_close() != 0)
                CreateAndThrowException();

            // unloads the DLL -  necessary for restart in the same process
            while (Kernel32Wrapper.FreeLibrary(_SWMMDllHandle)) { };
        }

        /// <summary>
        /// Nothing is released here; Finish ends the engine and unloads the library.
        /// </summary>
        public void Dispose()
        {

        }

        /// <summary>
        /// Runs the complete simulation in one native call without switching the working directory,
        /// so relative file names resolve against the process's current directory.
        /// </summary>
        public void RunSimulation(string inputFile, string reportFile, string outputFile)
        {
            StringBuilder input = new StringBuilder(inputFile);
            StringBuilder report = new StringBuilder(reportFile);
            StringBuilder output = new StringBuilder(outputFile);

            if (SWMMEngineDLLAccess.swmm_run(input, report, output) != 0)
            {
                CreateAndThrowException();
            }
        }

        public string GetModelID()
        {
            // The buffer's capacity holds the longest title line (1024 characters) the engine
            // writes into it.
            StringBuilder sb = new StringBuilder(1024);
            if (SWMMEngineDLLAccess.swmm_model_title(sb) != 0)
            {
                CreateAndThrowException();
            }
            // Trim removes any padding the engine leaves around the title.
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Always throws a general Exception with a fixed message, so no caller continues past a
        /// failed engine call.
        /// </summary>
        private void CreateAndThrowException()
        {
            throw new Exception("SWMM Engine Exception");
        }

        public DateTime GetStartInstant()
        {
            // Each buffer starts as a run of spaces whose length sets the capacity the engine may
            // write into. After the call, each builder holds only the engine's text up to its null
            // terminator. The end values are requested too because the native call fills all four
            // buffers.
            StringBuilder startDate = new StringBuilder("                         ");
            StringBuilder startTime = new StringBuilder("                         ");
            StringBuilder endDate = new StringBuilder("                         ");
            StringBuilder endTime = new StringBuilder("                         ");
            if (SWMMEngineDLLAccess.swmm_time_limits(startDate, startTime, endDate, endTime) != 0)
            {
                CreateAndThrowException();
            }
            // Date and time are joined with a space and parsed with the invariant culture, so the
            // result does not depend on the machine's regional settings.
            return DateTime.Parse(startDate + " " + startTime, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Makes the same query as GetStartInstant but reads the end date and time instead.
        /// </summary>
        public DateTime GetStopInstant()
        {
            StringBuilder startDate = new StringBuilder("                         ");
            StringBuilder startTime = new StringBuilder("                         ");
            StringBuilder endDate = new StringBuilder("                         ");
            StringBuilder endTime = new StringBuilder("                         ");
            if (SWMMEngineDLLAccess.swmm_time_limits(startDate, startTime, endDate, endTime) != 0)
            {
                CreateAndThrowException();
            }
            return DateTime.Parse(endDate + " " + endTime, CultureInfo.InvariantCulture);
        }

        public double GetTimeStep()
        {
            double timeStep = 0;
            if (SWMMEngineDLLAccess.swmm_getTimeStep(ref timeStep) != 0)
            {
                CreateAndThrowException();
            }
            return timeStep;
        }

        public int GetNumberOfNodes()
        {
            int n = 0;
            if (SWMMEngineDLLAccess.swmm_getNumberOfNodes(ref n) != 0)
            {
                CreateAndThrowException();
            }
            return n;
        }

        public int GetNumberOfOutfalls()
        {
            int n = 0;
            if (SWMMEngineDLLAccess.swmm_getNumberOfOutfalls(ref n) != 0)
            {
                CreateAndThrowException();
            }
            return n;
        }

        /// <summary>
        /// The node index is passed through unchecked; any nonzero status the engine returns for it
        /// surfaces as the generic exception.
        /// </summary>
        public int GetNodeTypeByID(int i)
        {
            int nodeType = 0;
            if (SWMMEngineDLLAccess.swmm_getNodeType(i, ref nodeType) != 0)
            {
                CreateAndThrowException();
            }
            return nodeType;
        }

        /// <summary>
        /// Returns the engine's int as it is rather than converting it to bool.
        /// </summary>
        public int GetNodeHasLateralInflowByID(int i)
        {
            int hasLateralInflow = 0;
            if (SWMMEngineDLLAccess.swmm_getNodeHasLateralInflow(i, ref hasLateralInflow) != 0)
            {
                CreateAndThrowException();
            }
            return hasLateralInflow;
        }

        public string GetNodeNameByID(int i)
        {
            // The space-filled initial text sets the capacity offered to the engine for the name.
            // Unlike GetModelID, the result is returned untrimmed.
            StringBuilder nodeName = new StringBuilder("                         ");
            if (SWMMEngineDLLAccess.swmm_getNodeName(i, nodeName) != 0)
            {
                CreateAndThrowException();
            }
            return nodeName.ToString();
        }

        public double GetNodeXCoordinate(int i)
        {
            double xCoordinate = 0;
            if (SWMMEngineDLLAccess.swmm_getNodeX(i, ref xCoordinate) != 0)
            {
                CreateAndThrowException();
            }
            return xCoordinate;
        }

        public double GetNodeYCoordinate(int i)
        {
            double yCoordinate = 0;
            if (SWMMEngineDLLAccess.swmm_getNodeY(i, ref yCoordinate) != 0)
            {
                CreateAndThrowException();
            }
            return yCoordinate;
        }

        public int GetNodeXSectionType(int i)
        {
            int xsectionType = 0;
            if (SWMMEngineDLLAccess.swmm_getNodeXSectionType(i, ref xsectionType) != 0)
            {
                CreateAndThrowException();
            }
            return xsectionType;
        }

        public DateTime GetCurrentTime()
        {
            // The routing time is read first, then the start instant is fetched again and the
            // routing time is added as milliseconds; for example, 90000 gives a time 90 seconds
            // after the start.
            double routingTime = 0;

            if (SWMMEngineDLLAccess.swmm_getCurrentRoutingTime(ref routingTime) != 0)
            {
                CreateAndThrowException();
            }

            DateTime startInstant = GetStartInstant();
            return startInstant.AddMilliseconds(routingTime);
        }

        public double GetPondedInflowByID(int i)
        {
            double inflow = 0F;
            if (SWMMEngineDLLAccess.swmm_getInflowByNode(i, ref inflow) != 0)
            {
                CreateAndThrowException();
            }
            return inflow;
        }

        public double GetOutflowByID(int i)
        {
            double outflow = 0F;
            if (SWMMEngineDLLAccess.swmm_getOutflowByNode(i, ref outflow) != 0)
            {
                CreateAndThrowException();
            }
            return outflow;
        }

        public double GetLevelByID(int i)
        {
            double waterLevel = 0F;
            if (SWMMEngineDLLAccess.swmm_getLevelByNode(i, ref waterLevel) != 0)
            {
                CreateAndThrowException();
            }
            return waterLevel;
        }

        /// <summary>
        /// Forwards the depth for node i and throws on a nonzero status; nothing is read back from
        /// the engine.
        /// </summary>
        public void SetPondedWaterDepth(int i, double waterDepth)
        {
            if (SWMMEngineDLLAccess.swmm_setPondedWaterColumn(i, waterDepth) != 0)
            {
                CreateAndThrowException();
            }
        }

        public void SetStormWaterPotentialInflow(int i, double flow)
        {
            if (SWMMEngineDLLAccess.swmm_setStormWaterPotentialInflow(i, flow) != 0)
            {
                CreateAndThrowException();
            }
        }

        public void SetLateralInflow(int i, double flow)
        {
            if (SWMMEngineDLLAccess.swmm_setLateralInflow(i, flow) != 0)
            {
                CreateAndThrowException();
            }
        }

        public void SetXSectionInflow(int i, double flow)
        {
            if (SWMMEngineDLLAccess.swmm_setOpenXSectionInflow(i, flow) != 0)
            {
                CreateAndThrowException();
            }
        }

        public void SetDownstreamWaterLevel(int i, double level)
        {
            if (SWMMEngineDLLAccess.swmm_setDownstreamWaterLevel(i, level) != 0)
            {
                CreateAndThrowException();
            }
        }
    }
}
