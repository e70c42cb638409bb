/*
 * Converts a SWMM model input file and its binary results file into an HDF drainage-network file,
 * and can also write per-element ASCII time-series files. ConvertSwmmToDrainageNetwork reads
 * optional settings and the network, and numbers nodes and links. It then loads every link and
 * node time series from the binary results into dictionaries keyed by element. Finally it writes
 * node coordinates, reach topology, reach geometry and per-timestep results. The two private
 * writers run in the middle of that flow, and only when an export directory and a time-series
 * listing file both exist. All work runs under one static lock, and the method reports failure
 * through its returned string rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CalviNor.HydraulicStructures.Domain;
using CalviNor.Shared.Business;
using CalviNor.Shared.Domain;
using CalviNor.Utils;
using CalviNor.Utils.HDF;
using Common.Logging;
using DotSpatial.Projections;
using GeoAPI.Geometries;
using NetTopologySuite;

namespace CalviNor.Models.Swmm.Utils
{
	public static class SwmmToHDFConverter
	{
		/// <summary>
		/// Returns an empty string when every step completes. Any exception inside the lock is
		/// caught, the binary results are closed if they were opened, and the text "Conversion
		/// failed." followed by the exception is returned. Callers must therefore check the string
		/// instead of catching.
		/// </summary>
		public static string ConvertSwmmToDrainageNetwork(string swmmInputFile, string swmmBinaryFile, string drainageNetworkFile,
													      string timeSeriesDir, string swmmTimeSeriesLocation)
		{
			string errorMsg = "";
			SwmmBinaryResults bsr = null;

			// The static LOCKER makes whole conversions run one after another across threads,
			// including the process-wide geometry-services assignment below.
			lock (LOCKER)
			{
				try
				{
					bool hasProjection = false;
					string projection = KnownCoordinateSystems.Geographic.World.WGS1984.ToProj4String();

					bool hasSeparateResultsRegex = false;
					string separateResultsRegex = "";

					// Optional keys come from the input file itself. PROJ4_STRING turns on
					// reprojection of every written coordinate to WGS 1984, and
					// SEPARATE_RESULTS_REGEX_STORM switches results to separate Storm and Sewer
					// groups. When a key is absent its flag stays false.
					EnterData ed = new EnterData(swmmInputFile, FileAccess.Read, true);
					hasProjection = ed.GetData("PROJ4_STRING", ref projection);
					if (ed.GetData("SEPARATE_RESULTS_REGEX_STORM", ref separateResultsRegex))
					{
						hasSeparateResultsRegex = true;
					}

					CoordinateTransformation transform = null;
					NetTopologySuite.NtsGeometryServices.Instance = new NetTopologySuite.NtsGeometryServices(); //use netTopology - faster

					if (hasProjection)
					{
						ProjectionInfo projInfo;
						// The out projInfo, not the parsed string directly, becomes the transform
						// source, so whatever SetAndFixTargetCoordinateSystem returns is what all
						// node and reach coordinates are converted from.
						SwmmDataFileEditor.SetAndFixTargetCoordinateSystem(ProjectionInfo.FromProj4String(projection), out projInfo); //fix if needed

						transform = new CoordinateTransformation
						{
							Source = projInfo, 
							Target = KnownCoordinateSystems.Geographic.World.WGS1984
						};
					}

					SwmmDataFileReader sdfr = new SwmmDataFileReader(swmmInputFile);

					// ElementId is 1-based, and ElementId - 1 picks the record read from the
					// binary results. Nodes count from 1, pipes count from 1, and pumps continue
					// the pipe counter. With 3 pipes and 2 pumps, the pumps get IDs 4 and 5 and
					// read link records 3 and 4.
					int sCount = 1;
					foreach (Node s in sdfr.Nodes)
					{
						s.ElementId = sCount++;
					}

					int pCount = 1;
					foreach (Pipe p in sdfr.Pipes)
					{
						p.ElementId = pCount++;
					}

					foreach (Pump pump in sdfr.Pumps)
					{
						pump.ElementId = pCount++;
					}

					// bsr is declared outside the try so the catch block can close it if anything
					// below fails.
					bsr = new SwmmBinaryResults(swmmBinaryFile, swmmInputFile);

					Dictionary<Pipe, IList<TimeSeries>> pipeSeries = new Dictionary<Pipe, IList<TimeSeries>>();
					foreach (Pipe p in sdfr.Pipes)
					{
						pipeSeries.Add(p, bsr.GetAllTimeSeries(p.ElementId - 1, SwmmBinaryResults.StructureTypes.Link));
					}

					// Each pump becomes a Pipe key so pipes and pumps share one dictionary and one
					// results loop. Its end nodes are looked up by name in sdfr.Nodes. Zero or
					// several matches throw, and the catch turns that into a failure message.
					foreach (var pump in sdfr.Pumps)
					{
						var nodes1 = sdfr.Nodes.Where(a => a.Name == pump.StartNode.Name);
						var nodes2 = sdfr.Nodes.Where(a => a.Name == pump.EndNode.Name);

						if(nodes1.Count() != 1 || nodes2.Count() != 1)
						{
							throw new Exception("Error in swim file, unable to find nodes");
						}

						Pipe pipe = new Pipe(pump.Name, nodes1.First(), nodes2.First())
						{
							Geometry = pump.Geometry,
							ElementId = pump.ElementId,
						};

						// The Pipe built here is a new key, not one from sdfr.Pipes. Its Name,
						// Geometry, nodes and ElementId come from the pump.
						pipeSeries.Add(pipe, bsr.GetAllTimeSeries(pump.ElementId - 1, SwmmBinaryResults.StructureTypes.Link));
					}


					// Node results are keyed by Node. Dictionary.Add throws if the same node
					// appears twice, which also ends the conversion with a failure message.
					Dictionary<Node, IList<TimeSeries>> nodeSeries = new Dictionary<Node, IList<TimeSeries>>();
					foreach (var s in sdfr.Nodes)
					{
						nodeSeries.Add(s, bsr.GetAllTimeSeries(s.ElementId - 1, SwmmBinaryResults.StructureTypes.Node));
					}
				
					// Per-element text export runs only when timeSeriesDir exists and
					// swmmTimeSeriesLocation names an existing file. Otherwise nothing is exported
					// and HDF writing continues.
					if (!String.IsNullOrEmpty(timeSeriesDir) && Directory.Exists(timeSeriesDir) && 
						!String.IsNullOrEmpty(swmmTimeSeriesLocation) && File.Exists(swmmTimeSeriesLocation))
					{
						List<KeyValuePair<string, string>> nodeTimeSeries = new List<KeyValuePair<string, string>>();
						List<KeyValuePair<string, string>> linkTimeSeries = new List<KeyValuePair<string, string>>();

						EnterData edNT = new EnterData(swmmTimeSeriesLocation, FileAccess.Read, true);
						// Each node block that has a NAME yields one (name, export name) pair.
						// DISPLAY_NAME overrides the export name when present, and blocks without
						// NAME are skipped.
						while (edNT.ExtractBlock("<BeginNodeTimeSerie>", "<EndNodeTimeSerie>"))
						{
							string nodeName = "";
							if (edNT.GetData("NAME", ref nodeName))
							{
								string exportName = "";
								if (edNT.GetData("DISPLAY_NAME", ref exportName))
								{
									nodeTimeSeries.Add(new KeyValuePair<string, string>(nodeName, exportName));
								}
								else
								{
									nodeTimeSeries.Add(new KeyValuePair<string, string>(nodeName, nodeName));
								}
							}
						}

						// The node scan ended only when ExtractBlock returned false, so the buffer
						// is rewound before searching the same file for link blocks.
						edNT.RewindBuffer();
						while (edNT.ExtractBlock("<BeginLinkTimeSerie>", "<EndLinkTimeSerie>"))
						{
							string linkName = "";
							if (edNT.GetData("NAME", ref linkName))
							{
								string exportName = "";
								if (edNT.GetData("DISPLAY_NAME", ref exportName))
								{
									linkTimeSeries.Add(new KeyValuePair<string, string>(linkName, exportName));
								}
								else
								{
									linkTimeSeries.Add(new KeyValuePair<string, string>(linkName, linkName));
								}
							}
						}

						// Pumps are in pipeSeries too, so a pump named in a link block is exported
						// through the pipe writer.
						writePipeTimeSeriesToFile(pipeSeries, linkTimeSeries, timeSeriesDir);
						writeNodeTimeSeriesToFile(nodeSeries, nodeTimeSeries, timeSeriesDir);
					}
					

					// Coordinates are taken in sdfr.Nodes order, the same order as sIDs, so ID, X
					// and Y at one index describe one node. Each node geometry is cast to IPoint,
					// so it is expected to be a point.
					double[] coordsX, coordsY;
					if (transform == null)
					{
						coordsX = sdfr.Nodes.Select(x => ((IPoint)x.Geometry).X).ToArray();
						coordsY = sdfr.Nodes.Select(x => ((IPoint)x.Geometry).Y).ToArray();
					}
					else
					{
						var coords = sdfr.Nodes.Select(x => DotSpatial.Projections.GeometryTransform.TransformPoint(x.Geometry
							as IPoint, transform.Source, transform.Target, NetTopologySuite.Geometries.GeometryFactory.Default)).ToArray();
						coordsX = coords.Select(n => n.X).ToArray();
						coordsY = coords.Select(n => n.Y).ToArray();
					}


					int[] sIDs = sdfr.Nodes.Select(n => n.ElementId).ToArray();

					// Every group and dataset below goes into this one HDF file.
					using (var hdf = new HDFWriter(drainageNetworkFile, true))
					{
						#region Nodes

						hdf.CreateGroup("/", "Nodes");
						hdf.WriteDataSet("/Nodes", "ID", sIDs);
						hdf.WriteDataSet("/Nodes", "X", coordsX);
						hdf.WriteDataSet("/Nodes", "Y", coordsY);

						#endregion

						#region Reaches

						//link data arrays
						int[] lIDs = sdfr.Pipes.Select(r => r.ElementId).ToArray();
						// Every reach array lists pipes first and then pumps, matching the
						// ElementId numbering. Index k in ID, Up, Down, Active and Size therefore
						// refers to the same link. Up and Down hold node ElementIds, which ties
						// reaches to /Nodes/ID.
						lIDs = lIDs.Concat(sdfr.Pumps.Select(r => r.ElementId)).ToArray();
						int[] lUp = sdfr.Pipes.Select(r => r.StartNode.ElementId).ToArray();
						lUp = lUp.Concat(sdfr.Pumps.Select(r => r.StartNode.ElementId)).ToArray();
						int[] lDown = sdfr.Pipes.Select(r => r.EndNode.ElementId).ToArray();
						lDown = lDown.Concat(sdfr.Pumps.Select(r => r.EndNode.ElementId)).ToArray();
						var lActive = sdfr.Pipes.Select(r => true).ToArray();
						lActive = lActive.Concat(sdfr.Pumps.Select(r => true)).ToArray();
						// A pipe's size is Geometry1 of the first cross section whose Link is that
						// pipe, or the default value when none matches. A pump's size is its
						// Diameter.
						var lSizes = sdfr.Pipes.Select(r => sdfr.CrossSections.Where(c => c.Link == r).Select(c => c.Geometry1).FirstOrDefault()).ToArray();
						lSizes = lSizes.Concat(sdfr.Pumps.Select(r => r.Diameter)).ToArray();
						// lType has one entry per pipe and pump, each set to 1, and it is the
						// array written as the Active dataset.
						int[] lType = new int[lActive.Count()];
						for (int i = 0; i < lActive.Count(); i++)
						{
							lType[i] = 1;
						}

						hdf.CreateGroup("/", "Reaches");
						hdf.WriteDataSet("/Reaches", "ID", lIDs);
						hdf.WriteDataSet("/Reaches", "Up", lUp);
						hdf.WriteDataSet("/Reaches", "Down", lDown);
						hdf.WriteDataSet("/Reaches", "Active", lType);
						hdf.WriteDataSet("/Reaches", "Size", lSizes);

						// Each reach gets its own subgroup named by its ElementId, for example
						// /Reaches/Geometry/4, holding the X and Y of every vertex. Pumps have IDs
						// above all pipe IDs, so their subgroups never share a name with a pipe's.
						hdf.CreateGroup("/Reaches", "Geometry");
                        foreach (Pipe l in sdfr.Pipes)
                        {
							hdf.CreateGroup("/Reaches/Geometry", l.ElementId.ToString()); 

							if (transform == null)
                            {
                                hdf.WriteDataSet("/Reaches/Geometry/" + l.ElementId, "X",
                                                 l.Geometry.Coordinates.Select(x => x.X).ToArray());
                                hdf.WriteDataSet("/Reaches/Geometry/" + l.ElementId, "Y",
                                                 l.Geometry.Coordinates.Select(x => x.Y).ToArray());
                            }
                            else
                            {
                                // With a projection, each vertex is transformed twice, once to
                                // take X and once to take Y.
                                hdf.WriteDataSet("/Reaches/Geometry/" + l.ElementId, "X",
                                                 l.Geometry.Coordinates.Select(
                                                     x => DotSpatial.Projections.GeometryTransform.TransformCoordinate(x,
                                                         transform.Source, transform.Target).X).ToArray());
                                hdf.WriteDataSet("/Reaches/Geometry/" + l.ElementId, "Y",
                                                 l.Geometry.Coordinates.Select(
                                                     x => DotSpatial.Projections.GeometryTransform.TransformCoordinate(x,
                                                         transform.Source, transform.Target).Y).ToArray());
                            }
                        }

						foreach (var pump in sdfr.Pumps)
						{
							hdf.CreateGroup("/Reaches/Geometry", pump.ElementId.ToString());

							if (transform == null)
							{
								hdf.WriteDataSet("/Reaches/Geometry/" + pump.ElementId, "X",
												 pump.Geometry.Coordinates.Select(x => x.X).ToArray());
								hdf.WriteDataSet("/Reaches/Geometry/" + pump.ElementId, "Y",
												 pump.Geometry.Coordinates.Select(x => x.Y).ToArray());
							}
							else
							{
								hdf.WriteDataSet("/Reaches/Geometry/" + pump.ElementId, "X",
												 pump.Geometry.Coordinates.Select(
													 x => DotSpatial.Projections.GeometryTransform.TransformCoordinate(x,
														 transform.Source, transform.Target).X).ToArray());
								hdf.WriteDataSet("/Reaches/Geometry/" + pump.ElementId, "Y",
												 pump.Geometry.Coordinates.Select(
													 x => DotSpatial.Projections.GeometryTransform.TransformCoordinate(x,
														 transform.Source, transform.Target).Y).ToArray());
							}
						}

						#endregion

						//Time, Results
						hdf.CreateGroup("/", "Time");
						hdf.CreateGroup("/", "Results");

						//Get the regex
						Regex r = new Regex(separateResultsRegex, RegexOptions.IgnoreCase);

						#region LINKS
						// The lowercased Name of each parameter becomes both the results subgroup
						// and the dataset prefix. The writing loops match series by
						// Parameter.Name, so these names must equal those on the series read from
						// the binary file for values to be found.
						List<Parameter> pipeParameters = new List<Parameter>();
						pipeParameters.Add(ParameterManager.Instance.GetByName("flow"));
						pipeParameters.Add(ParameterManager.Instance.GetByName("velocity"));
						pipeParameters.Add(ParameterManager.Instance.GetByName("depth"));
						pipeParameters.Add(ParameterManager.Instance.GetByName("percent"));
						pipeParameters.Add(ParameterManager.Instance.GetByName("flow modulus"));
						pipeParameters.Add(ParameterManager.Instance.GetByName("velocity modulus"));

						hdf.CreateGroup("/Results", "Reaches");

						if (hasSeparateResultsRegex)
						{
							hdf.CreateGroup("Results/Reaches", "Sewer");
							hdf.CreateGroup("Results/Reaches", "Storm");
						}

						double[] combined = null;
						double[] sewerOnly = null;
						double[] stormOnly = null;

						// This loop only creates groups and allocates arrays. One buffer of Pipes
						// + Pumps entries per layout is reused across all parameters and
						// timesteps, and it is fully overwritten before each write.
						foreach (Parameter p in pipeParameters)
						{
							if (!hasSeparateResultsRegex)
							{
								hdf.CreateGroup("Results/Reaches", p.Name.ToLower());
								combined = new double[sdfr.Pipes.Count + sdfr.Pumps.Count];
							}
							else
							{
								hdf.CreateGroup("Results/Reaches/Sewer", p.Name.ToLower());
								hdf.CreateGroup("Results/Reaches/Storm", p.Name.ToLower());
								sewerOnly = new double[sdfr.Pipes.Count + sdfr.Pumps.Count];
								stormOnly = new double[sdfr.Pipes.Count + sdfr.Pumps.Count];
							}
						}

						#endregion

						#region NODES
						List<Parameter> nodeParameters = new List<Parameter>();
						nodeParameters.Add(ParameterManager.Instance.GetByName("inflow"));
						nodeParameters.Add(ParameterManager.Instance.GetByName("flooding"));
						nodeParameters.Add(ParameterManager.Instance.GetByName("depth"));
						nodeParameters.Add(ParameterManager.Instance.GetByName("head"));

						hdf.CreateGroup("/Results", "Nodes");

						if (hasSeparateResultsRegex)
						{
							hdf.CreateGroup("Results/Nodes", "Sewer");
							hdf.CreateGroup("Results/Nodes", "Storm");
						}

						double[] combinedN = null;
						double[] sewerOnlyN = null;
						double[] stormOnlyN = null;

						foreach (Parameter p in nodeParameters)
						{
							if (!hasSeparateResultsRegex)
							{
								hdf.CreateGroup("Results/Nodes", p.Name.ToLower());
								combinedN = new double[sdfr.Nodes.Count];
							}
							else
							{
								hdf.CreateGroup("Results/Nodes/Sewer", p.Name.ToLower());
								hdf.CreateGroup("Results/Nodes/Storm", p.Name.ToLower());
								sewerOnlyN = new double[sdfr.Nodes.Count];
								stormOnlyN = new double[sdfr.Nodes.Count];
							}
						}
						#endregion

						#region Writing

						// Timesteps run from the report start to the report end inclusive, one
						// report step apart. With start 00:00, a 5-minute step and end 00:15,
						// counter takes the values 1 to 4, and datasets such as flow_00004 and
						// Time_00004 are written.
						if (!hasSeparateResultsRegex)
						{
							DateTime instant = bsr.GetReportStartDate();
							int counter = 1;
							while (instant <= bsr.GetReportEndDate())
							{
								foreach (Parameter pipeParameter in pipeParameters)
								{
									string path = "Results/Reaches/" + pipeParameter.Name.ToLower();

									int i = 0;

									foreach (var pipeSerie in pipeSeries)
									{
										// For each link, the series with the current parameter
										// name is selected and its value at exactly this instant
										// is taken. SingleOrDefault throws if two series or two
										// values match. Values fill the array in pipeSeries
										// enumeration order.
										TimeSeriesValue value = pipeSerie.Value.Where(ts => ts.Parameter.Name == pipeParameter.Name)
																		 .SingleOrDefault().
																		 Values.
																		 Where(tsv => tsv.Instant == instant).SingleOrDefault();

										combined[i] = value.Value;
										i++;
									}

									hdf.WriteDataSet(path, pipeParameter.Name.ToLower() + "_" + counter.ToString("00000"), combined);
								}

								foreach (Parameter nodeParameter in nodeParameters)
								{
									string path = "Results/Nodes/" + nodeParameter.Name.ToLower();

									int i = 0;

									foreach (var nodeSerie in nodeSeries)
									{
										TimeSeriesValue value = nodeSerie.Value.Where(ts => ts.Parameter.Name == nodeParameter.Name)
																		.SingleOrDefault().
																		 Values.
																		 Where(tsv => tsv.Instant == instant).SingleOrDefault();

										combinedN[i] = value.Value;
										i++;
									}

									hdf.WriteDataSet(path, nodeParameter.Name.ToLower() + "_" + counter.ToString("00000"), combinedN);
								}

								// Time_nnnnn holds the instant as a float from
								// TimeFunctions.FloatFromTime, under the same counter as the
								// result datasets of that step.
								hdf.WriteDataSet("Time", "Time_" + counter.ToString("00000"),
												 TimeFunctions.FloatFromTime(instant));
								instant = instant.Add(bsr.GetReportStep());
								counter++;
							}

							// Everything is written only after all timesteps succeed; then the
							// result reader is closed.
							hdf.Close();
							hdf.Dispose();

							bsr.CloseSWMResults();
						}
						else
						{
							// Double.MinValue marks no data. Each element writes its value into
							// exactly one of the Storm and Sewer arrays and this marker into the
							// other, so both datasets keep one entry per element at the same
							// indices.
							double noData = Double.MinValue;

							DateTime instant = bsr.GetReportStartDate();
							int counter = 1;
							while (instant <= bsr.GetReportEndDate())
							{
								foreach (Parameter pipeParameter in pipeParameters)
								{
									int i = 0;

									foreach (var pipeSerie in pipeSeries)
									{
										TimeSeriesValue value = pipeSerie.Value.Where(ts => ts.Parameter.Name == pipeParameter.Name)
																		 .SingleOrDefault().
																		 Values.
																		 Where(tsv => tsv.Instant == instant).SingleOrDefault();

										// For example, with a pattern of ^ST, link STC12 puts its
										// value in stormOnly and MinValue in sewerOnly at its
										// index.
										if (r.IsMatch(pipeSerie.Key.Name))
										{
											stormOnly[i] = value.Value;
											sewerOnly[i] = noData;
										}
										else
										{
											sewerOnly[i] = value.Value;
											stormOnly[i] = noData;
										}

										i++;
									}

									hdf.WriteDataSet("Results/Reaches/Storm/" + pipeParameter.Name.ToLower(), pipeParameter.Name.ToLower() + "_" + counter.ToString("00000"), stormOnly);
									hdf.WriteDataSet("Results/Reaches/Sewer/" + pipeParameter.Name.ToLower(), pipeParameter.Name.ToLower() + "_" + counter.ToString("00000"), sewerOnly);
								}

								foreach (Parameter nodeParameter in nodeParameters)
								{
									int i = 0;

									foreach (var nodeSerie in nodeSeries)
									{
										TimeSeriesValue value = nodeSerie.Value.Where(ts => ts.Parameter.Name == nodeParameter.Name)
																		.SingleOrDefault().
																		 Values.
																		 Where(tsv => tsv.Instant == instant).SingleOrDefault();


										// Nodes are split by the same pattern as links, using the
										// node name.
										if (r.IsMatch(nodeSerie.Key.Name))
										{
											stormOnlyN[i] = value.Value;
											sewerOnlyN[i] = noData;
										}
										else
										{
											sewerOnlyN[i] = value.Value;
											stormOnlyN[i] = noData;
										}

										i++;
									}

									hdf.WriteDataSet("Results/Nodes/Storm/" + nodeParameter.Name.ToLower(), nodeParameter.Name.ToLower() + "_" + counter.ToString("00000"), stormOnlyN);
									hdf.WriteDataSet("Results/Nodes/Sewer/" + nodeParameter.Name.ToLower(), nodeParameter.Name.ToLower() + "_" + counter.ToString("00000"), sewerOnlyN);
								}

								hdf.WriteDataSet("Time", "Time_" + counter.ToString("00000"),
												 TimeFunctions.FloatFromTime(instant));
								instant = instant.Add(bsr.GetReportStep());
								counter++;
							}

							hdf.Close();
							hdf.Dispose();

							bsr.CloseSWMResults();
						}
						#endregion
					}
				}
				catch (Exception e)
				{
					// bsr is null when the failure happened before the results were opened.
					// Otherwise the results file is closed before the failure text is returned.
					if (bsr != null) bsr.CloseSWMResults();
					return "Conversion failed." + e.ToString();
				}

			}
			return errorMsg;
		}

		/// <summary>
		/// Writes one .srm file for each link whose name appears in linkTimeSeries, with all its
		/// series in one MonitoringStation named by the export name. The first matching pair wins,
		/// and links not listed are skipped. For export name P1 and ElementId 7, the file is
		/// Pipe_P1_ID7.srm in timeSeriesDir.
		/// </summary>
		private static void writePipeTimeSeriesToFile(Dictionary<Pipe, IList<TimeSeries>> pipeSeries, 
			IList<KeyValuePair<string, string>> linkTimeSeries, string timeSeriesDir)
		{
			ILog log = Common.Logging.LogManager.GetLogger(typeof(SwmmToHDFConverter));

			foreach (KeyValuePair<Pipe, IList<TimeSeries>> keyValuePair in pipeSeries)
			{
				string nameToUseInExport = linkTimeSeries.Where(link => link.Key == keyValuePair.Key.Name)
						 .Select(link => link.Value).FirstOrDefault();

				if (!String.IsNullOrEmpty(nameToUseInExport))
				{
					MonitoringStation ms = new MonitoringStation(nameToUseInExport);
					foreach (TimeSeries timeSeries in keyValuePair.Value)
					{
						ms.AddTimeSeries(timeSeries);
					}

					string fileName = "Pipe_" + nameToUseInExport + "_ID" + keyValuePair.Key.ElementId + ".srm";
					TimeSeriesHandler.WriteToASCIIFile(ms, Path.Combine(timeSeriesDir, fileName));
				}
			}
		}

		/// <summary>
		/// Works like the pipe writer, but for nodes and with a Node_ prefix. For export name J3
		/// and ElementId 12, the file is Node_J3_ID12.srm.
		/// </summary>
		private static void writeNodeTimeSeriesToFile(Dictionary<Node, IList<TimeSeries>> nodeSeries,
			IList<KeyValuePair<string, string>> nodeTimeSeries, string timeSeriesDir)
		{
			foreach (KeyValuePair<Node, IList<TimeSeries>> keyValuePair in nodeSeries)
			{
				string nameToUseInExport = nodeTimeSeries.Where(node => node.Key == keyValuePair.Key.Name)
						 .Select(node => node.Value).FirstOrDefault();

				if (!String.IsNullOrEmpty(nameToUseInExport))
				{
					MonitoringStation ms = new MonitoringStation(nameToUseInExport);
					foreach (TimeSeries timeSeries in keyValuePair.Value)
					{
						ms.AddTimeSeries(timeSeries);
					}

					string fileName = "Node_" + nameToUseInExport + "_ID" + keyValuePair.Key.ElementId + ".srm";
					TimeSeriesHandler.WriteToASCIIFile(ms, Path.Combine(timeSeriesDir, fileName));
				}
			}
		}

		/// <summary>
		/// Shared by every call to ConvertSwmmToDrainageNetwork. It is the only state the class
		/// keeps between calls.
		/// </summary>
		private static Object LOCKER = new Object();
	}
}
