using GeoAPI.Geometries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using NetTopologySuite.Geometries;
using CalviNor.EnvironmentalMonitoring.Domain;
using CalviNor.Generic.Interfaces;
using NHibernate.Mapping.Attributes;
using CalviNor.Utils;

namespace CalviNor.Shared.Domain
{
    /// <summary>
    /// Representação de uma série temporal.<para></para>
    /// Estações hidrométricas, estações meteorológicas, etc...
    /// </summary>
    [Class(DynamicUpdate=true)]
    [KnownType(typeof(CyvolorMonitoringStation))]
    [DataContractAttribute]
    public class MonitoringStation : IDrawableBusinessObject
    {
        /// <summary>
        /// Tipos de série temporal.
        /// </summary>
        [DataContract]
        public enum MonitoringStationTypes
        {
            /// <summary>
            /// Qualidade do ar.
            /// </summary>
            [EnumMemberAttribute]
            AirQuality,

            /// <summary>
            /// Hidrológico.
            /// </summary>
            [EnumMemberAttribute]
            Hydrological,

            /// <summary>
            /// Meteorológico.
            /// </summary>
            [EnumMemberAttribute]
            Meteorological,

            /// <summary>
            /// Marés.
            /// </summary>
            [EnumMemberAttribute]
            Tide,

            /// <summary>
            /// Qualidade da água.
            /// </summary>
            [EnumMemberAttribute]
            WaterQuality,

            /// <summary>
            /// Ondas.
            /// </summary>
            [EnumMemberAttribute]
            Waves,

            /// <summary>
            /// Outros.
            /// </summary>
            [EnumMemberAttribute]
            Other,
        };

        /// <summary>
        /// Método que obtem uma descrição para o tipo de estações.
        /// </summary>
        /// <param name="type">Tipo</param>
        /// <returns>Descrição</returns>
        public static string GetTypeDescription(MonitoringStationTypes type)
        {
            switch (type)
            {
                case MonitoringStationTypes.AirQuality:
                    return CalviNor.Shared.Domain.Properties.Resources.StrMonitoringStationTypesAirQuality;
                case MonitoringStationTypes.Hydrological:
                    return CalviNor.Shared.Domain.Properties.Resources.StrMonitoringStationTypesHydrological;
                case MonitoringStationTypes.Meteorological:
                    return CalviNor.Shared.Domain.Properties.Resources.StrMonitoringStationTypesMeteorological;
                case MonitoringStationTypes.Tide:
                    return CalviNor.Shared.Domain.Properties.Resources.StrMonitoringStationTypesTide;
                case MonitoringStationTypes.WaterQuality:
                    return CalviNor.Shared.Domain.Properties.Resources.StrMonitoringStationTypesWaterQuality;
                case MonitoringStationTypes.Waves:
                    return CalviNor.Shared.Domain.Properties.Resources.StrMonitoringStationTypesWaves;
                default:
                    // Anything not listed, including Other and undefined enum values, maps to the
                    // generic description.
                    return CalviNor.Shared.Domain.Properties.Resources.MonitoringStationTypesOther;
            }
        }

        /// <summary>
        /// Método que devolve um enum do tipo de estação, a partir da sua descrição em inglês
        /// </summary>
        /// <param name="type">Descrição em inglês</param>
        /// <returns>Enum do tipo de estação</returns>
        public static MonitoringStationTypes GetTypesValue(string type)
        {
            // Matches exact English text with spaces ("Air Quality", "Water Quality"); any other
            // spelling or case falls through to Other instead of failing.
            switch (type)
            {
                case "Air Quality":
                    return MonitoringStationTypes.AirQuality;
                case "Hydrological":
                    return MonitoringStationTypes.Hydrological;
                case "Meteorological":
                    return MonitoringStationTypes.Meteorological;
                case "Tide":
                    return MonitoringStationTypes.Tide;
                case "Water Quality":
                    return MonitoringStationTypes.WaterQuality;
                case "Waves":
                    return MonitoringStationTypes.Waves;
                case "Other":
                    return MonitoringStationTypes.Other;

                default:
                    return MonitoringStationTypes.Other;
           
            }
        }

