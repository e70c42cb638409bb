// Reads and writes MOHID keyword files: "KEY : value" lines and blocks between begin/end marker lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace CalviNor.Utils
{
    /// <summary>Line limits of a block, without its marker lines (0-based, inclusive).</summary>
    public class EnterDataBlock
    {
        public int StartLine { get; set; }
        public int EndLine { get; set; }
    }

    /// <summary>
    /// MOHID keyword file. GetData looks in the current block when one is extracted, else in the whole
    /// buffer. ExtractBlock with the markers of the current block (or of a block it is nested in) leaves
    /// that block and finds the next one after it, so repeated calls walk through the blocks; with other
    /// markers it finds the next block nested in the current block, or, when no block is current, the
    /// next one in the buffer. ReleaseBlock leaves the current block; RewindBuffer starts over from the top.
    /// </summary>
    public class EnterData
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private class Frame
        {
            public string Begin;
            public string End;
            public int BeginLine;
            public int EndLine;
            public int Position;
        }

        private readonly List<string> lines = new List<string>();
        private readonly string fileName;
        private readonly FileAccess access;
        private readonly Stack<Frame> blocks = new Stack<Frame>();
        private int position;

        public EnterData(string fileName, FileAccess access, bool checkFile)
        {
            this.fileName = fileName;
            this.access = access;
            if (access != FileAccess.Write)
            {
                lines.AddRange(File.ReadAllLines(fileName, Encoding.Default));
            }
        }

        public EnterData(StreamReader reader)
        {
            access = FileAccess.Read;
            string line;
            while ((line = reader.ReadLine()) != null)
                lines.Add(line);
        }

        #region Reading

        public void RewindBuffer()
        {
            position = 0;
            blocks.Clear();
        }

        public void ReleaseBlock()
        {
            if (blocks.Count > 0) blocks.Pop();
        }

        /// <summary>
        /// Finds the next block; returns false when no begin marker with a following end marker is
        /// found (a block left by the search stays left).
        /// </summary>
        public bool ExtractBlock(string beginBlock, string endBlock)
        {
            if (blocks.Any(f => f.Begin == beginBlock && f.End == endBlock))
            {
                Frame left;
                do
                {
                    left = blocks.Pop();
                } while (left.Begin != beginBlock || left.End != endBlock);
            }

            int from = blocks.Count > 0 ? blocks.Peek().Position : position;
            int to = blocks.Count > 0 ? blocks.Peek().EndLine - 1 : lines.Count - 1;
            for (int b = from; b <= to; b++)
            {
                if (lines[b].Trim() != beginBlock) continue;
                for (int e = b + 1; e <= to; e++)
                {
                    if (lines[e].Trim() != endBlock) continue;
                    if (blocks.Count > 0)
                        blocks.Peek().Position = e + 1;
                    else
                        position = e + 1;
                    blocks.Push(new Frame { Begin = beginBlock, End = endBlock, BeginLine = b, EndLine = e, Position = b + 1 });
                    return true;
                }
                break;
            }
            return false;
        }

        /// <summary>The current block's limits, or the whole buffer's when no block is current.</summary>
        public EnterDataBlock GetReadingLimits()
        {
            if (blocks.Count > 0)
                return new EnterDataBlock { StartLine = blocks.Peek().BeginLine + 1, EndLine = blocks.Peek().EndLine - 1 };
            return new EnterDataBlock { StartLine = 0, EndLine = lines.Count - 1 };
        }

        public string GetFullLine(int line)
        {
            return lines[line].Trim();
        }

        private string FindValue(string key)
        {
            var limits = GetReadingLimits();
            for (int i = limits.StartLine; i <= limits.EndLine; i++)
            {
                string line = lines[i];
                int colon = line.IndexOf(':');
                if (colon <= 0) continue;
                if (line.Substring(0, colon).Trim() != key) continue;
                string value = line.Substring(colon + 1);
                int comment = value.IndexOf('!');
                if (comment >= 0) value = value.Substring(0, comment);
                return value.Trim();
            }
            return null;
        }

        public bool GetData(string key, ref string value)
        {
            var s = FindValue(key);
            if (s == null) return false;
            value = s;
            return true;
        }

        public bool GetData(string key, ref int value)
        {
            var s = FindValue(key);
            if (string.IsNullOrEmpty(s)) return false;
            int i;
            value = int.TryParse(s, NumberStyles.Integer, Inv, out i) ? i : Convert.ToInt32(ConvertToDouble(s));
            return true;
        }

        public bool GetData(string key, ref double value)
        {
            var s = FindValue(key);
            if (string.IsNullOrEmpty(s)) return false;
            value = ConvertToDouble(s);
            return true;
        }

        /// <summary>1/0 or true/false.</summary>
        public bool GetData(string key, ref bool value)
        {
            var s = FindValue(key);
            if (string.IsNullOrEmpty(s)) return false;
            bool b;
            value = bool.TryParse(s, out b) ? b : ConvertToDouble(s) != 0;
            return true;
        }

        /// <summary>"yyyy MM dd HH mm ss" (seconds may have decimals).</summary>
        public bool GetData(string key, ref DateTime value)
        {
            var s = FindValue(key);
            if (string.IsNullOrEmpty(s)) return false;
            var p = s.Split(new[] { ' ', '\t', '-', '/', ':' }, StringSplitOptions.RemoveEmptyEntries).Select(ConvertToDouble).ToList();
            while (p.Count < 6) p.Add(p.Count < 3 ? 1 : 0);
            value = new DateTime((int)p[0], (int)p[1], (int)p[2], (int)p[3], (int)p[4], 0).AddSeconds(p[5]);
            return true;
        }

        public bool GetData(string key, ref IList<int> value)
        {
            var s = FindValue(key);
            if (s == null) return false;
            value = s.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(x => Convert.ToInt32(ConvertToDouble(x))).ToList();
            return true;
        }

        public bool GetData(string key, ref IList<double> value)
        {
            var s = FindValue(key);
            if (s == null) return false;
            value = s.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(ConvertToDouble).ToList();
            return true;
        }

        #endregion

        #region Writing

        public void WriteLine(string line)
        {
            lines.Add(line);
        }

        public void WriteLine(string key, object value)
        {
            lines.Add(key.PadRight(24) + " : " + ValueToString(value));
        }

        private static string ValueToString(object value)
        {
            if (value == null) return string.Empty;
            if (value is bool) return (bool)value ? "1" : "0";
            if (value is double) return ConvertToString((double)value);
            if (value is DateTime) return ((DateTime)value).ToString("yyyy MM dd HH mm ss", Inv);
            var f = value as IFormattable;
            return f != null ? f.ToString(null, Inv) : value.ToString();
        }

        /// <summary>Writes the buffer to the file it was opened with.</summary>
        public void Save(bool close)
        {
            if (fileName == null) throw new InvalidOperationException("No file to save to");
            File.WriteAllLines(fileName, lines);
        }

        #endregion

        public static double ConvertToDouble(string value)
        {
            return double.Parse(value.Trim(), NumberStyles.Float, Inv);
        }

        public static string ConvertToString(double value)
        {
            return value.ToString("R", Inv);
        }
    }
}
