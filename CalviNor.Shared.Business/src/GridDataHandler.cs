using System;
using System.Collections.Generic;
using CalviNor.Shared.Domain;
using System.Linq;

namespace CalviNor.Shared.Business
{
  public static partial class GridDataHandler
  {
    public const int N_ = 1;
    public const int NE_ = 2;
    public const int E_ = 3;
    public const int SE_ = 4;
    public const int S_ = 5;
    public const int SW_ = 6;
    public const int W_ = 7;
    public const int NW_ = 8;
    /// <summary>
    /// Code for a cell with no lower neighbour and no exit. TargetPoint maps it back to the same
    /// cell, and the depression finders treat every mapped cell with this code as a sink that
    /// starts a depression.
    /// </summary>
    public const int NODRAINAGE_ = 9;
    public const double SmallValue = 0.0001;
    public const double RiverNodeElev = -99;


    /// <summary>
    /// Gives every cell of the result a direction code. A cell drains toward the first off-grid or
    /// unmapped neighbour if it has one, otherwise toward its steepest strictly downhill mapped
    /// neighbour, and otherwise gets NODRAINAGE_.
    /// </summary>
    public static GridData CalculateDrainageDirection(GridData dtm)
    {
      // The result grid is indexed like dtm, and its Mapping, not dtm's, decides below which
      // neighbours count as inside.
      var drainageDir = GridDataFactory.CreateBaseMatrix(dtm, RiverNodeElev, 0);
      for (int j = 0; j < drainageDir.Grid.JUB; j++)
      {
        for (int i = 0; i < drainageDir.Grid.IUB; i++)
        {
          double maxSlope = double.MinValue;
          int drainageDirection = int.MinValue;
          var pointMid = drainageDir.Grid.GetCenter(i, j);
          var foundExit = false;
          for (int m = -1; m <= 1; m++)
          {
            for (int k = -1; k <= 1; k++)
            {
              if (k == 0 && m == 0)
                continue;

              // Once any neighbour is off the grid or unmapped, the cell drains there and the
              // remaining neighbours are skipped. This exit also replaces any steepest-slope
              // direction found earlier in the scan.
              if (!foundExit)
              {
                var newI = i + k;
                var newJ = j + m;
                if (GridPointInGrid(drainageDir.Grid, new GridPoint(drainageDir.Grid, newI, newJ)))
                {
                  if (drainageDir.Mapping[newI, newJ])
                  {
                    var pointDestination = drainageDir.Grid.GetCenter(newI, newJ);
                    double length;
                    // Geographic grids measure the distance between cell centres with the GPS
                    // utility and other grids use planar distance, so a diagonal neighbour gets a
                    // longer run than an edge neighbour.
                    if (drainageDir.Grid.GeographicCoordinates)
                      length = CalviNor.Utils.GPSUtility.CalculateDistanceBetweenGPSCoordinates(pointDestination, pointMid);
                    else
                      length = pointDestination.Distance(pointMid);
                    // Slope is drop per distance and is positive when the neighbour is lower.
                    // Example: a centre at 10 and a neighbour at 7, 30 apart, give 0.1.
                    var slope = (dtm.Values[i, j] - dtm.Values[newI, newJ]) / length;
                    
                    if (slope > maxSlope)
                    {
                      // Only strictly downhill neighbours are taken, so flat or rising
                      // surroundings leave drainageDirection at int.MinValue. Because of this
                      // strict descent, codes followed from one mapped cell to another can never
                      // form a loop.
                      if (slope > 0)
                      {
                        maxSlope = slope;
                        drainageDirection = ConvertDirection(k, m);
                      }
                    }
                  }
                  else
                  {
                    drainageDirection = ConvertDirection(k, m);
                    foundExit = true;
                  }
                }
                else
                {
                  drainageDirection = ConvertDirection(k, m);
                  foundExit = true;
                }
              }
            }
          }

          // With no downhill neighbour and no exit, the cell becomes a sink coded NODRAINAGE_.
          if (drainageDirection != int.MinValue)
            drainageDir.Values[i, j] = drainageDirection;
          else
            drainageDir.Values[i, j] = NODRAINAGE_;
        }
      }
      return drainageDir;
    }