        /// <summary>
        /// Método que alimenta um dicionário com os tipos de estação e o seu valor correspondente em PT
        /// </summary>
        /// <returns>Devolve um dicionário com os tipos de estação e o seu valor correspondente em PT</returns>
        public static Dictionary<MonitoringStationTypes, string> GetAllTypesValues()
        {
            Dictionary<MonitoringStationTypes, string> list = new Dictionary<MonitoringStationTypes, string>();

            // One entry per enum member; descriptions come from resources, so the text follows the
            // UI culture.
            foreach (MonitoringStationTypes type in Enum.GetValues(typeof(MonitoringStationTypes)))
            {
                list.Add(type, GetTypeDescription(type));
            }

            return list;
        }

        /// <summary>
        /// Identificador na Base de Dados.
        /// </summary>
        [Id(Name = "ID"), Generator(1, Class = "native"), DataMemberAttribute]
        public virtual long ID { get; set; }

        /// <summary>
        /// Nome associado a uam estação de monitorização.
        /// </summary>
        [PropertyAttribute(NotNull = true, UniqueKey = "MonitoringStationTypeAndName"), DataMemberAttribute]
        public virtual string Name { get; set; }

        public virtual string NameTrim
        {
            // Only spaces are removed, not tabs or other whitespace; a null Name throws.
            get { return this.Name.Replace(" ", ""); }
        }        

        /// <summary>
        /// Localização.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public virtual IGeometry Location { get; set; }

        /// <summary>
        /// Longitude.
        /// </summary>
        [PropertyAttribute]
        public virtual double Longitude
        {
            // Assumes Location is a point; any other geometry makes the cast throw, and a null
            // Location throws too.
            get { return ((IPoint)Location).X; }
            // Mutates the shared point in place, so other holders of the same geometry instance
            // see the change.
            set { ((IPoint)Location).X = value; }
        }

        /// <summary>
        /// Localização em formato GeoJson.
        /// </summary>
        [DataMemberAttribute]
        public virtual string LocationGeoJSON
        {
            get { return this.Location == null ? string.Empty : this.Location.ToGeoJSON();}
            // Replaces the whole geometry; with a non-point string the Longitude and Latitude
            // accessors then fail.
            set { this.Location = value.ToGeoAPIGeometry(); }
        }

        /// <summary>
        /// Latitude.
        /// </summary>
        [PropertyAttribute]
        public virtual double Latitude
        {
            get { return ((IPoint)Location).Y; }
            set { ((IPoint)Location).Y = value; }
        }        

        /// <summary>
        /// Tipo da estação de monitorização.
        /// </summary>
        [PropertyAttribute(NotNull = true, UniqueKey = "MonitoringStationTypeAndName"), DataMemberAttribute]
        public virtual MonitoringStationTypes StationType { get; set; }

        /// <summary>
        /// Nome do tipo de estação.
        /// </summary>
        public virtual string StationTypeName
        {
            get { return MonitoringStation.GetTypeDescription(this.StationType); }
        }

        /// <summary>
        /// Dados.
        /// </summary>
        [Bag(Name = "TimeSeries", Inverse = true, Cascade = "all-delete-orphan")]
        [Key(1, Column = "MONITORINGSTATION_ID")]
        [OneToMany(2, ClassType = typeof(TimeSeries)), System.Xml.Serialization.XmlIgnore, IgnoreDataMember]
        public virtual IList<TimeSeries> TimeSeries { get; set; }

        /// <summary>
        /// Dados representados em movimento.
        /// </summary>
        [Bag(Name = "MovingTimeSeries", Inverse = true, Cascade = "all-delete-orphan")]
        [Key(1, Column = "MONITORINGSTATION_MTS_ID")]
        [OneToMany(2, ClassType = typeof(MovingTimeSeries)), System.Xml.Serialization.XmlIgnore, IgnoreDataMember]
        public virtual IList<MovingTimeSeries> MovingTimeSeries { get; set; }

        /// <summary>
        /// Imagem associada a uma estação de monitorização.
        /// </summary>
        [PropertyAttribute(Type = "BinaryBlob", Length = 2147483647), DataMemberAttribute]
        public virtual byte[] Image { get; set; }

