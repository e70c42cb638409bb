/*
 * Models a channel as an ordered list of reaches, mapped through NHibernate and shown in a
 * property grid, with totals derived from those reaches. Reaches should be added and removed
 * through AddChannelReach and RemoveChannelReach, because only these reset the cached Length and
 * MaxFlowRate to NaN so the next read recomputes them. The inlet and outlet containers each keep a
 * name string beside the object reference, and the getters fill that name in from the reference
 * when it is missing. Current inflow reads the first reach in list order and current outflow reads
 * the last, so the order of Reaches matters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CalviNor.Generic;
using CalviNor.Generic.Interfaces.PathEditor;
using CalviNor.Shared.Domain;
using NHibernate.Mapping.Attributes;
using Description = System.ComponentModel.DescriptionAttribute;
using System.Drawing.Design;
namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    /// <summary>
    /// A channel is a water structure consisting on one to several 
    /// ChannelReach that may have diverse properties (e.g. length, crosssection, etc)
    /// </summary>
    [Serializable]
    [JoinedSubclass(ExtendsType = typeof(WaterStructure), DynamicUpdate = true)]
    [Key(Column = "ID")]
    [TypeConverter(typeof(ListExpandableConverter))]
    public class Channel : WaterStructure
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 of an unset ChannelType is not one of the
        /// named members.
        /// </summary>
        public enum ChannelTypes{ GravityConduit=1, ElevationConduit, GateControlled, FreeFlow}
        #region Members
        private WaterContainer _inletContainer;
        private WaterContainer _outletContainer;
        #endregion
        #region Categories
        /// <summary>
        /// The bag is inverse, so each reach's own Channel reference (CHANNEL_ID) is what gets
        /// persisted; AddChannelReach sets it. A reach removed from the list is deleted as an
        /// orphan when the session flushes.
        /// </summary>
        [Bag(Name = "Reaches", Inverse = true, Cascade = "all-delete-orphan")]
        [Key(1, Column = "CHANNEL_ID")]
        [OneToMany(2, ClassType = typeof(ChannelReach))]
        [Browsable(false)]
        public virtual IList<ChannelReach> Reaches { get; set; }

        [Category("Channel Properties")]
        [DisplayName("Reaches")]
        [Description("The reaches where the Channel Links")]
        [TypeConverter(typeof(ListConverter<ChannelReach>))]
        public virtual BindingList<ChannelReach> ReachesBindingList
        {
            // Each read builds a new BindingList around Reaches without copying it, so edits made
            // through the grid change Reaches directly but leave the cached Length and MaxFlowRate
            // as they were.
            get { return new BindingList<ChannelReach>(Reaches); }
        }

        [Property]
        public virtual double DefaultOpenClosingTime { get; set; }
        [Property]
        public virtual ChannelTypes ChannelType { get; set; }
        

        #endregion

        #region Channel Properties
        [Category("Channel Properties")]
        [DisplayName("Calculate Evaporation")]
        [Description("if evaporation in the channel is to be considered")]
        public virtual bool CalculateEvaporation { get; set; }
        [Category("Channel Properties")]
        [DisplayName("Consider Precipitation")]
        [Description("if precipitation in the channel is to be considered")]
        public virtual bool CalculatePrecipitation { get; set; }

        [Category("Channel Properties")]
        [DisplayName("Channel Geometry File")]
        [Description("A XML Polygon File describing the geometry of the channels topology")]
        [Editor(typeof(PathEditor), typeof(UITypeEditor))]
        [OfdParams("XML Files (*.xml)|*.xml", "Select the XML Polygon File")]
        public virtual string ChannelReachFile { get; set; }
        #endregion

        #region Channel Containers
        [Browsable(false)]
        public virtual string InletContainerName { get; set; }

        [ManyToOne(Column="INLET_CONNETOR_ID", ClassType= typeof(WaterContainer))]
        public virtual WaterContainer InletContainer
        {
            get
            {
                // If the name was never set but a container is present, the name is taken from it
                // on this first read; setting null clears only the reference and keeps the
                // previous name.
                if (InletContainerName == null && _inletContainer != null)
                {
                    InletContainerName = _inletContainer.Name;
                }
                return _inletContainer;
            }
            set
            {
                _inletContainer = value;
                if (value != null)
                {
                    InletContainerName = value.Name;
                }
            }
        }

        [Browsable(false)]
        public virtual string OutletContainerName { get; set; }

        [ManyToOne(Column = "OUTLET_CONTAINER_ID", ClassType = typeof(WaterContainer))]
        public virtual WaterContainer OutletContainer
        {
            get
            {
                // Fills a missing outlet name from the container in the same way as the inlet
                // getter.
                if (OutletContainerName == null && _outletContainer != null)
                {
                    OutletContainerName = _outletContainer.Name;
                }
                return _outletContainer;
            }
            set
            {
                _outletContainer = value;
                if (value != null)
                {
                    OutletContainerName = value.Name;
                }
            }
        }
        #endregion

        #region MaximumFlow
        [Browsable(false)]
        public virtual double MaxFlowRate
        {
            get
            {
                if (Double.IsNaN(_maxFlowRate))
                {
                    // Takes the smallest MaximumFlow of all reaches, cached until reaches are added
                    // or removed. With no reaches, First throws InvalidOperationException.
                    _maxFlowRate = Reaches.OrderBy(chr => chr.MaximumFlow).Select(chr => chr.MaximumFlow).First();
                }
                return _maxFlowRate;
            }            
        }
        #endregion

        #region Seepage
        public virtual double WaterLossCoeficient { get; set; }
        #endregion

        #region Output
        [Category("Output")]
        [DisplayName("Write Time Series")]
        [Description("Flag indicating if time series file is to be written")]
        public virtual bool WriteTimeSeries { get; set; }

        [DisplayName("")]
        [Browsable(false)]
        public virtual Dictionary<string, TimeSeries> OutputTimeSeries { get; set; }
        #endregion

        #region Current In/OutFlows
        [Browsable(false)]
        public virtual double CurrentInflow
        {
            // Throws InvalidOperationException when there are no reaches; otherwise sums
            // CurrentFlowNew over the first reach's inflow connections, so connections at 1.5 and
            // 0.5 give 2.0.
            get { return Reaches.First().InflowConnections.Select(woc => woc.CurrentFlowNew).Sum(); }
        }

        [Browsable(false)]
        public virtual double CurrentOutflow
        {
            // Uses the last reach in list order, not the order along the channel's geometry.
            get { return Reaches.Last().OutflowConnections.Select(woc => woc.CurrentFlowNew).Sum(); }
        }
        #endregion

        #region Length
        /// <summary>
        /// NaN means "not yet computed"; AddChannelReach and RemoveChannelReach set it back to NaN.
        /// </summary>
        private double length = double.NaN;
        public virtual double Length
        {
            get
            {
               
                // With no reaches the sum stays 0 and is cached as 0; reaches of 120 and 80 give
                // 200.
                if (Double.IsNaN(length))
                {
                    length = 0;
                    foreach (var r in Reaches)
                    {
                        length += r.Length;
                    }
                }
                return length;
            }
        }
        #endregion

        #region Members
        /// <summary>
        /// Uses the same NaN convention as length and is reset by the same two methods.
        /// </summary>
        private double _maxFlowRate = double.NaN;
        #endregion

        #region Construtors
        /// <summary>
        /// Starts with an empty reach list, time series writing on, an open/closing time of 300 and
        /// no water loss; OutputTimeSeries is left null.
        /// </summary>
        public Channel()
        {
            Reaches = new List<ChannelReach>();
            WriteTimeSeries = true;
            DefaultOpenClosingTime = 300;
            WaterLossCoeficient = 0;
        }
        #endregion
        #region Methods
        public virtual void AddChannelReach(ChannelReach newReach) 
        {
            Reaches.Add(newReach);
            // Setting the back-reference is what makes the inverse Reaches mapping store this
            // reach under the channel.
            newReach.Channel = this;
            // Both caches are reset because a new reach can change both the total length and the
            // smallest maximum flow.
            length = _maxFlowRate = double.NaN;
        }
        public virtual void RemoveChannelReach(ChannelReach reach) 
        {
            // The reach keeps its Channel reference; the all-delete-orphan cascade deletes it when
            // the session flushes.
            Reaches.Remove(reach);
            length = _maxFlowRate = double.NaN;
        }

        #endregion
    }
}