    //Converts by simple rule
    public static int ConvertDirection(int i, int j)
    {
      if (i == 1 && j == 0) return N_;
      if (i == 1 && j == 1) return NE_;
      if (i == 0 && j == 1) return E_;
      if (i == -1 && j == 1) return SE_;
      if (i == -1 && j == 0) return S_;
      if (i == -1 && j == -1) return SW_;
      if (i == 0 && j == -1) return W_;
      if (i == 1 && j == -1) return NW_;
      throw new NotSupportedException("Invalid Direction");
    }

    //Converts Number from FD measured grids from North to e.g. I and J 0/0 for same cell
    public static GridPoint TargetPoint(double direction, int iCen, int jCen)
    {
      // Convert.ToInt32 rounds to the nearest integer, so a stored 3.0 selects E_.
      return TargetPoint(Convert.ToInt32(direction), iCen, jCen);
    }

    public static GridPoint TargetPoint(int direction, int iCen, int jCen)
    {
      // Created without a grid, unlike the GridPoint(grid, i, j) instances used elsewhere.
      GridPoint nextCell = new GridPoint();

      switch (direction)
      {
        case N_:
          nextCell.I = iCen + 1;
          nextCell.J = jCen;
          break;

        case NE_:
          nextCell.I = iCen + 1;
          nextCell.J = jCen + 1;
          break;

        case E_:
          nextCell.I = iCen;
          nextCell.J = jCen + 1;
          break;

        case SE_:
          nextCell.I = iCen - 1;
          nextCell.J = jCen + 1;
          break;

        case S_:
          nextCell.I = iCen - 1;
          nextCell.J = jCen;
          break;

        case SW_:
          nextCell.I = iCen - 1;
          nextCell.J = jCen - 1;
          break;

        case W_:
          nextCell.I = iCen;
          nextCell.J = jCen - 1;
          break;

        case NW_:
          nextCell.I = iCen + 1;
          nextCell.J = jCen - 1;
          break;

        case NODRAINAGE_:
          nextCell.I = iCen;
          nextCell.J = jCen;
          break;
      }
      return nextCell;
    }

    /// <summary>
    /// Walks downstream from every mapped cell that has a direction and adds one to each cell it
    /// passes, so a cell's value counts the mapped cells whose drainage path runs through it. A
    /// walk ends when it leaves the grid or the mapped area, or when the next cell is a sink.
    /// </summary>
    public static GridData CalculateFlowAccumulation(GridData drainageDirection)
    {
      var flowAcc = GridDataFactory.CreateBaseMatrix(drainageDirection, RiverNodeElev, 0);
      for (int i = 0; i < drainageDirection.Grid.IUB; i++)
      {
        for (int j = 0; j < drainageDirection.Grid.JUB; j++)
        {
          if (drainageDirection.Mapping[i, j] && drainageDirection.Values[i, j] != NODRAINAGE_)
          {
            var destinationPoint = TargetPoint(drainageDirection.Values[i, j], i, j);
            // Exit codes point off the grid or to unmapped cells, so this test ends walks that
            // leave the mapped area. For a grid from CalculateDrainageDirection, each step between
            // mapped cells descends, so every walk ends.
            while (GridPointInGrid(drainageDirection.Grid, destinationPoint) &&
              drainageDirection.Mapping[destinationPoint.I, destinationPoint.J])
            {
              flowAcc.Values[destinationPoint.I, destinationPoint.J]++;

              destinationPoint = TargetPoint(drainageDirection.Values[destinationPoint.I, destinationPoint.J], destinationPoint.I, destinationPoint.J);

              // Tested after each step because TargetPoint returns a sink unchanged; without this
              // break the walk would keep incrementing the same sink forever.
              if (GridPointInGrid(drainageDirection.Grid, destinationPoint) &&
                  drainageDirection.Values[destinationPoint.I, destinationPoint.J] == NODRAINAGE_)
              {
                break;
              }
            }
          }
        }
      }
      return flowAcc;
    }

