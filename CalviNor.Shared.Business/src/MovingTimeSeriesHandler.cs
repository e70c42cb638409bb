/*
 * Stores moving time series for monitoring stations. InsertMovingTimeSeriesInDataBase copies
 * series from a temporary station onto a stored one, but only for parameter and date pairs the
 * stored station lacks. BestMovingTimeSeriesToDataBase works inside a session the caller supplies.
 * It reloads the station, resolves the parameter to its stored row, and finds or creates the
 * series for that parameter and date. It then replaces the values inside the new series' time span
 * and commits, leaving the session open. Failures are logged and rolled back rather than rethrown.
 */
using CalviNor.Shared.DAL;
using CalviNor.Shared.Domain;
using Common.Logging;
using PT.FrameworkIntegration.DAL;
using System;
using System.Linq;

namespace CalviNor.Shared.Business
{
	public static class MovingTimeSeriesHandler
	{
		public static int InsertMovingTimeSeriesInDataBase(MonitoringStation msDB, MonitoringStation msTemp)
		{
			int result = 0;
			using (ISessionScope scope = BDManagerBaseClass.GetInstance().NewISessionScope())
			{
				new SharedDAL(scope);
				foreach (MovingTimeSeries current in msTemp.MovingTimeSeries)
				{
					// A series is skipped when the stored station already has one with the same
					// parameter and date. If msTemp holds three series and one pair already
					// exists, two are added and the method returns 2.
					if (msDB.GetMovingTimeSeriesByParameterAndDate(current.Parameter, current.Date) == null)
					{
						msDB.AddMovingTimeSeries(current);
						result++;
					}
				}
			}
			return result;
		}

		public static void BestMovingTimeSeriesToDataBase(ISessionScope sc, MonitoringStation station, MovingTimeSeries newSeries)
		{
			ILog logger = LogManager.GetLogger(typeof(MovingTimeSeriesHandler));
			try
			{
				logger.InfoFormat("Inserting {0} values to station {1}.", new object[]
				{
					newSeries.Values.Count,
					station.Name
				});
				SharedDAL sharedDAL = new SharedDAL(sc);
				// Reloads the station through sc, so the edits below apply to the instance this
				// session returns and not to the caller's object. A station not stored gives an
				// unsaved stand-in, which the check below refuses.
				station = sharedDAL.MonitoringStation.GetByID(station.ID) ?? new MonitoringStation(station.Name);
				// These are read before the checks below. A missing start or end instant throws
				// here, and the catch turns that into a rollback.
				DateTime startInsert = newSeries.StartInstant.Value;
				DateTime endInsert = newSeries.EndInstant.Value;
				// The exceptions thrown in these checks are caught below, so callers never see
				// them, only the log entry and the rollback.
				if (station.ID == 0L)
				{
					logger.Error("Monitoring Station {0} must exist! Aborting insertion.");
					throw new NotSupportedException("Monitoring Station must exist");
				}
				if (newSeries.Parameter == null)
				{
					logger.Error("Parameter must exist! Aborting insertion.");
					throw new NotSupportedException("Parameter must exist");
				}
				// The parameter is swapped for its stored instance, saving a new one if the name
				// is unknown. The ID comparison below relies on this.
				newSeries.Parameter = ParameterManager.Instance.CheckParameterExistenceInDb(sc, newSeries.Parameter);
				MovingTimeSeries movingTimeSeries = null;
				if (station.MovingTimeSeries != null)
				{
					// SingleOrDefault throws if two series share the parameter and date, which
					// ends in a rollback.
					movingTimeSeries = (from mts in station.MovingTimeSeries
					where mts.Parameter.ID == newSeries.Parameter.ID && mts.Date == newSeries.Date
					select mts).SingleOrDefault<MovingTimeSeries>();
				}
				if (movingTimeSeries == null)
				{
					logger.InfoFormat("Creating a new moving TimeSeries for this values.", new object[0]);
					movingTimeSeries = new MovingTimeSeries(station, newSeries.Parameter, newSeries.Date);
					station.AddMovingTimeSeries(movingTimeSeries);
					sc.SaveOrUpdate(station);
				}
				// Stored values whose time lies in the inclusive span start to end are removed
				// before the new values are added, so overlaps are replaced. For example, stored
				// hourly values 00:00 to 23:00 and new values 06:00 to 12:00 lose 06:00 through
				// 12:00 first. ToList takes a copy so the collection is not changed while it is
				// being enumerated.
				if (movingTimeSeries.Values.Count > 0)
				{
					foreach (MovingTimeSeriesValue current in (from obj in movingTimeSeries.Values
					where obj.DateTime >= startInsert && obj.DateTime <= endInsert
					select obj).ToList<MovingTimeSeriesValue>())
					{
						movingTimeSeries.RemoveSeriesValues(current);
					}
				}
				movingTimeSeries.AddSeriesValues(newSeries.Values);
				sc.SaveOrUpdate(movingTimeSeries);
				// Commits without closing, so the caller still owns the session afterwards.
				sc.CommitWithoutClose();
			}
			catch (Exception exception)
			{
				logger.Error("Error inserting best moving time series at station " + station.Name, exception);
				sc.RollbackWithoutClose();
			}
		}
	}
}
