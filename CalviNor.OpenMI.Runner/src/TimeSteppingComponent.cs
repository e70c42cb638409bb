/*
 * Keeps a component's exchange items and links, and drives a subclass engine through the abstract
 * time, step and value members. GetValues is the only driver: it steps the engine, feeding each
 * step from the links that target this component, then reads the asked-for output and passes it
 * through the link's mappers. The running flag is shared by nested calls and keeps a two-way
 * coupling from recursing. Subclasses register items with AddInput and AddOutput, and must do so
 * before LinkFactory searches them.
 */
using System;
using System.Collections.Generic;
using OpenMI.Standard;
using Oatc.OpenMI.Sdk.Backbone;

namespace CalviNor.OpenMI.Runner
{
    /// <summary>
    /// Base of the linkable components over a time-stepping engine. GetValues runs the engine up to
    /// the requested time: before each step it pulls the values of its input links at the end time of
    /// that step. A request that arrives while the component is itself running (a two-way coupling)
    /// is answered with the current values. Output values are mapped onto the target element set by
    /// the link's element mappers.
    /// </summary>
    public abstract class TimeSteppingComponent : ILinkableComponent
    {
        /// <summary>
        /// A tolerance of about 0.09 seconds, so a clock a hair short of the target does not cause
        /// one extra step.
        /// </summary>
        private const double Epsilon = 1e-6; // days
        private readonly List<IInputExchangeItem> inputItems = new List<IInputExchangeItem>();
        private readonly List<IOutputExchangeItem> outputItems = new List<IOutputExchangeItem>();
        private readonly List<ILink> links = new List<ILink>();
        private bool running;

        public abstract void Initialize(IArgument[] properties);
        public abstract ITimeSpan TimeHorizon { get; }
        public abstract void Finish();

        /// <summary>Engine time as a modified Julian day.</summary>
        protected abstract double CurrentTime { get; }
        /// <summary>Length of the next engine step in days.</summary>
        protected abstract double TimeStepLength { get; }
        protected abstract void PerformTimeStep();
        protected abstract void SetValues(string quantityID, string elementSetID, double[] values);
        protected abstract double[] GetValues(string quantityID, string elementSetID);

        public virtual string ComponentID { get { return GetType().Name; } }
        public virtual string ComponentDescription { get { return GetType().Name; } }
        public virtual string ModelID { get { return GetType().Name; } }
        public virtual string ModelDescription { get { return GetType().Name; } }
        public int InputExchangeItemCount { get { return inputItems.Count; } }
        public int OutputExchangeItemCount { get { return outputItems.Count; } }
        public IInputExchangeItem GetInputExchangeItem(int inputExchangeItemIndex) { return inputItems[inputExchangeItemIndex]; }
        public IOutputExchangeItem GetOutputExchangeItem(int outputExchangeItemIndex) { return outputItems[outputExchangeItemIndex]; }
        public ITimeStamp EarliestInputTime { get { return new TimeStamp(CurrentTime); } }

        public void AddLink(ILink link) { links.Add(link); }
        public void RemoveLink(string linkID) { links.RemoveAll(l => l.ID == linkID); }
        public virtual string Validate() { return string.Empty; }
        public virtual void Prepare() { }
        public virtual void Dispose() { }

        protected void AddInput(string quantityID, IElementSet elementSet)
        {
            inputItems.Add(new InputExchangeItem { Quantity = new Quantity(quantityID), ElementSet = elementSet });
        }

        protected void AddOutput(string quantityID, IElementSet elementSet)
        {
            OutputExchangeItem item = new OutputExchangeItem { Quantity = new Quantity(quantityID), ElementSet = elementSet };
            // Every output offers all three mappers, so LinkFactory can attach any of them by ID.
            foreach (IDataOperation operation in ElementMapper.GetAvailableDataOperations())
                item.AddDataOperation(operation);
            outputItems.Add(item);
        }

        public static double ToModifiedJulianDay(DateTime time)
        {
            // Gives days since the modified Julian epoch, with fractions: noon on the epoch day
            // gives 0.5.
            return (time - new DateTime(1858, 11, 17)).TotalDays;
        }

        public IValueSet GetValues(ITime time, string linkID)
        {
            ILink link = links.Find(l => l.ID == linkID);
            double requested = time is ITimeStamp ? ((ITimeStamp)time).ModifiedJulianDay : ((ITimeSpan)time).End.ModifiedJulianDay;

            // A nested call, made when a source being pulled asks back for this component's
            // output, skips stepping and returns the values at the current step.
            if (!running)
            {
                running = true;
                try
                {
                    double end = TimeHorizon.End.ModifiedJulianDay;
                    // Stops at whichever of the request and the horizon end comes first. With
                    // steps of 0.25 from 100.0 and a request for 100.6, it steps at 100.0, 100.25
                    // and 100.5 and ends at 100.75, past the request.
                    while (CurrentTime < requested - Epsilon && CurrentTime < end - Epsilon)
                    {
                        // Inputs are asked for at the end of the coming step, clamped to the
                        // horizon end, not at the current time.
                        TimeStamp next = new TimeStamp(Math.Min(CurrentTime + TimeStepLength, end));
                        // The links list holds links both out of and into this component; only
                        // those targeting it feed the engine.
                        foreach (ILink input in links.FindAll(l => l.TargetComponent == this))
                        {
                            IScalarSet set = (IScalarSet)input.SourceComponent.GetValues(next, input.ID);
                            double[] values = new double[set.Count];
                            for (int i = 0; i < values.Length; i++) values[i] = set.GetScalar(i);
                            SetValues(input.TargetQuantity.ID, input.TargetElementSet.ID, values);
                        }
                        PerformTimeStep();
                    }
                }
                finally
                {
                    // Reset in finally, so an exception from a source or the engine does not leave
                    // later calls unable to step.
                    running = false;
                }
            }

            double[] result = GetValues(link.SourceQuantity.ID, link.SourceElementSet.ID);
            // Mappers apply in the link's order, each one's output feeding the next. Operations
            // that are not ElementMapper are skipped.
            for (int i = 0; i < link.DataOperationsCount; i++)
            {
                ElementMapper mapper = link.GetDataOperation(i) as ElementMapper;
                if (mapper != null) result = mapper.Map(result, link.SourceElementSet, link.TargetElementSet);
            }
            return new ScalarSet(result);
        }
    }
}