        /// <summary>
        /// Indica se a estação deve ser mostrada no mapa.
        /// </summary>
        [PropertyAttribute, DataMemberAttribute]
        public virtual bool ShowOnMap { get; set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MonitoringStation()
        {
            this.TimeSeries = new List<TimeSeries>();
            this.MovingTimeSeries = new List<MovingTimeSeries>();
            // A default point ensures Longitude and Latitude can be set before any location is
            // assigned.
            this.Location = new Point(0.0, 0.0);
            this.ShowOnMap = true;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Nome</param>
        public MonitoringStation(string name)
            : this()
        {
            this.Name = name;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Nome</param>
        /// <param name="msType">Tipo</param>
        public MonitoringStation(string name, MonitoringStationTypes msType)
            : this(name)
        {
            this.StationType = msType;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Nome</param>
        /// <param name="msType">Tipo</param>
        /// <param name="point">Ponto</param>
        public MonitoringStation(string name, MonitoringStationTypes msType, IGeometry point)
            : this(name, msType)
        {
            this.Location = point;
        }

        /// <summary>
        /// Associar uma série temporal à estação.
        /// </summary>
        /// <param name="timeSeries">Série temporal</param>
        public virtual void AddTimeSeries(TimeSeries timeSeries)
        {
            this.TimeSeries.Add(timeSeries);
            // Back-reference is needed because the bag is Inverse: NHibernate saves the link from
            // the TimeSeries side only.
            timeSeries.MonitoringStation = this;
        }

        /// <summary>
        /// Remover uma série temporal associada a uma estação.
        /// </summary>
        /// <param name="timeSeries">Série temporal</param>
        public virtual void RemoveTimeSeries(TimeSeries timeSeries)
        {
            // The series' MonitoringStation reference is not cleared; with all-delete-orphan the
            // removed series is deleted on flush.
            this.TimeSeries.Remove(timeSeries);
        }

        /// <summary>
        /// Associar uma série temporal em movimento à estação.
        /// </summary>
        /// <param name="movingTimeSeries">Série temporal em movimento</param>
        public virtual void AddMovingTimeSeries(MovingTimeSeries movingTimeSeries)
        {
            this.MovingTimeSeries.Add(movingTimeSeries);
            movingTimeSeries.MonitoringStation = this;
        }

        /// <summary>
        /// Remover uma série temporal em movimento associado a uma estação.
        /// </summary>
        /// <param name="movingTimeSeries">Série temporal em movimento</param>
        public virtual void RemoveMovingTimeSeries(MovingTimeSeries movingTimeSeries)
        {
            this.MovingTimeSeries.Remove(movingTimeSeries);
        }
       
        #region IDrawableBusinessObject
        /// <summary>
        /// Geometria da estação.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public virtual IGeometry Geometry
        {
            get { return this.Location; }
            set { this.Location = value; }
        }

        /// <summary>
        /// Label a mostrar no mapa.
        /// </summary>
        public virtual string LabelProperty
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Indica se o objecto esta seleccionado
        /// </summary>
        public virtual bool IsSelected { get; set; }
        #endregion
        
        /// <summary>
        /// Nome da estação.
        /// </summary>
        /// <returns>Nome</returns>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Obter time series em movimento directamente através dos parâmetros e de uma data.
        /// </summary>
        /// <param name="param">Parametro que se pretende.</param>
        /// <param name="date">Data a que correspondem os dados.</param>
        /// <returns></returns>
        public virtual MovingTimeSeries GetMovingTimeSeriesByParameterAndDate(Parameter param, DateTime date)
        {
            // Matching is by parameter ID and exact DateTime; more than one match throws in
            // SingleOrDefault.
            return this.MovingTimeSeries.Where(mts => mts.Parameter.ID == param.ID && mts.Date == date).SingleOrDefault();
        }

        /// <summary>
        /// Obter existências de um determinado parâmetro.
        /// </summary>
        /// <param name="param">parâmetro.</param>
        /// <returns>TimeSeries apropriada.</returns>
        public virtual TimeSeries GetTimeSeriesByParameter(Parameter param)
        {
            // Assumes at most one series per parameter; two series for the same parameter ID make
            // this throw.
            return this.TimeSeries.Where(ts => ts.Parameter.ID == param.ID).SingleOrDefault();
        }

    }
}
