/*
 * Serializable WaterStructure subclass that describes a valve between two nodes, including its
 * type, setting, status and diameter, with its inherited Geometry exposed as WKT text.
 */
namespace CalviNor.HydraulicStructures.Domain.WaterSupply
{
	using System;
	using CalviNor.HydraulicStructures.Domain.IrrigationNetwork;
	using GeoAPI.Geometries;
	using Domain;
	using NetTopologySuite.IO;

	[Serializable]
	public class Valve : WaterStructure
	{
		public Valve()
		{
		}

		/// <summary>
		/// The id argument is stored as the inherited ExternalId. Elevation, Status and the other
		/// properties are left at their defaults.
		/// </summary>
		public Valve( string id, Node start, Node end, double diameter, string type, string setting )
		{
            ExternalId = id;
			StartNode = start;
			EndNode = end;
			Diameter = diameter;
			ValveType = type;
			Setting = setting;
		}

		public virtual int DownstreamPipeID { get; set; }

		public virtual bool IsInitialStatusActive { get; set; }

		public virtual double Elevation { get; set; }

		public virtual double Diameter { get; set; }

		public virtual string ValveType { get; set; }

		public virtual string Setting { get; set; }

		public virtual string Status { get; set; }

		public virtual string GeometryWkt
		{
			get
			{
				// With no geometry the getter returns an empty string, which the setter maps back
				// to null, so reading and then writing the value gives the same result.
				if (Geometry == null)
				{
					return string.Empty;
				}
				else
				{
					return Geometry.AsText();
				}
			}
			set
			{
				// Null or empty text clears Geometry. Any other text goes to WKTReader, and parse
				// errors are not caught here, unlike DistrictMeterArea.GeometryWkt.
				if (string.IsNullOrEmpty( value ))
				{
					Geometry = null;
				}
				else
				{
					Geometry = new WKTReader().Read( value );
				}
			}
		}

		public virtual Node StartNode { get; set; }

		public virtual Node EndNode { get; set; }

		public virtual int TypeCode { get; set; }

		public virtual double Length { get; set; }

		public WaterSupplySystem WaterSupplySystem { get; set; }

		public uint SearchId { get; set; }
	}
}
