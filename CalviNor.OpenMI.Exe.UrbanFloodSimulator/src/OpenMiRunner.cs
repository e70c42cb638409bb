/*
 * Couples a MOHID Land model with a SWMM stormwater model through OpenMI links and runs them
 * together over one time window. RunUrbanFloodSimulator reads input file names from nomfich.dat in
 * the working directory, start and end times from the file named under IN_MODEL, and options from
 * the SWMM settings file. It then picks the SWMM input file and writes the dates into it. Next it
 * initializes both components, checks that their time horizons agree, links them, prepares them
 * and drives the run through a Trigger that pulls from MOHID. Finally it converts the SWMM output
 * into an HDF5 file.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using CalviNor.Models.Swmm.Utils;
using CalviNor.OpenMI.Runner;
using CalviNor.OpenMI.Wrapper.Swmm;
using CalviNor.Utils;
using MOHID.OpenMI.MohidLand.Wrapper;
using Oatc.OpenMI.Sdk.Backbone;
using OpenMI.Standard;

namespace CalviNor.OpenMI.Exe.UrbanFloodSimulator
{
    public static class OpenMiRunner
    {
        public static void RunUrbanFloodSimulator(string workingDir)
        {
            // Sets the culture so numbers and dates parsed or formatted on this thread follow
            // en-US conventions, such as '.' as decimal separator, whatever the machine's regional
            // settings.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-us");

            // Later IsNullOrEmpty checks on some of these treat an empty value as the option not
            // being set.
            string swmmDatFile = "";
            string swmmOutFile = "";
            string mohidSrtFile = "";
            string drainageNetworkFile = "";
            string runOffInputFile = "";
            string timeDataFile = "";
            string inModelConfig = "";
            string junctionFilter = "";
            string timeSeriesLocation = "";

            EnterData nomfich = new EnterData(Path.Combine(workingDir, "nomfich.dat"), FileAccess.Read, true);
            nomfich.GetData("STORMWATER_DAT", ref swmmDatFile);
            nomfich.GetData("STORMWATER_HDF", ref swmmOutFile);
            nomfich.GetData("ROOT_SRT", ref mohidSrtFile);
            nomfich.GetData("DRAINAGE_NETWORK", ref drainageNetworkFile);
            nomfich.GetData("RUNOFF_DATA", ref runOffInputFile);
            nomfich.GetData("IN_MODEL", ref timeDataFile);

            EnterData timeData = new EnterData(timeDataFile, FileAccess.Read, true);
            System.DateTime startTime = System.DateTime.MinValue;
            System.DateTime endTime = System.DateTime.MinValue;
            timeData.GetData("START", ref startTime);
            timeData.GetData("END", ref endTime);

            // When true, the settings file itself is the SWMM input. When false, a separate
            // configuration file is copied and used instead.
            bool createSD = true;

            EnterData settings = new EnterData(swmmDatFile, FileAccess.Read, true);
            // GetData returns whether the key was found, so only the presence of
            // MODEL_CONFIGURATION switches to the copied configuration.
            if (settings.GetData("MODEL_CONFIGURATION", ref inModelConfig))
                createSD = false;
            settings.GetData("JUNCTIONS_GUTTER_REGEX", ref junctionFilter);
            settings.GetData("TIME_SERIE_LOCATION", ref timeSeriesLocation);
            string dataFileName;

            if (!createSD)
            {

                // Derives the input name from the runoff file name, for example "RunOff_1.dat"
                // becomes "StormWaterModel_1.dat".
                dataFileName = runOffInputFile.Replace("RunOff_", "StormWaterModel_");

                if (!Path.IsPathRooted(inModelConfig))
                {
                    inModelConfig = Path.Combine(workingDir, inModelConfig);
                }

                if (!Path.IsPathRooted(dataFileName))
                {
                    dataFileName = Path.Combine(workingDir, dataFileName);
                }

                // The copy overwrites any earlier one. SetDates then edits the copy, leaving the
                // configuration file itself unchanged.
                File.Copy(inModelConfig, dataFileName, true);

            }

            else
            {
                // With no configuration given, SetDates below edits the settings file in place.
                dataFileName = swmmDatFile;
                if (!Path.IsPathRooted(dataFileName))
                {
                    dataFileName = Path.Combine(workingDir, dataFileName);
                }
            }
            // Writes START and END into the SWMM input so that SWMM's time horizon can match
            // MOHID's in the check after initialization.
            SwmmDataFileEditor.SetDates(dataFileName, startTime, endTime);

            // An empty location stays empty and is passed to the converter as it is.
            if (!string.IsNullOrEmpty((timeSeriesLocation)) && !Path.IsPathRooted(timeSeriesLocation))
            {
                timeSeriesLocation = Path.Combine(workingDir, timeSeriesLocation);
            }

            bool stormwaterModelLink = false;

            if (!string.IsNullOrEmpty(drainageNetworkFile))
            {
                EnterData drainageNetworkData = new EnterData(drainageNetworkFile, FileAccess.Read, true);
                // Resets to false when the key is absent, so only an explicit value turns the
                // outlet links on.
                if (!drainageNetworkData.GetData("STORM_WATER_MODEL_LINK", ref stormwaterModelLink)) stormwaterModelLink = false;
            }

            bool mohidSwmmRiverLink = false;

            string riversMappingFile = string.Empty;

            if (!string.IsNullOrEmpty(runOffInputFile))
            {
                EnterData runOffData = new EnterData(runOffInputFile, FileAccess.Read, true);
                // The presence of this key alone enables the river links.
                if (runOffData.GetData("1D_INTERACTION_MAPPING_FILE", ref riversMappingFile))
                {
                    mohidSwmmRiverLink = true;
                }
            }

            // Both options together are rejected before any component is created.
            if (stormwaterModelLink && mohidSwmmRiverLink)
            {
                System.Console.WriteLine("Inconsistent Linkage. Use Drainage Network or SWMM for rivers, not both");
                throw new System.NotSupportedException("Use Drainage Network or SWMM for rivers, not both");
            }

            // Turns a name such as "out.hdf" into "out.hdf5", so the Replace calls below give
            // "out.rpt" and "out.swm". A name without ".hdf5" after this step is left unchanged by
            // both Replace calls.
            swmmOutFile += "5";

            string reportFileName = swmmOutFile.Replace(".hdf5", ".rpt");
            // swmOutFile is SWMM's own output; swmmOutFile stays the HDF5 target of the final
            // conversion.
            string swmOutFile = swmmOutFile.Replace(".hdf5", ".swm");

            try
            {
                System.Console.WriteLine("Initializing MOHID");
                ILinkableComponent mohid = new MohidLandLinkableComponent();
                // MOHID reads the same nomfich.dat that supplied the file names above.
                mohid.Initialize(new IArgument[]{
                    new Argument("FilePath", Path.Combine(workingDir,"nomfich.dat"), true, "Description")
                });

                System.Console.WriteLine("Initializing SWMM");
                ILinkableComponent swmm = new SWMMLinkableComponent();
                swmm.Initialize(new IArgument[]{
                    new Argument("WorkingDir", workingDir, true, "Description"),
                    new Argument("InputFile", dataFileName, true, "Description"),
                    new Argument("ReportFile", Path.Combine(workingDir, reportFileName), false, "Description"),
                    new Argument("OutputFile", Path.Combine(workingDir, swmOutFile), false, "Description"),
                    new Argument("JunctionsFilterRegEx", junctionFilter, false, "Description")
                });

                // ModifiedJulianDay counts days, so the 0.00001 tolerance is about 0.86 seconds.
                if (System.Math.Abs(swmm.TimeHorizon.Start.ModifiedJulianDay - mohid.TimeHorizon.Start.ModifiedJulianDay) > 0.00001 ||
                System.Math.Abs(swmm.TimeHorizon.End.ModifiedJulianDay - mohid.TimeHorizon.End.ModifiedJulianDay) > 0.00001)
                {
                    System.Console.WriteLine("Inconsistent dates");
                    throw new System.NotSupportedException("Different time horizons");
                }

                // The Trigger is the consumer at the end of the chain; its pull through
                // triggerLink is what starts the computation.
                Trigger wrapperTrigger = new Trigger();

                System.Console.WriteLine("Building Links");

                // Each link names the source component, quantity and element set, then the target
                // ones. The river links are created here but take effect only if added below.
                ILink flowLink = LinkFactory.CreateLink(mohid, "WaterColumn", "Model Grid", swmm, "WaterColumn", "Junctions", new string[] { "ElementMapper600" });
                ILink runOffLink = LinkFactory.CreateLink(mohid, "Inlet Flow", "Model Grid", swmm, "Inletflow", "Junctions", new string[] { "ElementMapper600" });
                ILink sewerInflowLink = LinkFactory.CreateLink(swmm, "Sewer Inflow", "Junctions", mohid, "Discharges", "Model Grid", new string[] { "ElementMapper301" });
                ILink riverLevelLink = LinkFactory.CreateLink(swmm, "XSection Level", "SurfaceJunctions", mohid, "XSection Level", "Model Grid River", new string[] { "ElementMapper100" });
                ILink riverOutflowLink = LinkFactory.CreateLink(mohid, "XSection Outflow", "Model Grid River", swmm, "XSection Inflow", "SurfaceJunctions", new string[] { "ElementMapper100" });

                // These are assigned only when stormwaterModelLink is set.
                ILink outletFlowLink;
                ILink outletLevelLink;

                ILink triggerLink = LinkFactory.CreateLink(mohid, "WaterColumn", "Model Grid", wrapperTrigger, "Flow", "DummyElementSet", new string[] { } );

                try
                {
                    System.Console.WriteLine("Adding Links");

                    // Each link is registered with both its source and its target component.
                    mohid.AddLink(flowLink);
                    swmm.AddLink(flowLink);

                    mohid.AddLink(runOffLink);
                    swmm.AddLink(runOffLink);

                    mohid.AddLink(sewerInflowLink);
                    swmm.AddLink(sewerInflowLink);

                    mohid.AddLink(triggerLink);
                    wrapperTrigger.AddLink(triggerLink);

                    if (mohidSwmmRiverLink)
                    {
                        mohid.AddLink(riverLevelLink);
                        swmm.AddLink(riverLevelLink);
                        mohid.AddLink(riverOutflowLink);
                        swmm.AddLink(riverOutflowLink);
                    }

                    if (stormwaterModelLink)
                    {
                        outletFlowLink = LinkFactory.CreateLink(swmm, "Outflow", "Outlets", mohid, "Storm Water In Flow", "Storm Water Outlets", new string[] { "ElementMapper100" });
                        mohid.AddLink(outletFlowLink);
                        swmm.AddLink(outletFlowLink);

                        outletLevelLink = LinkFactory.CreateLink(mohid, "NodeLevel", "Storm Water Outlets", swmm, "OutletLevel", "Outlets", new string[] { "ElementMapper100" });
                        mohid.AddLink(outletLevelLink);
                        swmm.AddLink(outletLevelLink);
                    }

                    System.Console.WriteLine("Preparing MOHID");
                    // Prepare runs only after every link is added, so each component sees its full
                    // set of links.
                    mohid.Prepare();

                    System.Console.WriteLine("Preparing SWMM");
                    swmm.Prepare();

                    wrapperTrigger.Prepare();
                }
                catch (System.Exception ex)
                {
                    // Rethrown after printing; the outer catch prints it a second time.
                    System.Console.WriteLine(ex.ToString());
                    throw;
                }

                System.Console.WriteLine("Start Running");
                // Runs up to MOHID's end time. Under OpenMI's pull model, the Trigger's requests
                // drive MOHID, whose requests through the links in turn advance SWMM.
                wrapperTrigger.Run(new TimeStamp(mohid.TimeHorizon.End.ModifiedJulianDay));

                System.Console.WriteLine("Finishing MOHID");
                // Both components are finished before either is disposed.
                mohid.Finish();
                System.Console.WriteLine("Finishing SWMM");
                swmm.Finish();

                mohid.Dispose();
                swmm.Dispose();

                // Reached only after a run without exceptions. Unlike the .swm path, swmmOutFile
                // is passed without being combined with workingDir.
                SwmmToHDFConverter.ConvertSwmmToDrainageNetwork(dataFileName, Path.Combine(workingDir, swmOutFile), swmmOutFile, mohidSrtFile, timeSeriesLocation);

            } catch (System.Exception ex)
            {
                // Errors are logged to the console and rethrown to the caller.
                System.Console.WriteLine(ex.ToString());
                throw;
            }
        }
    }
}
