/*
 * Persisted description of where a time series comes from. DataSourceType selects a pattern, a
 * constant value or a stored series, and each choice has its own fields on this class.
 */
namespace CalviNor.HydraulicStructures.Domain.WaterSupply
{
	using CalviNor.Shared.Domain;
	using NHibernate.Mapping.Attributes;

	[Class( DynamicUpdate = true )]
	public class TimeSeriesProviderInfo
	{
		public enum DataSourceTypes
		{
			Pattern,
			ConstantValue,
			TimeSeries
		}

		[Id( Name = "ID" )]
		[Generator( 1, Class = "native" )]
		public virtual long ID { get; set; }

		[Property]
		public virtual string Name { get; set; }

		[Property]
		public virtual string Description { get; set; }

		[Property]
		public virtual DataSourceTypes DataSourceType { get; set; }

		[Property]
		public virtual long DataBaseId { get; set; }

		[Property]
		public virtual double ConstantValue { get; set; }

		/// <summary>
		/// The optional hourly, daily and monthly patterns cascade save-update, so new patterns are
		/// stored along with the provider.
		/// </summary>
		[ManyToOne( Column = "HOURLYPATTERN_ID", NotNull = false, Cascade = "save-update" )]
		public virtual Pattern HourlyPattern { get; set; }

		[ManyToOne( Column = "DAILYPATTERN_ID", NotNull = false, Cascade = "save-update" )]
		public virtual Pattern DailyPattern { get; set; }

		[ManyToOne( Column = "MONTHLYPATTERN_ID", NotNull = false, Cascade = "save-update" )]
		public virtual Pattern MonthlyPattern { get; set; }

		[Property]
		public virtual double BasePatternFactor { get; set; }

		/// <summary>
		/// This property is not mapped, so a series attached here at runtime is never persisted.
		/// </summary>
		public virtual TimeSeries InMemoryTimeSeries { get; set; }
	}
}
