/*
 * Holds a one-hour SWMM network: two junctions and an outfall joined by two circular conduits,
 * each node with coordinates. Run drives the engine step by step on such an input, and NewFolder
 * gives each run a folder of its own. Its TITLE section carries the gully pattern and time-series
 * file keys, which the template-mode settings file in UrbanFloodRunTests also sets.
 */
using System;
using System.IO;
using CalviNor.OpenMI.Wrapper.Swmm;

namespace CalviNor.OpenMI.Tests
{
    /// <summary>
    /// Small SWMM 5.0 inputs written into a temporary folder.
    /// </summary>
    internal static class SwmmInput
    {
        /// <summary>
        /// The report period is one hour at a five-minute report step, which makes 12 report steps.
        /// </summary>
        public const string Network = @"[TITLE]
JUNCTIONS_GUTTER_REGEX : ^J
TIME_SERIE_LOCATION : ts.dat

[OPTIONS]
FLOW_UNITS           CMS
START_DATE           01/01/2020
START_TIME           00:00:00
REPORT_START_DATE    01/01/2020
REPORT_START_TIME    00:00:00
END_DATE             01/01/2020
END_TIME             01:00:00
ROUTING_STEP         30
REPORT_STEP          00:05:00

[JUNCTIONS]
;;Name  Invert  MaxDepth  InitDepth  SurDepth  Aponded
J1      10      2         0          0         0
J2      9       2         0          0         0

[OUTFALLS]
O1      8       FREE      NO

[CONDUITS]
;;Name  From  To  Length  Roughness  InOffset  OutOffset  InitFlow  MaxFlow
C1      J1    J2  100     0.013      0         0          0         0
C2      J2    O1  100     0.013      0         0          0         0

[XSECTIONS]
C1      CIRCULAR  0.5  0  0  0  1
C2      CIRCULAR  0.5  0  0  0  1

[REPORT]
NODES ALL
LINKS ALL

[COORDINATES]
J1      5      5
J2      15     5
O1      25     5
";

        /// <summary>
        /// Runs the engine on the input with a constant inflow offered at the first node; returns
        /// the binary output file.
        /// </summary>
        public static string Run(string dir, string inp, double inflow)
        {
            // The output and report files take the input's name with .swm and .rpt, in the input's
            // folder.
            string output = Path.ChangeExtension(inp, ".swm");
            SWMMEngineDotNetAccess engine = new SWMMEngineDotNetAccess();
            engine.Initialize(dir, inp, Path.ChangeExtension(inp, ".rpt"), output);
            // The inflow is set once before stepping, on node index 0.
            engine.SetStormWaterPotentialInflow(0, inflow);
            while (engine.GetCurrentTime() < engine.GetStopInstant()) engine.PerformTimeStep();
            // The engine steps until its clock reaches the stop instant, and Finish runs before
            // the path is returned, so the caller gets a completed output.
            engine.Finish();
            return output;
        }

        public static string NewFolder()
        {
            // A GUID without dashes keeps separate runs from sharing a folder.
            string dir = Path.Combine(Path.GetTempPath(), "openmi-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
