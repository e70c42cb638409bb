/*
 * Groups center line coordinates, cross sections and node IDs as three lists, and nothing ties
 * their lengths together.
 */
using System.Collections.Generic;
using CalviNor.Shared.Domain;
using GeoAPI.Geometries;


namespace CalviNor.Shared.Business
{
    public class RiverInfo
    {
        public IList<Coordinate> RiverCenterLinePoints { get; set; }
        public IList<CrossSection> CrossSectionPointsList { get; set; }
        public IList<int> RiverNodeIds { get; set; }
    }
}
