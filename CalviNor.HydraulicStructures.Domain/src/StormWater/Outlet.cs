/*
 * Describes a storm-water outlet link between a start node and an end node, with its rating
 * parameters. It converts the outlet type to and from the slash-separated text forms. Parsing and
 * writing use the same four strings, so each type makes the round trip.
 */
using System;
using System.IO;

namespace CalviNor.HydraulicStructures.Domain.StormWater
{
    public class Outlet : Link
    {
        public double Offset { get; set; }
        /// <summary>
        /// Numbering starts at 0, so an unset OutletType is FunctionalDepth.
        /// </summary>
        public enum OutletTypes { FunctionalDepth, TabularDepth, FunctionalHead, TabularHead}
        public OutletTypes OutletType { get; set; }
        public string QTableQCoef { get; set; }
        public double QExpon { get; set; }
        public bool Gated { get; set; }
        public virtual double Coefficient { get; set; }
        public virtual double Exponent { get; set; }
        public virtual string CurveName { get; set; }

        public Outlet()
        {
        }
        /// <summary>
        /// The description becomes the link's Name; the nodes are stored as given.
        /// </summary>
        public Outlet(string description, Node startNode, Node endNode)
        {
            Name = description;
            StartNode = startNode;
            EndNode = endNode;
        }
        public static OutletTypes ParseOutletType(string type)
        {
            // The match is exact and case-sensitive after trimming: " TABULAR/HEAD " is accepted,
            // "tabular/head" throws InvalidDataException, and a null type throws on Trim.
            if (type.Trim() == "TABULAR/HEAD")
            {
                return OutletTypes.TabularHead;
            }
            if (type.Trim() == "TABULAR/DEPTH")
            {
                return OutletTypes.TabularDepth;
            }
            if (type.Trim() == "FUNCTIONAL/DEPTH")
            {
                return OutletTypes.FunctionalDepth;
            }
            if (type.Trim() == "FUNCTIONAL/HEAD")
            {
                return OutletTypes.FunctionalHead;
            }
            throw new InvalidDataException("Invalid outet type: " + type);
        }
        public static string GetStringFromType(OutletTypes type)
        {
            // Returns the forms ParseOutletType expects, with no surrounding spaces.
            switch (type)
            {
                case OutletTypes.FunctionalDepth:
                    return "FUNCTIONAL/DEPTH";
                case OutletTypes.TabularDepth:
                    return "TABULAR/DEPTH";
                case OutletTypes.FunctionalHead:
                    return "FUNCTIONAL/HEAD";
                case OutletTypes.TabularHead:
                    return "TABULAR/HEAD";
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }
    }
}
