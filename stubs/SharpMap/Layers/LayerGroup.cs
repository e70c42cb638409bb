// Stand-in for SharpMap's SharpMap.Layers.LayerGroup: a named list of layers.
using System.Collections.ObjectModel;

namespace SharpMap.Layers
{
    public class LayerGroup : Layer
    {
        public LayerGroup(string layerName) : base(layerName)
        {
            Layers = new Collection<ILayer>();
        }

        public Collection<ILayer> Layers { get; private set; }
    }
}
