// Stand-in for SharpMap's SharpMap.Data.FeatureDataSet/FeatureDataTable/FeatureDataRow: a System.Data
// DataSet whose tables hold rows that carry a geometry beside their attribute columns.
using System;
using System.Data;

namespace SharpMap.Data
{
    /// <summary>Result of a provider or layer query: one FeatureDataTable per query.</summary>
    public class FeatureDataSet : DataSet
    {
    }

    /// <summary>A table whose rows are FeatureDataRows.</summary>
    public class FeatureDataTable : DataTable
    {
        public FeatureDataTable()
        {
        }

        public FeatureDataTable(string tableName) : base(tableName)
        {
        }

        public new FeatureDataRow NewRow()
        {
            return (FeatureDataRow)base.NewRow();
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return new FeatureDataRow(builder);
        }

        protected override Type GetRowType()
        {
            return typeof(FeatureDataRow);
        }
    }

    /// <summary>A row of attribute values with its feature geometry.</summary>
    public class FeatureDataRow : DataRow
    {
        internal FeatureDataRow(DataRowBuilder builder) : base(builder)
        {
        }

        public IGeometry Geometry { get; set; }
    }
}
