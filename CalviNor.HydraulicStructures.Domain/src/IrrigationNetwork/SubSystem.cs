/*
 * Groups the water structures of one part of a water system and serves typed views and lookups
 * over them. Every view and lookup filters the single WaterStructures list by runtime type, so a
 * structure shows up in each view whose type it matches. WaterStructures is an inverse NHibernate
 * bag, so the SUBSYSTEM_ID link is written from each structure's own SubSystem reference, which
 * AddWaterStructures sets. The tariff, method, crop and test lists start empty and carry no
 * mapping attributes here.
 */
using CalviNor.Generic;
using CalviNor.LogicalTests.Domain;
using CalviNor.Utils;
using NHibernate.Mapping.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    [Serializable]
    [Class(DynamicUpdate = true)]
    [TypeConverter(typeof(ListExpandableConverter))]
    public class SubSystem
    {

        /// <summary>
        /// Every list starts empty rather than null, so the views and Add methods work on a new
        /// instance without null checks.
        /// </summary>
        public SubSystem()
        {
            this.WaterStructures = new List<WaterStructure>();
            this.LogicalTests = new List<LogicalTest>();
            this.EnergyTariffSchedules = new List<EnergyTariffSchedule>();
            this.EnergyTariffs = new List<EnergyTariff>();
            this.IrrigationMethods = new List<IrrigationMethod>();
            this.CropGroups = new List<CropGroup>();
        }

        /// <summary>
        /// This chains to the parameterless constructor so the lists exist before the name and
        /// description are set.
        /// </summary>
        public SubSystem(string name, string description) : this()
        {
            this.Name = name;
            this.Description = description;
        }

        /// <summary>
        /// The key is generated by the database's native strategy, so it is only assigned once the
        /// object is saved.
        /// </summary>
        [Id(Name = "ID")]
        [Generator(1, Class = "native")]
        [Browsable(false)]
        public virtual long ID { get; set; }

        [Property]
        public virtual string Name { get; set; }

        [Property]
        public virtual string Description { get; set; }

        [ManyToOne(Column = "WATERSYSTEM_ID", ClassType = typeof(WaterSystem))]
        public virtual WaterSystem WaterSystem { get; set; }

        /// <summary>
        /// Inverse means NHibernate takes the foreign key from each WaterStructure's side. With
        /// all-delete-orphan, saving or deleting the subsystem cascades, and a structure dropped
        /// from this bag is deleted.
        /// </summary>
        [Bag(Inverse = true, Cascade = "all-delete-orphan")]
        [Key(1, Column = "SUBSYSTEM_ID")]
        [OneToMany(2, ClassType = typeof(WaterStructure))]
        [Browsable(false)]
        public virtual IList<WaterStructure> WaterStructures { get; set; }

        public virtual IList<LogicalTest> LogicalTests { get; set; }

        public virtual IList<EnergyTariffSchedule> EnergyTariffSchedules { get; set; }

        public virtual IList<EnergyTariff> EnergyTariffs { get; set; }

        public virtual IList<IrrigationMethod> IrrigationMethods { get; set; }
        public virtual IList<CropGroup> CropGroups { get; set; }

        [TypeConverter(typeof(ListConverter<WaterConsumer>))]
        public virtual BindingList<WaterConsumer> WaterConsumerInSubSystem
        {
            // Each get builds a new snapshot list, so adding to or removing from the returned
            // BindingList leaves WaterStructures unchanged. The items themselves are the same
            // objects.
            get { return new BindingList<WaterConsumer>(
                this.WaterStructures
                .Where(ws => ws is WaterConsumer)
                .Select(ws => ws as WaterConsumer).ToList()); 
              }
        }

        [TypeConverter(typeof(ListConverter<WaterContainer>))]
        public virtual BindingList<WaterContainer> WaterContainers
        {
            get
            {
                return new BindingList<WaterContainer>(
              this.WaterStructures
              .Where(ws => ws is WaterContainer)
              .Select(ws => ws as WaterContainer).ToList());
            }
        }


        [TypeConverter(typeof(ListConverter<WaterObjectConnector>))]
        public virtual BindingList<WaterObjectConnector> WaterObjectConnectores
        {
            get
            {
                return new BindingList<WaterObjectConnector>(
              this.WaterStructures
              .Where(ws => ws is WaterObjectConnector)
              .Select(ws => ws as WaterObjectConnector).ToList());
            }
        }

        [TypeConverter(typeof(ListConverter<PumpingStation>))]
        public virtual BindingList<PowerPlant> PowerPlantsInSubSystem
        {
            get
            {
                return new BindingList<PowerPlant>(
                    this.WaterStructures
                    .Where(ws => ws is PowerPlant)
                    .Select(ws => ws as PowerPlant).ToList());
            }
        }


        [TypeConverter(typeof(ListConverter<PumpingStation>))]
        public virtual BindingList<PumpingStation> PumpingStationsInSubSystem
        {
            get {
                return new BindingList<PumpingStation>(
                    this.WaterStructures
                    .Where(ws => ws is PumpingStation)
                    .Select(ws => ws as PumpingStation).ToList()); }
        }

        public virtual BindingList<ManualGate> ManualGatesInSubSystem
        {
            get {
                return new BindingList<ManualGate>(
                    this.WaterStructures
                    .Where(ws => ws is ManualGate)
                    .Select(ws => ws as ManualGate).ToList()
                    );
            }
        }

        [TypeConverter(typeof(ListConverter<ValleyDamedReservoir>))]
        public virtual BindingList<ValleyDamedReservoir> ValleyDamedReservoirsInSubSystem
        {
            get {
                return new BindingList<ValleyDamedReservoir>(
                    this.WaterStructures.Where(ws => ws is ValleyDamedReservoir)
                    .Select(ws => ws as ValleyDamedReservoir).ToList()); }
        }

        [TypeConverter(typeof(ListConverter<Channel>))]
        public virtual BindingList<Channel> ChannelsInSubSystem
        {
            get
            {
                return new BindingList<Channel>(
                    this.WaterStructures.Where(ws => ws is Channel)
                    .Select(ws => ws as Channel).ToList());
            }
        }

        [Browsable(false)]
        public virtual BindingList<ChannelReach> ChannelReachessInSubSystem
        {
            get
            {
                return new BindingList<ChannelReach>(
                    this.WaterStructures.Where(ws => ws is ChannelReach)
                    .Select(ws => ws as ChannelReach).ToList());
            }
        }

        [TypeConverter(typeof(ListConverter<IManageableObject>))]
        public virtual BindingList<IManageableObject> ManageableObjects
        {
            get
            {
                // This picks up any structure whose type implements the interface, whatever its
                // class.
                return new BindingList<IManageableObject>(
                    this.WaterStructures.Where(ws => ws is IManageableObject)
                    .Select(ws => ws as IManageableObject).ToList());
            }
        }

        public virtual void AddWaterStructures(WaterStructure waterStructure)
        {
            // The back-reference set on the next line is what the inverse mapping persists. Adding
            // to the list alone would not store the link.
            WaterStructures.Add(waterStructure);
            waterStructure.SubSystem = this;
        }

        public virtual void RemoveSubSystem(WaterStructure waterStructure)
        {
            // This only removes the structure from the list and leaves the structure's SubSystem
            // property as it was. Under all-delete-orphan, NHibernate treats the removed structure
            // as an orphan to delete.
            WaterStructures.Remove(waterStructure);
        }

        public virtual WaterContainer GetWaterContainerByID(int waterContainerID)
        {
            // SingleOrDefault returns null when no container has the ID and throws
            // InvalidOperationException when more than one does.
            return WaterStructures.Where(ws => ws is WaterContainer && ws.ID == waterContainerID).Select(ws => ws as WaterContainer).SingleOrDefault();
        }

        public virtual WaterContainer GetWaterContainerByName(string name)
        {
            // Both names are trimmed and run through CultureManager.RemoveAccents before the ==
            // comparison, so " Barragem " matches "Barragem". A null name, or a container with a
            // null Name, throws from Trim. Two containers that match after this normalisation make
            // SingleOrDefault throw.
            return WaterStructures.Where(ws => ws is WaterContainer && CultureManager.RemoveAccents(ws.Name.Trim()) == CultureManager.RemoveAccents(name.Trim())).Select(ws => ws as WaterContainer).SingleOrDefault();
        }

        public virtual WaterObjectConnector GetWaterObjectConnectorByName(string name)
        {
            // This matches names the same way as GetWaterContainerByName, but over connectors.
            return this.WaterStructures.Where(ws => ws is WaterObjectConnector && CultureManager.RemoveAccents(ws.Name.Trim()) == CultureManager.RemoveAccents(name.Trim())).Select(ws => ws as WaterObjectConnector).SingleOrDefault();
        }

        public virtual Channel GetChannelByName(string name)
        {
            // This matches names the same way, restricted to Channel instances.
            return this.WaterStructures.Where(ws => ws is Channel && CultureManager.RemoveAccents(ws.Name.Trim()) == CultureManager.RemoveAccents(name.Trim())).Select(ws => ws as Channel).SingleOrDefault();
        }
        
        public virtual bool WaterContainersAreConnected(WaterContainer waterContainer1, WaterContainer waterContainer2)
        {
            // The check runs in one direction only: a connector from container 2 to container 1
            // does not count. The object casts make == compare references, so an overridden
            // Equals, such as the one on ValleyDamedReservoir, plays no part.
            if (this.WaterObjectConnectores.Where(woc => (object)woc.From == waterContainer1 && (object)woc.To == waterContainer2).Count() > 0 )
            {
                return true;
            }
         
            return false;
        }

        
    }
}
