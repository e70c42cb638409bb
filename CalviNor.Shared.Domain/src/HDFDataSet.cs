/*
 * A record of one HDF5 data set, mapped to a table through NHibernate attributes, holding its
 * name, group, index, rank, instant, parameter and owning file. The members are virtual because
 * NHibernate's lazy proxies override them, and those marked DataMember also travel in data
 * contracts.
 */
using System;
using System.Runtime.Serialization;
using NHibernate.Mapping.Attributes;

namespace CalviNor.Shared.Domain
{
    [Serializable]
    [Class(DynamicUpdate = true)]
    [DataContract]
    public class HDFDataSet
    {

        /// <summary>
        /// The database assigns the value through the native generator when the row is first saved.
        /// </summary>
        private Int64 iD;

        private string dataSetName;
        private string dataSetGroup;
        private int dataSetIndex;
        private DateTime dataSetInstant;

        private Parameter parameter;

        private int rank;

        private HDFFile hDFFile;

        [Id(Name = "ID")]
        [Generator(1, Class = "native")]
        [DataMember]
        public virtual Int64 ID 
        {
            get { return iD; }
            set { iD = value; }
        }

        [Property(NotNull = true)]
        [DataMember]
        public virtual string DataSetName
        {
            get { return dataSetName; }
            set { dataSetName = value; }
        }

        [Property(NotNull = true)]
        [DataMember]
        public virtual string DataSetGroup
        {
            get { return dataSetGroup; }
            set { dataSetGroup = value; }
        }

        /// <summary>
        /// Not persisted; with group "/Results/velocity" and name "velocity_00001" it gives
        /// "/Results/velocity/velocity_00001", the path GridBasedHDFFile passes to GetGridData.
        /// </summary>
        public virtual string FullDataSetPath
        {
            get { return dataSetGroup + "/" + dataSetName; }
        }

        [Property(NotNull = true)]
        [DataMember]
        public virtual int DataSetIndex
        {
            get { return dataSetIndex; }
            set { dataSetIndex = value; }
        }

        [Property(NotNull = true)]
        [DataMember]
        public virtual int Rank
        {
            get { return rank; }
            set { rank = value; }
        }


        [Property(NotNull = true)]
        [DataMember]
        public virtual DateTime DataSetInstant 
        {
            get { return dataSetInstant; }
            set { dataSetInstant = value; }
        }

        /// <summary>
        /// Has no DataMember attribute, so the owning file is left out of data contract output.
        /// </summary>
        [ManyToOneAttribute(Name = "HDFFile", Column = "HDFFILE_ID", Lazy = Laziness.Proxy, NotNull = true)]
        public virtual HDFFile HDFFile
        {
            get { return hDFFile; }
            set { hDFFile = value; }
        }

        [ManyToOneAttribute(Column = "PARAMETER_ID", Lazy = Laziness.Proxy, NotNull = true)]
        [DataMember]
        public virtual Parameter Parameter
        {
            get { return parameter; }
            set { parameter = value; }
        }

        public HDFDataSet()
        {
        }

        public HDFDataSet(Parameter parameter, string dataSetName, string dataSetGroup, int dataSetIndex, int rank, DateTime dataSetInstant)
            : this(parameter, dataSetName, dataSetGroup, dataSetIndex, rank)
        {
            this.dataSetInstant = dataSetInstant;
        }

        /// <summary>
        /// Leaves DataSetInstant at default(DateTime), so a data set built this way sorts before
        /// any real instant.
        /// </summary>
        public HDFDataSet(Parameter parameter, string dataSetName, string dataSetGroup, int dataSetIndex, int rank)
        {
            this.parameter = parameter;
            this.dataSetName = dataSetName;
            this.dataSetGroup = dataSetGroup;
            this.dataSetIndex = dataSetIndex;
            this.rank = rank;
        }
    }
}
