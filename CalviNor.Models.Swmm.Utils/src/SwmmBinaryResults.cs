/*
 * Turns the binary results into TimeSeries objects and lets callers query them by element name or
 * index. The constructor opens the output file through SWMBinaryReader, reads its header, and
 * parses the input file to map element names to their positions in the binary file. A variable
 * name is resolved to an index first through the fixed enums, then by its position in the input
 * file's pollutant list. Every series starts at ReportStartDate and advances one ReportStep for
 * each of NPeriods values. The file stays open until CloseSWMResults is called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CalviNor.Shared.Domain;
using CalviNor.Shared.Business;


namespace CalviNor.Models.Swmm.Utils
{
    /// <summary>
    /// Reads Swmm binary output 
    /// Caution: call CloseSWMResults method after reading the file to free file resources
    /// </summary>
    public class SwmmBinaryResults
    {
        /// <summary>
        /// Opened in the constructor and used by every query until CloseSWMResults.
        /// </summary>
        private SWMBinaryReader reader;
        private string OutputFile { get; set; }
        private string InputFile { get; set; }
        private string PoluttantName { get; set; }
        /// <summary>
        /// For each element type, maps an element name from the input file to its index in the
        /// binary output.
        /// </summary>
        private Dictionary<StructureTypes, Dictionary<String, int>> structureMap;
        /// <summary>
        /// Set from the input file's pollutant list in buildStructureMapping.
        /// </summary>
        public IList<String> PollutantsNames { get; set; }

        public string RunStatus { get; private set; }

        private CultureInfo swimCulture = new CultureInfo("en-US");

        /// <summary>
        /// list of enums containing the variable the needs to me used, for each element type
        /// varibles can sed used to query directly the .OUT
        /// </summary>
        public enum SubcatchmentVariables
        {
            /// <summary>
            /// Enum values are offsets within one element's variable block and are passed straight
            /// to the reader as the variable index.
            /// </summary>
            Precipitation = 0,
            Losses = 2,
            Runoff = 3
        };

        /// <summary>
        /// Depth is 1 and Velocity is 2 here, so the member order does not follow the numeric
        /// order.
        /// </summary>
        public enum LinkVariables
        {
            Flow = 0,
            Velocity = 2,
            Depth = 1,
            Percent = 4

        }
        public enum NodeVariables
        {
            Inflow = 4,
            Flooding = 5,
            Depth = 0,
            Head = 1,
            LateralInflow = 3
        }

        /// <summary>
        /// Used as the outer key of structureMap and to choose which reader getter to call.
        /// </summary>
        public enum StructureTypes
        {
            Subcatchment = 0,
            Link = 1,
            Node = 2
        }

        /// <summary>
        /// The order matters: CheckRunStatus opens the file and sets the trailer offsets that
        /// GetBasicOutput needs, and the name map is built last.
        /// </summary>
        public SwmmBinaryResults(String outputFile, String inputFile)
        {
            reader = new SWMBinaryReader();
            OutputFile = outputFile;
            InputFile = inputFile;
            RunStatus = reader.CheckRunStatus(OutputFile);
            reader.GetBasicOutput();
            buildStructureMapping();
        }

        /// <summary>
        /// OutputFile reader uses id to index structure, this build a index to id map, needed because input read does not retain
        /// id-index order
        /// </summary>
        private void buildStructureMapping()
        {
            // All three inner maps are created before filling, so a lookup by type always finds a
            // dictionary even when the input file has no elements of that type.
            structureMap = new Dictionary<StructureTypes, Dictionary<String, int>>();
            structureMap.Add(StructureTypes.Link, new Dictionary<string, int>());
            structureMap.Add(StructureTypes.Node, new Dictionary<string, int>());
            structureMap.Add(StructureTypes.Subcatchment, new Dictionary<string, int>());

            //to correctly map all the structures in the inp file to the basic
            SwmmDataFileReader sRef = new SwmmDataFileReader(InputFile);

            // An element's position in the input list becomes its binary index; Dictionary.Add
            // throws if a name repeats within one type.
            for (int i = 0; i < sRef.Catchments.Count; i++)
            {
                structureMap[StructureTypes.Subcatchment].Add(sRef.Catchments[i].Name, i);
            }
            for (int i = 0; i < sRef.Nodes.Count; i++)
            {
                structureMap[StructureTypes.Node].Add(sRef.Nodes[i].Name, i);
            }
            for (int i = 0; i < sRef.Pipes.Count; i++)
            {
                structureMap[StructureTypes.Link].Add(sRef.Pipes[i].Name, i);
            }
            // Links are numbered pipes first, then pumps, then weirs, in one sequence. Example: 4
            // pipes and 2 pumps give the pumps indices 4 and 5, and the first weir gets 6.
            int offset = structureMap[StructureTypes.Link].Count;
            for (int i = 0; i < sRef.Pumps.Count; i++)
            {
                structureMap[StructureTypes.Link].Add(sRef.Pumps[i].Name, offset + i);
            }
            offset = structureMap[StructureTypes.Link].Count;
            for (int i = 0; i < sRef.Weirs.Count; i++)
            {
                structureMap[StructureTypes.Link].Add(sRef.Weirs[i].Name, offset + i);
            }

            PollutantsNames = sRef.Pollutants;

        }

        /// <summary>
        /// Releases the output file handle; queries made after this call cannot read the stream.
        /// </summary>
        public void CloseSWMResults()
        {
            reader.CloseOutputFile();
        }

        public DateTime GetReportStartDate()
        {
            return reader.ReportStartDate;
        }

        public DateTime GetReportEndDate()
        {
            return reader.ReportEndDate;
        }
        public TimeSpan GetReportStep()
        {
            return reader.ReportStep;
        }
        /// <summary>
        /// Returns a Timeserie class according to the GUI type of element. and id.
        /// Used when it is not necessary to read al the variables for a element.
        /// </summary>
        /// <param name="elementIndex">Element Id</param>
        /// <param name="category">Subcatchment/Link/Node</param>
        /// <param name="variable">varible for example precipitation/flow/inflow</param>
        /// <returns>Returns a Timeserie class for the specific element type, null if error</returns>
        public TimeSeries GetSpecificTimeSerie(int elementIndex, StructureTypes category, string variable)
        {
            // Any exception during the read or the parameter lookup makes this method return null
            // instead of throwing.
            TimeSeries ts = new TimeSeries();
            try
            {
                ts = specificTimeSerie(elementIndex, variable, category);

                // The series' Parameter is looked up by the same variable string that was used to
                // pick the binary index.
                ts.Parameter = ParameterManager.Instance.GetByName(variable);
            }
            catch (Exception e)
            {
                return null;
            }
            return ts;
        }

        public TimeSeries GetSpecificTimeSerie(string elementName, string variable)
        {
            // The first type whose map holds the name wins, so a name used for two element types
            // resolves to only one of them.
            foreach (var keyval in structureMap)
            {

                if (keyval.Value.Keys.Contains(elementName))
                    return GetSpecificTimeSerie(keyval.Value[elementName], keyval.Key,variable);
                
            }
            // Unlike the index overload, an unknown name throws here instead of returning null.
            throw new Exception("Error mapping swmm output cannot find element: " + elementName);
        }

        /// <summary>
        /// Returns a Timeserie class according to the GUI type of element.
        /// And id. Used when it is necessary to read al the variables for a element.
        /// </summary>
        /// <param name="category">Subcatchment/Link/Node</param>
        /// <param name="elementIndex">Element Id</param>
        /// <returns></returns>
        public List<TimeSeries> GetAllTimeSeries(int elementIndex, StructureTypes category)
        {
            List<TimeSeries> listOftimeSeries = new List<TimeSeries>();

            // A category outside the three enum values leaves the list empty.
            switch (category)
            {
                case StructureTypes.Subcatchment:
                    listOftimeSeries = subcatchmentResults(elementIndex);
                    break;

                case StructureTypes.Link:
                    listOftimeSeries = linkResults(elementIndex);
                    break;

                case StructureTypes.Node:
                    listOftimeSeries = nodeResults(elementIndex);
                    break;
            }
            return listOftimeSeries;
        }


        /// <summary>
        /// To improve performance
        /// </summary>
        /// <param name="elementIndex"></param>
        /// <param name="variable"></param>
        /// <param name="category"></param>
        /// <param name="timeIndex"></param>
        /// <returns></returns>
        public float GetTimeSerieValue(int elementIndex, string variable, StructureTypes category, int timeIndex)
        {

            // Resolution is the same as in specificTimeSerie. An unknown name that is also not a
            // pollutant throws from determineVariablePollutantType.
            int varindex = -1;
            varindex = determineVariableType(category, variable);
            if (varindex == -1)
                varindex = determineVariablePollutantType(category, variable);


            switch (category)
            {
                case StructureTypes.Subcatchment:
                    return reader.GetSubcatchOutVal(varindex, timeIndex, elementIndex);

                case StructureTypes.Link:
                    return reader.GetLinkOutVal(varindex, timeIndex, elementIndex);

                case StructureTypes.Node:
                    return reader.GetNodeOutVal(varindex, timeIndex, elementIndex);

                default:
                    // A category outside the three enum values yields 0 without reading the file.
                    return 0;
            }
        }

        #region Private methods
        /// <summary>
        /// Reads all the subcathment outputs, need to be changed each time the swmm binary changes. not good.
        /// </summary>
        /// <param name="elementIndex"></param>
        /// <returns></returns>
        private List<TimeSeries> subcatchmentResults(int elementIndex)
        {
            // Series order: precipitation, losses, runoff, then one series per pollutant in
            // input-file order.
            List<TimeSeries> outResults = new List<TimeSeries>();
            TimeSeries precp = new TimeSeries { Parameter = ParameterManager.Instance.GetByName("Precipitation") };
            TimeSeries losses = new TimeSeries { Parameter = ParameterManager.Instance.GetByName("Losses") };
            TimeSeries runoff = new TimeSeries { Parameter = ParameterManager.Instance.GetByName("Runoff") };
            // Every series built here uses the same instants: the start date plus ts steps.
            var dtFilling = reader.ReportStartDate;

            for (int ts = 0; ts < reader.NPeriods; ts++)
            {
                TimeSeriesValue valprecp = new TimeSeriesValue();
                TimeSeriesValue vallosses = new TimeSeriesValue();
                TimeSeriesValue valrunoff = new TimeSeriesValue();

                valprecp.Instant = dtFilling;
                valprecp.Value = reader.GetSubcatchOutVal((int)SubcatchmentVariables.Precipitation, ts, elementIndex);
                vallosses.Instant = dtFilling;
                vallosses.Value = reader.GetSubcatchOutVal((int)SubcatchmentVariables.Losses, ts, elementIndex);
                valrunoff.Instant = dtFilling;
                valrunoff.Value = reader.GetSubcatchOutVal((int)SubcatchmentVariables.Runoff, ts, elementIndex);

                precp.AddSeriesValue(valprecp);
                losses.AddSeriesValue(vallosses);
                runoff.AddSeriesValue(valrunoff);
                dtFilling = dtFilling + reader.ReportStep;
            }
            outResults.Add(precp);
            outResults.Add(losses);
            outResults.Add(runoff);

            if (reader.NPolluts > 0)
            {
                // Pollutant p of a subcatchment is read at variable index 6 + p, matching
                // determineVariablePollutantType.
                int subpolluts = 6;
                for (int p = 0; p < reader.NPolluts; p++)
                {
                    dtFilling = reader.ReportStartDate;
                    // Parses the input file again and stores the name in the shared PoluttantName
                    // field, which the next line reads.
                    determinePollutantName(p);
                    TimeSeries pollutant = new TimeSeries { Parameter = ParameterManager.Instance.GetByName(PoluttantName) };

                    for (int ts = 0; ts < reader.NPeriods; ts++)
                    {
                        TimeSeriesValue valpollut = new TimeSeriesValue();
                        valpollut.Instant = dtFilling;
                        valpollut.Value = reader.GetSubcatchOutVal(subpolluts, ts, elementIndex);
                        pollutant.AddSeriesValue(valpollut);
                        dtFilling = dtFilling + reader.ReportStep;
                    }
                    outResults.Add(pollutant);
                    subpolluts++;
                }
            }

            return outResults;
        }

        /// <summary>
        /// Reads all the link outputs, need to be changed each time the swmm binary changes. not good.
        /// </summary>
        /// <param name="elementIndex"></param>
        /// <returns></returns>
        private List<TimeSeries> linkResults(int elementIndex)
        {
            List<TimeSeries> outResults = new List<TimeSeries>();
            // Series order: flow, velocity, depth, percent, absolute flow, absolute velocity, then
            // the pollutants.
            TimeSeries flow = new TimeSeries {Parameter = ParameterManager.Instance.GetByName("flow")};
            TimeSeries velocity = new TimeSeries { Parameter = ParameterManager.Instance.GetByName("velocity") };
            TimeSeries depth = new TimeSeries { Parameter = ParameterManager.Instance.GetByName("depth") };
            TimeSeries percentColumn = new TimeSeries { Parameter = ParameterManager.Instance.GetByName("percent") };
            TimeSeries positiveFlow = new TimeSeries { Parameter = ParameterManager.Instance.GetByName("flow modulus") };
            TimeSeries positiveVel = new TimeSeries { Parameter = ParameterManager.Instance.GetByName("velocity modulus") };
            DateTime dtFilling = reader.ReportStartDate;
            for (int ts = 0; ts < reader.NPeriods; ts++)
            {
                TimeSeriesValue valFlow = new TimeSeriesValue();
                TimeSeriesValue valVelocity = new TimeSeriesValue();
                TimeSeriesValue valdepth = new TimeSeriesValue();
                TimeSeriesValue valpercentColumn = new TimeSeriesValue();

                TimeSeriesValue valpositiveFlow = new TimeSeriesValue();
                TimeSeriesValue valpositiveVel = new TimeSeriesValue();

                valFlow.Instant = dtFilling;
                valFlow.Value = reader.GetLinkOutVal((int)LinkVariables.Flow, ts, elementIndex);
                valVelocity.Instant = dtFilling;
                valVelocity.Value = reader.GetLinkOutVal((int)LinkVariables.Velocity, ts, elementIndex);
                valdepth.Instant = dtFilling;
                valdepth.Value = reader.GetLinkOutVal((int)LinkVariables.Depth, ts, elementIndex);
                valpercentColumn.Instant = dtFilling;
                valpercentColumn.Value = reader.GetLinkOutVal((int)LinkVariables.Percent, ts, elementIndex);

                valpositiveFlow.Instant = dtFilling;
                // The modulus series hold magnitudes only: a flow of -0.3 is stored as 0.3.
                valpositiveFlow.Value = Math.Abs(valFlow.Value);
                valpositiveVel.Instant = dtFilling;
                valpositiveVel.Value = Math.Abs(valVelocity.Value);

                flow.AddSeriesValue(valFlow);
                velocity.AddSeriesValue(valVelocity);
                depth.AddSeriesValue(valdepth);
                percentColumn.AddSeriesValue(valpercentColumn);

                positiveFlow.AddSeriesValue(valpositiveFlow);
                positiveVel.AddSeriesValue(valpositiveVel);

                dtFilling = dtFilling + reader.ReportStep;
            }
            outResults.Add(flow);
            outResults.Add(velocity);
            outResults.Add(depth);
            outResults.Add(percentColumn);
            outResults.Add(positiveFlow);
            outResults.Add(positiveVel);

            if (reader.NPolluts > 0)
            {
                // Link pollutants start at variable index 5, one below the node and subcatchment
                // start.
                int linkpolluts = 5;
                for (int p = 0; p < reader.NPolluts; p++)
                {
                    determinePollutantName(p);
                    dtFilling = reader.ReportStartDate;
                    TimeSeries pollutant = new TimeSeries { Parameter = ParameterManager.Instance.GetByName(PoluttantName)};

                    for (int ts = 0; ts < reader.NPeriods; ts++)
                    {
                        TimeSeriesValue valpollut = new TimeSeriesValue();
                        valpollut.Instant = dtFilling;
                        valpollut.Value = reader.GetLinkOutVal(linkpolluts, ts, elementIndex);
                        pollutant.AddSeriesValue(valpollut);
                        dtFilling = dtFilling + reader.ReportStep;
                    }
                    outResults.Add(pollutant);
                    linkpolluts++;
                }
            }

            return outResults;
        }

        /// <summary>
        /// Reads all the node  outputs, need to be changed each time the swmm binary changes. not good.
        /// </summary>
        /// <param name="elementIndex"></param>
        /// <returns></returns>
        private List<TimeSeries> nodeResults(int elementIndex)
        {
            List<TimeSeries> outResults = new List<TimeSeries>();
            // Series order: inflow, flooding, depth, head, then the pollutants from index 6.
            // LateralInflow can be read only through the single-variable queries.
            TimeSeries inflow = new TimeSeries { Parameter = ParameterManager.Instance.GetByName("inflow") };
            TimeSeries flooding = new TimeSeries { Parameter = ParameterManager.Instance.GetByName("flooding") };
            TimeSeries depth = new TimeSeries { Parameter = ParameterManager.Instance.GetByName("depth") };
            TimeSeries head = new TimeSeries { Parameter = ParameterManager.Instance.GetByName("head") };
            DateTime dtFilling = reader.ReportStartDate;

            for (int ts = 0; ts < reader.NPeriods; ts++)
            {
                TimeSeriesValue valinflow = new TimeSeriesValue();
                TimeSeriesValue valflooding = new TimeSeriesValue();
                TimeSeriesValue valdepth = new TimeSeriesValue();
                TimeSeriesValue valhead = new TimeSeriesValue();

                valinflow.Instant = dtFilling;
                valinflow.Value = reader.GetNodeOutVal((int)NodeVariables.Inflow, ts, elementIndex);
                valflooding.Instant = dtFilling;
                valflooding.Value = reader.GetNodeOutVal((int)NodeVariables.Flooding, ts, elementIndex);
                valdepth.Instant = dtFilling;
                valdepth.Value = reader.GetNodeOutVal((int)NodeVariables.Depth, ts, elementIndex);
                valhead.Instant = dtFilling;
                valhead.Value = reader.GetNodeOutVal((int)NodeVariables.Head, ts, elementIndex);

                inflow.AddSeriesValue(valinflow);
                flooding.AddSeriesValue(valflooding);
                depth.AddSeriesValue(valdepth);
                head.AddSeriesValue(valhead);

                dtFilling = dtFilling + reader.ReportStep;
            }
            outResults.Add(inflow);
            outResults.Add(flooding);
            outResults.Add(depth);
            outResults.Add(head);

            if (reader.NPolluts > 0)
            {
                int nodepolluts = 6;
                for (int p = 0; p < reader.NPolluts; p++)
                {
                    determinePollutantName(p);
                    dtFilling = reader.ReportStartDate;
                    TimeSeries pollutant = new TimeSeries { Parameter = ParameterManager.Instance.GetByName(PoluttantName) };

                    for (int ts = 0; ts < reader.NPeriods; ts++)
                    {
                        TimeSeriesValue valpollut = new TimeSeriesValue();
                        valpollut.Instant = dtFilling;
                        valpollut.Value = reader.GetNodeOutVal(nodepolluts, ts, elementIndex);
                        pollutant.AddSeriesValue(valpollut);
                        dtFilling = dtFilling + reader.ReportStep;
                    }
                    outResults.Add(pollutant);
                    nodepolluts++;
                }
            }

            return outResults;
        }


        /// <summary>
        /// Method that reads a specific variable timeserie
        /// </summary>
        /// <param name="elementIndex"></param>
        /// <param name="variable"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        private TimeSeries specificTimeSerie(int elementIndex, string variable, StructureTypes category)
        {

            TimeSeries timeSerie = new TimeSeries();

            // Fixed names are tried first; -1 means no fixed match, so the name is then looked up
            // as a pollutant.
            int varindex = -1;
            varindex = determineVariableType(category, variable);
            if (varindex == -1)
                varindex = determineVariablePollutantType(category, variable);

            var dtfilling = reader.ReportStartDate;
            // A category outside the three enum values returns an empty series.
            switch (category)
            {
                case StructureTypes.Subcatchment:
                    for (int i = 0; i < reader.NPeriods; i++)
                    {
                        TimeSeriesValue val = new TimeSeriesValue();
                        val.Instant = dtfilling;
                        val.Value = reader.GetSubcatchOutVal(varindex, i, elementIndex);
                        timeSerie.AddSeriesValue(val);
                        dtfilling = dtfilling + reader.ReportStep;
                    }
                    break;
                case StructureTypes.Link:
                    for (int i = 0; i < reader.NPeriods; i++)
                    {
                        TimeSeriesValue val = new TimeSeriesValue();
                        val.Instant = dtfilling;
                        val.Value = reader.GetLinkOutVal(varindex, i, elementIndex);
                        timeSerie.AddSeriesValue(val);
                        dtfilling = dtfilling + reader.ReportStep;
                    }
                    break;
                case StructureTypes.Node:
                    for (int i = 0; i < reader.NPeriods; i++)
                    {
                        TimeSeriesValue val = new TimeSeriesValue();
                        val.Instant = dtfilling;
                        val.Value = reader.GetNodeOutVal(varindex, i, elementIndex);
                        timeSerie.AddSeriesValue(val);
                        dtfilling = dtfilling + reader.ReportStep;
                    }
                    break;
            }

            return timeSerie;
        }

        /// <summary>
        /// Important!! for efficiency only the basic variables are mapped, all the other will be treated as pollutants
        /// </summary>
        /// <param name="category"></param>
        /// <param name="var"></param>
        /// <returns></returns>
        private int determineVariableType(StructureTypes category, string var)
        {
            // Matching is exact and case-sensitive; for example, "flow" does not match a link
            // variable.
            int varindex = -1;
            switch (category)
            {
                case StructureTypes.Subcatchment:
                    if (var.Equals("Precipitation"))
                        varindex = (int)SubcatchmentVariables.Precipitation;
                    if (var.Equals("Losses"))
                        varindex = (int)SubcatchmentVariables.Losses;
                    if (var.Equals("Runoff"))
                        varindex = (int)SubcatchmentVariables.Runoff;
                    break;
                case StructureTypes.Link:
                    // "Inflow" on a link resolves to the flow index 0, but on a node it resolves
                    // to index 4.
                    if (var.Equals("Flow") || var.Equals("Inflow"))
                        varindex = (int)LinkVariables.Flow;
                    if (var.Equals("Velocity"))
                        varindex = (int)LinkVariables.Velocity;
                    if (var.Equals("Depth"))
                        varindex = (int)LinkVariables.Depth;
                    if (var.Equals("Percent"))
                        varindex = (int)LinkVariables.Percent;
                    break;
                case StructureTypes.Node:
                    if (var.Equals("Inflow"))
                        varindex = (int)NodeVariables.Inflow;
                    if (var.Equals("Flooding"))
                        varindex = (int)NodeVariables.Flooding;
                    if (var.Equals("Depth"))
                        varindex = (int)NodeVariables.Depth;
                    if (var.Equals("Head"))
                        varindex = (int)NodeVariables.Head;
                    if (var.Equals("LateralInflow"))
                        varindex = (int)NodeVariables.LateralInflow;
                    break;
            }

            return varindex;
        }

        private int determineVariablePollutantType(StructureTypes category, string var)
        {
            int varindex = -1;
            // The input file is parsed again on every call; when the pollutant name is not found
            // an exception is thrown.
            SwmmDataFileReader sReader = new SwmmDataFileReader(InputFile);
            // The name is trimmed and then looked up by exact match. Example: " TSS " as the
            // second pollutant gives 7 for a node or subcatchment and 6 for a link.
            int pollutantIndex = sReader.Pollutants.IndexOf(var.Trim());
            if (pollutantIndex == -1)
                throw new Exception("Error mapping swmm output cannot find variable: " + var);
            if (category == StructureTypes.Node || category == StructureTypes.Subcatchment)
            {
                return pollutantIndex + 6;
            }
            else if (category == StructureTypes.Link)
            {
                return pollutantIndex + 5;
            }

            // Reached only for a category outside the three enum values.
            return varindex;

        }


        private void determinePollutantName(int index)
        {
            SwmmDataFileReader sReader = new SwmmDataFileReader(InputFile);

            // An index beyond the pollutant list throws from the list indexer.
            this.PoluttantName = sReader.Pollutants[index];
        }


        #endregion
    }
}
