/*
 * One timestamped value of a moving series with a 3D location whose X, Y and Z are mapped as
 * longitude, latitude and depth. Location is held as a geometry, and each coordinate property
 * casts it to a point, so it must be a point before any of them is used. The Filter properties
 * give text views for editing: they format the stored numbers and parse entered text back. When
 * parsing fails, they store zero or keep the old value.
 */
using System;
using System.Linq;
using NHibernate.Mapping.Attributes;
using System.Runtime.Serialization;
using CalviNor.Utils;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using NetTopologySuite.LinearReferencing;

namespace CalviNor.Shared.Domain
{
    [Serializable]
    [Class(DynamicUpdate = true)]
    public class MovingTimeSeriesValue
    {
        string description;

        [Id(Name = "ID")]
        [Generator(1, Class = "native")]
        [DataMember]
        public virtual long ID { get; set; }

        [Property(NotNull = true)]
        [DataMember]
        public virtual DateTime DateTime { get; set; }

        /// <summary>
        /// Text that does not parse leaves DateTime unchanged; parsing uses the current culture.
        /// </summary>
        [IgnoreDataMember]
        public virtual string DateTimeFilter
        {
            get { return DateTimeManager.FormattedDate(DateTime, DateTimeManager.DateTimeFormats.DateTime); }
            set
            {
                DateTime dt;
                if (DateTime.TryParse(value, out dt))
                    DateTime = dt;
            }
        }

        [Property(NotNull = true)]
        [DataMember]
        public virtual double Value { get; set; }

        /// <summary>
        /// Formats with the parent series' parameter format, so MovingTimeSeries and its Parameter
        /// must be set. The setter stores 0 when the text does not parse in the current culture.
        /// </summary>
        [IgnoreDataMember]
        public virtual string ValueFilter
        {
            get { return Value.ToString(MovingTimeSeries.Parameter.NumericDisplayFormat); }
            set
            {
                double d;
                Value = double.TryParse(value, out d) ? d : 0;
            }
        }

        [ManyToOne(Name = "MovingTimeSeries", Column = "MOVINGTIMESERIES_ID", NotNull = true,
            ClassType = typeof(MovingTimeSeries))]
        [IgnoreDataMember]
        public virtual MovingTimeSeries MovingTimeSeries { get; set; }

        /// <summary>
        /// Not mapped itself; the database sees it only through Longitude, Latitude and Depth.
        /// </summary>
        [IgnoreDataMember]
        public virtual IGeometry Location { get; set; }

        /// <summary>
        /// Writes change the X of the point held in Location in place, as the Latitude and Depth
        /// setters do for Y and Z.
        /// </summary>
        [Property]
        [IgnoreDataMember]
        public virtual double Longitude
        {
            get { return ((IPoint)Location).X; }
            set { ((IPoint)Location).X = value; }
        }

        [Property]
        [IgnoreDataMember]
        public virtual double Latitude
        {
            get { return ((IPoint)Location).Y; }
            set { ((IPoint)Location).Y = value; }
        }

        [Property]
        [DataMember]
        public virtual double Depth
        {
            get { return ((IPoint)Location).Z; }
            set { ((IPoint)Location).Z = value; }
        }

        /// <summary>
        /// Shows three decimals in the current culture; text that does not parse sets the
        /// coordinate to 0 rather than keeping the old one. The latitude and depth filters work the
        /// same way.
        /// </summary>
        [IgnoreDataMember]
        public virtual string LongitudeFilter
        {
            get { return ((IPoint)Location).X.ToString("N3"); }
            set
            {
                double lon;

                if (double.TryParse(value, out lon))
                    ((IPoint)Location).X = lon;
                else
                    ((IPoint)Location).X = 0d;
            }
        }

        [IgnoreDataMember]
        public virtual string LatitudeFilter
        {
            get { return ((IPoint)Location).Y.ToString("N3"); }
            set
            {
                double lat;

                if (double.TryParse(value, out lat))
                    ((IPoint)Location).Y = lat;
                else
                    ((IPoint)Location).Y = 0d;
            }
        }

        [IgnoreDataMember]
        public virtual string DepthFilter
        {
            get { return ((IPoint)Location).Z.ToString("N3"); }
            set
            {
                double depth;

                if (double.TryParse(value, out depth))
                    ((IPoint)Location).Z = depth;
                else
                    ((IPoint)Location).Z = 0d;

            }
        }

        /// <summary>
        /// Input is cut to the mapped column length, 3999 characters.
        /// </summary>
        [Property(Length = 3999)]
        [IgnoreDataMember]
        public virtual string Description
        {
            get { return description; }
            set
            {
                if (value != null)
                    description = value.Substring(0, Math.Min(value.Length, 3999));
                else
                    description = value;
            }
        }

        /// <summary>
        /// Starts at the origin with depth 0, so the coordinate properties can be used at once.
        /// </summary>
        public MovingTimeSeriesValue()
        {
            Location = new Point(0d, 0d, 0d);
        }

        public MovingTimeSeriesValue(DateTime dateTime, double value)
            : this()
        {
            DateTime = dateTime;
            Value = value;
        }

        /// <summary>
        /// Does not chain to the default constructor, so the given geometry becomes Location as
        /// passed, of whatever kind it is.
        /// </summary>
        public MovingTimeSeriesValue(DateTime dateTime, double value, IGeometry geo)
        {
            DateTime = dateTime;
            Value = value;
            Location = geo;
        }
        public MovingTimeSeriesValue(DateTime dateTime, double value, double depth)
            : this()
        {
            DateTime = dateTime;
            Value = value;
            Depth = depth;
        }

        /// <summary>
        /// Copies the station's longitude and latitude into the default point; moving the station
        /// later does not change this value's location.
        /// </summary>
        public MovingTimeSeriesValue(DateTime dateTime, double parameterValue, MonitoringStation ms, double depth)
            : this()
        {
            DateTime = dateTime;
            Value = parameterValue;
            Longitude = ms.Longitude;
            Latitude = ms.Latitude;
            Depth = depth;
        }

        /// <summary>
        /// Takes latitude before longitude, the reverse of the X, Y order used by Location.
        /// </summary>
        public MovingTimeSeriesValue(DateTime dateTime, double parameterValue, double depth,
                                     double latitude, double longitude) : this()
        {
            DateTime = dateTime;
            Value = parameterValue;
            Longitude = longitude;
            Latitude = latitude;
            Depth = depth;
        }
    }
}
