/*
 * Describes a storm-water outfall node and converts its type between text and the enum.
 * ParseOutfallType accepts five names in any letter case and throws NotImplementedException for
 * anything else. GetOutfallString writes those same five in upper case and throws for the rest.
 * Only Free, Normal, Fixed, Tidal and TimeSeries make the round trip, while the other four members
 * can be set on Type but cannot be parsed or written.
 */
using System;
namespace CalviNor.HydraulicStructures.Domain.StormWater
{
    [Serializable]
    public class OutFall : Node
    {
        /// <summary>
        /// Numbering starts at 1, so an unset Type is 0, which GetOutfallString rejects.
        /// </summary>
        public enum OutFallTypes
        {
            Free = 1,
            Normal,
            Fixed,
            Tidal,
            TimeSeries,
            TimeElevation_Curve,
            User_Defined_Tailwater,
            ElevationFlow_Curve,
            Boundary_Element
        } ;
        public virtual OutFallTypes Type { get; set; }
        public virtual double ElevationGround { get; set; }
        public virtual bool SetInvertEqualToGroundElevation { get; set; }
        public virtual double ElevationInvert { get; set; }
        public virtual string StageData { get; set; }
        public virtual bool TidalGate { get; set; }
        public string RouteTo { get; set; }

        public OutFall()
        {
        }
        public static OutFallTypes ParseOutfallType(string value)
        {
            // The invariant case-insensitive comparer accepts "FREE" and "free" alike; a null
            // value matches none of the names and reaches the throw.
            if (StringComparer.InvariantCultureIgnoreCase.Equals(value, "Free"))
            {
                return OutFallTypes.Free;
            }
            if (StringComparer.InvariantCultureIgnoreCase.Equals(value, "Fixed"))
            {
                return OutFallTypes.Fixed;
            }
            if (StringComparer.InvariantCultureIgnoreCase.Equals(value, "Normal"))
            {
                return OutFallTypes.Normal;
            }
            if (StringComparer.InvariantCultureIgnoreCase.Equals(value, "Tidal"))
            {
                return OutFallTypes.Tidal;
            }
            if (StringComparer.InvariantCultureIgnoreCase.Equals(value, "TimeSeries"))
            {
                return OutFallTypes.TimeSeries;
            }
           // String concatenation turns a null value into an empty name in the message.
           throw new NotImplementedException("Unable to parse swim outfall Type: " + value);

        }
        public static string GetOutfallString(OutFallTypes outFall)
        {
            // Upper-case output parses back because ParseOutfallType ignores case; "TIMESERIES"
            // matches "TimeSeries".
            switch (outFall)
            {
                case OutFallTypes.Free:
                    return "FREE";
                case OutFallTypes.Normal:
                    return "NORMAL";
                case OutFallTypes.Fixed:
                    return "FIXED";
                case OutFallTypes.Tidal:
                    return "TIDAL";
                case OutFallTypes.TimeSeries:
                    return "TIMESERIES";
                default:
                    throw new ArgumentOutOfRangeException("outFall", outFall, null);
            }
        }
    }
}
