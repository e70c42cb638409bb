/*
 * Builds, for one parameter and a set of stations, the lowest and highest value of each matching
 * time series inside the report window. CalculateModel stores the window through the base class,
 * loads the parameter, then walks every listed station's time series for that parameter and adds
 * one StationMinMaxView per series. ParameterName, ParameterUnits and ParameterAndUnits read the
 * loaded parameter, so they can be read only after CalculateModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalviNor.Shared.DAL;
using PT.FrameworkIntegration.DAL;
using CalviNor.Shared.Domain;
using CalviNor.Utils;

namespace CalviNor.Shared.Business.Views
{
    public class MinMaxValuesParameterView : BaseReport
    {
        private Parameter parameter;

        public long ParameterID { private get; set; }
        public IList<long> MonitoringStationsID { private get; set; }

        public string ParameterName { get { return parameter.DisplayName; } }
        public string ParameterUnits { get { return parameter.Units; } }
        /// <summary>
        /// Units are appended in parentheses only when present: DisplayName "pH" with empty units
        /// gives "pH", while "Temperature" with units "C" gives "Temperature (C)".
        /// </summary>
        public string ParameterAndUnits { get
        {
            return !string.IsNullOrEmpty(parameter.Units) ? parameter.DisplayName + " (" + parameter.Units + ")"
                    : parameter.DisplayName;
        } }

        public bool ShowDetectionLimit { private get; set; }

        public IList<StationMinMaxView> MinMaxValues { get; private set; }

        public MinMaxValuesParameterView()
        {
            MinMaxValues = new List<StationMinMaxView>();
        }

        public override void CalculateModel(DateTime startInstant, DateTime endInstant)
        {
            CalculateModel(startInstant, endInstant, true);
        }

        public void CalculateModel(DateTime startInstant, DateTime endInstant, bool showLimits)
        {
            base.CalculateModel(startInstant, endInstant);

            using (ISessionScope sessionScope = BDManagerBaseClass.Instance.NewISessionScope(false))
            {
                ISharedDAL sharedDAL = new SharedDAL(sessionScope);
                parameter = sharedDAL.Parameter.GetByID(ParameterID);

                foreach (var stationID in MonitoringStationsID)
                {
                    foreach (var ts in sharedDAL.MonitoringStation.GetByID(stationID).TimeSeries.Where(ts => ts.Parameter.ID == parameter.ID).ToList())
                    {
                        // Values inside the inclusive window are sorted ascending, so the first is
                        // the minimum and the last the maximum; values 3, 7, 1 sort to 1, 3, 7,
                        // giving min 1 and max 7, and a series with no values in range adds
                        // nothing.
                        var values = ts.Values.Where(tsv => tsv.Instant >= StartInstant && tsv.Instant <= FinalInstant).OrderBy(tsv => tsv.Value).ToList();
                        if (values.Count > 0)
                            MinMaxValues.Add(new StationMinMaxView(ts, values[0], values[(values.Count - 1)], parameter, parameter.NumericDisplayFormat, ShowDetectionLimit));
                    }
                }
            }
        }
    }
}
