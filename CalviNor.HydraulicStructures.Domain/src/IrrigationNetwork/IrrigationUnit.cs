
/*
 * Models an irrigation unit as a joined subclass of WaterConsumer, arranged in a tree. Each unit
 * may have a ParentUnit and SubUnits, both mapped on SUB_IRRIGATION_UNITS_ID, and it owns
 * CultivatedAreas. AddSubUnit and AddCultivatedArea set the child's back-reference, which
 * NHibernate persists because both bags are inverse. CultivatedAreasIncludingSubUnits walks the
 * tree recursively to gather areas from every level.
 */
using NHibernate.Mapping.Attributes;

using System.Collections.Generic;

using Description = NHibernate.Mapping.Attributes.DescriptionAttribute;

namespace CalviNor.HydraulicStructures.Domain.IrrigationNetwork
{
    [JoinedSubclass(ExtendsType = typeof(WaterConsumer), DynamicUpdate = true), Key(Column = "ID")]
    public class IrrigationUnit : WaterConsumer
    {
        /// <summary>
        /// Inverse bag keyed by the same column as ParentUnit; all-delete-orphan deletes sub-units
        /// that are removed from this list.
        /// </summary>
        [Bag(Name = "SubUnits", Cascade = "all-delete-orphan", Inverse = true), Key(1, Column = "SUB_IRRIGATION_UNITS_ID"), OneToMany(2, ClassType = typeof(IrrigationUnit))]
        public virtual IList<IrrigationUnit> SubUnits { get; set; }

        [ManyToOne(Column = "SUB_IRRIGATION_UNITS_ID", ClassType = typeof(IrrigationUnit))]
        public virtual IrrigationUnit ParentUnit { get; set; }

        public enum IrrigationUnitTypes
        {
            Block = 1,
            SubBlock = 2,
            Portion = 3
        }

        [Property]
        public virtual IrrigationUnitTypes IrrigationUnitType { get; set; }

        [Property]
        public virtual double TotalAreaInHa { get; set; }

        /// <summary>
        /// Inverse bag: each CultivatedArea's IrrigationUnit reference writes IRRIGATION_UNIT_ID.
        /// </summary>
        [Bag(Name = "CultivatedAreas", Cascade = "all-delete-orphan", Inverse = true), Key(1, Column = "IRRIGATION_UNIT_ID"), OneToMany(2, ClassType = typeof(CultivatedArea))]
        public virtual IList<CultivatedArea> CultivatedAreas { get; set; }

        /// <summary>
        /// Builds a new list on every read: the areas of descendants come first, depth-first in
        /// SubUnits order, and then this unit's own areas. For example, a block with its own area A
        /// and a sub-unit holding B returns [B, A]. The tree must be acyclic, since the recursion
        /// keeps no record of visited units.
        /// </summary>
        public virtual IList<CultivatedArea> CultivatedAreasIncludingSubUnits
        {
            get
            {
                IList<CultivatedArea> cas = new List<CultivatedArea>();
                foreach (IrrigationUnit iu in this.SubUnits)
                {
                    foreach (CultivatedArea ca in iu.CultivatedAreasIncludingSubUnits)
                    {
                        cas.Add(ca);
                    }
                }
                foreach (CultivatedArea ca in this.CultivatedAreas)
                {
                    cas.Add(ca);
                }

                return cas;
            }
        }

        [Property]
        public virtual bool OwnWaterResources { get; set; }

        [Property]
        public virtual double ExistentTrees { get; set; }

        [Property]
        public virtual double Vineyard { get; set; }

        [Property]
        public virtual bool ValidateByTORRENIA { get; set; }

        [Property]
        public virtual double DistributionLoss { get; set; }

        public IrrigationUnit()
        {
            this.SubUnits = new List<IrrigationUnit>();
            this.CultivatedAreas = new List<CultivatedArea>();
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so both lists are created here again.
        /// </summary>
        public IrrigationUnit(string name)
        {
            this.Name = name;
            this.SubUnits = new List<IrrigationUnit>();
            this.CultivatedAreas = new List<CultivatedArea>();
        }

        /// <summary>
        /// Links both directions; adding to SubUnits directly would leave ParentUnit null and the
        /// foreign key unwritten.
        /// </summary>
        public virtual void AddSubUnit(IrrigationUnit subUnit)
        {
            this.SubUnits.Add(subUnit);
            subUnit.ParentUnit = this;
        }

        public virtual void AddCultivatedArea(CultivatedArea cultivatedArea)
        {
            this.CultivatedAreas.Add(cultivatedArea);
            cultivatedArea.IrrigationUnit = this;
        }
    }
}
