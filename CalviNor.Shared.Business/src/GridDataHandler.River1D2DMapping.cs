/*
 * Burns each river channel into a copy of a terrain grid and writes a text mapping that links
 * river nodes, bank cells and margin cells to grid cells. For each river, a polygon is built from
 * the cross-section bank ends plus width-interpolated bank points at the centre-line vertices
 * between sections. Mapped cells whose centres fall inside that polygon get the river elevation
 * and are unmapped. Bank ends are then snapped to mapped cells and given bank elevations.
 * Generate1D2DMap appends that river's blocks to one shared builder, with IDs carried across
 * rivers by a ref counter. Margin cells are traced by stepping along cells that border
 * river-elevation cells, from a bank cell to one of the next section's bank cells.
 */
using CalviNor.Shared.Domain;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CalviNor.Shared.Business
{
    public static partial class GridDataHandler
    {
        #region Public Methods

        /// <summary>
        /// Generates 1D2D mapping file for ThreeDI model
        /// </summary>
        /// <param name="progress"> optional progress reporter</param>
        /// <param name="river2DMappingFileName"> Output Mapping file name</param>
        /// <param name="newDtmFileName"> Output Modified DTM file name</param>
        /// <param name="allRiverInfo"> RiverInfo array</param>
        /// <param name="dtm"> DTM Values</param> 
        /// <returns> Error message</returns>         
        public static string GenerateRiver2DMappingFileAndModifiedTerrain(IList<RiverInfo> allRiverInfo,
            GridData dtm, string river2DMappingFileName, string newDtmFileName,
            IProgress<Tuple<int, string>> progress = null)
        {
            // All burning and bank edits in this method go to this copy. The input dtm is only
            // read here and passed on to WriteMappingXyz.
            GridData modifiedDtm = GridDataFactory.CopyGridData(dtm);
            // Collects the mapping text for every river. It is written to disk once, after all
            // rivers have been processed.
            StringBuilder sb = new StringBuilder();

            // Output NodeGridPoints and
            // BankGridPoints into file
            int nodeId = 1;
            // nodeId starts at 1 and is passed by ref to Generate1D2DMap for each river, so IDs
            // are unique across the whole file rather than per river. Progress starts at 50 and
            // then steps through 60, 70, 80, 90 and 100.
            if (progress != null)
            {
                progress.Report(new Tuple<int, string>(50,
                    "Creating River Mapping and Updating DTM..."));
            }

            // Rivers are burnt and mapped in turn against the same modifiedDtm. Cells burnt by an
            // earlier river therefore stay unmapped at the river elevation while later rivers are
            // processed.
            for (int i = 0; i < allRiverInfo.Count; i++)
            {
                RiverInfo riverInfo = allRiverInfo[i];
                // At least one section must exist, because Last() below throws on an empty list.
                // The sections are paired in list order, so their order decides which stretches
                // get interpolated banks.
                IList<CrossSection> interpolatedSections =
                    riverInfo.CrossSectionPointsList;
                IList<Coordinate> completeRiverCenterLine =
                    riverInfo.RiverCenterLinePoints;

                // This list later becomes the whole polygon ring: the left bank in section order,
                // then the right bank reversed, then the first point again.
                IList<Coordinate> leftBankPoints = new List<Coordinate>();
                IList<Coordinate> rightBankPoints = new List<Coordinate>();
                // processedCellCount is passed as the search start for both section lookups and is
                // never changed here. Each lookup therefore scans from the beginning of the centre
                // line.
                int processedCellCount = 0;
                // The loop stops one before the end because each step pairs section j with j + 1.
                // The last section's bank ends are added after the loop. Example: three sections
                // give the pairs (0,1) and (1,2).
                for (int j = 0; j < interpolatedSections.Count - 1; j++)
                {
                    CrossSection firstSection = interpolatedSections[j];
                    // The first and last SectionValues entries are used as the left and right bank
                    // ends of the section. Interpolated points for the stretch to the next section
                    // follow them, so each list stays in section order.
                    leftBankPoints.Add(firstSection.SectionValues.First().Coordinate);
                    rightBankPoints.Add(firstSection.SectionValues.Last().Coordinate);
                    CrossSection secondSection = interpolatedSections[j + 1];
                    IPoint firstSectionCenterPoint = firstSection.RiverIntersectionPoint;
                    IPoint secondSectionCenterPoint = secondSection.RiverIntersectionPoint;
                    // Both section centres are matched to centre-line vertices by coordinate, not
                    // by distance along the line. A centre that does not lie on a vertex within
                    // SmallValue gives -1.
                    int firstIndex = FindCrossSectionPointIndexInRiverCenterLine(
                        completeRiverCenterLine, processedCellCount,
                        firstSectionCenterPoint);
                    int secondIndex = FindCrossSectionPointIndexInRiverCenterLine(
                        completeRiverCenterLine, processedCellCount,
                        secondSectionCenterPoint);

                    // Both sections must be found, with at least one vertex strictly between them.
                    // Otherwise no bank points are added for this stretch, and the polygon edge
                    // runs straight from one section's bank end to the next.
                    if (firstIndex >= 0 && secondIndex > firstIndex + 1)
                    {
                        // This is the along-line length from the first section's vertex to the
                        // second's. It is the denominator of every ratio in the inner loop.
                        double distanceBetweenFirstAndSecondSection =
                            CalculateDistanceBetweenTwoPointsInLine(
                            completeRiverCenterLine, firstIndex, secondIndex);
                        // Calculate river bank points
                        for (int k = firstIndex + 1; k < secondIndex; k++)
                        {
                            // Gives how far along the stretch vertex k lies. Example: vertices
                            // (0,0), (3,4) and (3,10), with sections at indices 0 and 2, give a
                            // total of 11; at k = 1 the ratio is 5 / 11 ≈ 0.455.
                            double distanceRatio =
                            CalculateDistanceBetweenTwoPointsInLine(
                            completeRiverCenterLine, firstIndex, k) /
                            distanceBetweenFirstAndSecondSection;

                            // Blends the two sections' top widths linearly by that ratio.
                            // Continuing the example with widths 10 and 20: 10 × 6/11 + 20 × 5/11
                            // = 160/11 ≈ 14.55.
                            double currentTopWidth =
                                firstSection.TopWidth * (1 - distanceRatio) +
                                secondSection.TopWidth * distanceRatio;

                            Coordinate currentCrossSectionCenterPoint =
                                completeRiverCenterLine[k];

                            double firstX;
                            double firstY;
                            double secondX;
                            double secondY;

                            // The previous vertex k - 1 and vertex k are passed in, with vertex k
                            // given twice. The first out pair goes to the left bank list and the
                            // second to the right.
                            CalculateCrossSectionLeftAndRightBankCoordinate(
                                completeRiverCenterLine[k - 1],
                                currentCrossSectionCenterPoint,
                                currentCrossSectionCenterPoint, currentTopWidth,
                                out firstX, out firstY, out secondX, out secondY);

                            leftBankPoints.Add(new Coordinate(firstX, firstY));
                            rightBankPoints.Add(new Coordinate(secondX, secondY));
                        }
                    }
                }

                // Add the points of the last section for left and right banks
                CrossSection lastSection = interpolatedSections.Last();
                // Add left bank
                leftBankPoints.Add(lastSection.SectionValues.First().Coordinate);
                // Add right bank
                rightBankPoints.Add(lastSection.SectionValues.Last().Coordinate);

                // Appending the right bank in reverse closes the outline. Example: left L0, L1, L2
                // and right R0, R1, R2 give L0, L1, L2, R2, R1, R0, then L0 again, which is the
                // closed ring NetTopologySuite requires. With a single section the ring has only
                // three coordinates, fewer than the four a NetTopologySuite ring needs, so
                // CreatePolygon throws.
                for (int l = rightBankPoints.Count - 1; l >= 0; l--)
                {
                    leftBankPoints.Add(rightBankPoints[l]);
                }

                // Add the first point
                leftBankPoints.Add(leftBankPoints.First());

                // Build the river area polygon from the bank points
                IPolygon riverAreaPolygon = NetTopologySuite.Geometries.GeometryFactory
                    .Default.CreatePolygon(leftBankPoints.ToArray());

                // Cells are chosen by whether their centre point lies inside the polygon, so a
                // partly covered cell with its centre outside is left untouched. Distinct only
                // drops repeated entries of the same item under its equality.
                foreach (var gridDataPoint in modifiedDtm.GridDataPoints.Where(
                    gdp => riverAreaPolygon.Contains(gdp.CenterPoint)).ToList().Distinct())
                {
                    if (gridDataPoint != null)
                    {
                        // Only cells that are still mapped are burnt: each gets RiverNodeElev and
                        // is unmapped. Cells already unmapped, including those burnt by an earlier
                        // river, keep their value. The margin search later recognises river cells
                        // by this elevation value, not by Mapping.
                        if (modifiedDtm.Mapping[gridDataPoint.I,
                            gridDataPoint.J] == true)
                        {
                            modifiedDtm.Values[gridDataPoint.I,
                                gridDataPoint.J] = RiverNodeElev;
                            modifiedDtm.Mapping[gridDataPoint.I,
                                gridDataPoint.J] = false;
                        }
                    }
                }

                // Called after every Mapping change for this river and before MappedGridDataPoints
                // is read in the bank snapping below.
                modifiedDtm.ResetDerivateProperties();

                // The bank ends of each section are snapped to grid cells and given the section's
                // end elevations. They are then recorded on the section as
                // StartBankIntersectionPoint and EndBankIntersectionPoint, which are the only bank
                // positions Generate1D2DMap reads.
                foreach (CrossSection interpolatedGridSection
                    in interpolatedSections)
                {
                    // A null result means the start bank coordinate is off the grid. The section
                    // then keeps whatever StartBankIntersectionPoint it already had.
                    GridPoint bankPoint = modifiedDtm.Grid.GetGridPoint(
                        interpolatedGridSection.SectionValues.First().Coordinate);
                    if (bankPoint != null)
                    {
                        // A bank cell that fell inside the burnt river area is moved to the
                        // closest still-mapped cell whose column J and row I are each within 1
                        // of the original cell; if none qualifies, this bank is dropped for the
                        // section.
                        if (modifiedDtm.Mapping[bankPoint.I,
                            bankPoint.J] == false)
                        {
                            // Candidates are mapped cells in the 3×3 block around the bank cell,
                            // nearest centre first. Example: a bank cell at I = 4, J = 7 accepts I
                            // 3–5 and J 6–8. An edge neighbour one cell width away beats a corner
                            // about 1.41 widths away.
                            GridDataPoint newGridDataPoint = modifiedDtm.MappedGridDataPoints.
                                Where(pnt => Math.Abs(pnt.J -
                                bankPoint.J) <= 1 &&
                                Math.Abs(pnt.I -
                                bankPoint.I) <= 1)
                                .OrderBy(pnt => bankPoint.CenterPoint.Distance(
                                pnt.CenterPoint)).FirstOrDefault();

                            if (newGridDataPoint != null)
                            {
                                // The replacement is built from the chosen cell's indices, so its
                                // CenterPoint is that cell's centre.
                                bankPoint = new GridPoint(modifiedDtm.Grid,
                                    newGridDataPoint.I, newGridDataPoint.J);
                            }
                            else
                            {
                                bankPoint = null;
                            }
                        }

                        if (bankPoint != null)
                        {
                            // The bank cell's terrain value is replaced by the section's first Z.
                            // Its centre is stored as the start bank point, which Generate1D2DMap
                            // maps back to a cell.
                            modifiedDtm.Values[bankPoint.I, bankPoint.J] =
                                interpolatedGridSection.SectionValues.First().Z;
                            interpolatedGridSection.StartBankIntersectionPoint =
                                bankPoint.CenterPoint;
                        }
                    }

                    // The same steps are repeated for the last section value. Mapping is false
                    // both for cells just burnt and for cells unmapped in the input, and both
                    // kinds are moved to a nearby mapped cell in the same way.
                    bankPoint = modifiedDtm.Grid.GetGridPoint(
                        interpolatedGridSection.SectionValues.Last().Coordinate);
                    if (bankPoint != null)
                    {
                        if (modifiedDtm.Mapping[bankPoint.I,
                            bankPoint.J] == false)
                        {
                            GridDataPoint newGridDataPoint = modifiedDtm.MappedGridDataPoints.
                                Where(pnt => Math.Abs(pnt.J -
                                bankPoint.J) <= 1 &&
                                Math.Abs(pnt.I -
                                bankPoint.I) <= 1)
                                .OrderBy(pnt => bankPoint.CenterPoint.Distance(
                                pnt.CenterPoint)).FirstOrDefault();

                            if (newGridDataPoint != null)
                            {
                                bankPoint = new GridPoint(modifiedDtm.Grid,
                                    newGridDataPoint.I, newGridDataPoint.J);
                            }
                            else
                            {
                                bankPoint = null;
                            }
                        }

                        if (bankPoint != null)
                        {
                            // Gets the section's last Z. If both bank ends land on the same cell,
                            // this write replaces the one made for the start bank.
                            modifiedDtm.Values[bankPoint.I, bankPoint.J] =
                                interpolatedGridSection.SectionValues.Last().Z;
                            interpolatedGridSection.EndBankIntersectionPoint =
                                bankPoint.CenterPoint;
                        }
                    }
                }
                // Runs once per river, after that river's burn and bank snapping, because its
                // margin search looks for cells next to RiverNodeElev values and starts at the
                // recorded bank points. Rivers processed later can still change cells near an
                // earlier river's margins.
                Generate1D2DMap(interpolatedSections, modifiedDtm,
                    ref nodeId, sb);
            }

            if (progress != null)
            {
                progress.Report(new Tuple<int, string>(60,
                    "Writing 2D Mapping file..."));
            }
            // Replaces any existing file with the text for all rivers. An exception thrown earlier
            // in the loop means this call writes no mapping file.
            File.WriteAllText(river2DMappingFileName, sb.ToString());

            // WriteMappingXyz below receives the original dtm, not modifiedDtm, together with the
            // mapping file name just written.
            if (progress != null)
            {
                progress.Report(new Tuple<int, string>(70,
                    "Creating River Bank Files..."));
            }

            // Generate River Mapping xyz files
            GridDataHandler.WriteMappingXyz(dtm, river2DMappingFileName);

            // BurnDtmMarginsFromBanks below gets modifiedDtm and the mapping file name, and runs
            // after the file is written. The DTM is saved only after it, so any changes it makes
            // to modifiedDtm reach the saved file.
            if (progress != null)
            {
                progress.Report(new Tuple<int, string>(80,
                    "Updating River Bank Elevations..."));
            }

            // Burn HM Margins from Banks
            GridDataHandler.BurnDtmMarginsFromBanks(modifiedDtm, river2DMappingFileName);

            // Save Modified DTM
            if (progress != null)
            {
                progress.Report(new Tuple<int, string>(90,
                    "Save Modified DTM File..."));
            }
            // Saves the copy, including burnt river cells, bank elevations and anything the margin
            // step changed.
            modifiedDtm.SaveAs(newDtmFileName);
            if (progress != null)
            {
                progress.Report(new Tuple<int, string>(100, "Finished!"));
            }
            // Every path that reaches here returns an empty string; failures in the steps above
            // surface as exceptions, not through this value.
            return string.Empty;
        }

        /// <summary>
        /// Finds the index of the river center line point corresponding
        /// to the center of the cross section.
        /// </summary>
        /// <param name="riverCenterLinePoints">Center points of the river</param>
        /// <param name="startIndex">Start index to look for</param>
        /// <param name="crossSectionCenterPoint">Cross section center point</param>
        /// <returns>Index in the river center point array</returns>
        private static int FindCrossSectionPointIndexInRiverCenterLine(
            IList<Coordinate> riverCenterLinePoints, int startIndex,
            IPoint crossSectionCenterPoint)
        {
            // Matching uses an absolute tolerance of SmallValue on X and Y separately.
            for (int i = startIndex; i < riverCenterLinePoints.Count; i++)
            {
                Coordinate riverCenterPoints =
                    riverCenterLinePoints[i];

                if (Math.Abs(riverCenterPoints.X - crossSectionCenterPoint.X) < GridDataHandler.SmallValue &&
                    Math.Abs(riverCenterPoints.Y - crossSectionCenterPoint.Y) < GridDataHandler.SmallValue)
                {
                    // Returns the first match at or after startIndex, so when the centre line
                    // passes the same spot twice, the earlier vertex is chosen. A vertex within
                    // SmallValue in X but farther off in Y does not match.
                    return i;
                }
            }

            // -1 means no vertex in range matched, and the caller then adds no interpolated bank
            // points for that pair of sections.
            return -1;
        }

        /// <summary>
        /// Sums straight segment lengths along the centre line from vertex upIndex to vertex
        /// downIndex, so the result is path length, not straight-line distance. Returns 0 when
        /// downIndex is not greater than upIndex. Example: (0,0), (3,4), (3,10) from index 0 to
        /// index 2 gives 5 + 6 = 11.
        /// </summary>
        private static double CalculateDistanceBetweenTwoPointsInLine(
            IList<Coordinate> riverCenterLinePoints, int upIndex, int downIndex)
        {
            double distance = 0.0;

            // i runs from upIndex + 1 to downIndex inclusive, and each step adds the segment
            // ending at vertex i.
            for (int i = upIndex + 1; i < downIndex + 1; i++)
            {
                Coordinate firstPoint =
                    riverCenterLinePoints[i - 1];
                Coordinate secondPoint =
                    riverCenterLinePoints[i];
                distance += Math.Sqrt((firstPoint.X - secondPoint.X) *
                    (firstPoint.X - secondPoint.X) +
                    (firstPoint.Y - secondPoint.Y) *
                    (firstPoint.Y - secondPoint.Y));
            }

            return distance;
        }

        /// <summary>
        /// Generates 1D2D mapping information for ThreeDI model.
        /// </summary>
        /// <param name="interpolatedSections"> riverInfo interpolated sections</param>
        /// <param name="dtm"> dtm info</param>
        /// <param name="id"> Node information</param>
        /// <param name="stringBuilder"> mapping info string builder </param>
        /// <returns> Error message</returns>
        public static string Generate1D2DMap(
            IList<CrossSection> interpolatedSections,
            GridData dtm, ref int id, StringBuilder stringBuilder)
        {
            // Writes one river's blocks in three passes: node cells at section centres, then bank
            // cells at each section's recorded bank points, then margin cells traced between bank
            // cells of consecutive sections. The dictionaries, keyed by section index, carry node
            // IDs and cells from one pass to the next.
            IDictionary<int, int> centerPointsDictionary =
                new Dictionary<int, int>(interpolatedSections.Count());

            IDictionary<int, GridPoint> gridCenterPointsDictionary =
                new Dictionary<int, GridPoint>(interpolatedSections.Count());

            // Each section uses up one ID, even when its centre is off the grid and no block is
            // written, so node IDs can have gaps. Example: three sections with the second off-grid
            // and id starting at 5 write nodes 5 and 7 and leave id at 8.
            for (int i = 0; i < interpolatedSections.Count(); i++)
            {
                IPoint centerPointCoordinateValues =
                    interpolatedSections[i].RiverIntersectionPoint;
                Coordinate currentMiddleCoordinate =
                    centerPointCoordinateValues.Coordinate;
                GridPoint gridPointMiddle =
                    dtm.Grid.GetGridPoint(currentMiddleCoordinate);
                if (gridPointMiddle != null)
                {
                    stringBuilder.AppendLine("<BeginNodeGridPoint>");
                    stringBuilder.AppendLine("ID     : " + id.ToString());
                    // Grid indices are written 1-based: internal I = 0 appears as GRID_I : 1.
                    stringBuilder.AppendLine(
                        "GRID_I : " + (gridPointMiddle.I + 1).ToString());
                    stringBuilder.AppendLine(
                        "GRID_J : " + (gridPointMiddle.J + 1).ToString());
                    stringBuilder.AppendLine("<EndNodeGridPoint>");

                    // Only sections with a written node are recorded here. Later passes skip any
                    // section missing from these dictionaries.
                    centerPointsDictionary[i] = id;
                    gridCenterPointsDictionary[i] = gridPointMiddle;
                }
                id++;
            }

            // Get bank grid points for all normgridpoints
            // which have bank gridpoints
            IDictionary<int, int> leftBankGridPointIdsDictionary =
                new Dictionary<int, int>(interpolatedSections.Count());
            IDictionary<int, int> rightBankGridPointIdsDictionary =
                new Dictionary<int, int>(interpolatedSections.Count());
            IDictionary<int, GridPoint> leftBankGridPointsDictionary =
                new Dictionary<int, GridPoint>(interpolatedSections.Count());
            IDictionary<int, GridPoint> rightBankGridPointsDictionary =
                new Dictionary<int, GridPoint>(interpolatedSections.Count());

            // This pass writes bank blocks, each pointing to its section's node ID through NGP_ID.
            // A bank takes an ID only when its block is written, so bank IDs run without gaps.
            for (int i = 0; i < interpolatedSections.Count(); i++)
            {
                if (centerPointsDictionary.ContainsKey(i))
                {
                    int centerPointId = centerPointsDictionary[i];
                    CrossSection currentNormGridSection = interpolatedSections[i];
                    GridPoint bankPoint = null;

                    // The start bank point is stored in the dictionaries named right, and the end
                    // bank point below in those named left. The margin pass reads them with the
                    // same pairing.
                    if (currentNormGridSection.StartBankIntersectionPoint != null)
                    {
                        bankPoint =
                        dtm.Grid.GetGridPoint(
                            currentNormGridSection.StartBankIntersectionPoint);

                        // Points whose cell is off the grid or unmapped get no bank block and take
                        // no ID.
                        if (bankPoint != null &&
                            dtm.Mapping[bankPoint.I, bankPoint.J] == true)
                        {
                            stringBuilder.AppendLine("<BeginBankGridPoint>");
                            stringBuilder.AppendLine("ID     : " + id.ToString());
                            stringBuilder.AppendLine(
                                "GRID_I : " + (bankPoint.I + 1).ToString());
                            stringBuilder.AppendLine(
                                "GRID_J : " + (bankPoint.J + 1).ToString());
                            stringBuilder.AppendLine(
                                "NGP_ID : " + centerPointId.ToString());
                            stringBuilder.AppendLine("<EndBankGridPoint>");

                            rightBankGridPointIdsDictionary[i] = id;
                            rightBankGridPointsDictionary[i] = bankPoint;

                            id++;
                        }
                    }

                    if (currentNormGridSection.EndBankIntersectionPoint != null)
                    {
                        bankPoint =
                        dtm.Grid.GetGridPoint(
                            currentNormGridSection.EndBankIntersectionPoint);

                        if (bankPoint != null &&
                            dtm.Mapping[bankPoint.I, bankPoint.J] == true)
                        {
                            stringBuilder.AppendLine("<BeginBankGridPoint>");
                            stringBuilder.AppendLine("ID     : " + id.ToString());
                            stringBuilder.AppendLine(
                                "GRID_I : " + (bankPoint.I + 1).ToString());
                            stringBuilder.AppendLine(
                                "GRID_J : " + (bankPoint.J + 1).ToString());
                            stringBuilder.AppendLine(
                                "NGP_ID : " + centerPointId.ToString());
                            stringBuilder.AppendLine("<EndBankGridPoint>");

                            leftBankGridPointIdsDictionary[i] = id;
                            leftBankGridPointsDictionary[i] = bankPoint;

                            id++;
                        }
                    }
                }
            }

            // Visited flags, indexed [I, J], shared by every margin walk for this river and
            // created fresh per call. A cell marked by one walk is never chosen by a later one.
            // The array is sized IUB by JUB, which matches the IUB - 1 and JUB - 1 bounds in the
            // helpers.
            bool[,] marginNodeFound = new bool[dtm.Grid.IUB, dtm.Grid.JUB];
            for (int i = 0; i < dtm.Grid.IUB; i++)
            {
                for (int j = 0; j < dtm.Grid.JUB; j++)
                {
                    marginNodeFound[i, j] = false;
                }
            }

            // Handles each pair of consecutive sections that both have nodes; a pair with a
            // missing node gets no margin blocks.
            for (int i = 0; i < interpolatedSections.Count() - 1; i++)
            {
                if (centerPointsDictionary.ContainsKey(i) &&
                    centerPointsDictionary.ContainsKey(i + 1))
                {
                    GridPoint currentNormGridCenterPoint =
                        gridCenterPointsDictionary[i];
                    GridPoint nextNormGridCenterPoint =
                        gridCenterPointsDictionary[i + 1];
                    GridPoint leftBankGridPoint = null;
                    if (leftBankGridPointsDictionary.ContainsKey(i))
                    {
                        leftBankGridPoint = leftBankGridPointsDictionary[i];
                    }
                    GridPoint leftBankGridPointDown = null;
                    if (leftBankGridPointsDictionary.ContainsKey(i + 1))
                    {
                        leftBankGridPointDown = leftBankGridPointsDictionary[i + 1];
                    }
                    GridPoint rightBankGridPoint = null;
                    if (rightBankGridPointsDictionary.ContainsKey(i))
                    {
                        rightBankGridPoint = rightBankGridPointsDictionary[i];
                    }
                    GridPoint rightBankGridPointDown = null;
                    if (rightBankGridPointsDictionary.ContainsKey(i + 1))
                    {
                        rightBankGridPointDown = rightBankGridPointsDictionary[i + 1];
                    }

                    // The direction flags come from the node cells, and equal indices count as not
                    // increasing. A true flag lets the walk try a +1 step in that index first.
                    // With a flag false, that plain step is never tried, and the walk can only
                    // move that way diagonally or two cells at a time.
                    bool increaseI = false;
                    bool increaseJ = false;

                    if (currentNormGridCenterPoint != null &&
                    nextNormGridCenterPoint != null)
                    {
                        if (nextNormGridCenterPoint.I > currentNormGridCenterPoint.I)
                        {
                            increaseI = true;
                        }
                        if (nextNormGridCenterPoint.J > currentNormGridCenterPoint.J)
                        {
                            increaseJ = true;
                        }
                    }

                    // Before the first walks, neighbours of the first section's bank cells that
                    // lie farther from the downstream bank than the bank cell itself are marked
                    // visited. This keeps the first walks from heading away from the next section.
                    // Later pairs get no such marking.
                    if (i == 0)
                    {
                        SetStartNodeAdjacentNodeStatus(leftBankGridPoint,
                            leftBankGridPointDown, dtm, marginNodeFound);
                        SetStartNodeAdjacentNodeStatus(rightBankGridPoint,
                            rightBankGridPointDown, dtm, marginNodeFound);
                    }

                    // A left walk needs left bank cells at both sections. downStreamBankRightId
                    // stays -1 when section i + 1 has no right bank. In that case
                    // rightBankGridPointDown is null and cannot be reached, so -1 is never
                    // written.
                    if (leftBankGridPoint != null &&
                        leftBankGridPointDown != null)
                    {
                        int upStreamBankLeftId =
                            leftBankGridPointIdsDictionary[i];
                        int downStreamBankLeftId =
                            leftBankGridPointIdsDictionary[i + 1];
                        int downStreamBankRightId = -1;
                        if (rightBankGridPointIdsDictionary.ContainsKey(i + 1))
                        {
                            downStreamBankRightId =
                                rightBankGridPointIdsDictionary[i + 1];
                        }

                        // Marks the start cell so no later walk for this river returns to it; the
                        // helper marks it again.
                        marginNodeFound[leftBankGridPoint.I,
                            leftBankGridPoint.J] = true;

                        OutputMarginBankPointsBetweenTwoBankGridPoints
                            (
                            stringBuilder, ref id, leftBankGridPoint, dtm,
                            marginNodeFound, increaseI, increaseJ,
                            leftBankGridPointDown, rightBankGridPointDown,
                            upStreamBankLeftId,
                            downStreamBankLeftId,
                            downStreamBankRightId
                            );
                    }

                    // The right walk runs after the left one for the same pair and shares the
                    // visited array, so cells taken by the left walk are unavailable to it. Its -1
                    // for a missing left downstream ID is never written, for the same reason as
                    // the left walk's.
                    if (rightBankGridPoint != null &&
                        rightBankGridPointDown != null)
                    {
                        int upStreamBankRightId =
                            rightBankGridPointIdsDictionary[i];
                        int downStreamBankLeftId = -1;
                        if (leftBankGridPointIdsDictionary.ContainsKey(i + 1))
                        {
                            downStreamBankLeftId =
                                leftBankGridPointIdsDictionary[i + 1];
                        }
                        int downStreamBankRightId =
                            rightBankGridPointIdsDictionary[i + 1];

                        marginNodeFound[rightBankGridPoint.I,
                            rightBankGridPoint.J] = true;

                        OutputMarginBankPointsBetweenTwoBankGridPoints
                            (
                            stringBuilder, ref id, rightBankGridPoint, dtm,
                            marginNodeFound, increaseI, increaseJ,
                            leftBankGridPointDown, rightBankGridPointDown,
                            upStreamBankRightId,
                            downStreamBankLeftId,
                            downStreamBankRightId
                            );
                    }
                }
            }

            // Returns null on every path. The one problem the helper reports, a walk ending at an
            // unexpected bank, goes into the mapping text instead.
            return null;
        }

        /// <summary>
        /// Outputs margin bank points between two bank grid points.
        /// </summary>
        /// <param name="id"> Output ID.</param>
        /// <param name="stringBuilder"> string builder to write output</param>
        /// <param name="bgpUp"> upstream bank grid point.</param>
        /// <param name="dtm"> DTM.</param>
        /// <param name="marginNodeFound"> Nodes identifier.</param>
        /// <param name="increaseI"> i increase boolean flag.</param>
        /// <param name="increaseJ"> j increase boolean flag.</param>
        /// <param name="leftBgpDown"> downstream left bank grid point.</param>
        /// <param name="rightBgpDown"> downstream right bank grid point.</param>
        /// <param name="upstreamBankNodeID"> upstream bank node ID.</param>
        /// <param name="leftDownstreaBankNodeID"> downstream left bank node ID.</param>
        /// <param name="rightDownstreamBankNodeID"> downstream right bank node ID.</param>
        private static void OutputMarginBankPointsBetweenTwoBankGridPoints
            (
            StringBuilder stringBuilder, ref int id,
            GridPoint bgpUp, GridData dtm,
            bool[,] marginNodeFound, bool increaseI, bool increaseJ,
            GridPoint leftBgpDown, GridPoint rightBgpDown,
            int upstreamBankNodeID,
            int leftDownstreaBankNodeID,
            int rightDownstreamBankNodeID)
        {
            // Walks from bgpUp one margin cell at a time, marking each visited cell, until a step
            // lands within one cell of a downstream bank cell. It then writes every cell on the
            // path as a margin block that interpolates between the upstream bank ID and the
            // reached bank's ID.
            int currentI = bgpUp.I;
            int currentJ = bgpUp.J;

            marginNodeFound[currentI, currentJ] = true;

            IList<GridPoint> gridPoints = new List<GridPoint>();
            GridPoint downStreamBank = null;
            // The upstream bank cell is the first path entry, so it is also written as a margin
            // block, with fraction 0.
            gridPoints.Add(bgpUp);
            bool foundMarginBankPoint;

            // Ends either when a downstream bank is reached, with the cell that reached it kept on
            // the path, or when no unvisited candidate remains.
            do
            {
                GridPoint nextBankPoint = FindNextMarginBankPoint(increaseI, increaseJ,
                        currentI, currentJ, dtm, marginNodeFound,
                        leftBgpDown, rightBgpDown, out downStreamBank);

                if (nextBankPoint != null)
                {
                    gridPoints.Add(nextBankPoint);
                    marginNodeFound[nextBankPoint.I, nextBankPoint.J] = true;

                    currentI = nextBankPoint.I;
                    currentJ = nextBankPoint.J;
                }
                else
                {
                    break;
                }
            }
            while (downStreamBank == null);

            // At a dead end nothing is written for this walk, but the cells it marked stay marked
            // for the rest of the river.
            if (downStreamBank == null)
            {
                return;
            }

            foundMarginBankPoint = true;
            bool isLeftBank = true;
            // The reached bank is compared by reference against the two downstream points passed
            // in; FindNextMarginBankPoint sets its out value only to one of these or null. A walk
            // started on one side may end at the other side's downstream bank, and is then
            // interpolated towards that bank's ID.
            if (downStreamBank == leftBgpDown)
            {
                isLeftBank = true;
            }
            else if (downStreamBank == rightBgpDown)
            {
                isLeftBank = false;
            }
            else
            {
                // This line goes into the mapping output itself, in place of margin blocks.
                stringBuilder.AppendLine("Found wrong downstream bank node");
                foundMarginBankPoint = false;
            }

            if (foundMarginBankPoint)
            {
                int downStreamBankNodeId = -1;
                GridPoint downStreamNodeGridPoint = null;

                if (isLeftBank)
                {
                    downStreamNodeGridPoint = leftBgpDown;
                    downStreamBankNodeId = leftDownstreaBankNodeID;
                }
                else
                {
                    downStreamNodeGridPoint = rightBgpDown;
                    downStreamBankNodeId = rightDownstreamBankNodeID;
                }

                // Output the margin bank nodes between
                // upstream and downstream banknodes
                for (int i = 0; i < gridPoints.Count; i++)
                {
                    GridPoint gridPoint = gridPoints[i];

                    // The fraction is the distance to the upstream bank over the sum of the
                    // distances to both banks, measured straight between cell centres. Example:
                    // upstream centre (0,0), downstream (30,0), path cell (10,0) gives 10 / (10 +
                    // 20) ≈ 0.333.
                    double upDistance =
                        gridPoint.CenterPoint.Distance(bgpUp.CenterPoint);
                    double downDistance =
                        gridPoint.CenterPoint.Distance(downStreamNodeGridPoint.CenterPoint);
                    double fraction = upDistance / (upDistance + downDistance);

                    stringBuilder.AppendLine("<BeginMarginGridPoint>");
                    stringBuilder.AppendLine("ID                      : " + id.ToString());
                    stringBuilder.AppendLine("GRID_I                  : " + (gridPoint.I + 1).ToString());
                    stringBuilder.AppendLine("GRID_J                  : " + (gridPoint.J + 1).ToString());
                    stringBuilder.AppendLine("BGP_INTERPOLATION_1_ID  : " + upstreamBankNodeID.ToString());
                    stringBuilder.AppendLine("BGP_INTERPOLATION_2_ID  : " + downStreamBankNodeId.ToString());
                    // ToString() without a format provider uses the current culture's number
                    // format.
                    stringBuilder.AppendLine("INTERPOLATION_FRACTION : " + fraction.ToString());
                    stringBuilder.AppendLine("<EndMarginGridPoint>");

                    // IDs continue after the bank blocks through the shared ref counter.
                    id++;
                }
            }
        }

        /// <summary>
        /// Finds next best candidate for margin bank grid point.
        /// </summary>
        /// <param name="increaseI"> I index increase flag.</param>
        /// <param name="increaseJ"> J index increase flag.</param>
        /// <param name="currentI"> Current I index.</param>
        /// <param name="currentJ"> Current J index.</param>
        /// <param name="dtm"> DTM.</param>
        /// <param name="marginNodeFound"> Mapping grid.</param>
        /// <param name="bgpLeftDown"> Downstream left bank grid point.</param>
        /// <param name="bgpRightDown"> Downstream right bank grid point.</param>
        /// <param name="nextBankNode"> next bank node.</param>
        /// <returns> The next margin bank point.</returns>
        private static GridPoint FindNextMarginBankPoint(bool increaseI,
            bool increaseJ, int currentI, int currentJ, GridData dtm,
            bool[,] marginNodeFound, GridPoint bgpLeftDown,
            GridPoint bgpRightDown, out GridPoint nextBankNode)
        {
            // Tries neighbour offsets in a fixed order and takes the first unvisited margin cell:
            // steps in I, then in J, then the four diagonals, then twelve cells two steps away.
            // With both flags true the order is (+1,0), (-1,0), (0,+1), (0,-1), (-1,-1), (+1,-1),
            // (+1,+1), (-1,+1), then the two-step offsets.
            nextBankNode = null;

            int nextI = 0;
            int nextJ = 0;
            bool foundNextMarginNode = false;

            // Try to go to upward first
            if (increaseI == true)
            {
                foundNextMarginNode = FindNextMarginBankNode(currentI + 1,
                    currentJ, dtm, marginNodeFound, out nextI, out nextJ);
            }

            // Try to go to downward
            if (foundNextMarginNode == false)
            {
                foundNextMarginNode = 
                    FindNextMarginBankNode(currentI - 1, currentJ, dtm,
                    marginNodeFound, out nextI, out nextJ);
            }

            // Try to go to next J row
            // where I margin is same
            if (foundNextMarginNode == false)
            {
                if (increaseJ == true)
                {
                    foundNextMarginNode = 
                        FindNextMarginBankNode(currentI, currentJ + 1,
                        dtm, marginNodeFound, out nextI, out nextJ);
                }

                if (foundNextMarginNode == false)
                {
                    foundNextMarginNode = FindNextMarginBankNode(currentI,
                    currentJ - 1, dtm, marginNodeFound, out nextI, out nextJ);
                }
            }

            // Try diagonal candidates
            if (foundNextMarginNode == false)
            {
                // Diagonals and two-cell offsets are tried whatever the direction flags say. A
                // two-cell jump skips the cell in between, which need not be a margin cell.
                foundNextMarginNode = 
                    FindNextMarginBankNode(currentI - 1,
                    currentJ - 1, dtm, marginNodeFound, out nextI, out nextJ);

                if (foundNextMarginNode == false)
                {
                    foundNextMarginNode = FindNextMarginBankNode(
                    currentI + 1, currentJ - 1, dtm, marginNodeFound,
                    out nextI, out nextJ);
                }

                if (foundNextMarginNode == false)
                {
                    foundNextMarginNode = FindNextMarginBankNode(
                    currentI + 1, currentJ + 1, dtm, marginNodeFound,
                    out nextI, out nextJ);
                }

                if (foundNextMarginNode == false)
                {
                    foundNextMarginNode = FindNextMarginBankNode(
                    currentI - 1, currentJ + 1, dtm, marginNodeFound,
                    out nextI, out nextJ);
                }

                // Try candidates two cells away
                if (foundNextMarginNode == false)
                {
                    foundNextMarginNode = FindNextMarginBankNode(
                    currentI, currentJ + 2, dtm, marginNodeFound,
                    out nextI, out nextJ);
                }

                if (foundNextMarginNode == false)
                {
                    foundNextMarginNode = FindNextMarginBankNode(
                    currentI, currentJ - 2, dtm, marginNodeFound,
                    out nextI, out nextJ);
                }

                if (foundNextMarginNode == false)
                {
                    foundNextMarginNode = FindNextMarginBankNode(
                    currentI + 2, currentJ, dtm, marginNodeFound,
                    out nextI, out nextJ);
                }

                if (foundNextMarginNode == false)
                {
                    foundNextMarginNode = FindNextMarginBankNode(
                    currentI - 2, currentJ, dtm, marginNodeFound,
                    out nextI, out nextJ);
                }

                if (foundNextMarginNode == false)
                {
                    foundNextMarginNode = FindNextMarginBankNode(
                    currentI - 2, currentJ - 1, dtm, marginNodeFound,
                    out nextI, out nextJ);
                }

                if (foundNextMarginNode == false)
                {
                    foundNextMarginNode = FindNextMarginBankNode(
                    currentI - 2, currentJ + 1, dtm, marginNodeFound,
                    out nextI, out nextJ);
                }

                if (foundNextMarginNode == false)
                {
                    foundNextMarginNode = FindNextMarginBankNode(
                    currentI + 2, currentJ - 1, dtm, marginNodeFound,
                    out nextI, out nextJ);
                }

                if (foundNextMarginNode == false)
                {
                    foundNextMarginNode = FindNextMarginBankNode(
                    currentI + 2, currentJ + 1, dtm, marginNodeFound,
                    out nextI, out nextJ);
                }

                if (foundNextMarginNode == false)
                {
                    foundNextMarginNode = FindNextMarginBankNode(
                    currentI + 1, currentJ + 2, dtm, marginNodeFound,
                    out nextI, out nextJ);
                }

                if (foundNextMarginNode == false)
                {
                    foundNextMarginNode = FindNextMarginBankNode(
                    currentI + 1, currentJ - 2, dtm, marginNodeFound,
                    out nextI, out nextJ);
                }

                if (foundNextMarginNode == false)
                {
                    foundNextMarginNode = FindNextMarginBankNode(
                    currentI - 1, currentJ + 2, dtm, marginNodeFound,
                    out nextI, out nextJ);
                }

                if (foundNextMarginNode == false)
                {
                    foundNextMarginNode = FindNextMarginBankNode(
                    currentI - 1, currentJ - 2, dtm, marginNodeFound,
                    out nextI, out nextJ);
                }
            }

            // nextI and nextJ hold the last tried offset even after a failed search, so they are
            // used only when a candidate was found.
            if (foundNextMarginNode == true)
            {
                // Need to return the grid point for next found bank point
                IPoint nextCenterPoint = dtm.Grid.CenterPoint(nextI, nextJ);
                GridPoint nextBankGridPoint =
                    dtm.Grid.GetGridPoint(nextCenterPoint);

                // See if this is downstream yet
                if (bgpLeftDown != null
                    && Math.Abs(nextI - bgpLeftDown.I) <= 1
                    && Math.Abs(nextJ - bgpLeftDown.J) <= 1)
                {
                    nextBankNode = bgpLeftDown;
                    return nextBankGridPoint;
                }
                if (bgpRightDown != null
                    && Math.Abs(nextI - bgpRightDown.I) <= 1
                    && Math.Abs(nextJ - bgpRightDown.J) <= 1)
                {
                    nextBankNode = bgpRightDown;
                }
                // The found cell is returned whether or not a downstream bank was reached. When
                // none was reached, nextBankNode stays null and the caller keeps walking.
                return nextBankGridPoint;
            }

            return null;
        }

        /// <summary>
        /// Finds the next possible bank point candidate.
        /// </summary>
        /// <param name="i"> I index for the node.</param>
        /// <param name="j"> J index for the node.</param>
        /// <param name="dtm"> The dtm used.</param>
        /// <param name="marginNodeFound"> Identifies the nodes.</param>
        /// <param name="nextI"> Output for next I.</param>
        /// <param name="nextJ"> Output for next J.</param>
        /// <returns> True if found</returns>
        private static bool FindNextMarginBankNode(int i, int j, GridData dtm,
            bool[,] marginNodeFound, out int nextI, out int nextJ)
        {
            // The out indices are set to the requested cell before any check, so they are
            // meaningful only when true is returned. A cell qualifies if it is in range, not yet
            // visited and a margin cell.
            nextI = i;
            nextJ = j;

            // The range is ILB to IUB - 1 and JLB to JUB - 1. This check must come first because
            // marginNodeFound is indexed right after it.
            if (i > dtm.Grid.IUB - 1 || i < dtm.Grid.ILB ||
                j > dtm.Grid.JUB - 1 || j < dtm.Grid.JLB)
            {
                return false;
            }

            if (marginNodeFound[nextI, nextJ] == false &&
                CheckIfNodeIsMarginBankNode(nextI, nextJ, dtm))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if the node at i,j is a margin bank node.
        /// </summary>
        /// <param name="i"> The gridpoint i value.</param>
        /// <param name="j"> The gridpoint j value.</param>
        /// <param name="dtm"> The dtm.</param>
        /// <returns> True if is a bank node.</returns>
        private static bool CheckIfNodeIsMarginBankNode(int i, int j, GridData dtm)
        {
            // A margin cell is a non-river cell with a river cell directly above, below, left or
            // right of it, where river means an elevation within SmallValue of RiverNodeElev.
            // Mapping is not consulted, and diagonal contact alone does not count. Example: a cell
            // with river at I + 1 qualifies; one touching river only at I + 1, J + 1 does not.
            if (i < dtm.Grid.ILB || i > dtm.Grid.IUB - 1 ||
                j < dtm.Grid.JLB || j > dtm.Grid.JUB - 1)
            {
                return false;
            }

            // River nodes themselves are not margin nodes
            if (Math.Abs(dtm.Values[i, j] - RiverNodeElev) < SmallValue)
            {
                return false;
            }

            // Check each neighbor
            if (i < dtm.Grid.IUB - 1 &&
                Math.Abs(dtm.Values[i + 1, j] - RiverNodeElev) < SmallValue)
            {
                return true;
            }

            if (i > dtm.Grid.ILB &&
                Math.Abs(dtm.Values[i - 1, j] - RiverNodeElev) < SmallValue)
            {
                return true;
            }

            if (j < dtm.Grid.JUB - 1 &&
                Math.Abs(dtm.Values[i, j + 1] - RiverNodeElev) < SmallValue)
            {
                return true;
            }

            if (j > dtm.Grid.JLB &&
                Math.Abs(dtm.Values[i, j - 1] - RiverNodeElev) < SmallValue)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the initial values for the checks
        /// for the nodes to be marked as found.
        /// </summary>
        /// <param name="processNode"> Initial process node.</param>
        /// <param name="downstreamBankNode"> Downstream bank node.</param>
        /// <param name="dtm"> DTM.</param>
        /// <param name="marginNodeFound"> Node id's.</param>
        private static void SetStartNodeAdjacentNodeStatus(
            GridPoint processNode, GridPoint downstreamBankNode,
            GridData dtm, bool[,] marginNodeFound)
        {
            // Does nothing unless both the first bank cell and its downstream counterpart exist.
            if (processNode == null || downstreamBankNode == null)
            {
                return;
            }

            int i = processNode.I;
            int j = processNode.J;
            // This is the reference distance: a neighbour is blocked only if it lies farther than
            // this from the downstream bank. Example: bank centre (10,10) and downstream (10,40)
            // give 30. A neighbour at (10,0), 40 away, is marked; one at (10,20), 20 away, stays
            // free.
            double distanceFromUpToDownBankNode =
                processNode.CenterPoint.Distance(downstreamBankNode.CenterPoint);

            // All eight neighbours are checked. Those outside the grid fail the margin check and
            // are left alone, which also keeps the array write in range.
            SetRiverFirstBankNodeAdjacentNodeStatus(
                i + 1, j, dtm, downstreamBankNode, distanceFromUpToDownBankNode,
                marginNodeFound);
            SetRiverFirstBankNodeAdjacentNodeStatus(
                i - 1, j, dtm, downstreamBankNode, distanceFromUpToDownBankNode,
                marginNodeFound);
            SetRiverFirstBankNodeAdjacentNodeStatus(
                i, j + 1, dtm, downstreamBankNode, distanceFromUpToDownBankNode,
                marginNodeFound);
            SetRiverFirstBankNodeAdjacentNodeStatus(
                i, j - 1, dtm, downstreamBankNode, distanceFromUpToDownBankNode,
                marginNodeFound);

            SetRiverFirstBankNodeAdjacentNodeStatus(
                i + 1, j - 1, dtm, downstreamBankNode, distanceFromUpToDownBankNode,
                marginNodeFound);
            SetRiverFirstBankNodeAdjacentNodeStatus(
                i + 1, j + 1, dtm, downstreamBankNode, distanceFromUpToDownBankNode,
                marginNodeFound);
            SetRiverFirstBankNodeAdjacentNodeStatus(
                i - 1, j - 1, dtm, downstreamBankNode, distanceFromUpToDownBankNode,
                marginNodeFound);
            SetRiverFirstBankNodeAdjacentNodeStatus(
                i - 1, j + 1, dtm, downstreamBankNode, distanceFromUpToDownBankNode,
                marginNodeFound);
        }

        /// <summary>
        /// Sets the status for the given bank node if it is
        /// a margin bank node.
        /// </summary>
        /// <param name="i"> The grid I index.</param>
        /// <param name="j"> The grid J index.</param>
        /// <param name="dtm"> The DTM.</param>
        /// <param name="downstreamBankPoint"> Downstream bank point.</param>
        /// <param name="distanceFromUpToDownBankNode"> Distance between bank points.</param>
        /// <param name="marginNodeFound"> Node status variable.</param>
        private static void SetRiverFirstBankNodeAdjacentNodeStatus(
            int i, int j, GridData dtm, GridPoint downstreamBankPoint,
            double distanceFromUpToDownBankNode, bool[,] marginNodeFound)
        {
            // Only margin cells are marked, since the walk considers no other cells. The margin
            // check rejects out-of-range indices before marginNodeFound is written.
            if (CheckIfNodeIsMarginBankNode(i, j, dtm) == true)
            {
                IPoint currentNodeCenter = dtm.Grid.CenterPoint(i, j);
                // The comparison is strict, so a neighbour at exactly the bank cell's distance
                // stays free.
                if (currentNodeCenter.Distance(
                    downstreamBankPoint.CenterPoint) >
                    distanceFromUpToDownBankNode)
                {
                    marginNodeFound[i, j] = true;
                }
            }
        }
        #endregion
    }
}
