/*
 * Records one login of a WebUser, with its instant and origin, as an NHibernate entity; each row
 * must reference its user through WEBUSER_ID.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using NHibernate.Mapping.Attributes;

namespace CalviNor.Shared.Domain
{
    [DataContract]
    [Class(DynamicUpdate = true)]
    public class WebUserLogin
    {
        #region Properties

        /// <summary>
        /// Database identifiers
        /// </summary>
        [Id(Name = "ID"), Generator(1, Class = "native")]
        [DataMember]
        public virtual long ID { get; set; }

        [Property]
        [DataMember]
        public virtual DateTime Instant { get; set; }

        [Property]
        [DataMember]
        public virtual string Origin { get; set; }

        /// <summary>
        /// Back-reference that sets the stored WEBUSER_ID; it is lazily proxied and kept out of
        /// both serializations.
        /// </summary>
        [IgnoreDataMember, XmlIgnore]
        [ManyToOne(Column = "WEBUSER_ID", NotNull = true, ClassType = typeof(WebUser), Lazy = Laziness.Proxy)]
        public virtual WebUser WebUSer { get; set; }

        #endregion
        #region Constructors

        public WebUserLogin()
        {
        }

        /// <summary>
        /// Leaves WebUSer null, so a user must be linked before saving, as WebUser.AddWebUserLogin
        /// does.
        /// </summary>
        public WebUserLogin(DateTime instant, string origin)
        {
            this.Instant = instant;
            this.Origin = origin;
        }

        #endregion
    }
}
