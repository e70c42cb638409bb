/*
 * Describes a storm-water weir link between two nodes and converts its type to and from text. The
 * three-argument constructor also builds a straight two-point line geometry from the nodes'
 * coordinates. Parsing ignores case and accepts five names. Writing returns the upper-case forms,
 * so every type makes the round trip.
 */
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using System;
namespace CalviNor.HydraulicStructures.Domain.StormWater
{
    [Serializable]
    public class Weir : Link
    {
        public virtual double ElevationGround { get; set; }
        public virtual bool SetInvertEqualToGroundElevation { get; set; }
        public virtual double ElevationInvert { get; set; }
        public virtual WeirTypes WeirType { get; set; }
        /// <summary>
        /// Numbering starts at 0, so an unset WeirType is Transverse.
        /// </summary>
        public enum WeirTypes { Transverse, Sideflow, VNotch, Trapezoidal, Roadway }
        public double CrestHeight { get; set; }

        public Weir()
        {
        }
       
        public Weir(string description, Node startNode, Node endNode)
        {
            Name = description;
            StartNode = startNode;
            EndNode = endNode;
            // Both nodes must already have a geometry with a coordinate; the line runs from the
            // start node's point to the end node's point, built by the default factory.
            Geometry = GeometryFactory.Default.CreateLineString(new Coordinate[] {startNode.Geometry.Coordinate, endNode.Geometry.Coordinate});
        }

        public static WeirTypes ParseWeirType(string value)
        {
            // The comparison ignores case, so "v-notch" is accepted but "VNOTCH" without the
            // hyphen reaches the throw.
            if (StringComparer.InvariantCultureIgnoreCase.Equals(value, "TRANSVERSE"))
            {
                return WeirTypes.Transverse;
            }
            if (StringComparer.InvariantCultureIgnoreCase.Equals(value, "SIDEFLOW"))
            {
                return WeirTypes.Sideflow;
            }
            if (StringComparer.InvariantCultureIgnoreCase.Equals(value, "V-NOTCH"))
            {
                return WeirTypes.VNotch;
            }
            if (StringComparer.InvariantCultureIgnoreCase.Equals(value, "TRAPEZOIDAL"))
            {
                return WeirTypes.Trapezoidal;
            }
            if (StringComparer.InvariantCultureIgnoreCase.Equals(value, "ROADWAY"))
            {
                return WeirTypes.Roadway;
            }
            throw new NotImplementedException("Unable to parse SWMM weir type: " + value);
        }
        public static string GetWeirString(WeirTypes weirType)
        {
            // Each string written here is one that ParseWeirType accepts.
            switch (weirType)
            {
                case WeirTypes.Transverse:
                    return "TRANSVERSE";
                case WeirTypes.Sideflow:
                    return "SIDEFLOW";
                case WeirTypes.VNotch:
                    return "V-NOTCH";
                case WeirTypes.Trapezoidal:
                    return "TRAPEZOIDAL";
                case WeirTypes.Roadway:
                    return "ROADWAY";
                default:
                    throw new ArgumentOutOfRangeException("weirType", weirType, null);
            }
        }
    }
}
