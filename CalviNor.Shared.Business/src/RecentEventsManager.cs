/*
 * Records an event message as a HistoryRecentEvent stamped with local time, raises NewEventAdded
 * with a null sender, and logs the message at info level. The overload without a scope opens its
 * own session and disposes it after saving.
 */
using CalviNor.Shared.DAL;
using CalviNor.Shared.Domain;
using Common.Logging;
using PT.FrameworkIntegration.DAL;
using System;

namespace CalviNor.Shared.Business
{
	public static class RecentEventsManager
	{
		public static event EventHandler NewEventAdded;

		public static void LogEvent(string lastEvent)
		{
			using (ISessionScope scope = BDManagerBaseClass.Instance.NewISessionScope(false))
			{
				RecentEventsManager.LogEvent(scope, lastEvent);
			}
		}

		public static void LogEvent(ISessionScope scope, string lastEvent)
		{
			scope.Save(new HistoryRecentEvent(DateTime.Now, lastEvent));
			if (RecentEventsManager.NewEventAdded != null)
			{
				RecentEventsManager.NewEventAdded(null, new EventArgs());
			}
			ILog logger = LogManager.GetLogger(typeof(RecentEventsManager));
			logger.Info(lastEvent);
		}
	}
}
