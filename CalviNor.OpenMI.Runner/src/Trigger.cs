using System.Collections.Generic;
using OpenMI.Standard;
using Oatc.OpenMI.Sdk.Backbone;

namespace CalviNor.OpenMI.Runner
{
    /// <summary>
    /// The last consumer of a composition: Run asks every linked source for its values at the given
    /// time, which makes the sources (and, through their own links, the other components) run to it.
    /// Offers one input, Flow on DummyElementSet, which needs no data operation.
    /// </summary>
    public class Trigger : ILinkableComponent
    {
        private readonly List<ILink> links = new List<ILink>();
        private readonly InputExchangeItem input = new InputExchangeItem
        {
            Quantity = new Quantity("Flow"),
            ElementSet = new ElementSet("Trigger element set", "DummyElementSet", ElementType.IDBased)
        };

        public void Initialize(IArgument[] properties) { }
        public string ComponentID { get { return "Trigger"; } }
        public string ComponentDescription { get { return "Runs the composition to a time"; } }
        public string ModelID { get { return "Trigger"; } }
        public string ModelDescription { get { return "Trigger"; } }
        public int InputExchangeItemCount { get { return 1; } }
        public int OutputExchangeItemCount { get { return 0; } }
        public IInputExchangeItem GetInputExchangeItem(int inputExchangeItemIndex) { return input; }
        public IOutputExchangeItem GetOutputExchangeItem(int outputExchangeItemIndex) { return null; }
        public ITimeSpan TimeHorizon { get { return null; } }
        public ITimeStamp EarliestInputTime { get { return null; } }

        /// <summary>
        /// Values received by the last Run, one set per link.
        /// </summary>
        public IList<IValueSet> LastValues { get; } = new List<IValueSet>();

        public void AddLink(ILink link) { links.Add(link); }
        public void RemoveLink(string linkID) { links.RemoveAll(l => l.ID == linkID); }
        public string Validate() { return string.Empty; }
        public void Prepare() { }
        public IValueSet GetValues(ITime time, string linkID) { return null; }
        public void Finish() { }
        public void Dispose() { }

        public void Run(ITime time)
        {
            LastValues.Clear();
            foreach (ILink link in links)
                LastValues.Add(link.SourceComponent.GetValues(time, link.ID));
        }
    }
}
