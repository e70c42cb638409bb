// Stand-in for GeoAPI 1.x (the NTS 1.x interfaces), which no registry here serves.
// The interface names (IGeometry, IPoint, ...) are global aliases onto NetTopologySuite 2 types,
// set in Directory.Build.props; these empty namespaces let the code's `using` lines resolve.
namespace GeoAPI.Geometries { }
namespace GeoAPI.CoordinateSystems { }
namespace GeoAPI.CoordinateSystems.Transformations { }
