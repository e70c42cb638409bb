// Stand-in for the OpenMI 1.4 standard interfaces (OpenMI.Standard), written from the project's
// callers: only the members the project and its components use.
namespace OpenMI.Standard
{
    public interface IArgument
    {
        string Key { get; }
        string Value { get; }
        bool ReadOnly { get; }
        string Description { get; }
    }

    public interface ITime { }

    public interface ITimeStamp : ITime
    {
        double ModifiedJulianDay { get; }
    }

    public interface ITimeSpan : ITime
    {
        ITimeStamp Start { get; }
        ITimeStamp End { get; }
    }

    public interface IValueSet
    {
        int Count { get; }
        bool IsValid(int elementIndex);
    }

    public interface IScalarSet : IValueSet
    {
        double GetScalar(int elementIndex);
    }

    public interface IQuantity
    {
        string ID { get; }
        string Description { get; }
    }

    public enum ElementType
    {
        /// <summary>
        /// The stub defines only the two-dimensional element types. OpenMI 1.4 also defines XYZ
        /// point, line, polyline, polygon and polyhedron types.
        /// </summary>
        IDBased, XYPoint, XYLine, XYPolyLine, XYPolygon
    }

    public interface IElementSet
    {
        string ID { get; }
        string Description { get; }
        ElementType ElementType { get; }
        int ElementCount { get; }
        string GetElementID(int elementIndex);
        int GetElementIndex(string elementID);
        int GetVertexCount(int elementIndex);
        double GetXCoordinate(int elementIndex, int vertexIndex);
        double GetYCoordinate(int elementIndex, int vertexIndex);
    }

    public interface IDataOperation
    {
        string ID { get; }
        int ArgumentCount { get; }
        IArgument GetArgument(int argumentIndex);
        void Initialize(IArgument[] properties);
        bool IsValid(IInputExchangeItem inputExchangeItem, IOutputExchangeItem outputExchangeItem, IDataOperation[] selectedDataOperations);
    }

    public interface IExchangeItem
    {
        IQuantity Quantity { get; }
        IElementSet ElementSet { get; }
    }

    public interface IInputExchangeItem : IExchangeItem { }

    public interface IOutputExchangeItem : IExchangeItem
    {
        int DataOperationCount { get; }
        IDataOperation GetDataOperation(int dataOperationIndex);
    }

    public interface ILink
    {
        string ID { get; }
        string Description { get; }
        ILinkableComponent SourceComponent { get; }
        IQuantity SourceQuantity { get; }
        IElementSet SourceElementSet { get; }
        ILinkableComponent TargetComponent { get; }
        IQuantity TargetQuantity { get; }
        IElementSet TargetElementSet { get; }
        int DataOperationsCount { get; }
        IDataOperation GetDataOperation(int dataOperationIndex);
    }

    public interface ILinkableComponent
    {
        void Initialize(IArgument[] properties);
        string ComponentID { get; }
        string ComponentDescription { get; }
        string ModelID { get; }
        string ModelDescription { get; }
        int InputExchangeItemCount { get; }
        int OutputExchangeItemCount { get; }
        IInputExchangeItem GetInputExchangeItem(int inputExchangeItemIndex);
        IOutputExchangeItem GetOutputExchangeItem(int outputExchangeItemIndex);
        ITimeSpan TimeHorizon { get; }
        void AddLink(ILink link);
        void RemoveLink(string linkID);
        string Validate();
        void Prepare();
        IValueSet GetValues(ITime time, string linkID);
        ITimeStamp EarliestInputTime { get; }
        void Finish();
        void Dispose();
    }
}
