/*
 * Defines a database-mapped event record holding a date and a description; the two-argument
 * constructor assigns through the properties, so its text is clipped the same way as a direct
 * assignment.
 */
using System;
using System.Linq;
using NHibernate.Mapping.Attributes;

namespace CalviNor.Shared.Domain
{
    [Class(DynamicUpdate = true)]
    public class HistoryRecentEvent
    {
       #region Properties

       [Id(0, Name = "ID")]
       [Generator(1, Class = "native")]
       public virtual long ID { get; set; }

       [Property]
       public virtual DateTime Date { get; set; }

       string description;

       /// <summary>
       /// The setter clips input to the column length, 3999 characters.
       /// </summary>
       [Property(Length=3999)]
       public virtual string Description
       {
           get{ return description; }
           set {
               if (value != null)
               {
                   // A 5000-character value keeps its first 3999 characters, while shorter strings
                   // are kept whole; null skips this and is stored as is.
                   description = value.Substring(0, Math.Min(value.Length, 3999));
               }
               else
               {
                   description = value;
               }
           }
       }
       #endregion

       public HistoryRecentEvent()
       {
       }

       public HistoryRecentEvent(DateTime date, string eventDescription)
       {
           this.Date = date;
           this.Description = eventDescription;
       }
    }
}
