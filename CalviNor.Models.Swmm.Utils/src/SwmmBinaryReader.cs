/* SwmReaderBinaryReader
 *  Class reads a varible binary output and returns it to a Timeserie class
*/
using System;
using System.IO;

namespace CalviNor.Models.Swmm.Utils
{
	public class SwmmBinaryReader
	{
		private FileStream fileStream;
		private BinaryReader reader;
		private string pathFile;
		private long offSet0, offSet1, offSet2;
		private int nSysViews;

        /* Swmm binariy file structure
         *  struct binfile{
         * offset0
         *  double current position;
         *  int prolog;
         *  int 516114522
         *  int 50001
         *  int 1
         * nsubcatchs, nnodes, nlinks, npolluts
         *  offset1
         * IDSubcatchments
         * IDNodes
         * IDLinks
         * IDPollutant
         *  offset2
         * OffsetSubhcathment, offsetNodes, offsetLinks, offsetsys, start date and timestep, 
         *      valores e ordem T[polluts+X]
         *      X:
         *      Subcatch[0 precp, 1 losses, 2 runoff, 3-NPolluts, 4 gwater elevation, 5 outlet]
         *      Links[6 rainfall[mm/hr], 7 snowmelt, 8 gwater inflow, 9 rdii inflow, 10 sewageinflow, 
         *      11 subcatchment runoff, 12node depth, 13 head, 14 latinflow 15 inflow, 16 flooding]
         * }
        */

        public DateTime ReportStartDate { get; private set; }
        public DateTime ReportEndDate { get; private set; }
        public TimeSpan ReportStep { get; private set; }
        public long NPeriods { get; private set; }
        public int NLinks { get; private set; }
        public int NLinksVars { get; private set; }
        public int NNodes { get; private set; }
        public int NNodesVars { get; private set; }
        public int NSubcatchs { get; private set; }
        public int NSubcatchsVars { get; private set; }
        public int NPolluts { get; private set; }
        public int NsysVars { get; private set; }

        public int QUnits { get; private set; }

        private const int magicNumber = 516114522;
        private const int recordSize = 4; // 4 bytes
        private const int versionD1 = 50001;
        private const int versionD2 = 50021;


        /// <summary>
        /// Empty constructor
        /// </summary>
        public SwmmBinaryReader() { }

        /// <summary>
        /// Open and closes out file, resposible for assing the filestream and buildig the reader
        /// </summary>
        /// <param name="filename"></param>
        public void OpenOutputFile(String filename)
        {
            pathFile = filename;
            if (fileStream != null)
                CloseOutputFile();
            fileStream = File.OpenRead(filename);
            reader = new BinaryReader(fileStream);
        }

        public void CloseOutputFile()
        {
            pathFile = null;
            if (fileStream != null)
            {
                fileStream.Close();
                reader.Close();
                fileStream.Dispose();
            }
        }

        /// <summary>
        /// Checks if the output is correct, returns a string with any inconsistencies 
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string CheckRunStatus(string filename)
        {
            OpenOutputFile(filename);

            // The last six 4-byte records of the file are read: two offsets, a third offset, the
            // period count, one skipped value and the closing magic number. Six records of four
            // bytes gives a seek of -24 from the end.
            offSet0 = -6 *recordSize;
            fileStream.Seek(offSet0, SeekOrigin.End);

            // The first record read here is overwritten by the next one, so offSet0 ends up
            // holding the second of the six trailing values.
            offSet0 = reader.ReadInt32();
            offSet0 = reader.ReadInt32();
            offSet1 = reader.ReadInt32();
            NPeriods = reader.ReadInt32();
            reader.ReadInt32();
            int closingMagic = reader.ReadInt32();

            fileStream.Seek(0, SeekOrigin.Begin);
            int openingMagic = reader.ReadInt32();
            int version = reader.ReadInt32();

            // Both the opening and the closing magic number must match; a run that stopped early
            // leaves the closing one unwritten, so the tail records cannot be trusted either.
            if (!(magicNumber == closingMagic && magicNumber == openingMagic))
                return "Incomplete run";

            // Zero periods means the file holds no result rows, so every period-based read below
            // would have nothing to return.
            if (NPeriods <= 0)
                return  "Run without results";

            // Only versions from 50001 to 50021 inclusive are accepted, because the record layout
            // assumed by the offsets below depends on the version.
            if (version < versionD1 || version > versionD2)
                return  "Wrong version";

            return string.Empty;
        }

