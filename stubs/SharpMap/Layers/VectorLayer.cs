// Stand-in for SharpMap's SharpMap.Layers.VectorLayer: a named layer over a vector data source.
using SharpMap.Data.Providers;

namespace SharpMap.Layers
{
    public class VectorLayer : Layer
    {
        public VectorLayer(string layerName, IProvider dataSource) : base(layerName)
        {
            DataSource = dataSource;
        }

        public IProvider DataSource { get; set; }
    }
}
