/*
 * Holds a path through a Network as a list of reaches, plus a cost that starts at double.MaxValue
 * so any computed cost compares lower.
 */
using System.Collections.Generic;

namespace CalviNor.Shared.Domain
{
    public class NetworkPath
    {
        public int ID { get; set; }
        public Network Network { get; set; }
        public IList<NetworkReach> Reaches { get; set; }
        public double Cost { get; set; }

        public NetworkPath(Network network, int id)
        {
            this.ID = id;
            this.Network = network;
            this.Reaches = new List<NetworkReach>();
            this.Cost = double.MaxValue;
        }

        /// <summary>
        /// Two paths are equal when both are NetworkPath objects with the same ID; network, reaches
        /// and cost are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj == null)
            { 
                return false;
            }
            else if(obj is NetworkPath && ((NetworkPath)obj).ID == this.ID)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override string ToString()
        {
            return ID.ToString();
        }
    }
}
