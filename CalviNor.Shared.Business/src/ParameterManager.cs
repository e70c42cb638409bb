/*
 * Caches Parameter objects in two static lists that share one lock. parametersInDb is filled from
 * the database by Init or InitDefault. It also grows when CheckParameterExistenceInDb or
 * AddParameterToDatabase saves a parameter. parametersInMem holds parameters that GetByName
 * creates for unknown names and never saves. Database-facing methods save through the caller's
 * session and leave committing to the caller.
 */
using CalviNor.Shared.DAL;
using CalviNor.Shared.Domain;
using PT.FrameworkIntegration.DAL;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalviNor.Shared.Business
{
	public sealed class ParameterManager
	{
		public const string ChannelFlow = "channel flow";

		/// <summary>
		/// Static and replaced as a whole by Init, so every reader sees the latest load.
		/// </summary>
		private static IList<Parameter> parametersInDb = new List<Parameter>();

		/// <summary>
		/// Holds parameters created by GetByName. Nothing in this class saves them.
		/// </summary>
		private static IList<Parameter> parametersInMem = new List<Parameter>();

		/// <summary>
		/// Guards both lists, including the replacement of parametersInDb during a load.
		/// </summary>
		private static object locker = new object();

		private static ParameterManager instance = null;

		public static ParameterManager Instance
		{
			get
			{
				// The instance is created on first read without taking locker.
				if (ParameterManager.instance == null)
				{
					ParameterManager.instance = new ParameterManager();
				}
				return ParameterManager.instance;
			}
		}

		public IList<Parameter> VectorParameter
		{
			get
			{
				return new List<Parameter>();
			}
		}

		/// <summary>
		/// Until this runs, GetByName sees only parametersInMem. It would then create an in-memory
		/// Parameter even for names already stored.
		/// </summary>
		public void Init()
		{
			using (ISessionScope sessionScope = BDManagerBaseClass.Instance.NewISessionScope())
			{
				ISharedDAL dalSession = new SharedDAL(sessionScope);
				lock (ParameterManager.locker)
				{
					ParameterManager.parametersInDb = dalSession.Parameter.GetAll();
				}
			}
		}

		public Parameter CheckParameterExistenceInDb(ISessionScope scope, string parameterName)
		{
			// Looks up the exact name through the DAL. A missing name becomes a Parameter whose
			// display name equals its name. It is saved in the caller's scope and cached.
			Parameter result = new SharedDAL(scope).Parameter.GetByName(parameterName);
			if (result == null)
			{
				result = new Parameter(parameterName, parameterName);
				scope.Save(result);
				lock (ParameterManager.locker)
				{
					ParameterManager.parametersInDb.Add(result);
				}
			}
			return result;
		}

		public Parameter CheckParameterExistenceInDb(ISessionScope scope, Parameter parameter)
		{
			// The stored instance is returned, not the argument, so callers must use the result,
			// as BestMovingTimeSeriesToDataBase does. A new one copies only Name and Units.
			Parameter result = new SharedDAL(scope).Parameter.GetByName(parameter.Name);
			if (result == null)
			{
				result = new Parameter(parameter.Name, parameter.Name, parameter.Units);
				scope.Save(result);
				lock (ParameterManager.locker)
				{
					ParameterManager.parametersInDb.Add(result);
				}
			}
			return result;
		}

		public void AddParameterToDatabase(ISessionScope scope, Parameter parameter)
		{
			// Only unsaved parameters, with ID 0, are accepted.
			if (parameter.ID != 0L)
			{
				throw new InvalidOperationException("This should not happen!");
			}
			scope.Save(parameter);
			lock (ParameterManager.locker)
			{
				ParameterManager.parametersInDb.Add(parameter);
			}
		}

		/// <summary>
		/// Matches names case-insensitively and never returns null; an unknown name creates an
		/// unsaved Parameter. parametersInDb is searched before parametersInMem.
		/// </summary>
		public Parameter GetByName(string name)
		{
			object lockObject = ParameterManager.locker;
			Parameter result;
			lock (lockObject)
			{
				Parameter parameter = (from obj in ParameterManager.parametersInDb.Concat(ParameterManager.parametersInMem)
				where obj.Name.ToLower() == name.ToLower()
				select obj).FirstOrDefault<Parameter>();
				if (parameter == null)
				{
					// Cached in memory, so a second call with "Depth" or "depth" returns this same
					// instance.
					parameter = new Parameter(name, name);
					ParameterManager.parametersInMem.Add(parameter);
				}
				result = parameter;
			}
			return result;
		}

		public void TranslateXYNames(string name, out string nameX, out string nameY)
		{
			// Maps a vector parameter name to its X and Y component names. Matching is exact and
			// case-sensitive, so "Flow" and "flow" give different pairs. An unknown name leaves
			// both outputs empty. Some names share a pair: "wind modulus" and "wind velocity" both
			// give "wind velocity X" and "wind velocity Y".
			nameX = string.Empty;
			nameY = string.Empty;
			if (name == "Flow")
			{
				nameX = "Flow X";
				nameY = "Flow Y";
			}
			else if (name == "velocity modulus" || name == "velocity")
			{
				nameX = "velocity U";
				nameY = "velocity V";
			}
			else if (name == "wind modulus")
			{
				nameX = "wind velocity X";
				nameY = "wind velocity Y";
			}
			else if (name == "wind velocity")
			{
				nameX = "wind velocity X";
				nameY = "wind velocity Y";
			}
			else if (name == "wind stress")
			{
				nameX = "wind stress X";
				nameY = "wind stress Y";
			}
			else if (name == "Velocity")
			{
				nameX = "velocity U";
				nameY = "velocity V";
			}
			else if (name == "Vel.")
			{
				nameX = "Vel. X";
				nameY = "Vel. Y";
			}
			else if (name == "flow")
			{
				nameX = "flow X";
				nameY = "flow Y";
			}
			else if (name == "wave stress")
			{
				nameX = "wave stress X";
				nameY = "wave stress Y";
			}
			else if (name == "wave direction")
			{
				nameX = "wave direction X";
				nameY = "wave direction Y";
			}
			else if (name == "wave")
			{
				nameX = "wave_x";
				nameY = "wave_y";
			}
			else if (name == "Flux")
			{
				nameX = "Flux X";
				nameY = "Flux Y";
			}
			else if (name == "FlowAux")
			{
				nameX = "FlowX";
				nameY = "FlowY";
			}
			else if (name == "storm water flow")
			{
				nameX = "storm water flow X";
				nameY = "storm water flow Y";
			}
			else if (name == "baroclinic force")
			{
				nameX = "baroclinic force X";
				nameY = "baroclinic force Y";
			}
			else if (name == "Bedload")
			{
				nameX = "Bedload X";
				nameY = "Bedload Y";
			}
			else if (name == "Transport Flux")
			{
				nameX = "Transport Flux X";
				nameY = "Transport Flux Y";
			}
			else if (name == "ResidualFlux")
			{
				nameX = "Flux/X/Flux X";
				nameY = "Flux/Y/Flux Y";
			}
			else if (name == "ResidualFluxVel")
			{
				nameX = "FluxVel/X/Flux X";
				nameY = "FluxVel/Y/Flux Y";
			}
			else if (name == "ResidualVelocity")
			{
				nameX = "Velocity/X/Vel";
				nameY = "Velocity/Y/Vel";
			}
			else if (name == "Residual Transport Flux")
			{
				nameX = "Residual Transport Flux X";
				nameY = "Residual Transport Flux Y";
			}
		}

		/// <summary>
		/// Loads the same data as Init, replacing parametersInDb with every stored parameter.
		/// </summary>
		public void InitDefault()
		{
			using (ISessionScope sessionScope = BDManagerBaseClass.Instance.NewISessionScope())
			{
				ISharedDAL dalSession = new SharedDAL(sessionScope);
				lock (ParameterManager.locker)
				{
					ParameterManager.parametersInDb = dalSession.Parameter.GetAll();
				}
			}
		}
	}
}
