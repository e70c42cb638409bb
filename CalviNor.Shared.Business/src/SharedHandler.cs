/*
 * Checks data preconditions through the caller's session. VerifyParameterDependencies and
 * CheckForParametersIsUsed both test whether any TimeSeries or MovingTimeSeries references a
 * parameter. The first returns a flag, the second a message.
 * CheckForMonitoringStationsAndParameters reports whether stations and parameters exist. Message
 * methods return an empty string when nothing blocks.
 */
using CalviNor.Shared.DAL;
using CalviNor.Shared.Domain;
using PT.FrameworkIntegration.DAL;
using System;

namespace CalviNor.Shared.Business
{
	public static class SharedHandler
	{
		public static bool VerifyMonitoringStationDependencies(ISessionScope scope, MonitoringStation ms)
		{
			ISharedDAL dalSession = new SharedDAL(scope);
			return true;
		}

		public static bool VerifyParameterDependencies(ISessionScope scope, Parameter parameter)
		{
			ISharedDAL dalSession = new SharedDAL(scope);
			// True only when neither time series nor moving time series use the parameter.
			return dalSession.TimeSeries.GetByParameter(parameter).Count <= 0 && dalSession.MovingTimeSeries.GetByParameter(parameter).Count <= 0;
		}

		public static string CheckForMonitoringStationsAndParameters(ISessionScope scope)
		{
			ISharedDAL dalSession = new SharedDAL(scope);
			string result;
			// Stations are checked first, so an empty database reports only the missing stations.
			if (dalSession.MonitoringStation.GetAll().Count == 0)
			{
				result = "No Monitoring Stations found.\nBefore continue, create a new Monitoring Station.";
			}
			else if (dalSession.Parameter.GetAll().Count == 0)
			{
				result = "No Parameter found.\nBefore continue, create a new Parameter.";
			}
			else
			{
				result = string.Empty;
			}
			return result;
		}

		public static string CheckForParametersIsUsed(ISessionScope scope, Parameter parameter)
		{
			SharedDAL sharedDAL = new SharedDAL(scope);
			string result;
			// Time series are checked first, so a parameter used by both kinds reports only the
			// time series message.
			if (sharedDAL.TimeSeries.GetByParameter(parameter).Count > 0)
			{
				result = "This parameter can not be remove because it is used by a Time Series.\nFirst remove the Time Series and then the parameter.";
			}
			else if (sharedDAL.MovingTimeSeries.GetByParameter(parameter).Count > 0)
			{
				result = "This parameter can not be remove because it is used by a Moving Time Series.\nFirst remove the Moving Time Series and then the parameter.";
			}
			else
			{
				result = string.Empty;
			}
			return result;
		}
	}
}
