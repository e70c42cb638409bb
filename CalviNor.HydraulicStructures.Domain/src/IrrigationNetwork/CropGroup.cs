/*
 * Persists a named crop group that owns its water-need records and its crops through two inverse,
 * cascading bags. AddWaterNeeds and AddCrop append the item and set its CropGroup back-reference,
 * which is what the inverse mapping stores. Two groups are equal when their database IDs match,
 * and the group's display text is its CultureGroup.
 */
using System.Collections.Generic;
using CalviNor.Generic;
using NHibernate.Mapping.Attributes;
using System.ComponentModel;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    [Class(DynamicUpdate = true)]
    [TypeConverter(typeof(ListExpandableConverter))]
    public class CropGroup : IDisplay
    {
        /// <summary>
        /// The database's native generator assigns the ID on save, so every unsaved group still has
        /// 0.
        /// </summary>
        [Id(Name = "ID")]
        [Generator(1,Class ="native")] //To set the ID Generation 
        [Browsable(false)]
        public virtual long ID { get; set; }
        [Property]
        public virtual string CultureGroup { get; set; }
        [Property]
        public virtual string RepresentativeCulture { get; set; }

        [Bag(Name = "WaterNeeds", Inverse = true, Cascade = "all-delete-orphan")]
        [Key(1, Column = "CROP_GROUP_ID")]
        [OneToMany(2, ClassType = typeof(WaterNeeds))]
        [Browsable(false)]
        public virtual IList<WaterNeeds> WaterNeeds { get; set; }

        /// <summary>
        /// Crops are linked through the CROPS_ID column, not a CROP_GROUP_ID column like
        /// WaterNeeds.
        /// </summary>
        [Bag(Name = "Crops", Inverse = true, Cascade = "all-delete-orphan")]
        [Key(1, Column = "CROPS_ID")]
        [OneToMany(2, ClassType = typeof(Crop))]
        [Browsable(false)]
        public virtual IList<Crop> Crops { get; set; }

        public CropGroup()
        {
            Crops = new List<Crop>();
            WaterNeeds = new List<WaterNeeds>();
        }
        /// <summary>
        /// Sets up the same empty lists as the parameterless constructor before the names are
        /// assigned.
        /// </summary>
        public CropGroup(string cultureGroup, string representativeCulture)
        {
            Crops = new List<Crop>();
            WaterNeeds = new List<WaterNeeds>();

            CultureGroup = cultureGroup;
            RepresentativeCulture = representativeCulture;
        }
        public virtual void AddWaterNeeds(WaterNeeds value)
        {
            WaterNeeds.Add(value);
            value.CropGroup = this;
        }
        public virtual void AddCrop(Crop value)
        {
            Crops.Add(value);
            value.CropGroup = this;
        }
        
        public override string ToString()
        {
            // Returns null when no culture group is set.
            return CultureGroup;
        }
        /// <summary>
        /// Only the ID is compared, so any two unsaved groups with ID 0 count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj is CropGroup && ((CropGroup) obj).ID == ID)
            {
                return true;
            }
            return false;
        }
        #region IDisplay Members

        [Browsable(false)]
        public virtual string Text
        {
            // Forwards to ToString, so the display text is the culture group name.
            get { return ToString(); }
        }

        #endregion

    }
}
