using DotSpatial.Projections;

namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// Used for converting e.g. the coordinates from LatLon to another coordinate system
    /// </summary>
    public interface IReprojectable
    {
        /// <summary>
        /// Gets or sets the name of the projection
        /// </summary>
        string ProjProjectionString { get; set; }

        /// <summary>
        /// Gets or sets the transformation from the current projection <see cref="ProjProjectionString"/> to Geographical coordinates
        /// </summary>
        ICoordinateTransformation RenderTransformation { set; }
    }
}
