/*
 * Plain holder for a sequence number, a numeric value and a record count.
 */
namespace CalviNor.Shared.Business
{
    public class PatternHelper
    {
        public int Sequence { get; set; }
        public double Value { get; set; }
        public int NumRecords { get; set; }
    }
}
