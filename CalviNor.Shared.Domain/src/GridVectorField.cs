/*
 * Holds a two-component vector for each cell of a Grid in X and Y arrays sized IUB by JUB, with a
 * matching Mapping mask that marks the cells that carry data. Modulus and rotation are computed
 * per cell from X and Y, and unmapped cells give 0. Mininum and Maximum compute the modulus range
 * on first read and cache it in two fields, and a lock guards those fields during the parallel
 * scan. The static interpolation builds a new field on the first input's grid by weighting two
 * timed fields linearly in time.
 */
using System;
using System.Threading.Tasks;

namespace CalviNor.Shared.Domain
{
    public class GridVectorField
    {
        public Grid Grid
        {
            get;
            set;
        }
        public float[,] X
        {
            get;
            set;
        }
        public float[,] Y
        {
            get;
            set;
        }
        /// <summary>
        /// True marks a cell with data; the per-cell calculations here read X and Y only where this
        /// is true.
        /// </summary>
        public bool[,] Mapping
        {
            get;
            set;
        }
        /// <summary>
        /// Time stamp used by InterpolatedGridVectorFieldInTime; if either input has none, that
        /// method does not interpolate.
        /// </summary>
        public DateTime? Instant
        {
            get;
            set;
        }
        public int SRID
        {
            get;
            set;
        }
        /// <summary>
        /// NaN means not yet computed: the getters below call CalculateMinMax on the first read and
        /// return the cached values on later reads.
        /// </summary>
        private double minValue = double.NaN;
        private double maxValue = double.NaN;
        private readonly object minMaxLock = new object();
        public double Mininum
        {
            get
            {
                if (double.IsNaN(this.minValue))
                    this.CalculateMinMax();
                return this.minValue;
            }
        }
        public double Maximum
        {
            get
            {
                if (double.IsNaN(this.maxValue))
                    this.CalculateMinMax();
                return this.maxValue;
            }
        }
        public GisDataItemTypes GisDataItemType
        {
            get
            {
                return GisDataItemTypes.GridData;
            }
        }
        /// <summary>
        /// Leaves Grid and all three arrays null, so they must be assigned before any calculation
        /// or indexer use.
        /// </summary>
        public GridVectorField()
        {
        }
        public GridVectorField(Grid grid)
        {
            this.Grid = grid;
            // Arrays are sized IUB by JUB, so valid indices run from 0 to IUB-1 and from 0 to
            // JUB-1.
            this.X = new float[this.Grid.IUB, this.Grid.JUB];
            this.Y = new float[this.Grid.IUB, this.Grid.JUB];
            this.Mapping = new bool[this.Grid.IUB, this.Grid.JUB];
        }
        public GridVectorField(Grid grid, GridData x, GridData y)
        {
            this.Grid = grid;
            this.X = new float[this.Grid.IUB, this.Grid.JUB];
            this.Y = new float[this.Grid.IUB, this.Grid.JUB];
            this.Mapping = new bool[this.Grid.IUB, this.Grid.JUB];
            // Rows are copied in parallel; each iteration writes only its own row i, so the loop
            // needs no lock.
            Parallel.For(0, this.Grid.IUB, delegate (int i)
            {
                for (int j = 0; j < this.Grid.JUB; j++)
                {
                    this.X[i, j] = Convert.ToSingle(x.Values[i, j]);
                    this.Y[i, j] = Convert.ToSingle(y.Values[i, j]);
                    // The mask comes from x alone; y's mask is not read.
                    this.Mapping[i, j] = x.Mapping[i, j];
                }
            });
        }
        // Return module value
        [Obsolete("Use method GetModulus instead")]
        public double[,] GetModulusArray()
        {
            double[,] modulus = new double[this.Grid.IUB, this.Grid.JUB];
            Parallel.For(0, this.Grid.IUB, delegate (int i)
            {
                for (int j = 0; j < this.Grid.JUB; j++)
                {
                    if (this.Mapping[i, j])
                    {
                        // X*X and Y*Y are multiplied in float precision before Math.Sqrt widens
                        // the sum to double; X=3, Y=4 gives 5.
                        modulus[i, j] = Math.Sqrt(this.X[i, j] * this.X[i, j] + this.Y[i, j] * this.Y[i, j]);
                    }
                    else
                    {
                        modulus[i, j] = 0.0;
                    }
                }
            });
            return modulus;
        }
        [Obsolete("Use method GetModulus instead")]
        public double[,] GetRotationArray()
        {
            // Unmapped cells are never written and keep the array default of 0.
            double[,] rotation = new double[this.Grid.IUB, this.Grid.JUB];
            Parallel.For(0, this.Grid.IUB, delegate (int i)
            {
                for (int j = 0; j < this.Grid.JUB; j++)
                {
                    if (this.Mapping[i, j])
                    {
                        double value = this.GetModulus(i, j);
                        if (value > 1E-15)
                        {
                            // Asin gives -90..90 degrees, X<0 mirrors that to 90..270, negative
                            // angles wrap into 0..360, and the sign then flips, so results fall in
                            // -360..0: X=1,Y=1 gives -45; X=-1,Y=1 gives 135 and then -135;
                            // X=1,Y=-1 gives -45, wraps to 315 and ends as -315.
                            double angle = Math.Asin(this.Y[i, j] / value) * 180.0 / Math.PI;
                            if (this.X[i, j] < 0f)
                            {
                                angle = 180.0 - angle;
                            }
                            if (angle < 0.0)
                            {
                                angle += 360.0;
                            }
                            angle *= -1.0;
                            rotation[i, j] = angle;
                        }
                        else
                        {
                            rotation[i, j] = 0.0;
                        }
                    }
                }
            });
            return rotation;
        }
        public double GetModulus(int i, int j)
        {
            if (this.Mapping[i, j])
            {
                return Math.Sqrt(this.X[i, j] * this.X[i, j] + this.Y[i, j] * this.Y[i, j]);
            }
            return 0.0;
        }
        public double GetRotation(int i, int j)
        {
            if (this.Mapping[i, j])
            {
                double value = this.GetModulus(i, j);
                // Moduli at or below 1e-10 yield 0; GetRotationArray uses 1e-15 as its threshold
                // instead.
                if (value > 1E-10)
                {
                    // When |Y| is within 1e-7 of the modulus, the vector lies almost along Y and
                    // the result is returned without calling Asin. The two constants equal what
                    // the formula gives: for Y=1, 90 is negated to -90; for Y=-1, -90 wraps to 270
                    // and is negated to -270.
                    if (Math.Abs(Math.Abs((double)this.Y[i, j]) - value) > 1E-07)
                    {
                        double angle = Math.Asin(this.Y[i, j] / value) * 180.0 / Math.PI;
                        if (this.X[i, j] < 0f)
                        {
                            angle = 180.0 - angle;
                        }
                        if (angle < 0.0)
                        {
                            angle += 360.0;
                        }
                        angle *= -1.0;
                        return angle;
                    }
                    else
                        return (this.Y[i, j] > 0f) ? -90 : -270;
                }
                return 0.0;
            }
            return 0.0;
        }
        private void CalculateMinMax()
        {
            // Seeding with the opposite extremes lets the first mapped modulus replace both; if no
            // cell is mapped, the fields stay at double.MaxValue and double.MinValue, are no
            // longer NaN, and are returned as they are.
            this.minValue = double.MaxValue;
            this.maxValue = double.MinValue;
            Parallel.For(0, this.Grid.IUB, delegate (int i)
            {
                for (int j = 0; j < this.Grid.JUB; j++)
                {
                    if (this.Mapping[i, j])
                    {
                        double value = this.GetModulus(i, j);
                        // The lock serializes updates from the parallel rows, so each Min and Max
                        // compares against the latest shared values.
                        lock (this.minMaxLock)
                        {
                            this.minValue = Math.Min(this.minValue, value);
                            this.maxValue = Math.Max(this.maxValue, value);
                        }
                    }
                }
            });
        }
        public static GridVectorField InterpolatedGridVectorFieldInTime(DateTime instant, GridVectorField gridWindX1, GridVectorField gridWindX2)
        {
            // Needs both instants, and they must differ because t1+t2 is the divisor; otherwise
            // the first input object itself is returned, not a copy.
            if (gridWindX2.Instant.HasValue && gridWindX1.Instant.HasValue && gridWindX1.Instant.Value != gridWindX2.Instant.Value)
            {
                GridVectorField currentDataSet = new GridVectorField(gridWindX1.Grid);
                // t1 is the seconds since the first field and t2 the seconds until the second, so
                // each field is weighted by its distance to the other. With the first field at
                // 00:00, the second at 06:00 and the instant at 02:00, t1=7200 and t2=14400, so X
                // values 3 and 9 blend to (3*14400+9*7200)/21600 = 5.
                float t1 = Convert.ToSingle((instant - gridWindX1.Instant.Value).TotalSeconds);
                float t2 = Convert.ToSingle((gridWindX2.Instant.Value - instant).TotalSeconds);
                Parallel.For(0, currentDataSet.Grid.IUB, delegate(int i)
                {
                    for (int j = 0; j < currentDataSet.Grid.JUB; j++)
                    {

                        // The mask is taken from the first field only.
                        currentDataSet.Mapping[i, j] = gridWindX1.Mapping[i, j];
                        if (currentDataSet.Mapping[i, j])
                        {
                            // An instant outside the two field times makes one weight negative, so
                            // the result is extrapolated along the same line.
                            currentDataSet.X[i, j] = (gridWindX1.X[i, j] * t2 + gridWindX2.X[i, j] * t1) / (t1 + t2);
                            currentDataSet.Y[i, j] = (gridWindX1.Y[i, j] * t2 + gridWindX2.Y[i, j] * t1) / (t1 + t2);
                        }
                        else
                        {
                            // Unmapped cells get float.MinValue in both components rather than 0.
                            currentDataSet.X[i, j] = float.MinValue;
                            currentDataSet.Y[i, j] = float.MinValue;
                        }
                    }

                });
                return currentDataSet;
            }
            return gridWindX1;
        }
    }
}
