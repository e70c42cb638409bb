/*
 * Represents one stretch of a channel with uniform properties and converts between stored volume,
 * water depth and surface area for rectangular, trapezoidal and closed-conduit cross sections.
 * Each conversion first divides volume by Length to get the wetted cross-section area, so Length
 * must be nonzero. The rectangular and trapezoidal formulas use Geometry2 as the bottom width and
 * a slope m, which is half of Geometry3 minus Geometry2, divided by Geometry1. A closed conduit
 * treats Geometry1 as its diameter. Its depth comes from a 51-entry table read by lookup, and its
 * volume is found by bisecting over that depth function.
 */
using System;
using System.Linq;
using System.ComponentModel;
using NHibernate.Mapping.Attributes;
using Description = System.ComponentModel.DescriptionAttribute;
using CalviNor.Generic;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    /// <summary>
    /// A water container that represents a part of a channel
    /// (part with uniform properties such as length and cross section)
    /// </summary>
    [JoinedSubclass(ExtendsType = typeof(WaterContainer), DynamicUpdate = true)]
    [Key(Column = "ID")]
    [TypeConverter(typeof(ListExpandableConverter))]
    public class ChannelReach : WaterContainer
    {
        #region Channel Reach Properties
        [Property]
        [Category("ChannelReach")]
        [DisplayName("Maximum Flow")]
        [Description("The Maximum flow of the Channel Reach")]
        public virtual double MaximumFlow { get; set; }
        #endregion

        /// <summary>
        /// This is the owning side of the inverse Channel.Reaches bag.
        /// </summary>
        [ManyToOne(Column="CHANNEL_ID", ClassType=typeof(Channel))]
        [Browsable(false)]
        public virtual Channel Channel { get; set; }

        #region Basic
        [Property]
        [Category("ChannelReach ")]
        [DisplayName("Length")]
        [Description("The Length of the Channel Reach in meters")]
        public virtual double Length { get; set; }

        [ManyToOne(Column = "CHANNELREACH_ID", Cascade = "all-delete-orphan", Fetch = FetchMode.Join, Lazy = Laziness.Proxy)]
        [Category("ChannelReach")]
        [DisplayName("Cross Section")]
        [Description("The cross section of the Channel reach")]
        public virtual CrossSection CrossSection { get; set; }

        [Property]
        [Category("ChannelReach")]
        [DisplayName("Inital Water Depth")]
        [Description("The initial Water Depth of the channel reach, in meters")]
        public virtual double InitialWaterDepth { get; set; }
        #endregion



        #region Navigation Properties
        [Category("ChannelReach")]
        [DisplayName("External Name")]
        [Description("External name of the channel reach")]
        public virtual string ExternalName { get { return ExternalId; } set { ExternalId = value; } }

        #endregion
        #region Methods

        #region GetVolume Methods
        /// <summary>
        /// A rectangle's surface area is Length times width at any volume. For a trapezoid the top
        /// width at depth h is Geometry2 + 2hm: with Geometry2 = 2, m = 1 and h = 0.5 the width is
        /// 3, so a 100 m reach gives 300. Closed conduits report 0.
        /// </summary>
        public override double GetSurfaceAreaFromVolume(double volume)
        {
            switch (CrossSection.CrossSectionType)
            {
                case CrossSection.CrossSectionTypes.Rectangular:
                    return Length*CrossSection.Geometry2;
                case CrossSection.CrossSectionTypes.Trapezoidal:
                    var h = GetDepthFromVolume(volume);
                    var m = (CrossSection.Geometry3 - CrossSection.Geometry2)/2/CrossSection.Geometry1;
                    return (2*h*m + CrossSection.Geometry2)*Length;
                case CrossSection.CrossSectionTypes.ClosedConduit:
                    return 0;
                default:
                    throw new NotImplementedException("Not support Cross Section");
            }
        }
        #endregion
        #region GetVolume Methods
        /// <summary>
        /// Level is taken to be the depth above the reach bottom; no bed elevation is added.
        /// </summary>
        public override double GetLevelFromVolume(double volume)
        {
            return GetDepthFromVolume(volume);
        }
        #endregion

        #region GetDepth Methods
        public override double GetDepthFromVolume(double volume)
        {
            // ar is the wetted cross-section area per unit length.
            var ar = volume/Length;
            switch (CrossSection.CrossSectionType)
            {
                case CrossSection.CrossSectionTypes.Rectangular:
                    // For example, volume 200 over Length 100 gives ar 2, and at width 4 the depth
                    // is 0.5.
                    return ar/CrossSection.Geometry2;
                case CrossSection.CrossSectionTypes.Trapezoidal:
                    var m = (CrossSection.Geometry3 - CrossSection.Geometry2) / 2 / CrossSection.Geometry1;
                    // Solves ar = Geometry2·h + m·h² with the positive root of the quadratic:
                    // Geometry2 = 2, m = 1, ar = 3 gives n = 16 and h = (−2 + 4) / 2 = 1. When
                    // Geometry3 equals Geometry2, m is 0 and the result is NaN.
                    var n = CrossSection.Geometry2 * CrossSection.Geometry2 + 4 * m * ar;
                    return (-CrossSection.Geometry2 + Math.Sqrt(n))/(2*m);
                case CrossSection.CrossSectionTypes.ClosedConduit:
                    var referenceD = CrossSection.Geometry1/2;
                    var maxArea = Math.PI*referenceD*referenceD;
                    // The exact-equality checks catch a full or an empty conduit before the table
                    // is used.
                    if(ar == maxArea)
                    {
                        return CrossSection.Geometry1;
                    }
                    if(ar == 0)
                    {
                        return 0; // zero water depth
                    }
                    // f is the filled share of the full circular area; an overfilled value above 1
                    // makes lookup return its last entry, so the depth reported is Geometry1.
                    var f = ar/maxArea;
                    // Holds 51 depth ratios on an evenly spaced grid of area fractions, with the
                    // step 0.02 that lookup derives from the count, running from 0 to 1.
                    var table = new[]{
                0,     0.05236, 0.08369, 0.11025, 0.13423, 0.15643, 0.17755, 0.19772, 0.21704, 0.23581,
        0.25412, 0.27194, 0.28948, 0.30653, 0.32349, 0.34017, 0.35666, 0.37298, 0.38915, 0.40521,
        0.42117, 0.43704, 0.45284, 0.46858, 0.48430, 0.50000, 0.51572, 0.53146, 0.54723, 0.56305,
        0.57892, 0.59487, 0.61093, 0.62710, 0.64342, 0.65991, 0.67659, 0.69350, 0.71068, 0.72816,
        0.74602, 0.76424, 0.78297, 0.80235, 0.82240, 0.84353, 0.86563, 0.88970, 0.91444, 0.94749,
        1};
                    // The table gives a depth ratio, which is scaled by the diameter; f = 0.5
                    // gives a ratio of about 0.5, so the depth is about half of Geometry1.
                    return CrossSection.Geometry1*lookup(f, table, 51);
                default:
                    throw new NotImplementedException("Not support Cross Section");
            }
        }
        #endregion
        #region GetVolume Methods
        public override double GetVolumeFromLevel(double level)
        {
            // The level is used as the depth, matching GetLevelFromVolume.
            var h = level;
            switch (CrossSection.CrossSectionType)
            {
                case CrossSection.CrossSectionTypes.Rectangular:
                    return h * Length * CrossSection.Geometry2;
                case CrossSection.CrossSectionTypes.Trapezoidal:
                    var m = (CrossSection.Geometry3 - CrossSection.Geometry2) / 2 / CrossSection.Geometry1;
                    // The mean of the bottom width Geometry2 and the top width Geometry2 + 2mh,
                    // times h, gives the area: Geometry2 = 2, m = 1, h = 1 gives 3 per metre,
                    // which is the inverse of the depth example above.
                    return ((CrossSection.Geometry2 + 2 * m * h + CrossSection.Geometry2)/2) * Length * h;
                case CrossSection.CrossSectionTypes.ClosedConduit:
                    // The inverse of GetDepthFromVolume by the same table: bisects between empty
                    // and full for the filled-area fraction whose depth ratio is h/Geometry1.
                    double low = 0, high = Math.PI * CrossSection.Geometry1 * CrossSection.Geometry1 / 4 * Length;
                    // After 60 halvings the bracket is negligibly small. A level above Geometry1
                    // keeps moving low up, so the result is the full-pipe volume, and a level of 0
                    // or less returns almost 0.
                    for (var k = 0; k < 60; k++)
                        if (GetDepthFromVolume((low + high) / 2) < h) low = (low + high) / 2; else high = (low + high) / 2;
                    return (low + high) / 2;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        #endregion

        #endregion



        #region Linear Interpolation Algorithm
        /// <summary>
        /// Interpolates table values over evenly spaced x points from 0 to 1, with step dx =
        /// 1/(nItems − 1), which is 0.02 for 51 items.
        /// </summary>
        private double lookup(double x, double[] table, int nItems)
        {
            var dx = 1.0/(nItems - 1);
            double x2, x1, y;
            //Param LookupValue "User-given value"
            var i = (int) (x/dx); /* truncation */
            //Param Table "Working Array"
            if (i >= nItems - 1)
            {
                // An x at the last grid point or beyond returns the last entry without
                // interpolating.
                return table[nItems - 1];
            }
            // x2 is the lower grid point of the interval and x1 the upper one.
            x2 = i*dx;
            x1 = (i + 1)*dx;
            y = table[i] + (x - x2)*(table[i + 1] - table[i])/dx;
            // In the first two intervals a quadratic term through points i, i+1 and i+2 refines
            // the straight-line value; it is kept only if the refined value is positive.
            if (i < 2)
            {
                var yp = y + (x - x2)*(x - x1)/(dx*dx)*(table[i]/2 - table[i + 1] + table[i + 2]/2);
                if (yp > 0)
                {
                    y = yp;
                }
            }
            // A negative x truncates to index 0 and can interpolate below zero, so results are
            // clamped at 0.
            if (y < 0)
            {
                y = 0;
            }
            return y;
        }
        #endregion
    }
}
