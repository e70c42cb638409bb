// Stand-in for SharpMap's SharpMap.Layers.ILayer/Layer: a named map layer with its PROJ.4 projection.
namespace SharpMap.Layers
{
    public interface ILayer
    {
        string LayerName { get; set; }

        string Proj4Projection { get; set; }
    }

    public abstract class Layer : ILayer
    {
        protected Layer(string layerName)
        {
            LayerName = layerName;
        }

        public string LayerName { get; set; }

        public string Proj4Projection { get; set; }

        public override string ToString()
        {
            return LayerName;
        }
    }
}