    /// <summary>
    /// Finds closed depressions by growing each one from its sink. Each depression repeatedly takes
    /// its lowest bordering cell until water from that cell would drain out of the grid or mapped
    /// area, or into a different depression with a lower sink. Touching depressions are then
    /// merged, and each one takes its lowest member as its centre.
    /// </summary>
    public static IList<DTMDepression> FindDepressions(GridData dtm, GridData drainageDirection)
    {
      // Every entry starts at 0 by the C# array default, and analyseSingleDepression counts only
      // IDs above 0.
      var depressionID = new int[dtm.Grid.IUB, dtm.Grid.JUB];
      var depressions = new List<DTMDepression>();
      for (int j = 0; j < drainageDirection.Grid.JUB; j++)
      {
        for (int i = 0; i < drainageDirection.Grid.IUB; i++)
        {
          if (drainageDirection.Mapping[i, j])
          {
            if (drainageDirection.Values[i, j] == NODRAINAGE_)
            {
              //find all nodes with no Drainage Direction -> these are the lowest points in a depression
              var depressionPoint = dtm.GetGridDataPoint(i, j);
              var dep = new DTMDepression();
              dep.AddDepressionPoint(depressionPoint);
              dep.CenterPoint = depressionPoint;
              depressions.Add(dep);
              depressionID[i, j] = dep.ID;
            }
          }
        }
      }

      try
      {
        foreach (var dep in depressions)
        {
          //for all center points find adjacent depression points, 
          //and then search the depression point with the lowest value and their lowest neighbour
          //if the lowest neigbour is not part of the depression 
          //- except the depression has connection to the boundary (-> outside) - add it to the depression

          while (true)
          {
            GridDataPoint lowestPoint = null; //lowest point which is not part of the depression
            // Scans the 3x3 block around every member. Members are excluded by their ID, so
            // lowestPoint ends as the lowest cell bordering the depression, with the first one
            // found winning a tie.
            foreach (var point in dep.GetDepressionPoints())
            {
              for (int i = -1; i <= 1; i++)
              {
                for (int j = -1; j <= 1; j++)
                {
                  var nb = dtm.GetGridDataPoint(point.I + i, point.J + j);
                  if (depressionID[point.I + i, point.J + j] != dep.ID)
                  {
                    if (lowestPoint == null || nb.Value < lowestPoint.Value)
                      lowestPoint = nb;
                  }
                }
              }
            }

            //found lowest point
            // check in flow direction i.e. if exits or reaches lower points
            GridPoint gp = new GridPoint(drainageDirection.Grid, lowestPoint.I, lowestPoint.J);
            // Follows the drainage from the bordering cell until it reaches the boundary, an
            // unmapped cell or a sink.
            while (!endDrainagePoint(drainageDirection, gp))
            {
              gp = TargetPoint(drainageDirection.Values[gp.I, gp.J], gp.I, gp.J);
            }

            //if point is at boundary or has no assigned drainage direction the point reaches the outside otherwise it gets added to the depression
            if (GridPointOnBoundary(drainageDirection.Grid, gp) || !drainageDirection.Mapping[gp.I, gp.J])
            {
              // Water from the bordering cell leaves the grid or mapped area, so that cell is the
              // spill point and the depression keeps its current members.
              dep.ExitPoint = lowestPoint;
              dep.ExitsToOutside = true;
              break;
            }
            else if (depressionID[gp.I, gp.J] != dep.ID && dtm.GetGridDataPoint(gp).Value < dep.CenterPoint.Value)
            {
              //if the point drains to a point of an already known depression with a lower elevation the exit of this depression is the lowest point
              dep.ExitPoint = lowestPoint;
              dep.ExitsToOutside = false;
              break;
            }
            // Otherwise the bordering cell drains back into this basin or to a higher sink. It
            // therefore joins the depression, and the search repeats with the enlarged border.
            depressionID[lowestPoint.I, lowestPoint.J] = dep.ID;

            dep.AddDepressionPoint(lowestPoint);
          }
        }

        //comb all which are combinable
        var merged = true;
        // Each pass merges at most one pair and then restarts, because a merge removes a
        // depression from the list. Depressions found to touch no other depression are flagged
        // Isolated and skipped in later passes. The loop ends when a full pass merges nothing.
        while (merged)
        {
          merged = false;
          // Enumerates a copy of the list, since analyseSingleDepression may remove entries from
          // the original.
          foreach (var dep in depressions.Where(d => !d.Isolated).ToList())
          {
              merged = analyseSingleDepression(depressionID, depressions, dep);
              if (merged)
                break;
          }
        }

        //find center point of depression
        foreach (var dep in depressions)
        {
          // Merging changes the membership, so the centre is recomputed as the lowest member; on a
          // tie the first listed member is kept.
          GridDataPoint lowestPoint = null;
          foreach (var point in dep.GetDepressionPoints())
          {            
              if (lowestPoint == null || lowestPoint.Value > point.Value)
                lowestPoint = point;
          }
          dep.CenterPoint = lowestPoint;
        }
      }
      catch (Exception e)
      {
        // Exceptions are written to the console and rethrown unchanged.
        Console.WriteLine(e.ToString());
        throw;
      }
      return depressions;
    }

