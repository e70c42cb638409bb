/*
 * Contract for a logical test as seen by callers: identity, an editable description, a read-only
 * display string and the last evaluated result.
 */
namespace CalviNor.LogicalTests.Domain
{
    using System.ComponentModel;

    [System.ComponentModel.TypeConverter(typeof(CalviNor.Generic.ListExpandableConverter))]
    public interface ILogicalTest
    {
        long ID { get; set; }

        string Description { get; set; }

        string FullTestString { get; }

        LogicalTest.Results CurrentResult { get; }
    }
}
