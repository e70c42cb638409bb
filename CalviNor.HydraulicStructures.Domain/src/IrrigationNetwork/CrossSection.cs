/*
 * Describes the shape of a channel reach's cross section as an NHibernate entity. It stores a
 * CrossSectionTypes value plus three numeric geometry parameters whose meaning depends on that
 * type, as their property-grid descriptions spell out. The TypeConverter and Browsable attributes
 * control how it appears in a property grid, with ID and the owning ChannelReach hidden.
 */
using CalviNor.Generic;
using CalviNor.Generic.Data;
using NHibernate.Mapping.Attributes;

using System.ComponentModel;

using Description=System.ComponentModel.DescriptionAttribute;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    [Class(DynamicUpdate = true), TypeConverter(typeof(ListExpandableConverter))]
    public class CrossSection
    {
        /// <summary>
        /// Values start at 1, so an unset CrossSectionType of 0 matches no member.
        /// </summary>
        public enum CrossSectionTypes
        {
            Rectangular = 1,
            Trapezoidal = 2,
            ClosedConduit = 3,
        }

        [Id(Name = "ID"), Generator(1, Class = "native"), Browsable(false)]
        public virtual long ID { get; set; }

        [Property, EnumList(typeof(CrossSectionTypes)), Category("Base"), @Description("Section Type "), DisplayName("The Cross Section Section Type")]
        public virtual CrossSectionTypes CrossSectionType { get; set; }

        [Property, Category("Base"), DisplayName("Geometry 1 "), @Description("The Geometry1 parameter is: " +
        "\n" + " 1. Rectangular channels: Height of the Channel" +
        "\n" + " 2. Trapzoidal channels: Height of the Channel" +
        "\n" + " 3. Conduits: Diameter of the conduit")]
        public virtual double Geometry1 { get; set; }

        [Property, Category("Base"), DisplayName("Geometry 2 "), @Description("The Geometry2 parameter is: " +
        "\n" + " 1. Rectangular channels: Width of the Channel" +
        "\n" + " 2. Trapzoidal channels: Bottom Width of the Channel\n 3. Conduits: Not applicable")]
        public virtual double Geometry2 { get; set; }

        /// <summary>
        /// Used only by trapezoidal sections; together with Geometry1 and Geometry2 it gives
        /// height, bottom width and top width.
        /// </summary>
        [Property, Category("Base"), DisplayName("Geometry 3 "), @Description("The Geometry3 parameter is: " +
        "\n" + " 1. Rectangular channels: Not applicable" +
        "\n" + " 2. Trapzoidal channels: Top Width of the channels" +
        "\n" + " 3. Conduits: Not applicable")]
        public virtual double Geometry3 { get; set; }

        /// <summary>
        /// Optional many-to-one with no NotNull, so a section can exist without a reach.
        /// </summary>
        [ManyToOne(Column = "CHANNELREACH_ID", ClassType = typeof(ChannelReach)), Browsable(false)]
        public virtual ChannelReach ChannelReach { get; set; }

        public override string ToString()
        {
            // Enum.GetName returns the member name, e.g. "Trapezoidal" for 2, and returns null for
            // a stored value outside 1–3.
            return System.Enum.GetName(typeof(CrossSectionTypes), this.CrossSectionType);
        }
    }
}
