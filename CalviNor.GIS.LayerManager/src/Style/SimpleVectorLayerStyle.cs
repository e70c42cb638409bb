/*
 * Holds the drawing settings of a vector layer by geometry kind. The constructors start with black
 * lines and outlines one unit wide, and the symbol constructor adds a bitmap for points.
 */
using System.Drawing;

namespace CalviNor.GIS.LayerManager.Style
{
    /// <summary>
    /// Drawing style of a vector layer: line colours and widths, outline, and a point symbol.
    /// </summary>
    public class SimpleVectorLayerStyle
    {
        public enum GeometryTypes
        {
            Point,
            Polyline
        }

        public SimpleVectorLayerStyle(string name, GeometryTypes geometryType)
        {
            Name = name;
            GeometryType = geometryType;
            // Outline colour and width are set here, but EnableOutline stays false, so an outline
            // shows only once a caller turns it on.
            LineColor = Color.Black;
            LineWidth = 1;
            OutLineColor = Color.Black;
            OutlineWidth = 1;
        }

        public SimpleVectorLayerStyle(string name, GeometryTypes geometryType, Bitmap symbol)
            : this(name, geometryType)
        {
            // Without this constructor Symbol stays null, and both symbol offsets stay zero.
            Symbol = symbol;
        }

        public string Name { get; set; }

        public GeometryTypes GeometryType { get; set; }

        public Bitmap Symbol { get; set; }

        public Color LineColor { get; set; }

        public float LineWidth { get; set; }

        public bool EnableOutline { get; set; }

        public Color OutLineColor { get; set; }

        public float OutlineWidth { get; set; }

        public float SymbolOffSetX { get; set; }

        public float SymbolOffSetY { get; set; }
    }
}
