/*
 * Groups one property per entity data-access interface, so a caller can reach every DAL through a
 * single object. Each property has a setter, so the instances are assigned from outside, and this
 * interface sets no creation order among them.
 */
#region Using Directives

using PT.FrameworkIntegration.DAL;

#endregion

namespace CalviNor.Shared.DAL
{
    public interface ISharedDAL
    {
        IHistoryRecentEventDAL HistoryRecentEvent { get; set; }

        IMonitoringStationDAL MonitoringStation { get; set; }

        IMovingTimeSeriesDAL MovingTimeSeries { get; set; }

        IMovingTimeSeriesValueDAL MovingTimeSeriesValue { get; set; }

        IParameterDAL Parameter { get; set; }

        ISimulationScenarioDAL SimulationScenario { get; set; }

        ITimeSeriesDAL TimeSeries { get; set; }

        ITimeSeriesValueDAL TimeSeriesValue { get; set; }

        IActionServerDAL ActionServer { get; set; }

        IRecentFileDAL RecentFile { get; set; }

		IOnlineDemoFileDal OnlineDemoFile { get; set; }
		
        /// <summary>
        /// Pattern DAL
        /// </summary>
        IPatternDal Pattern { get; set; }

        IWebUserDAL WebUser { get; set; }
    }

    

    

}
