/*
 * Validates domain objects before they are saved. Each method runs its checks in order and returns
 * the message of the first one that fails, or an empty string when all pass. Duplicate checks scan
 * the supplied list and skip entries Equal to the object itself, so an edited object doesn't clash
 * with its own stored copy. Name comparisons are exact and case-sensitive, so "Rain" and "rain" do
 * not count as duplicates. ValidateActionServer also changes its argument.
 */
using CalviNor.Shared.Domain;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CalviNor.Shared.Business
{
	public static class ObjectValidator
	{
		public static string ValidateMonitoringStation(MonitoringStation monitoringStation, IList<MonitoringStation> allStations)
		{
			string result;
			if (string.IsNullOrEmpty(monitoringStation.Name))
			{
				result = "No name given";
			}
			else if (allStations.Where((MonitoringStation ms) => !ms.Equals(monitoringStation) && ms.Name == monitoringStation.Name).Count<MonitoringStation>() > 0)
			{
				// Reached when another station, not Equal to this one, has exactly the same name.
				result = "A Monitoring Station with the same name already exists";
			}
			else
			{
				result = string.Empty;
			}
			return result;
		}

		public static string ValidateTimeSeries(TimeSeries timeSeries, IList<TimeSeries> allTimeSeries)
		{
			string result;
			// Only checks that a station and a parameter are selected. Duplicates are not looked
			// for.
			if (timeSeries.MonitoringStation == null)
			{
				result = "Monitoring Station is not selected";
			}
			else if (timeSeries.Parameter == null)
			{
				result = "Parameter is not selected";
			}
			else
			{
				result = string.Empty;
			}
			return result;
		}

		public static string ValidateParameter(Parameter parameter, IList<Parameter> allParameters)
		{
			string result;
			// Checks run in this order: name, display name, duplicate name, then duplicate display
			// name. A parameter with both fields empty reports only the missing name.
			if (string.IsNullOrEmpty(parameter.Name))
			{
				result = "No name given";
			}
			else if (string.IsNullOrEmpty(parameter.DisplayName))
			{
				result = "No display name given";
			}
			else if (allParameters.Where((Parameter param) => !param.Equals(parameter) && param.Name == parameter.Name).Count<Parameter>() > 0)
			{
				result = "A parameter with the same name already exists";
			}
			else if (allParameters.Where((Parameter param) => !param.Equals(parameter) && param.DisplayName == parameter.DisplayName).Count<Parameter>() > 0)
			{
				result = "A parameter with the same display name already exists";
			}
			else
			{
				result = string.Empty;
			}
			return result;
		}

		public static string ValidateActionServer(ActionServer server, IList<ActionServer> allActionServers)
		{
			if (!string.IsNullOrEmpty(server.RemoteHostURL) && !server.RemoteHostURL.EndsWith("/"))
			{
				server.RemoteHostURL += "/";
			}
			string result;
			if (string.IsNullOrEmpty(server.Name))
			{
				result = "No name given";
			}
			else if (string.IsNullOrEmpty(server.Description))
			{
				result = "No description given";
			}
			else if (string.IsNullOrEmpty(server.RemoteHostURL))
			{
				result = "No Remote URL given";
			}
			else if (allActionServers.Where((ActionServer param) => !param.Equals(server) && param.Name == server.Name).Count<ActionServer>() > 0)
			{
				result = "An Action Server with the same name already exists";
			}
			else
			{
				result = string.Empty;
			}
			return result;
		}

		public static string ValidateMovingTimeSeries(MovingTimeSeries movingTimeSeries, IList<MovingTimeSeries> listOfMovingTimeSeries)
		{
			string result;
			if (movingTimeSeries.Parameter == null)
			{
				result = "Parameter is not selected";
			}
			else
			{
				// A duplicate means the same station name and parameter name. The date plays no
				// part, so two series for one station and parameter always clash.
				if (listOfMovingTimeSeries.Where((MovingTimeSeries movingTS) => !movingTS.Equals(movingTimeSeries) && movingTS.MonitoringStationName == movingTimeSeries.MonitoringStationName && movingTS.ParameterName == movingTimeSeries.ParameterName).Count<MovingTimeSeries>() > 0)
				{
					result = "There is already a moving timeseries for this monitoring station with this parameter.";
				}
				else
				{
					result = string.Empty;
				}
			}
			return result;
		}

		public static string ValidateMovingTimeSeriesValues(MovingTimeSeries movingTimeSeries, IList<MovingTimeSeries> movingTimeSeriesList)
		{
			return string.Empty;
		}

		public static string ValidateSimulationScenario(SimulationScenario domainObject, IList<SimulationScenario> domainObjects)
		{
			string result;
			// This validator tests its argument for null; the others would throw on a null
			// argument.
			if (domainObject == null)
			{
				result = "No domain given";
			}
			else if (string.IsNullOrEmpty(domainObject.Name))
			{
				result = "The field name cannot be empty";
			}
			else
			{
				result = string.Empty;
			}
			return result;
		}
	}
}
