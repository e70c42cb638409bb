/*
 * Models a dammed valley reservoir whose water level, volume and surface area are linked through a
 * LevelVolumeRelations table. Values between table rows are found by linear interpolation. All
 * three lookups share one cached bracket index, lastIdx, so a run of nearby queries skips the
 * search from the start. On top of these lookups, the usable-volume methods convert between a
 * level and its percentage of the volume between MinimumExplorationLevel and FullStorgeLevel. The
 * lookups assume the table holds at least two rows, sorted ascending in both volume and level.
 */
using CalviNor.Generic;
using CalviNor.Shared.Domain;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    [NHibernate.Mapping.Attributes.JoinedSubclassAttribute(ExtendsType = typeof(Reservoir), DynamicUpdate = true)]
    [NHibernate.Mapping.Attributes.Key(Column="ID")]
    [TypeConverter(typeof(ListExpandableConverter))]
    public class ValleyDamedReservoir : Reservoir
    {
        [NHibernate.Mapping.Attributes.Property]
        [Category("Reservoir")]
        [DisplayName("Full Storage Level")]
        [Description("The level of full storage (NAP) in meters")]
        public virtual double FullStorgeLevel { get; set; }

        [NHibernate.Mapping.Attributes.Property]
        [Category("Reservoir")]
        [DisplayName("Maximum Flood Level")]
        [Description("The maximum level during floods (NMC) in meters")]
        public virtual double MaximumFloodLevel { get; set; }

        [NHibernate.Mapping.Attributes.Property]
        [Category("Reservoir")]
        [DisplayName("Minimum Exploitation Level")]
        [Description("The minimum level of exploitation (NME) in meters")]
        public virtual double MinimumExplorationLevel { get; set; }

        [NHibernate.Mapping.Attributes.Property]
        public virtual string MonitoringStationID { get; set; }

        /// <summary>
        /// Inverse with all-delete-orphan, so each row's Reservoir reference carries the link, and
        /// rows removed from the list are deleted.
        /// </summary>
        [NHibernate.Mapping.Attributes.Bag(
            Name = "LevelVolumeRelations",
            Inverse = true,
            Cascade = "all-delete-orphan")]
        [NHibernate.Mapping.Attributes.Key(1, Column = "VALLEY_DAMED_RESERVOIR_ID")]
        [NHibernate.Mapping.Attributes.OneToMany(2, ClassType = typeof(LevelVolumeRelation))]
        [Browsable(false)]
        public virtual IList<LevelVolumeRelation> LevelVolumeRelations { get; set; }

        [DisplayName("Natural Inflow Active ?")]
        [Description("Flag defining if the the Natural Inflow is active for this Reservoir")]
        public virtual bool NaturalInflowActive { get; set; }

        [Browsable(false)]
        public virtual CalviNor.Shared.Domain.TimeSeries NaturalInflowSeries { get; set; }
        public virtual TimeSeriesInformation NaturalInflowSeriesInfo { get; set; }

        [Category("Reservoir")]
        [DisplayName("Current Natural in flow")]
        [Description("The inflow form the associated watershed")]
        [Browsable(false)]
        public virtual double CurrentNaturalInflow { get; set; }

        [Browsable(false)]
        public virtual double CurrentEcologicalFlow { get; set; }

        [Category("Reservoir")]
        [DisplayName("Current flood flow")]
        [Description("The current flood flow in meters^3/second")]
        [Browsable(false)]
        public virtual double CurrentFloodFlow { get; set; }

        [Category("Reservoir")]
        [DisplayName("Flod Flow Values")]
        [Description("the flood flow values released through the hydraulic structures")]
        [Browsable(false)]
        public virtual CalviNor.Shared.Domain.TimeSeries FloodFlow { get; set; }

        [DisplayName("Ecological Flow Active ?")]
        [Description("Flag defining if the the Ecological Inflow is active for this Reservoir")]
        public virtual bool EcologicalFlowActive { get; set; }

        [Category("Reservoir")]
        [DisplayName("Ecological Flow")]
        [Description("The ecological flow ")]
        [Browsable(false)]
        public virtual CalviNor.Shared.Domain.TimeSeries EcologicalFlowSeries { get; set; }
        public virtual TimeSeriesInformation EcologicalFlowSeriesInfo { get; set; }

        [NHibernate.Mapping.Attributes.Property]
        [Category("Reservoir")]
        [DisplayName("Imposed Water Level")]
        [Description("The imposed level inside the Reservoir in meters")]
        public virtual double ImposedLevel { get; set; }

        [NHibernate.Mapping.Attributes.Property]
        [Category("Reservoir")]
        [DisplayName("Calculate Water Level ?")]
        [Description("Flag indicating if Reservoir has imposed level or calculated level")]
        public virtual bool CalculateLevel { get; set; }

        [NHibernate.Mapping.Attributes.Property]
        [Category("Reservoir")]
        [DisplayName("External Reforce?")]
        [Description("Flag indicating if Reservoir is an external reservoir to be reforced")]
        public virtual bool IsExternalReforce { get; set; }

        [Browsable(false)]
        public virtual double MinimumLevel
        {
            get
            {
                // When the level is imposed, this reports 0 instead of the table's bottom level.
                if (this.CalculateLevel)
                    return this.LevelVolumeRelations[0].WaterLevel;
                else
                    return 0;
            }
        }

        /// <summary>
        /// This is the upper index of the last bracket used. It is shared by the area, level and
        /// volume lookups, and each one checks it against its own column before reusing it. It
        /// starts at 1 because a bracket spans rows lastIdx-1 and lastIdx.
        /// </summary>
        private int lastIdx = 1;

        public ValleyDamedReservoir()
        {
            // The table and the three series-info objects start non-null, so callers can add rows
            // or read settings before anything is loaded.
            LevelVolumeRelations = new List<LevelVolumeRelation>();
            NaturalInflowSeriesInfo = new TimeSeriesInformation();
            EcologicalFlowSeriesInfo = new TimeSeriesInformation();
            EvaporationSeriesInfo = new TimeSeriesInformation();
            WriteTimeSeries = true;
        }

        public virtual void AddLevelVolumeRelations(LevelVolumeRelation value)
        {
            // The row is appended without sorting, so rows must be added in ascending order for
            // the lookups to bracket correctly.
            LevelVolumeRelations.Add(value);
            // The back-reference is needed because the bag is inverse.
            value.Reservoir = this;
        }

        public virtual void RemoveLevelVolumeRelations(LevelVolumeRelation value)
        {
            // A shorter table is handled by the lastIdx >= Count check in the lookups, which
            // forces a new search.
            LevelVolumeRelations.Remove(value);
        }

        public override double GetSurfaceAreaFromVolume(double volume)
        {
            // Volumes outside the first and last rows are rejected instead of extrapolated.
            if (volume < this.LevelVolumeRelations[0].Volume)
                throw new NotSupportedException("Volume below minimum volume");
            if (volume > this.LevelVolumeRelations[this.LevelVolumeRelations.Count - 1].Volume)
                throw new NotSupportedException("Volume above maximum volume");

            // The search reruns when the cached bracket is out of range or does not contain the
            // volume. Example with volumes 0, 100, 300 and a query of 150: lastIdx resets to 1,
            // 150 > 100 moves it to 2, 150 ≤ 300 stops the loop, and the area is interpolated
            // between rows 1 and 2.
            if (lastIdx >= this.LevelVolumeRelations.Count || volume <= this.LevelVolumeRelations[lastIdx - 1].Volume || volume > this.LevelVolumeRelations[lastIdx].Volume)
            {
                lastIdx = 1;
                while (volume > this.LevelVolumeRelations[lastIdx].Volume)
                {
                    lastIdx++;
                }
            }
            return LinearInterpolation(
                this.LevelVolumeRelations[lastIdx - 1].Volume, this.LevelVolumeRelations[lastIdx - 1].SurfaceArea,
                this.LevelVolumeRelations[lastIdx].Volume, this.LevelVolumeRelations[lastIdx].SurfaceArea,
                volume);
        }

        public override double GetLevelFromVolume(double volume)
        {
            // With an imposed level, every volume maps to ImposedLevel and the table is not read.
            if (!this.CalculateLevel)
                return this.ImposedLevel;

            // A volume of effectively zero returns the bottom level before the range checks. This
            // holds even if the first row's volume is above zero.
            if (Math.Abs(volume) < 1e-10)
                return this.LevelVolumeRelations[0].WaterLevel;

            if (volume < this.LevelVolumeRelations[0].Volume)
                throw new NotSupportedException("Volume below minimum volume");
            if (volume > this.LevelVolumeRelations[this.LevelVolumeRelations.Count - 1].Volume)
                throw new NotSupportedException("Volume above maximum volume");

            if (lastIdx >= this.LevelVolumeRelations.Count || volume <= this.LevelVolumeRelations[lastIdx - 1].Volume || volume > this.LevelVolumeRelations[lastIdx].Volume)
            {
                lastIdx = 1;
                while (volume > this.LevelVolumeRelations[lastIdx].Volume)
                {
                    lastIdx++;
                }
            }
            return LinearInterpolation(
                this.LevelVolumeRelations[lastIdx - 1].Volume, this.LevelVolumeRelations[lastIdx - 1].WaterLevel,
                this.LevelVolumeRelations[lastIdx].Volume, this.LevelVolumeRelations[lastIdx].WaterLevel,
                volume);
        }

        public override double GetDepthFromVolume(double volume)
        {
            // Depth is measured from the table's bottom level. This subtraction reads row 0 even
            // when the level is imposed.
            return GetLevelFromVolume(volume) - LevelVolumeRelations[0].WaterLevel;
        }

        public override double GetVolumeFromLevel(double waterLevel)
        {
            // This applies the same bracket search and bounds as the volume lookups, but on the
            // WaterLevel column.
            if (waterLevel < this.LevelVolumeRelations[0].WaterLevel)
                throw new NotSupportedException("Level below minimum level");
            if (waterLevel > this.LevelVolumeRelations[this.LevelVolumeRelations.Count - 1].WaterLevel)
                throw new NotSupportedException("Level above maximum level");

            if (lastIdx >= this.LevelVolumeRelations.Count || waterLevel <= this.LevelVolumeRelations[lastIdx - 1].WaterLevel || waterLevel > this.LevelVolumeRelations[lastIdx].WaterLevel)
            {
                lastIdx = 1;
                while (waterLevel > this.LevelVolumeRelations[lastIdx].WaterLevel)
                {
                    lastIdx++;
                }
            }
            return LinearInterpolation(
                this.LevelVolumeRelations[lastIdx - 1].WaterLevel, this.LevelVolumeRelations[lastIdx - 1].Volume,
                this.LevelVolumeRelations[lastIdx].WaterLevel, this.LevelVolumeRelations[lastIdx].Volume,
                waterLevel);
        }

        public virtual double GetCurrentUsableVolumePercentage()
        {
            return GetUsableVolumePercentage(this.CurrentLevel);
        }

        public virtual double GetUsableVolumePercentage(double waterLevel)
        {
            // Levels outside the usable band are clamped to 0 or 100 without reading the table.
            if (waterLevel < this.MinimumExplorationLevel)
                return 0;
            if (waterLevel > this.FullStorgeLevel)
                return 100;

            // Both band limits must lie within the table's level range, or GetVolumeFromLevel
            // throws.
            var minVolume = this.GetVolumeFromLevel(this.MinimumExplorationLevel);
            var fullVolume = this.GetVolumeFromLevel(this.FullStorgeLevel);
            // Example: a minimum volume of 2000, a full volume of 10000 and a volume of 6000 at
            // this level give (6000 - 2000) / 8000 * 100 = 50.
            return (this.GetVolumeFromLevel(waterLevel) - minVolume) / (fullVolume - minVolume) * 100;
        }

        public virtual double GetLevelFromPercentageOfUsableVolume(double percentage)
        {
            if (percentage < 0 || percentage > 100)
                throw new NotSupportedException("Invalid percentage");

            var minVolume = GetVolumeFromLevel(this.MinimumExplorationLevel);
            var fullVolume = GetVolumeFromLevel(this.FullStorgeLevel);

            // This is the inverse of GetUsableVolumePercentage. With the same volumes, 25 percent
            // gives 2000 + 8000 * 0.25 = 4000, which is then turned into a level. With an imposed
            // level, the result is ImposedLevel whatever the percentage.
            double wantedVol = minVolume + (fullVolume - minVolume) * percentage / 100;
            return this.GetLevelFromVolume(wantedVol);
        }

        private static double LinearInterpolation(double x0, double y0, double x1, double y1, double x)
        {
            // This is the same as y0 + (x - x0)(y1 - y0)/(x1 - x0). Example: x0 100, y0 10, x1
            // 300, y1 14 and x 150 give 10 + (700 - 500)/200 = 11.
            return y0 + ((x - x0) * y1 - (x - x0) * y0) / (x1 - x0);
        }

        public override bool Equals(object obj)
        {
            if (obj is ValleyDamedReservoir)
            {
                ValleyDamedReservoir other = obj as ValleyDamedReservoir;
                // Any ValleyDamedReservoir, including a subclass instance, is equal to this one
                // when ID, Name and ExternalId all match.
                return (this.ID == other.ID && this.Name == other.Name && this.ExternalId == other.ExternalId);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // This uses only ID and Name, both of which Equals compares, so equal reservoirs get
            // equal hash codes. A null Name falls back to the ID hash alone.
            return this.Name != null ? this.ID.GetHashCode() * this.Name.GetHashCode() : this.ID.GetHashCode();
        }
    }
}
