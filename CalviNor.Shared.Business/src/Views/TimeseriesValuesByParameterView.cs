/*
 * Report listing every value of one parameter within the window, across all of its series.
 * ParameterName and ParameterUnits read the parameter that CalculateModel loads, so CalculateModel
 * must run before they are read.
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
    public class TimeseriesValuesByParameterView : BaseReport
    {
        private Parameter parameter;
        public long ParameterID { private get; set; }
        public bool ShowDetectionLimit { private get; set; }
        public string ParameterName { get { return parameter.DisplayName; } }
        public string ParameterUnits { get { return parameter.Units; } }
        public IList<TimeSeriesValueView> MsTsv { get; private set; }

        public TimeseriesValuesByParameterView()
        {
            MsTsv = new List<TimeSeriesValueView>();
        }

        public override void CalculateModel(DateTime startInstant, DateTime endInstant)
        {
            base.CalculateModel(startInstant, endInstant);

            using (ISessionScope sessionScope = BDManagerBaseClass.Instance.NewISessionScope(false))
            {
                ISharedDAL sharedDAL = new SharedDAL(sessionScope);
                
                parameter = sharedDAL.Parameter.GetByID(ParameterID);

                // Sorted by series name, then by instant, so each series' rows stay together in
                // time order; for example, series "B" at 10:00 comes after all rows of series "A".
                var tsV = sharedDAL.TimeSeriesValue.GetByParameterStartEndDate(parameter, StartInstant,
                    FinalInstant).OrderBy(t => t.TimeSeries.Name).ThenBy(t => t.Instant).ToList();

                foreach (var seriesValue in tsV)
                {
                    // ShowDetectionLimit is read here, so it must be set before CalculateModel for
                    // the views to use it.
                    MsTsv.Add(new TimeSeriesValueView(seriesValue, ShowDetectionLimit));
                }
            }
        }

    }
}
