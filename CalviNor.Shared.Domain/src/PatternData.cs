using System;
using NHibernate.Mapping.Attributes;

namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// Mapped entity for one value in a Pattern. Its Pattern reference is required, because
    /// PATTERN_ID is declared NotNull.
    /// </summary>
    [Class(DynamicUpdate = true)]
    public class PatternData
    {
        #region NH persited properties

        /// <summary>
        /// Gets or sets a unique identifier
        /// </summary>
        [Id(1, Name = "ID")]
        [Generator(1, Class = "native")]
        public virtual long ID { get; set; }
        /// <summary>
        /// Gets or sets a user defined identifier
        /// </summary>
        [Property]
        public virtual string Oid { get; set; }

        /// <summary>
        /// Gets or sets the position of the data value within the pattern
        /// </summary>
        [Property]
        public virtual int Sequence { get; set; }

        #region extra internal properties (not to be saved/loaded

        /// <summary>
        /// Not mapped, so it is never persisted and is zero after loading.
        /// </summary>
        public virtual TimeSpan TimeFromStart { get; set; }
        #endregion
        /// <summary>
        /// Gets or sets the fraction of the base demand value which is applid
        /// </summary>
        [Property]
        public virtual double Factor { get; set; }

        /// <summary>
        /// Gets or sets the number of time steps that each pattern data value should be maintained
        /// </summary>
        [Property]
        public virtual int NumRecords { get; set; }

        /// <summary>
        /// Gets or sets the parent pattern for this data 
        /// </summary>
        [ManyToOne(Column="PATTERN_ID",NotNull=true,ClassType=typeof(Pattern))]
        public virtual Pattern Pattern { get; set; }
        #endregion



    }
}
