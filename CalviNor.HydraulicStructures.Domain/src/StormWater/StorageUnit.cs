/*
 * Describes a storm-water storage node with depth limits, coefficients and a shape curve, and
 * converts the curve type to and from text. Parsing ignores case and accepts only "Functional" and
 * "Tabular"; writing returns those words in mixed case, which parse back.
 */
using System;
using CalviNor.HydraulicStructures.Domain.StormWater;

namespace CalviNor.HydraulicStructures.Domain.StormWater
{
    [Serializable]
    public class StorageUnit : Node
    {
        /// <summary>
        /// Numbering starts at 1, so an unset CurveType is 0, which GetStorageUnitCurveType
        /// rejects.
        /// </summary>
        public enum StorageUnitCurveTypes
        {
            Functional = 1,
            Tabular
        };
        public virtual double MaxDepth { get; set; }
        public virtual double InitialDepth { get; set; }
        public virtual StorageUnitCurveTypes CurveType { get; set; }
        public virtual double Coefficient { get; set; }
        public virtual double Exponent { get; set; }
        public virtual double Constant { get; set; }
        public virtual string CurveNameParams { get; set; }
        public virtual DataCurve ShapeCurve { get; set; }

        public static StorageUnitCurveTypes ParseStorageUnitCurveType(string value)
        {
            // "FUNCTIONAL" and "functional" both match; a null value matches neither name and
            // reaches the throw.
            if (StringComparer.InvariantCultureIgnoreCase.Equals(value, "Functional"))
            {
                return StorageUnitCurveTypes.Functional;
            }
            if (StringComparer.InvariantCultureIgnoreCase.Equals(value, "Tabular"))
            {
                return StorageUnitCurveTypes.Tabular;
            }
            throw new NotImplementedException("Unable to parse storage unite curve Type: " + value);
        }
        public static string GetStorageUnitCurveType(StorageUnitCurveTypes storageUnitCurveType)
        {
            // The mixed-case strings parse back because ParseStorageUnitCurveType ignores case.
            switch (storageUnitCurveType)
            {
                case StorageUnitCurveTypes.Functional:
                    return "Functional";
                case StorageUnitCurveTypes.Tabular:
                    return "Tabular";
                default:
                    throw new ArgumentOutOfRangeException("storageUnitCurveType", storageUnitCurveType, null);
            }
        }
        public StorageUnit()
        {
        }
    }
}
