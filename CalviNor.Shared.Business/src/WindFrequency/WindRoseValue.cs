/*
 * Holds one wind rose sector: its compass direction, percentage and average velocity. The string
 * constructor maps the direction text through GetDirectionFromString, which accepts the sixteen
 * point names in any letter case and with surrounding spaces, and returns Unknown for anything
 * else.
 */
using CalviNor.Utils;
using MathNet.Numerics;

namespace CalviNor.Shared.Business.WindFrequency
{
    public class WindRoseValue
    {
        /// <summary>
        /// Sixteen compass points in clockwise order from north, plus Unknown for text that matches
        /// none of them.
        /// </summary>
        public enum WindRoseDirections
        {
            N,
            NNE,
            NE,
            ENE,
            E,
            ESE,
            SE,
            SSE,
            S,
            SSW,
            SW,
            WSW,
            W,
            WNW,
            NW,
            NNW,
            Unknown
        }

        public WindRoseDirections Direction { get; set; }
        /// <summary>
        /// Stored as parsed, with no range check, so values outside 0 to 100 pass through
        /// unchanged.
        /// </summary>
        public double Precentage { get; set; }
        public double AverageVelocity { get; set; }

        public WindRoseValue()
        {

        }

        public WindRoseValue(string direction, double percentage, double averageVelocity)
        {
            Direction = GetDirectionFromString(direction);
            Precentage = percentage;
            AverageVelocity = averageVelocity;
        }

        public static WindRoseDirections GetDirectionFromString(string value)
        {
            // Trimming and upper-casing first means " nne " maps to NNE; a null value throws
            // before the switch is reached, while "" or "North" give Unknown.
            switch (value.Trim().ToUpper())
            {
                case "N":
                    return WindRoseDirections.N;
                case "NNE":
                    return  WindRoseDirections.NNE;
                case "NE":
                    return WindRoseDirections.NE;
                case "ENE":
                    return WindRoseDirections.ENE;
                case "E":
                    return WindRoseDirections.E;
                case "ESE":
                    return  WindRoseDirections.ESE;
                case "SE":
                    return  WindRoseDirections.SE;
                case "SSE":
                    return  WindRoseDirections.SSE;
                case "S":
                    return  WindRoseDirections.S;
                case "SSW":
                    return  WindRoseDirections.SSW;
                case "SW":
                    return  WindRoseDirections.SW;
                case "WSW":
                    return  WindRoseDirections.WSW;
                case "W":
                    return  WindRoseDirections.W;
                case "WNW":
                    return  WindRoseDirections.WNW;
                case "NW":
                    return  WindRoseDirections.NW;
                case "NNW":
                    return  WindRoseDirections.NNW;
                default:
                    return  WindRoseDirections.Unknown;
            }
        }
    }
}
