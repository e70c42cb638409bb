/*
 * Builds a one-dimensional river network from surveyed cross sections, a centerline and a DTM.
 * First it places each surveyed section at its distance along the centerline. Then it walks each
 * centerline segment at about longStep spacing and builds a cross section at each station by
 * weighting the two surveyed sections that bracket it, with bank points set perpendicular to the
 * segment at about spanStep spacing. Last, it writes a river polygon and connection points as XML,
 * an edited copy of the DTM, the node and reach file, and a 1D2D mapping file, then saves the DTM
 * again after the bank burn.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using CalviNor.Shared.Domain;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using NetTopologySuite.LinearReferencing;
using System.Globalization;
using System.IO;
using NetTopologySuite.Algorithm;
using CalviNor.Shared.DAL;

namespace CalviNor.Shared.Business
{
    public static partial class GridDataHandler
    {
		/// <summary>
		/// Returns an empty string on success, or a message when reading or placing the sections
		/// fails or none are found; exceptions after that point are not caught here.
		/// </summary>
		public static string DrainageNetworkGenerator(ILineString centerLine, GridData dtm, string sectionFile, string draingeNetworkFile, string newDtmFile, double longStep, double spanStep, IProgress<Tuple<int, string>> progress = null)
		{
			string rt = "";
			IList<CrossSection> crossSections;
			try
			{
				if (progress != null)
					progress.Report(new Tuple<int, string>(10, "Reading Cross Sections..."));
				crossSections = CrossSection.ReadSectionSurvey(sectionFile);
				foreach (var section in crossSections)
				{
					// A section that crosses the centerline more than once takes the crossing
					// where its bed is lowest.
					if (section.SectionLine.Intersects(centerLine))
					{
						section.RiverIntersectionPoint = section.SectionLine.Intersection(centerLine).Coordinates
							.Select(c => (IPoint)new Point(c)).OrderBy(section.GetValueAtLocation).First();
						// The crossing point is projected onto the centerline and the line is cut
						// from its start to that spot, so its length is the distance along the
						// river. Example: on (0,0)-(10,0)-(10,10), a crossing at (10,4) gives 14.
						var locMap = new LengthLocationMap(centerLine);
						var indexedLine = new LengthIndexedLine(centerLine);
						var loc = locMap.GetLocation(indexedLine.Project(section.RiverIntersectionPoint.Coordinate));
						var extracted = new ExtractLineByLocation(centerLine).Extract(new LinearLocation(0, 0d), loc) as ILineString;
						section.DistanceFromRiverStart = extracted.Length;
					}
				}

			}
			catch (Exception ex)
			{
				rt = "Error reading Cross Section File.\n" + ex.Message;
				return rt;
			}
			if (crossSections == null || crossSections.Count == 0)
			{
				rt = "No Cross Sections Found in File.";
				return rt;
			}
			IList<CrossSection> interpolatedSections = new List<CrossSection>();
			IList<IPoint> allPoints = new List<IPoint>();
			double accumulatedDistance = 0;
			LineSegment previousSegment = null;
			// accumulatedDistance holds the distance along the centerline to the start of the
			// current segment.
			for (int segIndex = 0; segIndex < centerLine.NumPoints - 1; segIndex++)
			{
				// Progress runs from 10 toward 90 but is scaled by NumPoints, so the last segment
				// stays below 90. Example: 5 points at segIndex 3 gives 10 + 48 = 58.
				if (progress != null)
					progress.Report(new Tuple<int, string>(10 + System.Convert.ToInt32((System.Convert.ToDouble(segIndex) / System.Convert.ToDouble(centerLine.NumPoints)) * 80), "Analyzing Segments..."));
									
				var lineSegment = new LineSegment(centerLine.Coordinates[segIndex], centerLine.Coordinates[segIndex + 1]);
				// The segment is split evenly. Example: length 25 and longStep 10 give 2 steps of
				// 12.5, so stations fall at x = 0 and 12.5. The segment end is left out because
				// the next segment's x = 0 covers it. A segment shorter than longStep gets an
				// infinite step and so only its start station.
				double stepCount = Math.Floor(lineSegment.Length / longStep);
				double stepLength = lineSegment.Length / stepCount;
				for (double x = 0; x < lineSegment.Length; x += stepLength)
				{
					// Find section before x
					LineSegment usedLineSegment;
					// At the shared vertex of every segment after the first, the perpendicular is
					// taken from the chord running from the previous segment's start to this
					// segment's end. This is the line across the bend.
					if (Math.Abs(x) < 0.0000000001 && previousSegment != null)
					{
						usedLineSegment = new LineSegment(previousSegment.P0, lineSegment.P1);
						// Find Segment immediatly before 0
					}
					else
					{
						usedLineSegment = lineSegment;
					}
					// The station at accumulatedDistance + x is bracketed by the last surveyed
					// section at or upstream of it and the first one strictly downstream. Stations
					// before the first section or past the last one get no interpolated section, and
					// sections that do not cross the centerline are left out.
					var beforeSection = crossSections.Where(s => s.RiverIntersectionPoint != null && s.DistanceFromRiverStart - accumulatedDistance - x <= 0).OrderBy(s => s.DistanceFromRiverStart).LastOrDefault();

					// Find section after x
					var afterSection = crossSections.Where(s => s.RiverIntersectionPoint != null && s.DistanceFromRiverStart - accumulatedDistance - x > 0).OrderBy(s => s.DistanceFromRiverStart).FirstOrDefault();
					if (beforeSection != null && afterSection != null)
					{
						// The two weights add up to 1. Example: sections at 100 and 150 and a
						// station at 120 give beforeWeight 0.6 and afterWeight 0.4.
						var beforeWeight = (afterSection.DistanceFromRiverStart - accumulatedDistance - x) / (afterSection.DistanceFromRiverStart - beforeSection.DistanceFromRiverStart);
						var afterWeight = (accumulatedDistance + x - beforeSection.DistanceFromRiverStart) / (afterSection.DistanceFromRiverStart - beforeSection.DistanceFromRiverStart);
						// The river point is placed at fraction x / length along the segment. Its
						// Z is the weighted mix of the two sections' values at their own river
						// crossings.
						IPoint riverPoint = new Point(new CoordinateZ(lineSegment.PointAlong(x / lineSegment.Length)));
						double beforeSectionRiverValue = beforeSection.GetValueAtLocation(beforeSection.RiverIntersectionPoint);
						double afterSectionRiverValue = afterSection.GetValueAtLocation(afterSection.RiverIntersectionPoint);
						riverPoint.Z = (beforeSectionRiverValue * beforeWeight) + (afterSectionRiverValue * afterWeight);
						allPoints.Add(riverPoint);
						
						// Get distance of span associated at x location
						double totalSpanDistance = (beforeWeight * beforeSection.LeftSectionLine.Length) + (afterWeight * afterSection.LeftSectionLine.Length);
						// Dividing the span by the whole number of steps spaces the points evenly.
						// Example: a span of 23 with spanStep 5 gives 4 steps of 5.75.
						double spanSpacing = totalSpanDistance / (Math.Floor(totalSpanDistance / spanStep));

						IList<IPoint> secWithChannel = new List<IPoint>();
						// Get left span values
						double actualDistance = totalSpanDistance;
						// The left bank is built from its outer edge inward, so secWithChannel
						// begins with the outermost left point. The small threshold stops the loop
						// before distance zero, so the river point is not added twice. The bank
						// argument is 0 at the outer edge and grows toward 1 near the river.
						while (actualDistance > 0.00001)
						{
							IPoint point = new Point(0, 0, 0);
							// For a vertical segment the left points move in -X; for a horizontal
							// one they move in -Y.
							if (usedLineSegment.IsVertical)
							{
								// X1 = X2, X3 = X2
								point.X = riverPoint.X - actualDistance;
								point.Y = riverPoint.Y;
							}
							else if (usedLineSegment.IsHorizontal)
							{
								point.X = riverPoint.X;
								point.Y = riverPoint.Y - actualDistance;
							}
							else
							{
								// Offset along the perpendicular of slope -1/m. The X offset is
								// sqrt(d² / (1 + 1/m²)) with the sign of m, so the point lies south
								// of the line at distance d from riverPoint. Example: with m = 1 and
								// d = √2, X moves by 1 and Y by -1.
								double m = (usedLineSegment.P1.Y - usedLineSegment.P0.Y) /
								           (usedLineSegment.P1.X - usedLineSegment.P0.X);
								point.X = riverPoint.X + Math.Sign(m) * Math.Sqrt((actualDistance * actualDistance) / (1 + (1 / (m * m))));
								point.Y = (-1 / m) * (point.X - riverPoint.X) + riverPoint.Y;
							}
							allPoints.Add(point);
							secWithChannel.Add(point);
							point.Z = beforeWeight * beforeSection.GetValueOnLeftBank(1 - (actualDistance / totalSpanDistance)) + (afterWeight * afterSection.GetValueOnLeftBank(1 - (actualDistance / totalSpanDistance)));
							actualDistance -= spanSpacing;
						}

						// Get right span values
						totalSpanDistance = beforeWeight * beforeSection.RightSectionLine.Length + (afterWeight * afterSection.RightSectionLine.Length);
						spanSpacing = totalSpanDistance / (Math.Floor(totalSpanDistance / spanStep));
						// The river point goes between the two banks. The section order is then
						// outer left, through the river, to outer right.
						secWithChannel.Add(riverPoint);
						// The 0.00001 tolerance keeps the point at the full span width even when
						// adding up the spacing leaves a rounding error.
						for (double d = spanSpacing; d <= totalSpanDistance + 0.00001; d += spanSpacing)
						{
							IPoint point = new Point(0, 0, 0);
							if (usedLineSegment.IsVertical)
							{
								// X1 = X2, X3 = X2
								point.X = riverPoint.X + d;
								point.Y = riverPoint.Y;
							}
							else if (usedLineSegment.IsHorizontal)
							{
								point.X = riverPoint.X;
								point.Y = riverPoint.Y + d;
							}
							else
							{
								var m = (usedLineSegment.P1.Y - usedLineSegment.P0.Y) / (usedLineSegment.P1.X - usedLineSegment.P0.X);
								// The sign is the opposite of the left-side formula, so the point
								// lands on the other side of the line at distance d.
								point.X = riverPoint.X - Math.Sign(m) * Math.Sqrt((d * d) / (1 + (1 / (m * m))));
								point.Y = (-1 / m) * (point.X - riverPoint.X) + riverPoint.Y;
							}

							allPoints.Add(point);
							secWithChannel.Add(point);
							point.Z = (beforeWeight * beforeSection.GetValueOnRight(d / totalSpanDistance)) + (afterWeight * afterSection.GetValueOnRight(d / totalSpanDistance));
						}

						var newcrosssection = new CrossSection
						{
							SectionType = CrossSection.CrossSectionTypes.Generic,
							SectionValues = secWithChannel,
							RiverIntersectionPoint = riverPoint,
							DistanceFromRiverStart = accumulatedDistance + x
						};
						// A station whose distance matches an earlier section exactly is dropped,
						// and the first one kept.
						if (!interpolatedSections.Any(s => s.DistanceFromRiverStart.Equals(newcrosssection.DistanceFromRiverStart)))
							interpolatedSections.Add(newcrosssection);
					}
				}
				accumulatedDistance += lineSegment.Length;
				previousSegment = lineSegment;
			}
			if (progress != null)
				progress.Report(new Tuple<int, string>(95, "Saving File..."));
			// The polygon ring takes the outer left point of each section going downstream, then
			// the outer right points in reverse. The first coordinate is repeated at the end to
			// close the ring.
			IList<Coordinate> allCoordinates = new List<Coordinate>();
			foreach (CrossSection cs in interpolatedSections)
			{
				allCoordinates.Add(cs.SectionValues.First().Coordinate);
			}
			for (int secIndex = interpolatedSections.Count - 1; secIndex >= 0; secIndex--)
			{
				var cs = interpolatedSections[secIndex];
				allCoordinates.Add(cs.SectionValues.Last().Coordinate);
			}
			allCoordinates.Add(allCoordinates.First());
			IPolygon riverAreaPolygon =
				GeometryFactory.Default.CreatePolygon(allCoordinates.ToArray());
			var all = GeometryFactory.Default.CreateMultiPointFromCoords(allCoordinates.ToArray());
			var areaPoly = new NamedGeometryCollection();
			areaPoly.AddNamedGeometry(new NamedGeometry("RiverPolygon", riverAreaPolygon));
			areaPoly.Proj4String = dtm.Grid.ProjProjectionString;
			// Both XML files are named after the section file and go in the folder of the new DTM
			// file.
			areaPoly.SaveAs(Path.GetDirectoryName(newDtmFile) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(sectionFile) +
							"_polygon.xml");
			var ngc = new NamedGeometryCollection();
			ngc.AddNamedGeometry(new NamedGeometry("1DConnections", all));
			ngc.Proj4String = dtm.Grid.ProjProjectionString;
			ngc.SaveAs(Path.GetDirectoryName(newDtmFile) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(sectionFile) +
								 "_1D2D_Connections.xml");

			// On a copy of the DTM, each mapped cell with a negative value is set to RiverNodeElev
			// and marked unmapped. The derived properties are reset before MappedGridDataPoints is
			// read below.
			var newDtm = GridDataFactory.CopyGridData(dtm);
			foreach (GridDataPoint gridDataPoint in newDtm.GridDataPoints.Where(g => g.Value < 0).ToList().Distinct())
			{
				if (gridDataPoint != null && newDtm.Mapping[gridDataPoint.I, gridDataPoint.J])
				{
					newDtm.Values[gridDataPoint.I, gridDataPoint.J] = RiverNodeElev;
					newDtm.Mapping[gridDataPoint.I, gridDataPoint.J] = false;
				}
			}
			newDtm.ResetDerivateProperties();
			foreach (CrossSection cs in interpolatedSections)
			{
				// The outer left point's cell takes the section's edge elevation. If that cell is
				// unmapped, the nearest mapped cell with a positive value is used instead, and its
				// center is stored as StartBankIntersectionPoint. Points outside the grid are
				// skipped.
				var gp = newDtm.Grid.GetGridPoint(cs.SectionValues.First().Coordinate);
				if (gp != null)
				{
					if (!newDtm.Mapping[gp.I, gp.J])
					{
						var closestGridPoint =
							newDtm.MappedGridDataPoints.Where(g => g.Value > 0)
								.OrderBy(g => g.CenterPoint.Coordinate.Distance(cs.SectionValues.First().Coordinate))
								.FirstOrDefault();

						gp = closestGridPoint != null
							? new GridPoint(newDtm.Grid, closestGridPoint.I, closestGridPoint.J)
							: null;
					}
					if (gp != null)
					{
						newDtm.Values[gp.I, gp.J] = cs.SectionValues.First().Z;
						cs.StartBankIntersectionPoint = gp.CenterPoint;
					}
				}
				// This does the same for the outer right point and stores the result in
				// EndBankIntersectionPoint.
				gp = newDtm.Grid.GetGridPoint(cs.SectionValues.Last().Coordinate);
				if (gp != null)
				{
					if (!newDtm.Mapping[gp.I, gp.J])
					{
						var closestGridPoint =
							newDtm.MappedGridDataPoints.Where(g => g.Value > 0)
								.OrderBy(g => g.CenterPoint.Coordinate.Distance(cs.SectionValues.Last().Coordinate))
								.FirstOrDefault();

						gp = closestGridPoint != null
							? new GridPoint(newDtm.Grid, closestGridPoint.I, closestGridPoint.J)
							: null;
					}
					if (gp != null)
					{
						newDtm.Values[gp.I, gp.J] = cs.SectionValues.Last().Z;
						cs.EndBankIntersectionPoint = gp.CenterPoint;
					}
				}
			}
			// The DTM is saved here with the bank elevations. It is saved again once the margins
			// have been burned from the mapping file.
			newDtm.SaveAs(newDtmFile);
			var sb = new StringBuilder();
			// Node IDs start at 1 and follow the order of interpolatedSections, matching the node
			// numbers used by the reaches.
			int count = 1;
			foreach (var crossSection in interpolatedSections)
			{
				sb.AppendLine("");
				sb.AppendLine("<BeginNode>");
				sb.AppendLine("ID                  : " + count);
				sb.AppendLine("COORDINATES         : " + crossSection.RiverIntersectionPoint.X.ToString("F2", CultureInfo.InvariantCulture) + "   " + crossSection.RiverIntersectionPoint.Y.ToString("F2", CultureInfo.InvariantCulture));
				sb.AppendLine("CROSS_SECTION_TYPE  : " + 3);
				sb.AppendLine("N_STATIONS          : " + (crossSection.SectionValues.Count()));
				// Write Stations
				sb.Append("STATION   : ");
				// Each STATION value is the straight-line plan distance from the section's first
				// point.
				IPoint first = new Point(crossSection.SectionValues[0].X, crossSection.SectionValues[0].Y);
				for (int i = 0; i < crossSection.SectionValues.Count; i++)
				{
					IPoint point = new Point(crossSection.SectionValues[i].X, crossSection.SectionValues[i].Y);
					sb.Append(first.Distance(point).ToString("F2", CultureInfo.InvariantCulture) + " ");
				}
				sb.AppendLine();
				sb.Append("ELEVATION : ");
				for (int i = 0; i < crossSection.SectionValues.Count; i++)
				{
					sb.Append(crossSection.SectionValues[i].Z.ToString("F2", CultureInfo.InvariantCulture) + " ");
				}
				sb.AppendLine();
				// If a bank was not snapped to a cell, the raw end point is used instead. Grid
				// indices are looked up on the original DTM grid.
				var startOfSection = crossSection.StartBankIntersectionPoint;
				if (startOfSection == null)
				{
					startOfSection = new Point(crossSection.SectionValues.First().Coordinate);
				}
				var endOfSection = crossSection.EndBankIntersectionPoint;
				if (endOfSection == null)
				{
					endOfSection = new Point(crossSection.SectionValues.Last().Coordinate);
				}
				var firstGridpoint = dtm.Grid.GetGridPoint(startOfSection);
				var lastGridPoint = dtm.Grid.GetGridPoint(endOfSection);
				// The first point's cell is written as RIGHT and the last as LEFT, with 1 added to
				// give 1-based indices. If either end lies off the grid, all four lines are left
				// out.
				if (firstGridpoint != null && lastGridPoint != null)
				{
					sb.AppendLine("RIGHT_GRID_I   : " + (firstGridpoint.I + 1));
					sb.AppendLine("RIGHT_GRID_J   : " + (firstGridpoint.J + 1));
					sb.AppendLine("LEFT_GRID_I    : " + (lastGridPoint.I + 1));
					sb.AppendLine("LEFT_GRID_J    : " + (lastGridPoint.J + 1));
				}
				sb.AppendLine("<EndNode>");
				count++;
			}
			int count2 = 1;
			// Reaches are written for node pairs from 1→2 up to (n-1)→n. LENGTH is taken
			// from the distance difference between the sections at indices i and i-1.
			for (int i = 1; i < interpolatedSections.Count(); i++)
			{
				sb.AppendLine("");
				sb.AppendLine("<BeginReach>");
				sb.AppendLine("ID                  : " + count2);
				sb.AppendLine("UPSTREAM_NODE       : " + i);
				sb.AppendLine("DOWNSTREAM_NODE     : " + (i + 1));
				sb.AppendLine("LENGTH              : " + (interpolatedSections[i].DistanceFromRiverStart - interpolatedSections[i - 1].DistanceFromRiverStart).ToString("F2", CultureInfo.InvariantCulture));
				sb.AppendLine("<EndReach>");
				count2++;
			}
			File.WriteAllText(draingeNetworkFile, sb.ToString());

			#region Write 1D2DMapping
			// The mapping file sits beside the drainage network file, with "_1D2DMapping" added to
			// its name.
			var mapFilepath = Path.GetDirectoryName(draingeNetworkFile) + Path.DirectorySeparatorChar +
							  Path.GetFileNameWithoutExtension(draingeNetworkFile) + "_1D2DMapping.txt";
			var sbMapping = new StringBuilder();
			// lastMapId starts at 1 and is passed by ref, so Generate1D2DMap can move the ID
			// counter forward.
			int lastMapId = 1;
			Generate1D2DMap(interpolatedSections, newDtm, ref lastMapId, sbMapping);
			File.WriteAllText(mapFilepath, sbMapping.ToString());
			#endregion

			// The mapping file must be on disk first, because both calls take its path.
			// WriteMappingXyz uses the original DTM, while the margin burn changes the copy that
			// is then saved over the earlier file.
			WriteMappingXyz(dtm, mapFilepath);
			BurnDtmMarginsFromBanks(newDtm, mapFilepath);
			newDtm.SaveAs(newDtmFile);
			if (progress != null)
				progress.Report(new Tuple<int, string>(100, "Finished!"));
			// If processing gets this far, rt is still the empty string, which marks success.
			return rt;
		}
    }
}
