/*
 * Bundles the data-access objects of the shared domain into one object that callers reach by
 * entity name. All thirteen are built from the same scope, so they share that scope and whatever
 * session it hands out.
 */
using PT.FrameworkIntegration.DAL;

namespace CalviNor.Shared.DAL
{
    public class SharedDAL : ISharedDAL
    {
        public SharedDAL(ISessionScope scope)
        {
            HistoryRecentEvent = new HistoryRecentEventDAL(scope);
            MonitoringStation = new MonitoringStationDAL(scope);
            MovingTimeSeries = new MovingTimeSeriesDAL(scope);
            MovingTimeSeriesValue = new MovingTimeSeriesValueDAL(scope);
            Parameter = new ParameterDAL(scope);
            SimulationScenario = new SimulationScenarioDAL(scope);
            TimeSeries = new TimeSeriesDAL(scope);
            TimeSeriesValue = new TimeSeriesValueDAL(scope);
            ActionServer = new ActionServerDAL(scope);
            RecentFile = new RecentFileDAL(scope);
            OnlineDemoFile = new OnlineDemoFileDal(scope);
            Pattern = new PatternDal(scope);
            WebUser = new WebUserDAL(scope);
        }

        /// <summary>
        /// Setters are public, so any DAL can be swapped after construction; a replacement is not
        /// tied to the constructor's scope and may use another session.
        /// </summary>
        public IHistoryRecentEventDAL HistoryRecentEvent { get; set; }
        public IMonitoringStationDAL MonitoringStation { get; set; }
        public IMovingTimeSeriesDAL MovingTimeSeries { get; set; }
        public IMovingTimeSeriesValueDAL MovingTimeSeriesValue { get; set; }
        public IParameterDAL Parameter { get; set; }
        public ISimulationScenarioDAL SimulationScenario { get; set; }
        public ITimeSeriesDAL TimeSeries { get; set; }
        public ITimeSeriesValueDAL TimeSeriesValue { get; set; }
        public IActionServerDAL ActionServer { get; set; }
        public IRecentFileDAL RecentFile { get; set; }
        public IOnlineDemoFileDal OnlineDemoFile { get; set; }
        public IPatternDal Pattern { get; set; }
        public IWebUserDAL WebUser { get; set; }
    }
}