        /// <summary>
        /// Gets the basic output from the stream all concious offsets.
        /// Reads the structure:
        /// Magic No (updated at end of rainfall or runoff simulation) 
        /// Version Number 
        /// Flow Units Code according to enumdefinition in swmm5.h. 
        /// Number of subcatchments 
        /// Number of drainage system nodes 
        /// Number of drainage system links 
        /// Number of pollutants 
        /// </summary>
        public void GetBasicOutput()
        {

            fileStream.Seek(0,SeekOrigin.Begin);
            // skip magic number and version
            reader.ReadInt32(); reader.ReadInt32();
            QUnits = reader.ReadInt32();
            NSubcatchs = reader.ReadInt32();
            NNodes = reader.ReadInt32();
            NLinks = reader.ReadInt32();
            NPolluts = reader.ReadInt32();
            // Skips the name-offset area relative to offSet0. With 2 subcatchments, 3 nodes and 1
            // link this is (4 + 13 + 11) * 4 = 112 bytes.
            long start = (NSubcatchs + 2) * recordSize + (3 * NNodes + 4) * recordSize + (5 * NLinks + 6) * recordSize;
            start += offSet0;
            fileStream.Seek(start, SeekOrigin.Begin);
            // Each variable list is a count followed by that many integer codes; the codes are
            // read only to move past them, so the order of these four blocks must stay as it is.
            NSubcatchsVars = reader.ReadInt32();
            for (int i = 0; i < NSubcatchsVars; i++)
            {
                reader.ReadInt32();
            }

            NNodesVars = reader.ReadInt32();
            for (int i = 0; i < NNodesVars; i++)
            {
                reader.ReadInt32();
            }
            NLinksVars = reader.ReadInt32();
            for (int i = 0; i < NLinksVars; i++)
            {
                reader.ReadInt32();
            }
            NsysVars = reader.ReadInt32();
            for (int i = 0; i < NsysVars; i++)
            {
                reader.ReadInt32();
            }
            double start_date = reader.ReadDouble();
            // The start date is stored as days since 30 December 1899, so 1.5 gives 31 December
            // 1899 at noon.
            ReportStartDate = new DateTime(1899, 12, 30) + TimeSpan.FromDays(start_date);
            ReportStep = TimeSpan.FromSeconds(reader.ReadInt32());
            // The first report row lies one step after the stored start, so the start is moved
            // forward by one step.
            ReportStartDate += ReportStep;
            // report datetime = Report step * (No. Periods - 1) + ReportStartDate
            ReportEndDate = ReportStartDate + TimeSpan.FromSeconds((NPeriods - 1) * ReportStep.TotalSeconds);

            // Size in bytes of one period row: 8 bytes for the date followed by one 4-byte value
            // per variable of every element. With 2 subcatchments of 8 variables, 3 nodes of 6, 1
            // link of 5 and 15 system variables this is 8 + 4 * (16 + 18 + 5 + 15) = 224.
            offSet2 = 8 + recordSize * ((NSubcatchs * NSubcatchsVars) + (NNodes * NNodesVars) + (NLinks * NLinksVars) + NsysVars); 

        }

        /// <summary>
        /// Get the subcathment value for a variable, period and subcath id
        /// </summary>
        /// <param name="variable"></param>
        /// <param name="period"></param>
        /// <param name="catchment"></param>
        /// <returns></returns>
        public float GetSubcatchOutVal(int variable, long period, int catchment)
        {
            // Position = start of results + whole rows before this period + 8 date bytes + this
            // subcatchment's values. Both the period and the catchment index count from zero.
            long offsetFromStart = offSet1 + period * offSet2 + 8 + recordSize * ((catchment * NSubcatchsVars + variable));

            fileStream.Seek(offsetFromStart, SeekOrigin.Begin);
            return reader.ReadSingle();
        }

        /// <summary>
        /// Get the link value for a variable, period and link id
        /// </summary>
        /// <param name="variable"></param>
        /// <param name="period"></param>
        /// <param name="link"></param>
        /// <returns></returns>
        public float GetLinkOutVal(int variable, long period, int link)
        {
            // Link values come after all subcatchment and node values in the row, so both blocks
            // are skipped.
            long offsetFromStart = offSet1 + period * offSet2 + 8 + recordSize * (NSubcatchs * NSubcatchsVars + NNodes * NNodesVars + link * NLinksVars + variable);

            fileStream.Seek(offsetFromStart, SeekOrigin.Begin);
            return reader.ReadSingle();
        }

        public float GetNodeOutVal(int variable, long period, int node)
        {
            // Node values come straight after the subcatchment block in each row.
            long offsetFromStart = offSet1 + period * offSet2 + 8 + recordSize * ((NSubcatchs * NSubcatchsVars  + node * NNodesVars + variable));

            fileStream.Seek(offsetFromStart, SeekOrigin.Begin);
            return reader.ReadSingle();
        }


    }
}
