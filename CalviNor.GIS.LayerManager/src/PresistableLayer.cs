using SharpMap.Layers;
using CalviNor.GIS.LayerManager.Style;

namespace CalviNor.GIS.LayerManager
{
    /// <summary>
    /// A map layer with what is kept of it between sessions: its kind, name, style and projection.
    /// </summary>
    public class PresistableLayer
    {
        public enum LayerTypes
        {
            Simple,
            Group
        }

        public PresistableLayer(LayerTypes layerType)
        {
            LayerType = layerType;
        }

        public PresistableLayer(LayerTypes layerType, ILayer layer, SimpleVectorLayerStyle style)
            : this(layerType)
        {
            Layer = layer;
            Style = style;
            LayerName = layer.LayerName;
        }

        public LayerTypes LayerType { get; private set; }

        public ILayer Layer { get; set; }

        public SimpleVectorLayerStyle Style { get; set; }

        public string LayerName { get; set; }

        /// <summary>
        /// PROJ.4 text of the layer's coordinate system.
        /// </summary>
        public string ProjectionInfoString { get; set; }
    }
}