    /// <summary>
    /// Merges dep with the first other depression found in the 3x3 block around any of its members.
    /// The depression with the lower exit point absorbs the other's cells and rewrites their IDs,
    /// the other is removed from the list, and the method returns true. Example: with exits at 12
    /// and 15, the one exiting at 12 keeps its ID, centre and exit point. If no other depression
    /// touches dep, it is flagged Isolated and false is returned.
    /// </summary>
    private static bool analyseSingleDepression(int[,] depressionID, IList<DTMDepression> depressions, DTMDepression dep)
    {
      try
      {
        foreach (var point in dep.GetDepressionPoints())
        {
          for (int i = -1; i <= 1; i++)
          {
            for (int j = -1; j <= 1; j++)
            {
              if (depressionID[point.I + i, point.J + j] > 0 && depressionID[point.I + i, point.J + j] != dep.ID)
              {
                var depOther = depressions.Single(d => d.ID == depressionID[point.I + i, point.J + j]);
                DTMDepression depOuter = null;
                DTMDepression depInner = null;
                if (depOther.ExitPoint.Value < dep.ExitPoint.Value)
                {
                  depOuter = dep;
                  depInner = depOther;
                }
                else
                {
                  depOuter = depOther;
                  depInner = dep;
                }
                foreach (var pTmp in depOuter.GetDepressionPoints())
                {
                  // Contains skips cells already listed, so no member is added twice.
                  if (!depInner.GetDepressionPoints().Contains(pTmp))
                    depInner.AddDepressionPoint(pTmp);
                  depressionID[pTmp.I, pTmp.J] = depInner.ID;
                }
                depressions.Remove(depOuter);
                return true;
              }
            }
          }
        }
        dep.Isolated = true;
        return false;
      }
      catch (Exception e)
      {
        Console.WriteLine(e.ToString());
        throw;
      }
    }

