// Stand-in for SharpMap's SharpMap.Data.Providers.IProvider: a vector data source a layer draws from.
using SharpMap.Data;

namespace SharpMap.Data.Providers
{
    public interface IProvider
    {
        Envelope GetExtents();

        /// <summary>Adds to ds a table of the features whose bounding box intersects box.</summary>
        void ExecuteIntersectionQuery(Envelope box, FeatureDataSet ds);
    }
}
