/*
 * Holds an application user as an NHibernate-mapped entity that is also a data contract, and owns
 * a bag of WebUserLogin records. AddWebUserLogin links both sides of the one-to-many association,
 * and removing a login from the bag lets the orphan cascade delete it. Clone produces a new,
 * active copy of the contact fields only.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using NHibernate.Mapping.Attributes;

namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// Represents to a system user of the application
    /// </summary>
    [DataContract]
    [Class(DynamicUpdate = true)]
    public class WebUser : ICloneable
    {
        /// <summary>
        /// Database identifier
        /// </summary>
        [Id(Name = "ID"), Generator(1, Class = "native")]
        [DataMember]
        public virtual long ID { get; set; }

        /// <summary>
        /// Name of the user
        /// </summary>
        [Property]
        [DataMember]
        public virtual string FirstName { get; set; }

        /// <summary>
        /// Surname of the user
        /// </summary>
        [Property]
        [DataMember]
        public virtual string LastName { get; set; }

        /// <summary>
        /// Organization to which the user belongs
        /// </summary>
        [Property]
        [DataMember]
        public virtual string Organization { get; set; }

        /// <summary>
        /// Link to the organization to which the user belongs
        /// </summary>
        [Property]
        [DataMember]
        public virtual string LinkToOrganization { get; set; }

        /// <summary>
        /// Type of the organization to which the user belongs
        /// </summary>
        [Property]
        [DataMember]
        public virtual string OrganizationType { get; set; }


        [Property]
        [DataMember]
        public virtual string Country { get; set; }

        [Property]
        [DataMember]
        public virtual string EMail { get; set; }

        /// <summary>
        /// Password has no DataMember attribute, so NHibernate persists it but data contract
        /// serialization leaves it out.
        /// </summary>
        [Property]
        public virtual string Password { get; set; }

        [Property]
        [DataMember]
        public virtual string EMail2 { get; set; }

        [Property]
        [DataMember]
        public virtual bool Active { get; set; }

        [Property]
        [DataMember]
        public virtual string AllowedDomains { get; set; }

        [Property(Length = 3999)]
        [DataMember]
        public virtual string Observations { get; set; }

        /// <summary>
        /// Inverse bag keyed on WEBUSER_ID: each login's WebUSer reference, not this list, sets the
        /// stored key. all-delete-orphan saves and deletes logins with the user and deletes any
        /// login taken out of the list.
        /// </summary>
        [Bag(Name = "WebUserLogins", Inverse = true, Cascade = "all-delete-orphan")]
        [Key(1, Column = "WEBUSER_ID")]
        [OneToMany(2, ClassType = typeof(WebUserLogin))]
        [IgnoreDataMember, XmlIgnore]
        public virtual IList<WebUserLogin> WebUserLogins { get; set; }

        /// <summary>
        /// Starts with an empty list so AddWebUserLogin can add without a null check.
        /// </summary>
        public WebUser()
        {
            WebUserLogins = new List<WebUserLogin>();
        }

        /// <summary>
        /// Maps workPlace to Organization and origin to AllowedDomains; Active stays false and
        /// Password unset.
        /// </summary>
        public WebUser(string name, string surname, string workPlace, string email, string country, string origin)
        {
            FirstName = name;
            LastName = surname;
            Organization = workPlace;
            EMail = email;
            Country = country;
            AllowedDomains = origin;
            WebUserLogins = new List<WebUserLogin>();
        }

        /// <summary>
        /// Setting wul.WebUSer is what fills the not-null WEBUSER_ID, because the bag is the
        /// inverse side.
        /// </summary>
        public virtual void AddWebUserLogin(DateTime instant, string origin)
        {
            WebUserLogin wul = new WebUserLogin(instant, origin);
            WebUserLogins.Add(wul);
            wul.WebUSer = this;
        }

        /// <summary>
        /// Only detaches the login from the list; the orphan cascade deletes it when the session
        /// flushes.
        /// </summary>
        public virtual void RemoveWebUserLogin(WebUserLogin webUserLogin)
        {
            WebUserLogins.Remove(webUserLogin);
        }

        /// <summary>
        /// Null names concatenate as empty strings, so FirstName "A" with no LastName gives "A ".
        /// </summary>
        public override string ToString()
        {
            return FirstName+" "+LastName;
        }

        #region ICloneable Members

        /// <summary>
        /// Copies names, organization, country and both e-mails, and forces Active to true. ID
        /// stays 0, the other fields are unset, and the default constructor supplies an empty login
        /// list.
        /// </summary>
        public virtual object Clone()
        {
            return new WebUser { FirstName = this.FirstName, LastName = this.LastName, 
                Organization = this.Organization, Active= true, 
                Country = this.Country, 
                EMail = this.EMail, 
                EMail2 = this.EMail2 };
        }

        #endregion
    }
}
