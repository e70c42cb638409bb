/*
 * Reads one simulation results file by absolute byte offsets. CheckRunStatus must run first: it
 * opens the file, reads a six-integer trailer at the end for two base offsets and the period
 * count, and checks the magic number at both ends and the version. GetBasicOutput then reads the
 * header counts, skips to the variable-count section using offSet0, derives the report dates, and
 * sets the fixed size of one period record. The three Get*OutVal methods combine offSet1, that
 * record size and an element/variable index to seek to one 4-byte float.
 */
using System;
using System.IO;

namespace CalviNor.Models.Swmm.Utils
{
    /// <summary>
    /// Reads the binary output of a simulation, used by SwmmBinaryResults
    /// </summary>
    public class SWMBinaryReader
    {
        /// <summary>
        /// The reader wraps this stream, so they share one position; every getter seeks to an
        /// absolute offset first, so results do not depend on earlier reads.
        /// </summary>
        private FileStream fileStream;
        private BinaryReader reader;
        private string pathFile;
        /// <summary>
        /// offSet0 is added to the computed header size in GetBasicOutput, offSet1 is where period
        /// records begin, and offSet2 is the byte length of one period record.
        /// </summary>
        private long offSet0, offSet1, offSet2;
        private int nSysViews;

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

        /// <summary>
        /// Both the first and the last int32 of the file must equal this for CheckRunStatus to
        /// accept the run.
        /// </summary>
        private const int magicNumber = 516114522;
        private const int recordSize = 4; // 4 bytes
        /// <summary>
        /// Inclusive range of accepted version numbers, checked against the file's second int32.
        /// </summary>
        private const int versionD1 = 50001;
        private const int versionD2 = 50021;

        /// <summary>
        /// Empty constructor
        /// </summary>
        public SWMBinaryReader() { }

        /// <summary>
        /// Opens the output file, closing any file already open
        /// </summary>
        /// <param name="filename"></param>
        public void OpenOutputFile(String filename)
        {
            pathFile = filename;
            // Any stream already open is closed first, so the instance holds at most one file
            // handle.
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

            // The trailer is six 4-byte integers, so the seek starts 24 bytes before the end.
            offSet0 = -6 * recordSize;
            fileStream.Seek(offSet0, SeekOrigin.End);

            // The first trailer integer is read only to step past it; the second one is kept as
            // offSet0.
            offSet0 = reader.ReadInt32();
            offSet0 = reader.ReadInt32();
            offSet1 = reader.ReadInt32();
            NPeriods = reader.ReadInt32();
            // The fifth trailer integer is skipped; the sixth is the closing magic number.
            reader.ReadInt32();
            int closingMagic = reader.ReadInt32();

            fileStream.Seek(0, SeekOrigin.Begin);
            int openingMagic = reader.ReadInt32();
            int version = reader.ReadInt32();

            // Only the first failing check is reported, in this order. Example: both magic numbers
            // match, NPeriods is 5, version is 50022, so the result is "Wrong version". An empty
            // string means all three checks passed.
            if (magicNumber != closingMagic || magicNumber != openingMagic)
                return "Run incomplete";

            if (NPeriods <= 0)
                return "Run without results";

            if (version < versionD1 || version > versionD2)
                return "Wrong version";

            return string.Empty;
        }

        /// <summary>
        /// Reads the element counts, the number of variables of each element type,
        /// the report start date and the report step
        /// </summary>
        public void GetBasicOutput()
        {
            // Relies on offSet0 and NPeriods set by CheckRunStatus, so it must be called after it.
            fileStream.Seek(0, SeekOrigin.Begin);
            // skip magic number and version
            reader.ReadInt32(); reader.ReadInt32();
            QUnits = reader.ReadInt32();
            NSubcatchs = reader.ReadInt32();
            NNodes = reader.ReadInt32();
            NLinks = reader.ReadInt32();
            NPolluts = reader.ReadInt32();

            // Skips blocks sized by the element counts. Example: 2 subcatchments, 3 nodes and 1
            // link give (4 + 13 + 11) * 4 = 112 bytes, plus offSet0.
            long variablesStart = (NSubcatchs + 2) * recordSize + (3 * NNodes + 4) * recordSize + (5 * NLinks + 6) * recordSize;
            variablesStart += offSet0;
            fileStream.Seek(variablesStart, SeekOrigin.Begin);

            // Each block holds a count followed by that many codes; the codes are read and
            // discarded, and only the counts are kept.
            NSubcatchsVars = reader.ReadInt32();
            for (int i = 0; i < NSubcatchsVars; i++)
                reader.ReadInt32();

            NNodesVars = reader.ReadInt32();
            for (int i = 0; i < NNodesVars; i++)
                reader.ReadInt32();

            NLinksVars = reader.ReadInt32();
            for (int i = 0; i < NLinksVars; i++)
                reader.ReadInt32();

            NsysVars = reader.ReadInt32();
            for (int i = 0; i < NsysVars; i++)
                reader.ReadInt32();

            // The double counts days from 1899-12-30; for example, 1.5 gives 1899-12-31 12:00.
            double startDays = reader.ReadDouble();
            ReportStartDate = new DateTime(1899, 12, 30) + TimeSpan.FromDays(startDays);
            ReportStep = TimeSpan.FromSeconds(reader.ReadInt32());
            // The first reported instant is one step after the stored start: a 00:00 start with a
            // 300 s step gives 00:05.
            ReportStartDate += ReportStep;
            // With 12 periods and a 5 minute step, the end is 55 minutes after ReportStartDate.
            ReportEndDate = ReportStartDate + TimeSpan.FromSeconds((NPeriods - 1) * ReportStep.TotalSeconds);

            // One period is an 8-byte lead-in plus one float per variable per element. Example:
            // 2*3 + 3*4 + 1*5 + 2 system values = 25 floats, so 8 + 100 = 108 bytes.
            offSet2 = 8 + recordSize * (NSubcatchs * NSubcatchsVars + NNodes * NNodesVars + NLinks * NLinksVars + NsysVars);
        }

        /// <summary>
        /// Get the subcathment value for a variable, period and subcatchment index
        /// </summary>
        public float GetSubcatchOutVal(int variable, long period, int catchment)
        {
            // Within a period, subcatchment values come first, element by element. Example: 3
            // variables, period 2, catchment 1, variable 2 with offSet2 = 108 gives offSet1 + 216
            // + 8 + 4*5 = offSet1 + 244.
            long position = offSet1 + period * offSet2 + 8 + recordSize * (catchment * NSubcatchsVars + variable);

            fileStream.Seek(position, SeekOrigin.Begin);
            return reader.ReadSingle();
        }

        /// <summary>
        /// Get the link value for a variable, period and link index
        /// </summary>
        public float GetLinkOutVal(int variable, long period, int link)
        {
            // Link values follow every subcatchment and node value of the same period.
            long position = offSet1 + period * offSet2 + 8 + recordSize * (NSubcatchs * NSubcatchsVars + NNodes * NNodesVars + link * NLinksVars + variable);

            fileStream.Seek(position, SeekOrigin.Begin);
            return reader.ReadSingle();
        }

        /// <summary>
        /// Get the node value for a variable, period and node index
        /// </summary>
        public float GetNodeOutVal(int variable, long period, int node)
        {
            // Node values sit after all subcatchment values of the period and before the link
            // values.
            long position = offSet1 + period * offSet2 + 8 + recordSize * (NSubcatchs * NSubcatchsVars + node * NNodesVars + variable);

            fileStream.Seek(position, SeekOrigin.Begin);
            return reader.ReadSingle();
        }
    }
}
