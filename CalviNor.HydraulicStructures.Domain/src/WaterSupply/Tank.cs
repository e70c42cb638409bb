/*
 * Serializable Node subclass that carries a tank's diameter, levels, elevations, minimum volume,
 * head and pattern name as independent values. The class itself derives none of these from
 * another.
 */
namespace CalviNor.HydraulicStructures.Domain.WaterSupply
{
	using System;

	[Serializable]
	public class Tank : Node
	{
		public virtual bool ActiveTopology { get; set; }

		public virtual double Diameter { get; set; }

		public virtual double MinimumLevel { get; set; }

		public virtual double InitialLevel { get; set; }

		public virtual double MaximumLevel { get; set; }

		public virtual double ElevationBase { get; set; }

		public virtual double ElevationMinimum { get; set; }

		public virtual double ElevationInitial { get; set; }

		public virtual double ElevationMaximum { get; set; }

		public virtual double MinimumVolume { get; set; }

		public virtual double Head { get; set; }

		public virtual string PatternName { get; set; }
	}
}
