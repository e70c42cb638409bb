namespace CalviNor.Generic.Interfaces
{
    /// <summary>
    /// A business object drawn on a map: its geometry, the label shown beside it, and whether it is selected.
    /// </summary>
    public interface IDrawableBusinessObject
    {
        IGeometry Geometry { get; set; }

        string LabelProperty { get; }

        bool IsSelected { get; set; }
    }
}