    /// <summary>
    /// Alternative depression finder. Sinks are numbered 1, 2, … in scan order and stored under
    /// that number. Every other mapped cell is assigned to the sink its drainage path reaches, or
    /// -1 when the path leaves the grid or mapped area. Touching depressions are merged regardless
    /// of their heights, and each ends with its lowest member as centre and its highest as exit
    /// point.
    /// </summary>
    public static IList<DTMDepression> FindDepressions2(GridData dtm, GridData drainageDirection)
    {
      var depressions = new SortedDictionary<int, DTMDepression>();
      try
      {
        var depressionID = GridDataFactory.CreateBaseMatrix(dtm, RiverNodeElev, 0);
        int ID = 1;
        for (int j = 0; j < drainageDirection.Grid.JUB; j++)
        {
          for (int i = 0; i < drainageDirection.Grid.IUB; i++)
          {
            if (drainageDirection.Mapping[i, j])
            {
              if (drainageDirection.Values[i, j] == NODRAINAGE_)
              {
                //find all nodes with no Drainage Direction -> these are the lowest points in a depression
                depressionID.Values[i, j] = ID;
                var depressionPoint = dtm.GetGridDataPoint(i, j);
                var dep = new DTMDepression();
                dep.AddDepressionPoint(depressionPoint);
                dep.CenterPoint = depressionPoint;
                depressions.Add(ID, dep);
                ID++;
              }
            }
          }
        }

        //assign to all points the nearest downstream depression
        for (int j = 0; j < drainageDirection.Grid.JUB; j++)
        {
          for (int i = 0; i < drainageDirection.Grid.IUB; i++)
          {
            if (drainageDirection.Mapping[i, j])
            {
              if (drainageDirection.Values[i, j] != NODRAINAGE_)
              {
                //something drains down here:
                GridPoint gp = new GridPoint(drainageDirection.Grid, i, j);

                //go downstream as long as we do not encounter a depression center or we reach nodata or we leave the grid extensions

                while (!endDrainagePoint(drainageDirection, gp) && depressionID.Values[gp.I, gp.J] == 0)
                {
                  gp = TargetPoint(drainageDirection.Values[gp.I, gp.J], gp.I, gp.J);
                }

                //this node will not be part of any depression
                if (GridPointOnBoundary(drainageDirection.Grid, gp) || !drainageDirection.Mapping[gp.I, gp.J])
                {
                  // A cell on the boundary lands here without taking a step. Later cells whose
                  // paths reach this cell copy its -1, and the > 0 test keeps them out of every
                  // depression.
                  depressionID.Values[i, j] = -1;
                }
                else
                {
                  depressionID.Values[i, j] = depressionID.Values[gp.I, gp.J]; //assign depression ID where heading to.
                  if (depressionID.Values[i, j] > 0)
                  {
                    //the node is part of the depression with the ID stored in depressionID[i,j];
                    var depressionPoint = dtm.GetGridDataPoint(i, j);
                    depressions[Convert.ToInt32(depressionID.Values[i, j])].AddDepressionPoint(depressionPoint);
                  }
                }
              }
            }
          }
        }

        // Writes the ID grid to depressionsID.dat in the application temp folder; positive values
        // are depression numbers and -1 marks cells that drain out.
        depressionID.SaveAs(System.IO.Path.Combine(CalviNor.Utils.ConfigurationBase.ApplicationTempFolder, "depressionsID.dat"));

        //comb all which are combinable
        var merged = true;
        // Restarts the enumeration after each merge because the dictionary has changed, and ends
        // when a full pass finds no touching depressions.
        while (merged)
        {
          merged = false;
          foreach (var dep in depressions)
          {
            merged = analyseSingleDepression(depressionID, depressions, dep);
            if (merged)
              break;
          }
        }

        //find exit points and center points of depression and hope that there are nothing like basins inside depression
        foreach (var dep in depressions)
        {
          //first point
          GridDataPoint lowestPoint = dep.Value.GetDepressionPoints()[0];
          GridDataPoint highestPoint = dep.Value.GetDepressionPoints()[0];
          foreach (var point in dep.Value.GetDepressionPoints())
          {
            if (point.Value < lowestPoint.Value)
              lowestPoint = point;
            if (point.Value > highestPoint.Value)
              highestPoint = point;
          }
          // The exit point here is simply the highest member, not a spill point found by following
          // the drainage.
          dep.Value.CenterPoint = lowestPoint;
          dep.Value.ExitPoint = highestPoint;
        }
      }
      catch (Exception e)
      {
        Console.WriteLine(e.ToString());
        throw;
      }
      return depressions.Values.ToList();
    }

