using System;
using NHibernate.Mapping.Attributes;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using System.Runtime.Serialization;
using System.Drawing.Design;
using GeoAPI.CoordinateSystems.Transformations;
using GeoAPI.CoordinateSystems;
using DotSpatial.Projections;

namespace CalviNor.EnvironmentalMonitoring.Domain
{
    /// <summary>
    /// Mapped as a joined subclass of MonitoringStation sharing the "ID" key column, so a row here
    /// always pairs with a base station row of the same ID.
    /// </summary>
    [JoinedSubclass(ExtendsType = typeof(CalviNor.Shared.Domain.MonitoringStation), DynamicUpdate = true)]
    [Key(Column = "ID")]
    [DataContract]
    public class CyvolorMonitoringStation : CalviNor.Shared.Domain.MonitoringStation
    {
        [Property]
        [DataMember]
        public virtual long CyvolorID { get; set; }

        [Property]
        [DataMember]
        public virtual string Code { get; set; }

        [Property]
        [DataMember]
        public virtual bool Active { get; set; }

        [Property]
        [DataMember]
        public virtual DateTime? ActivationDate { get; set; }

        [Property]
        [DataMember]
        public virtual bool Telemetric { get; set; }

        public CyvolorMonitoringStation() : base() { }

        public CyvolorMonitoringStation(string name) : base(name) { }

        public CyvolorMonitoringStation(string name, long cyvolorID, string code)
            : this(name)
        {
            this.Code = code;
            this.CyvolorID = cyvolorID;
        }

        /// <summary>
        /// Point takes (x, y), so longitude goes first and latitude second, although the parameters
        /// are listed the other way round.
        /// </summary>
        public CyvolorMonitoringStation(string name, string code, long cyvolorID, double latitude, double longitude, bool telemetric, bool state)
            : this(name, cyvolorID, code)
        {
            this.Location = new Point(longitude, latitude);
            this.Telemetric = telemetric;
            this.Active = state;
        }

        /// <summary>
        /// The chained constructor's 2D Point is replaced by a 3D one carrying the altitude (a Z set on
        /// a 2D Point is ignored); it assumes Location is still an IPoint at that time.
        /// </summary>
        public CyvolorMonitoringStation(string name, string code, long cyvolorID, double latitude, double longitude, double altitude, bool telemetric, bool state) 
            : this(name, code, cyvolorID,latitude, longitude, telemetric, state)
        {
            this.Location = new Point(((IPoint)this.Location).X, ((IPoint)this.Location).Y, altitude);
        }

        public override string ToString()
        {
            return Name ;
        }

        /// <summary>
        /// Two stations are equal when their CyvolorID values match, whatever their names, codes
        /// or database IDs are.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if ((obj is CyvolorMonitoringStation) && (((CyvolorMonitoringStation)obj).CyvolorID == this.CyvolorID)) return true;
            return false;
        }

        public override int GetHashCode()
        {
            return this.CyvolorID.GetHashCode();
        }
    }
}
