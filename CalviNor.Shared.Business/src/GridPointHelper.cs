/*
 * Extends GridPoint with an ID, a point geometry, a network node ID, a node grid point ID, a
 * start-bank flag, the BankGridPointUpID and BankGridPointDownID links and an interpolation
 * fraction.
 */
using CalviNor.Shared.Domain;
using GeoAPI.CoordinateSystems.Transformations;
using GeoAPI.Geometries;
using MathNet.Numerics.LinearAlgebra.Double;


namespace CalviNor.Shared.Business
{
    public class GridPointHelper :GridPoint
    {
        public int ID { get; set; }
        public IPoint Point { get; set; }
        public int NetworkNodeID { get; set; }
        public int NodeGridPointID { get; set; }
        public bool IsStartBank { get; set; }
        public int BankGridPointUpID { get; set; }
        public int BankGridPointDownID { get; set; }
        public double InterpolationFraction { get; set; }
    }
}
