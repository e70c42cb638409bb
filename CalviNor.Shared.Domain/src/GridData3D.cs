using System;
using System.Linq;

namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// Represents a 3D grid with information about geographical coordinates, 
    /// mapping information and another data values
    /// </summary>
    public class GridData3D
    {
        #region private fields
        /// <summary>
        /// NaN marks the range as not yet computed. Both bounds are filled in together on the first
        /// read of either Mininum or Maximum.
        /// </summary>
        private double minValue = double.NaN;
        private double maxValue = double.NaN;
        #endregion

        #region constructors

        /// <summary>
        /// Creates an uninitialized GridData3D instance. Mainly for deserialization purpouses.
        /// </summary>
        public GridData3D() 
        {
        }

        /// <summary>
        /// Creates a GridData3D with a data grid and umber of layers
        /// </summary>
        /// <param name="grid">The grid with geographic coordinates</param>
        /// <param name="numberOfLayers">The number of layers</param>
        public GridData3D(Grid grid, int numberOfLayers)
        {
            this.Grid = grid;
            this.KUB = numberOfLayers;
            // The arrays are indexed [i, j, k] and sized by the grid's IUB and JUB plus the layer
            // count. For example, IUB 10, JUB 20 and 3 layers give 600 cells.
            this.Values = new double[this.Grid.IUB, this.Grid.JUB, KUB];
            this.Mapping = new bool[this.Grid.IUB, this.Grid.JUB, KUB];
        }

        #endregion

        #region public properties
        /// <summary>
        /// Gets or sets the used 3D grid in grid data calculations
        /// </summary>
        public Grid Grid { get; set; }
        /// <summary>
        /// Gets or sets the 3D array used to store grid values 
        /// </summary>
        public double[,,] Values { get; set; }

        /// <summary>
        /// Gets or sets the grid mapping information (basin deactivation)
        /// </summary>
		public bool[, ,] Mapping { get; set; }

        /// <summary>
        /// Gets or sets the grid instant
        /// </summary>
        public DateTime? Instant { get; set; }

        /// <summary>
        /// Gets or sets the number of layers
        /// </summary>
        public int KUB { get; set; }

        /// <summary>
        /// Gets or sets the grid values fill value used for  invalid values
        /// </summary>
        public double FillValue { get; set; }

        /// <summary>
        /// Gets the minimum value defined in the grid
        /// </summary>
        public double Mininum
        {
            get
            {
                // The result is cached. Changing Values or Mapping later does not reset it, so
                // stale bounds are returned.
                if (double.IsNaN(this.minValue)) 
                {
                    this.minValue = double.MaxValue;
                    this.maxValue = double.MinValue;
                    for (int i = 0; i < this.Grid.IUB; i++)
                    {
                        for (int j = 0; j < this.Grid.JUB; j++)
                        {
                            for (int k = 0; k < this.KUB; k++)
                            {
                                // Only cells whose Mapping is true take part. If no cell is
                                // mapped, the minimum stays double.MaxValue and the maximum stays
                                // double.MinValue.
                                if ((this.Mapping[i, j, k]))
                                {
                                    this.minValue = Math.Min(this.minValue, this.Values[i, j, k]);
                                    this.maxValue = Math.Max(this.maxValue, this.Values[i, j, k]);
                                }
                            }
                        }
                    }
                }
                return this.minValue;
            }
        }

        /// <summary>
        /// Gets the maximum value defined in the grid
        /// </summary>
        public double Maximum
        {
            get
            {
                // This runs the same scan as Mininum, so whichever property is read first fills in
                // both cached bounds.
                if (double.IsNaN(this.maxValue))
                {
                    this.minValue = double.MaxValue;
                    this.maxValue = double.MinValue;
                    for (int i=0; i < this.Grid.IUB; i++)
                    {
                        for (int j = 0; j < this.Grid.JUB; j++)
                        {
                            for (int k = 0; k < this.KUB; k++)
                            {
                                if ((this.Mapping[i, j, k]))
                                {
                                    this.minValue = Math.Min(this.minValue, this.Values[i, j, k]);
                                    this.maxValue = Math.Max(this.maxValue, this.Values[i, j, k]);
                                }
                            }
                        }
                    }
                }
                return this.maxValue;
            }
        }
        #endregion

    }
}
