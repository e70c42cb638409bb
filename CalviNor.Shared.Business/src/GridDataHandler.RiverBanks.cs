/*
 * Builds a mapping between river cross-sections and cells of a terrain grid, writes it as a tagged
 * text file with point files beside it, and reads that file back to draw points or to set terrain
 * heights. The geometry helpers give the direction of a line and the two ends of a cross-section
 * of a given width. Generate1D2DMap_v2 turns each cross-section into a node cell and up to two
 * bank cells, then links each cell next to the river to the nearest bank-to-bank segment by a
 * fraction along it. In the written file, margins point to banks by ID and banks point to nodes by
 * ID, with grid indices one-based. WriteMappingXyz and BurnDtmMarginsFromBanks read such a file
 * and shift the indices back to zero-based, so the file must be written first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalviNor.Shared.Domain;
using CalviNor.Utils.NetCDF;
using System.IO;
using NetTopologySuite.Geometries;
using GeoAPI.Geometries;
using CalviNor.Utils;
using System.Data;
using CalviNor.Shared.DAL;
using System.Runtime.Remoting.Contexts;
using MathNet.Numerics.LinearAlgebra;

namespace CalviNor.Shared.Business
{
    public static partial class GridDataHandler
    {
        private static void SetNodeStatus(int i, int j, GridPoint processNode, GridPoint oppositeNode, GridData dtm, bool[,] marginNodeFound)
        {
            #region validation

            // The upper checks stop at IUB - 1 and JUB - 1, so the last index on each axis is
            // treated as out of range too. An out-of-range cell leaves the array untouched.
            if (i < dtm.Grid.ILB || i > dtm.Grid.IUB - 1 || j < dtm.Grid.JLB || j > dtm.Grid.JUB - 1)
            {
                return;
            }

            #endregion

            // Taking the min and max on each axis makes the box the same whichever node is passed
            // first.
            int maxI = processNode.I > oppositeNode.I ? processNode.I : oppositeNode.I;
            int minI = processNode.I < oppositeNode.I ? processNode.I : oppositeNode.I;
            int maxJ = processNode.J > oppositeNode.J ? processNode.J : oppositeNode.J;
            int minJ = processNode.J < oppositeNode.J ? processNode.J : oppositeNode.J;

            if (i <= maxI && i >= minI && j <= maxJ && j >= minJ)
            {
                // Only true is ever written, so a cell marked by an earlier call stays marked and
                // unmarked cells keep their existing value.
                marginNodeFound[i, j] = true;
            }
        }

        /// <summary>
        /// Returns the direction from firstP to secondP in radians, counter-clockwise from the
        /// positive X axis and always in the range [0, 2π).
        /// </summary>
        public static double CalculateAngleOfLine(Coordinate firstP, Coordinate secondP)
        {
            double angle;
            // Equal X values would divide by zero in Atan, so the vertical case is set directly.
            // Two identical points fall into the else branch and give -π/2, which becomes 3π/2
            // below.
            if (secondP.X == firstP.X)
            {
                if (secondP.Y > firstP.Y)
                {
                    angle = Math.PI / 2;
                }
                else
                {
                    angle = -Math.PI / 2;
                }
            }
            else if (secondP.X > firstP.X)
            {
                // When secondP lies to the right, Atan already gives the angle, in (-π/2, π/2).
                // Example: (0,0) to (1,-1) gives -π/4, wrapped below to 7π/4.
                angle = Math.Atan((secondP.Y - firstP.Y) / (secondP.X - firstP.X));
            }
            else
            {
                // Atan cannot tell a point to the left from one to the right, so π is added when
                // secondP lies to the left. Example: (0,0) to (-1,-1) gives π + π/4 = 5π/4.
                angle = Math.PI + Math.Atan((secondP.Y - firstP.Y) / (secondP.X - firstP.X));
            }

            // Only the rightward case can be negative here, and one turn added brings it into [0,
            // 2π).
            if (angle < 0)
            {
                angle += 2 * Math.PI;
            }

            return angle;
        }

        /// <summary>
        /// Places two points width/2 either side of p on the line through p perpendicular to
        /// upPoint→downPoint. The left point lies a quarter turn counter-clockwise from the
        /// up-to-down direction and the right point lies opposite it, so the width between them
        /// equals width.
        /// </summary>
        public static void CalculateCrossSectionLeftAndRightBankCoordinate(
                            Coordinate upPoint, 
                            Coordinate downPoint, 
                            Coordinate p, 
                            double width, 
                            out double leftX, out double leftY,
                            out double rightX, out double rightY)
        {
            // A quarter turn is added to the flow direction, and one turn is taken off if the sum
            // reaches 2π, so the result stays in [0, 2π).
            double crossSectionAngle = CalculateAngleOfLine(upPoint, downPoint) + Math.PI / 2;
            if (crossSectionAngle >= 2 * Math.PI)
            {
                crossSectionAngle -= 2 * Math.PI;
            }

            // When the two points are almost vertically aligned, the cross-section is horizontal
            // and only X changes. Example: flow straight up gives a cross angle of π, so left is
            // p.X - width/2.
            if (Math.Abs(upPoint.X - downPoint.X) < SmallValue)
            {
                if (crossSectionAngle < Math.PI * 3 / 2 && crossSectionAngle > Math.PI / 2)
                {
                    leftX = p.X - width / 2;
                    rightX = p.X + width / 2;
                }
                else
                {
                    leftX = p.X + width / 2;
                    rightX = p.X - width / 2;
                }

                leftY = p.Y;
                rightY = p.Y;

                return;
            }

            // When the two points are almost level, the cross-section is vertical and only Y
            // changes. A cross angle in (0, π) points up, so left takes the larger Y.
            if (Math.Abs(upPoint.Y - downPoint.Y) < SmallValue)
            {
                if (crossSectionAngle < Math.PI && crossSectionAngle > 0)
                {
                    leftY = p.Y + width / 2;
                    rightY = p.Y - width / 2;
                }
                else
                {
                    leftY = p.Y - width / 2;
                    rightY = p.Y + width / 2;
                }

                leftX = p.X;
                rightX = p.X;

                return;
            }

            // Reached only when neither coordinate difference is below SmallValue, so the
            // near-vertical and near-horizontal cases handled above never reach the divisions
            // here.
            double slope = (upPoint.Y - downPoint.Y) / (upPoint.X - downPoint.X);
            double crossSectionSlope = -1 / slope;
            // (deltaX, deltaY) has length width/2 along the perpendicular, and deltaX is always
            // positive. Which sign goes to the left point depends on whether the cross angle
            // points toward negative or positive X.
            double deltaX = 0.5 * width / Math.Sqrt(1 + crossSectionSlope * crossSectionSlope);
            double deltaY = deltaX * crossSectionSlope;

            // Example: up (0,0), down (1,1), width 2√2: slope 1, crossSectionSlope -1, deltaX 1,
            // deltaY -1. The cross angle is 3π/4, so left is (p.X-1, p.Y+1) and right is (p.X+1,
            // p.Y-1).
            if (crossSectionAngle < Math.PI * 3 / 2 && crossSectionAngle > Math.PI / 2)
            {
                leftX = p.X - deltaX;
                leftY = p.Y - deltaY;
                rightX = p.X + deltaX;
                rightY = p.Y + deltaY;
            }
            else
            {
                leftX = p.X + deltaX;
                leftY = p.Y + deltaY;
                rightX = p.X - deltaX;
                rightY = p.Y - deltaY;
            }
        }

        /// <summary>
        /// Writes outputFile as blocks of node, bank and margin cells, then writes _Node, _Bank and
        /// _Margin .xyz files of their cell centres next to it. IDs for each kind count from 1 in
        /// creation order. Nodes follow the order of crossSections, and the margin segments depend
        /// on that order.
        /// </summary>
        public static void Generate1D2DMap_v2(IList<CrossSection> crossSections, GridData dtm, IList<GridDataPoint> riverCells, IPolygon polygonRiver, string outputFile)
        {
            IList<GridPointHelper> nodeGridPoints = new List<GridPointHelper>();
            IList<GridPointHelper> bankGridPoints = new List<GridPointHelper>();
            IList<GridPointHelper> marginGridPoints = new List<GridPointHelper>();

            int nodeGridPointId = 0;
            int bankGridPointId = 0;
            int marginGridPointId = 0;

            List<MarginSegmentHelper> marginSegments = new List<MarginSegmentHelper>();

            #region loop

            // A cross-section whose river point has no grid cell is skipped whole, so its banks
            // are not recorded either.
            foreach (CrossSection crossSection in crossSections)
            {
                GridPoint nodeGridPoint = dtm.Grid.GetGridPoint(crossSection.RiverIntersectionPoint);

                if (nodeGridPoint != null)
                {
                    // The ID is raised before the node is built, so the banks created below take
                    // this same value as their NodeGridPointID.
                    nodeGridPointId++;
                    GridPointHelper nodeHelper = new GridPointHelper()
                    {
                        ID = nodeGridPointId,
                        Point = nodeGridPoint.CenterPoint,
                        I = nodeGridPoint.I,
                        J = nodeGridPoint.J
                    };
                    nodeGridPoints.Add(nodeHelper);

                    #region start bank

                    GridPoint startBankGridPoint = null;
                    GridPoint endBankGridPoint = null;

                    if (crossSection.StartBankIntersectionPoint != null)
                    {
                        startBankGridPoint = dtm.Grid.GetGridPoint(crossSection.StartBankIntersectionPoint);

                        // A bank is kept only if its cell lies in the grid and is flagged in
                        // dtm.Mapping. Otherwise that side of the cross-section simply has no
                        // bank.
                        if (startBankGridPoint != null && dtm.Mapping[startBankGridPoint.I, startBankGridPoint.J])
                        {
                            bankGridPointId++;
                            GridPointHelper bankHelper = new GridPointHelper()
                            {
                                ID = bankGridPointId,
                                Point = startBankGridPoint.CenterPoint,
                                I = startBankGridPoint.I,
                                J = startBankGridPoint.J,
                                NodeGridPointID = nodeGridPointId,
                                IsStartBank = true
                            };
                            bankGridPoints.Add(bankHelper);
                        }
                        
                    }
                    #endregion

                    if (crossSection.EndBankIntersectionPoint != null)
                    {
                        endBankGridPoint = dtm.Grid.GetGridPoint(crossSection.EndBankIntersectionPoint);
                        
                        if (endBankGridPoint != null && dtm.Mapping[endBankGridPoint.I, endBankGridPoint.J])
                        {
                            // When both banks fall in the same cell, only the start bank is kept,
                            // so that cell is not listed twice.
                            if (startBankGridPoint == null ||
                                (startBankGridPoint.I != endBankGridPoint.I ||
                                 startBankGridPoint.J != endBankGridPoint.J))
                            {
                                bankGridPointId++;
                                GridPointHelper bankHelper = new GridPointHelper()
                                {
                                    ID = bankGridPointId,
                                    Point = endBankGridPoint.CenterPoint,
                                    I = endBankGridPoint.I,
                                    J = endBankGridPoint.J,
                                    NodeGridPointID = nodeGridPointId,
                                    IsStartBank = false
                                };
                                bankGridPoints.Add(bankHelper);
                            }
                        }
                        
                    }
                }
                
            }

            #endregion

            #region marginGridPoints

            // Only mapped cells whose centre lies within three times the largest grid spacing of
            // the river polygon are tested, which keeps the neighbour search below small.
            var nearMarginGridDataPoints = dtm.MappedGridDataPoints.Where(x => x.CenterPoint.Distance(polygonRiver) <= dtm.Grid.MaxGridSpacing*3).ToList();
            var nearMarginGridPoints = new List<GridDataPoint>(); // grid points next to a river cell (4-neighbourhood)
            foreach (var nearMarginGridDataPoint in nearMarginGridDataPoints)
            {
                for (int i = -1; i <= 1; i++)
                {
                    for (int j = -1; j <= 1; j++)
                    {
                        // Only the four side neighbours are checked, not the diagonals.
                        if (Math.Abs(i) != Math.Abs(j) && riverCells.Any(x => x.I == nearMarginGridDataPoint.I + i && x.J == nearMarginGridDataPoint.J + j))
                        {
                            // A cell is added once for each side neighbour that is a river cell.
                            // Repeats of the same object are removed by Distinct further down.
                            nearMarginGridPoints.Add(nearMarginGridDataPoint);
                        }
                    }

                }
            }

            #region marginSegments

            int marginSegmentId = 0;
            // Each pair of nodes next to each other in list order forms one reach. Its start banks
            // are joined and its end banks are joined, so a segment never crosses from one side of
            // the river to the other. Fewer than two nodes give no segments.
            for (int i = 0; i < nodeGridPoints.Count -  1; i++)
            {
                //ingat bank hanya dibuat di node grid point.
                GridPointHelper nodeGridPointUp = nodeGridPoints[i];
                GridPointHelper nodeGridPointDown = nodeGridPoints[i + 1];

                if (nodeGridPointUp != null && nodeGridPointDown != null)
                {
                    // Banks are matched to a node through NodeGridPointID. Each node has at most
                    // one start bank and one end bank.
                    IList<GridPointHelper> bankOnnodeGridPointUp = bankGridPoints.Where(x => x.NodeGridPointID == nodeGridPointUp.ID).ToList();
                    List<GridPointHelper> bankOnnodeGridPointDown = bankGridPoints.Where(x => x.NodeGridPointID == nodeGridPointDown.ID).ToList();

                    GridPointHelper bankStartOnNodeGridPointUp = bankOnnodeGridPointUp.FirstOrDefault(x => x.IsStartBank);
                    GridPointHelper bankEndOnNodeGridPointUp = bankOnnodeGridPointUp.FirstOrDefault(x => !x.IsStartBank);

                    GridPointHelper bankStartOnNodeGridPointDown = bankOnnodeGridPointDown.FirstOrDefault(x => x.IsStartBank);
                    GridPointHelper bankEndOnNodeGridPointDown = bankOnnodeGridPointDown.FirstOrDefault(x => !x.IsStartBank);


                    // A segment is made only when both nodes have a bank on that side, so a
                    // missing bank leaves a gap in that side's margin line.
                    if (bankStartOnNodeGridPointUp != null && bankStartOnNodeGridPointDown != null)
                    {
                        marginSegmentId++;
                        MarginSegmentHelper marginSegment = new MarginSegmentHelper()
                        {
                            ID = marginSegmentId,
                            LineSegment = new LineSegment(bankStartOnNodeGridPointUp.Point.Coordinate, bankStartOnNodeGridPointDown.Point.Coordinate),
                            BankGridPointUpID = bankStartOnNodeGridPointUp.ID,
                            BankGridPointDownID = bankStartOnNodeGridPointDown.ID
                        };

                        marginSegments.Add(marginSegment);
                    }

                    if (bankEndOnNodeGridPointUp != null && bankEndOnNodeGridPointDown != null)
                    {
                        marginSegmentId++;
                        MarginSegmentHelper marginSegment = new MarginSegmentHelper()
                        {
                            ID = marginSegmentId,
                            LineSegment = new LineSegment(bankEndOnNodeGridPointUp.Point.Coordinate, bankEndOnNodeGridPointDown.Point.Coordinate),
                            BankGridPointUpID = bankEndOnNodeGridPointUp.ID,
                            BankGridPointDownID = bankEndOnNodeGridPointDown.ID
                        };

                        marginSegments.Add(marginSegment);
                    }
                }
                else
                {
                    throw new Exception("not found upNode and/or downNode.");
                }
            }

            #endregion

            // Each cell next to the river is handled once. With no margin segments at all, First
            // below throws as soon as there is such a cell.
            foreach (var marginGridDataPoint in nearMarginGridPoints.Distinct())
            {
                // Picks the segment with the smallest distance to the cell centre, which is zero
                // when the centre lies on it. On a tie, OrderBy keeps the earlier segment.
                MarginSegmentHelper closestMarginSegment = marginSegments.OrderBy(x => x.LineSegment.Distance(marginGridDataPoint.CenterPoint.Coordinate)).First();

                // (x0p, y0p) is one unit from the cell centre, at right angles to the segment, so
                // tempLine is a perpendicular through the centre.
                double x0p = marginGridDataPoint.CenterPoint.X +
                      Math.Cos(closestMarginSegment.LineSegment.Angle + Math.PI / 2);
                double y0p = marginGridDataPoint.CenterPoint.Y +
                             Math.Sin(closestMarginSegment.LineSegment.Angle + Math.PI / 2);

                LineSegment tempLine = new LineSegment(
                    marginGridDataPoint.CenterPoint.X,
                    marginGridDataPoint.CenterPoint.Y,
                    x0p,
                    y0p);

                // LineIntersection treats both segments as infinite lines, so this is the foot of
                // the perpendicular even when it lies outside the segment. The fraction check
                // below drops those cases.
                Coordinate intersection = closestMarginSegment.LineSegment.LineIntersection(tempLine);

                // When no intersection is returned, the cell gets no margin entry.
                if (intersection != null)
                {
                    #region closestMarginSegment ! null

                    GridPointHelper bankGridPointUpOnClosestMarginSegment = bankGridPoints.FirstOrDefault(x => x.ID == closestMarginSegment.BankGridPointUpID);
                    GridPointHelper bankGridPointDownOnClosestMarginSegment = bankGridPoints.FirstOrDefault(x => x.ID == closestMarginSegment.BankGridPointDownID);

                    if (bankGridPointUpOnClosestMarginSegment != null && bankGridPointDownOnClosestMarginSegment != null)
                    {
                        // Fraction is the signed position of the foot along the segment from the
                        // up bank (0) to the down bank (1), rounded to three places, so a foot
                        // before the up bank gives less than 0 and one beyond the down bank more
                        // than 1, and both are dropped. Example: banks 10 apart, foot 4 from the
                        // up bank gives 0.4.
                        double fraction = Math.Round(closestMarginSegment.LineSegment.ProjectionFactor(intersection), 3);
                        if (fraction >= 0 && fraction <= 1)
                        {
                            marginGridPointId++;
                            GridPointHelper marginGridPoint = new GridPointHelper()
                            {
                                ID = marginGridPointId,
                                Point = marginGridDataPoint.CenterPoint,
                                I = marginGridDataPoint.I,
                                J = marginGridDataPoint.J,
                                BankGridPointUpID = closestMarginSegment.BankGridPointUpID,
                                BankGridPointDownID = closestMarginSegment.BankGridPointDownID,
                                InterpolationFraction = fraction
                            };
                            marginGridPoints.Add(marginGridPoint);
                        }
                    }
                    else
                    {
                        // Every segment takes its bank IDs from bankGridPoints, so this is reached
                        // only if that list and the segments disagree.
                        throw new Exception("not found bank grid point up and/or bank grid point down.");
                    }

                    #endregion
                }
            }

            #endregion

            #region write file

            // All node blocks are written first, then all bank blocks, then all margin blocks.
            // NGP_ID refers to a node ID, and each BGP_INTERPOLATION ID refers to a bank ID.
            IList<string> outputLines = new List<string>();

            foreach (GridPointHelper nodeHelper in nodeGridPoints)
            {
                outputLines.Add("<BeginNodeGridPoint>");
                outputLines.Add("ID : " + nodeHelper.ID);
                // Indices are written one-based. Both readers in this file subtract 1 again.
                outputLines.Add("GRID_I : " + (nodeHelper.I + 1));
                outputLines.Add("GRID_J : " + (nodeHelper.J + 1));
                outputLines.Add("<EndNodeGridPoint>");
            }

            foreach (GridPointHelper bankHelper in bankGridPoints)
            {
                outputLines.Add("<BeginBankGridPoint>");
                outputLines.Add("ID : " + bankHelper.ID);
                outputLines.Add("GRID_I : " + (bankHelper.I + 1));
                outputLines.Add("GRID_J : " + (bankHelper.J + 1));
                outputLines.Add("NGP_ID : " + bankHelper.NodeGridPointID);
                outputLines.Add("<EndBankGridPoint>");
            }

            foreach (GridPointHelper marginHelper in marginGridPoints)
            {
                outputLines.Add("<BeginMarginGridPoint>");
                outputLines.Add("ID : " + marginHelper.ID);
                outputLines.Add("GRID_I : " + (marginHelper.I + 1));
                outputLines.Add("GRID_J : " + (marginHelper.J + 1));
                outputLines.Add("BGP_INTERPOLATION_1_ID : " + marginHelper.BankGridPointUpID);
                outputLines.Add("BGP_INTERPOLATION_2_ID : " + marginHelper.BankGridPointDownID);
                // The fraction is the double rounded to three places, turned into text by string
                // concatenation. BurnDtmMarginsFromBanks reads it back to weight the two bank
                // heights.
                outputLines.Add("INTERPOLATION_FRACTION : " + marginHelper.InterpolationFraction);
                outputLines.Add("<EndMarginGridPoint>");
            }

            // File.WriteAllLines replaces any existing file at this path.
            File.WriteAllLines(outputFile, outputLines);

            // The .xyz files share the mapping file's folder and base name, without its extension.
            string fileName = Path.Combine(Path.GetDirectoryName(outputFile), Path.GetFileNameWithoutExtension(outputFile));
            var nodes = new XYZPoints(nodeGridPoints.Select(x => x.Point).ToArray());
            nodes.SaveAs(fileName + "_Node.xyz");

            var banks = new XYZPoints(bankGridPoints.Select(x => x.Point).ToArray());
            banks.SaveAs(fileName + "_Bank.xyz");

            var margins = new XYZPoints(marginGridPoints.Select(x => x.Point).ToArray());
            margins.SaveAs(fileName + "_Margin.xyz");

            #endregion  
        }

        /// <summary>
        /// Reads a mapping file in the format written by Generate1D2DMap_v2. Writes the centres of
        /// its node, bank and margin cells to _Node, _Bank and _Margin .xyz files, using the same
        /// names that method gives them.
        /// </summary>
        private static void WriteMappingXyz(GridData dtm, string mappingFile)
        {
            string fileName = Path.Combine(Path.GetDirectoryName(mappingFile), Path.GetFileNameWithoutExtension(mappingFile));
            EnterData enterData = new EnterData(mappingFile, FileAccess.Read, true);
            IList<IPoint> nodes = new List<IPoint>();
            IList<IPoint> banks = new List<IPoint>();
            IList<IPoint> margins = new List<IPoint>();
            
            int grid_I = 0, grid_J = 0;
            while (enterData.ExtractBlock("<BeginNodeGridPoint>", "<EndNodeGridPoint>"))
            {
                enterData.GetData("GRID_I", ref grid_I);
                enterData.GetData("GRID_J", ref grid_J);

                // The file's one-based indices are shifted back. A cell for which GetGridDataPoint
                // returns null is left out of the points.
                GridDataPoint gdp = dtm.GetGridDataPoint(grid_I - 1, grid_J - 1);
                if (gdp != null)
                {
                    nodes.Add(gdp.CenterPoint);
                }
            }

            while (enterData.ExtractBlock("<BeginBankGridPoint>", "<EndBankGridPoint>"))
            {
                enterData.GetData("GRID_I", ref grid_I);
                enterData.GetData("GRID_J", ref grid_J);

                GridDataPoint gdp = dtm.GetGridDataPoint(grid_I - 1, grid_J - 1);
                if (gdp != null)
                {
                    banks.Add(gdp.CenterPoint);
                }
            }

            while (enterData.ExtractBlock("<BeginMarginGridPoint>", "<EndMarginGridPoint>"))
            {
                enterData.GetData("GRID_I", ref grid_I);
                enterData.GetData("GRID_J", ref grid_J);

                GridDataPoint gdp = dtm.GetGridDataPoint(grid_I - 1, grid_J - 1);
                if (gdp != null)
                {
                    margins.Add(gdp.CenterPoint);
                }
            }

            // Each list keeps the order of its blocks in the file.
            var nodePoints = new XYZPoints(nodes.ToArray());
            nodePoints.SaveAs(fileName + "_Node.xyz");

            var bankPoints = new XYZPoints(banks.ToArray());
            bankPoints.SaveAs(fileName + "_Bank.xyz");

            var marginPoints = new XYZPoints(margins.ToArray());
            marginPoints.SaveAs(fileName + "_Margin.xyz");
        }

        /// <summary>
        /// Reads bank and margin blocks from a mapping file. Sets each margin cell's height in
        /// dtm.Values by interpolating between the heights of its two bank cells, using the stored
        /// fraction.
        /// </summary>
        private static void BurnDtmMarginsFromBanks(GridData dtm, string mappingFile)
        {
            EnterData enterData = new EnterData(mappingFile, FileAccess.Read, true);
            IList<GridPointHelper> banks = new List<GridPointHelper>();
            IList<GridPointHelper> margins = new List<GridPointHelper>();

            int i = 0, j = 0, id = 0;
            int bankID1 = 0, bankID2 = 0;
            double interFraction = 0;
            while (enterData.ExtractBlock("<BeginBankGridPoint>", "<EndBankGridPoint>"))
            {
                enterData.GetData("ID", ref id);
                enterData.GetData("GRID_I", ref i);
                enterData.GetData("GRID_J", ref j);

                // Only the ID and the zero-based cell are kept. The link to a node is not needed
                // for the interpolation.
                GridPointHelper helper = new GridPointHelper()
                {
                    ID = id,
                    I = i - 1,
                    J = j - 1
                };

                banks.Add(helper);
            }

            while (enterData.ExtractBlock("<BeginMarginGridPoint>", "<EndMarginGridPoint>"))
            {
                enterData.GetData("ID", ref id);
                enterData.GetData("GRID_I", ref i);
                enterData.GetData("GRID_J", ref j);
                enterData.GetData("BGP_INTERPOLATION_1_ID", ref bankID1);
                enterData.GetData("BGP_INTERPOLATION_2_ID", ref bankID2);
                enterData.GetData("INTERPOLATION_FRACTION", ref interFraction);

                GridPointHelper helper = new GridPointHelper()
                {
                    ID = id,
                    I = i - 1,
                    J = j - 1,
                    BankGridPointUpID = bankID1,
                    BankGridPointDownID = bankID2,
                    InterpolationFraction = interFraction
                };

                margins.Add(helper);
            }

            //burn margin
            foreach (GridPointHelper marginGridPoint in margins)
            {
                GridPointHelper bank1 = banks.FirstOrDefault(x => x.ID == marginGridPoint.BankGridPointUpID);
                GridPointHelper bank2 = banks.FirstOrDefault(x => x.ID == marginGridPoint.BankGridPointDownID);

                // A margin is skipped when either bank ID has no block in the file or either bank
                // cell is not flagged in dtm.Mapping. Its cell then keeps its existing value.
                if (bank1 != null && bank2 != null && dtm.Mapping[bank1.I, bank1.J] && dtm.Mapping[bank2.I, bank2.J])
                {
                    double zb1 = dtm.GetGridDataPoint(bank1.I, bank1.J).Value;
                    double zb2 = dtm.GetGridDataPoint(bank2.I, bank2.J).Value;

                    // Linear interpolation from the up bank (fraction 0) to the down bank
                    // (fraction 1). Example: zb1 10, zb2 6, fraction 0.25 gives 10 - 4 × 0.25 = 9.
                    double zm = zb1 - (zb1 - zb2) * marginGridPoint.InterpolationFraction;

                    dtm.Values[marginGridPoint.I, marginGridPoint.J] = zm;
                }
            }
        }

        /// <summary>
        /// Holds a pair of depression IDs, both set only through the constructor.
        /// </summary>
        private class DepressionLink
        {
            public int DepID1 { get; set; }

            public int DepID2 { get; set; }

            public DepressionLink(int d1, int d2)
            {
                DepID1 = d1;
                DepID2 = d2;
            }
        }
    }
}
