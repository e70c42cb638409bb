/*
 * Stores one modulus, rotation and mapping flag per reach of a Network, indexed in Network.Reaches
 * order, plus a cached minimum and maximum of the modulus. CalculateRotation turns each reach's
 * direction into an angle, reversing it when the modulus is negative. Modulus must therefore be
 * filled before CalculateRotation is called.
 */
using System;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;

namespace CalviNor.Shared.Domain
{
    #region

    /// <summary>
    /// Vector field associated to network nodes
    /// </summary>
    public class NodeVectorField
    {
        

        #region Properties

        public Network Network { get; set; }
        public double[] Modulus { get; set; }
        public double[] Rotation { get; set; }
        public bool[] Mapping { get; set; }
        public DateTime? Instant { get; set; }
        public int SRID { get; set; }

        /// <summary>
        /// Minimum and Maximum share one lazy scan: the first read of either fills both caches.
        /// Later changes to Modulus are not reflected, and an empty network leaves double.MaxValue
        /// and double.MinValue.
        /// </summary>
        public double Mininum
        {
            get
            {
                if (double.IsNaN(minValue))
                {
                    minValue = double.MaxValue;
                    maxValue = double.MinValue;
                    for (int i = 0; i < Network.Reaches.Count; i++)
                    {
                        minValue = Math.Min(minValue, this.Modulus[i]);
                        maxValue = Math.Max(maxValue, this.Modulus[i]);
                    }
                }

                return minValue;
            }
        }

        public double Maximum
        {
            get
            {
                if (double.IsNaN(minValue))
                {
                    minValue = double.MaxValue;
                    maxValue = double.MinValue;
                    for (int i = 0; i < Network.Reaches.Count; i++)
                    {
                        minValue = Math.Min(minValue, this.Modulus[i]);
                        maxValue = Math.Max(maxValue, this.Modulus[i]);
                    }
                }

                return maxValue;
            }
        }

        public GisDataItemTypes GisDataItemType
        {
            get { return GisDataItemTypes.GridData; }
        }

        public string ProjProjectionString { get; set; }

        public Envelope Envelope
        {
            get { return this.Network.Envelope; }
        }

        #endregion

        #region Constructors

        public NodeVectorField()
        { }

        public NodeVectorField(Network network)
        {
            this.Network = network;
            // Each array has one slot per reach, indexed like Network.Reaches.
            Modulus = new double[Network.Reaches.Count];
            Mapping = new bool[Network.Reaches.Count];
            Rotation = new double[Network.Reaches.Count];
        }

        #endregion

        #region Methods

        /// <summary>
        /// Rotation is the negated direction angle in degrees. asin(dy/length) gives -90 to 90, a
        /// westward dx mirrors it to 180 minus that, negatives get 360 added, and the sign then
        /// flips, so results lie in (-360, 0]. Due north: 90 becomes -90. Due west: 0 becomes 180,
        /// then -180. South-east at 45 degrees: -45 becomes 315, then -315.
        /// </summary>
        public void CalculateRotation()
        {
            double rotation;
            int i = 0;
            foreach (var reach in Network.Reaches)
            {
                var h = reach.DownStreamNode.Coordinate.Distance(reach.UpStreamNode.Coordinate);
                double c;
                double o;
                // A negative modulus reverses the direction, so it runs from the downstream node
                // to the upstream node.
                if (Modulus[i] < 0)
                {
                    c = reach.UpStreamNode.Coordinate.X - reach.DownStreamNode.Coordinate.X;
                    o = reach.UpStreamNode.Coordinate.Y - reach.DownStreamNode.Coordinate.Y;
                }
                else
                {
                    c = reach.DownStreamNode.Coordinate.X - reach.UpStreamNode.Coordinate.X;
                    o = reach.DownStreamNode.Coordinate.Y - reach.UpStreamNode.Coordinate.Y;
                }

                // Nodes at the same coordinate make h zero, which gives NaN.
                rotation = (Math.Asin(o/h)*180/Math.PI);

                if (c < 0)
                {
                    rotation = 180 - rotation;
                }


                if (rotation < 0)
                {
                    rotation += 360;
                }

                rotation *= -1;

                Rotation[i] = rotation;

                i++;
            }
        }

        #endregion
        
        #region Attributtes
        
        /// <summary>
        /// NaN marks the minimum/maximum cache as not yet filled.
        /// </summary>
        private double minValue = double.NaN;
        private double maxValue = double.NaN;
        
        #endregion
    }

    #endregion

}
