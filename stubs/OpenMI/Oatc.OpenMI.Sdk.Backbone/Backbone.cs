// Stand-in for the OpenMI 1.4 Backbone classes (Oatc.OpenMI.Sdk.Backbone), written from the
// project's callers: plain data classes implementing the OpenMI.Standard interfaces.
using System.Collections.Generic;
using OpenMI.Standard;

namespace Oatc.OpenMI.Sdk.Backbone
{
    public class Argument : IArgument
    {
        public Argument(string key, string value, bool readOnly, string description)
        {
            Key = key; Value = value; ReadOnly = readOnly; Description = description;
        }

        public string Key { get; set; }
        public string Value { get; set; }
        public bool ReadOnly { get; set; }
        public string Description { get; set; }
    }

    public class TimeStamp : ITimeStamp
    {
        public TimeStamp(double modifiedJulianDay) { ModifiedJulianDay = modifiedJulianDay; }

        public double ModifiedJulianDay { get; set; }
    }

    public class TimeSpan : ITimeSpan
    {
        public TimeSpan(ITimeStamp start, ITimeStamp end) { Start = start; End = end; }

        public ITimeStamp Start { get; set; }
        public ITimeStamp End { get; set; }
    }

    public class ScalarSet : IScalarSet
    {
        private readonly double[] values;

        public ScalarSet(double[] values) { this.values = values; }

        public int Count { get { return values.Length; } }
        public bool IsValid(int elementIndex) { return true; }
        public double GetScalar(int elementIndex) { return values[elementIndex]; }
    }

    public class Quantity : IQuantity
    {
        public Quantity(string id) { ID = id; Description = id; }

        public string ID { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// The stub keeps only x and y. The Backbone Vertex also carries a z coordinate.
    /// </summary>
    public class Vertex
    {
        public Vertex(double x, double y) { x_ = x; y_ = y; }

        private readonly double x_, y_;
        public double x { get { return x_; } }
        public double y { get { return y_; } }
    }

    public class Element
    {
        public Element(string id) { ID = id; }

        public string ID { get; set; }
        public List<Vertex> Vertices { get; } = new List<Vertex>();
        public void AddVertex(Vertex vertex) { Vertices.Add(vertex); }
    }

    public class ElementSet : IElementSet
    {
        private readonly List<Element> elements = new List<Element>();

        public ElementSet(string description, string id, ElementType elementType)
        {
            Description = description; ID = id; ElementType = elementType;
        }

        public string ID { get; set; }
        public string Description { get; set; }
        public ElementType ElementType { get; set; }
        public int ElementCount { get { return elements.Count; } }

        public void AddElement(Element element) { elements.Add(element); }
        public string GetElementID(int elementIndex) { return elements[elementIndex].ID; }
        public int GetElementIndex(string elementID) { return elements.FindIndex(e => e.ID == elementID); }
        public int GetVertexCount(int elementIndex) { return elements[elementIndex].Vertices.Count; }
        public double GetXCoordinate(int elementIndex, int vertexIndex) { return elements[elementIndex].Vertices[vertexIndex].x; }
        public double GetYCoordinate(int elementIndex, int vertexIndex) { return elements[elementIndex].Vertices[vertexIndex].y; }
    }

    public class DataOperation : IDataOperation
    {
        private readonly List<IArgument> arguments = new List<IArgument>();

        public DataOperation(string id) { ID = id; }

        public string ID { get; set; }
        public int ArgumentCount { get { return arguments.Count; } }
        public void AddArgument(IArgument argument) { arguments.Add(argument); }
        public IArgument GetArgument(int argumentIndex) { return arguments[argumentIndex]; }
        public virtual void Initialize(IArgument[] properties) { }
        public virtual bool IsValid(IInputExchangeItem inputExchangeItem, IOutputExchangeItem outputExchangeItem, IDataOperation[] selectedDataOperations) { return true; }
    }

    public class InputExchangeItem : IInputExchangeItem
    {
        public IQuantity Quantity { get; set; }
        public IElementSet ElementSet { get; set; }
    }

    public class OutputExchangeItem : IOutputExchangeItem
    {
        private readonly List<IDataOperation> dataOperations = new List<IDataOperation>();

        public IQuantity Quantity { get; set; }
        public IElementSet ElementSet { get; set; }
        public int DataOperationCount { get { return dataOperations.Count; } }
        public void AddDataOperation(IDataOperation dataOperation) { dataOperations.Add(dataOperation); }
        public IDataOperation GetDataOperation(int dataOperationIndex) { return dataOperations[dataOperationIndex]; }
    }

    public class Link : ILink
    {
        private readonly List<IDataOperation> dataOperations = new List<IDataOperation>();

        public Link(ILinkableComponent sourceComponent, IElementSet sourceElementSet, IQuantity sourceQuantity,
            ILinkableComponent targetComponent, IElementSet targetElementSet, IQuantity targetQuantity, string id)
        {
            SourceComponent = sourceComponent; SourceElementSet = sourceElementSet; SourceQuantity = sourceQuantity;
            TargetComponent = targetComponent; TargetElementSet = targetElementSet; TargetQuantity = targetQuantity;
            ID = id;
            Description = id;
        }

        public string ID { get; set; }
        public string Description { get; set; }
        public ILinkableComponent SourceComponent { get; set; }
        public IQuantity SourceQuantity { get; set; }
        public IElementSet SourceElementSet { get; set; }
        public ILinkableComponent TargetComponent { get; set; }
        public IQuantity TargetQuantity { get; set; }
        public IElementSet TargetElementSet { get; set; }
        public int DataOperationsCount { get { return dataOperations.Count; } }
        public void AddDataOperation(IDataOperation dataOperation) { dataOperations.Add(dataOperation); }
        public IDataOperation GetDataOperation(int dataOperationIndex) { return dataOperations[dataOperationIndex]; }
    }
}