    /// <summary>
    /// Finds the first other depression with a positive ID in the 3x3 block around any of dep's
    /// members. It moves all of that depression's cells into dep, rewrites their IDs to dep.Key,
    /// calls Remove with the other depression's ID and returns true. Unlike the list overload, dep
    /// always absorbs the other whatever their exit heights, and no Isolated flag is set; false is
    /// returned when nothing touches.
    /// </summary>
    private static bool analyseSingleDepression(GridData depressionID, SortedDictionary<int, DTMDepression> depressions, KeyValuePair<int, DTMDepression> dep)
    {
      foreach (var point in dep.Value.GetDepressionPoints())
      {
        for (int i = -1; i <= 1; i++)
        {
          for (int j = -1; j <= 1; j++)
          {
            if (depressionID.Values[point.I + i, point.J + j] > 0 && depressionID.Values[point.I + i, point.J + j] != dep.Key)
            {
              var depOther = depressions[Convert.ToInt32(depressionID.Values[point.I + i, point.J + j])];
              foreach (var pTmp in depOther.GetDepressionPoints())
              {
                dep.Value.AddDepressionPoint(pTmp);
                depressionID.Values[pTmp.I, pTmp.J] = dep.Key;
              }
              depressions.Remove(depOther.ID);
              return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Returns if the destination Point defines the end of the drainage, 
    /// i.e. that we are outside of a defined drainage direction
    /// (or that the drainage direction indicates that we are reached a defined end point)
    /// </summary>
    private static bool endDrainagePoint(GridData drainageDirection, GridPoint destinationPoint)
    {
      // The boundary is tested before Mapping is indexed, and a boundary cell ends a walk even if
      // it has a direction code.
      if (GridPointOnBoundary(drainageDirection.Grid, destinationPoint))
      {
        return true;
      }
      if (!drainageDirection.Mapping[destinationPoint.I, destinationPoint.J])
      {
        return true;
      }
      // Codes are stored as doubles, so the value is converted before it is compared with
      // NODRAINAGE_.
      if (Convert.ToInt32(drainageDirection.Values[destinationPoint.I, destinationPoint.J]) == NODRAINAGE_)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Changes only the exit cell. Its elevation becomes the mean of the centre elevation and that
    /// of the cell the exit drains to; for example, a centre at 10 and a downstream cell at 14 give
    /// 12. If the mean equals the old value, 0.05 is taken off so every call changes the grid. When
    /// the downstream cell is off the grid, the exit is set 0.01 below the centre's stored value,
    /// after breaking into an attached debugger.
    /// </summary>
    public static void LowerDepression1(GridData gd, GridData drainageDir, DTMDepression dep)
    {
      //point at direction of exit point is needed to see if outflow of depression is realized
      GridPoint gridPoint = TargetPoint(drainageDir.Values[dep.ExitPoint.I, dep.ExitPoint.J], dep.ExitPoint.I, dep.ExitPoint.J);
      if (GridPointInGrid(gd.Grid, gridPoint))
      {
        var oldExitPointValue = gd.Values[dep.ExitPoint.I, dep.ExitPoint.J];
        gd.Values[dep.ExitPoint.I, dep.ExitPoint.J] = (gd.Values[dep.CenterPoint.I, dep.CenterPoint.J] + gd.Values[gridPoint.I, gridPoint.J]) / 2;
        if (oldExitPointValue == gd.Values[dep.ExitPoint.I, dep.ExitPoint.J])
          gd.Values[dep.ExitPoint.I, dep.ExitPoint.J] = oldExitPointValue - 0.05; //take something away
      }
      else
      {
        if (System.Diagnostics.Debugger.IsAttached)
          System.Diagnostics.Debugger.Break();
        gd.Values[dep.ExitPoint.I, dep.ExitPoint.J] = dep.CenterPoint.Value - 0.01;
      }
    }
        /// <summary>
        /// Carves a path from the centre to the exit so that heights fall steadily toward the exit.
        /// It then raises other members so they rise from the centre by at least minSlope. dtm is
        /// edited in place, while dep's points and their stored values are only read.
        /// </summary>
        public static void LowerDepression(GridData dtm, GridData drainageDir, DTMDepression dep, double minSlope, double minElevation = -99999999.0)
        {
            // The first step inside the depression is the lowest member among the exit's in-grid
            // neighbours. It stays null if the exit touches no member, which leaves a two-point
            // path.
            GridDataPoint dischargeCell = null;
            for (int i = -1; i <= 1; i++)
            {
                for (int j = -1; j <= 1; j++)
                {
                    if (i == 0 && j == 0)
                        continue;

                    if (GridPointInGrid(dtm.Grid, new GridPoint(dtm.Grid, dep.ExitPoint.I + i, dep.ExitPoint.J + j)))
                    {
                        var nb = dtm.GetGridDataPoint(dep.ExitPoint.I + i, dep.ExitPoint.J + j);
                        if (dep.GetDepressionPoints().Contains(nb))
                        {
                            if (dischargeCell == null || dischargeCell.Value > nb.Value)
                                dischargeCell = nb;
                        }
                    }
                }
            }

            //get Path until centerpoint
            var points = new List<GridDataPoint>();

            points.Add(dep.ExitPoint);
            // Greedy descent: from each cell, the next step is its lowest neighbour that is a
            // member and not yet on the path. The walk stops at the centre or when no such
            // neighbour remains, and the centre is appended in either case.
            while (dischargeCell != null && !dischargeCell.Equals(dep.CenterPoint))
            {
                points.Add(dischargeCell);
                GridDataPoint dischargeCell2 = null;
                for (int i = -1; i <= 1; i++)
                {
                    for (int j = -1; j <= 1; j++)
                    {
                        if (i == 0 && j == 0)
                            continue;

                        if (GridPointInGrid(dtm.Grid, new GridPoint(dtm.Grid, dischargeCell.I + i, dischargeCell.J + j)))
                        {
                            var nb = dtm.GetGridDataPoint(dischargeCell.I + i, dischargeCell.J + j);
                            if (dep.GetDepressionPoints().Contains(nb) && !points.Contains(nb))
                            {
                                if (dischargeCell2 == null || dischargeCell2.Value > nb.Value)
                                    dischargeCell2 = nb;
                            }
                        }
                    }
                }
                dischargeCell = dischargeCell2;
            }
            points.Add(dep.CenterPoint);

            // Reversed so the path runs from the centre at index 0 to the exit at the end.
            points = points.AsEnumerable().Reverse().ToList();
            double length = 0;
            for (int i = 1; i < points.Count; i++)
            {
                if (dtm.Grid.GeographicCoordinates)
                    length += CalviNor.Utils.GPSUtility.CalculateDistanceBetweenGPSCoordinates(
                      dtm.Grid.GetCenter(points[i].I, points[i].J),
                      dtm.Grid.GetCenter(points[i - 1].I, points[i - 1].J));
                else
                    length += dtm.Grid.GetCenter(points[i].I, points[i].J).
                        Distance(dtm.Grid.GetCenter(points[i - 1].I, points[i - 1].J));
            }

            var currLen = 0.0;
            var topEle = dtm.Values[dep.CenterPoint.I, dep.CenterPoint.J];
            // Target height at the exit: no higher than the current exit height and at least
            // minSlope*length below the centre, but never below minElevation. Example: centre 10,
            // exit 12, minSlope 0.01 and length 200 give min(12, 8) = 8.
            var botEle = Math.Max(Math.Min(dtm.Values[dep.ExitPoint.I, dep.ExitPoint.J], topEle - minSlope * length), minElevation);
            for (int i = 1; i < points.Count; i++)
            {
                if (dtm.Grid.GeographicCoordinates)
                    currLen += CalviNor.Utils.GPSUtility.CalculateDistanceBetweenGPSCoordinates(
                      dtm.Grid.GetCenter(points[i].I, points[i].J),
                      dtm.Grid.GetCenter(points[i - 1].I, points[i - 1].J));
                else
                    currLen += dtm.Grid.GetCenter(points[i].I, points[i].J)
                        .Distance(dtm.Grid.GetCenter(points[i - 1].I, points[i - 1].J));
                // Heights are interpolated linearly by distance along the path. With the numbers
                // above, a cell 50 along gets 10 - 50/200*2 = 9.5 and the exit gets 8, while the
                // centre keeps its height.
                var sl = currLen / length * (topEle - botEle);
                dtm.Values[points[i].I, points[i].J] = topEle - sl;
            }

            foreach (var p in dep.GetDepressionPoints())
            {
                // Cells of the carved path keep their carved height.
                if (!p.Equals(dep.CenterPoint) && !points.Contains(p))
                {
                    double currentLength;
                    if (dtm.Grid.GeographicCoordinates)
                        currentLength =
                            CalviNor.Utils.GPSUtility.CalculateDistanceBetweenGPSCoordinates(
                                dtm.Grid.GetCenter(
                                    p.I,
                                    p.J),
                                dtm.Grid.GetCenter(dep.CenterPoint.I, dep.CenterPoint.J));
                    else
                        currentLength = dtm.Grid.GetCenter(
                            p.I,
                            p.J).Distance(dtm.Grid.GetCenter(dep.CenterPoint.I, dep.CenterPoint.J));
                    // Minimum height rising from the centre's stored value at minSlope over
                    // straight-line distance: a cell 30 away with minSlope 0.01 and a centre at 10
                    // gets 10.3. Cells already higher are left unchanged, so this step only raises
                    // heights.
                    var minHeight = currentLength * minSlope + dep.CenterPoint.Value;

                    if (p.Value < minHeight)
                        dtm.Values[p.I, p.J] = minHeight;
                }
            }
        }
    }
}
