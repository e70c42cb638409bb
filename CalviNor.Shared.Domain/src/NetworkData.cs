#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
#endregion

namespace CalviNor.Shared.Domain
{
    public class NetworkData
    {
        #region Properties

        public IList<double> DataValues { get; set; }

        /// <summary>
        /// Gets the maximum value in any node of the reach. 
        /// </summary>
        public double Maximum
        {
            get
            {
                // First() throws on an empty list. Sorting costs O(n log n) just to get one
                // extreme value.
                return (DataValues.OrderByDescending(d => d).First());
            }
        }

        /// <summary>
        /// Gets the minimum value in any node of the reach.
        /// </summary>
        public double Mininum
        {
            get
            {
                return (DataValues.OrderBy(d => d).First());
            }
        }

        public DateTime? Instant { get; set; }

        public Network Network { get; set; }

        #endregion

        #region Constructor

        public NetworkData()
        {
            DataValues = new List<double>();
        }

        #endregion
    }
}
