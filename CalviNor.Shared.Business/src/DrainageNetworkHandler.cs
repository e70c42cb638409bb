using System;
using System.Collections.Generic;
using System.Linq;
using GeoAPI.Geometries;
using NetTopologySuite;
using NetTopologySuite.Geometries;
using CalviNor.Utils;
using CalviNor.Shared.Domain;

namespace CalviNor.Shared.Business
{
  /// <summary>
  /// Stateless helpers that mutate Network nodes in place; every method walks DNetwork.Nodes in
  /// list order, so results depend on that order where noted.
  /// </summary>
  public static class DrainageNetworkHandler
  {
    #region General Network Handling

    /// <summary>
    /// Set Manning value to given nodes in the network.
    /// </summary>
    /// <param name="DNetwork">Drainage Network to work</param>
    /// <param name="minDrainedArea">Nodes with drained area higher or equal to this value</param>
    /// <param name="maxDrainedArea">Nodes with drained area lower or equal to this value</param>
    /// <param name="newManning">New Manning value (s/m3)</param>
    public static void SetManningByDrainedArea(Network DNetwork, double MinDrainedArea, double MaxDrainedArea, double NewManning)
    {
      foreach (NetworkNode Node in DNetwork.Nodes)
      {
        // Both bounds are inclusive, so a node whose area equals either limit is updated; if
        // MinDrainedArea exceeds MaxDrainedArea no node changes.
        if ((Node.DrainedArea >= MinDrainedArea) && (Node.DrainedArea <= MaxDrainedArea))
        {
          Node.Manning = NewManning;
        }
      }
    }

    #endregion

    #region Sections Handling

    /// <summary>
    /// Clear the interpolated sections in the drainage network
    /// </summary>
    /// <param name="DNetwork"></param>
    public static void ClearInterpolatedSections(Network DNetwork)
    {
      // Only sections produced by interpolation are reset; user-entered sections keep their
      // origin, type and points.
      foreach (NetworkNode aNode in DNetwork.Nodes)
        if (aNode.CrossSection.SectionOrigin == CrossSection.CrossSectionOrigin.Interpolated)
        {
          aNode.CrossSection.SectionOrigin = CrossSection.CrossSectionOrigin.Undefined;
          aNode.CrossSection.SectionType = CrossSection.CrossSectionTypes.Undefined;
          // A fresh empty list, so the node no longer shares a point list with any other section.
          aNode.CrossSection.SectionValues = new List<IPoint>();
        }
    }

    /// <summary>
    ///  Assigns a section to each node using Strahler Order criteria.
    /// </summary>
    /// <param name="drainageNetwork">Drainage network to work</param>
    /// <param name="sections"> Reference cross sections defined by user</param>
    /// <returns>Blank if not errors, error string if some mistake encounters</returns>
    public static String FillSectionsWithGivenValues(Network drainageNetwork, IList<StrahlerOrderCrossSection> sections)
    {
      String result = String.Empty;
      foreach (NetworkNode node in drainageNetwork.Nodes)
      {
        // Find Matching Strahler Order
        Int32 currStrahlerOrder;
        // A node takes the order of the reach leaving it; an outlet has no downstream reach, so it
        // takes the highest order among the reaches entering it, and a node with neither gets
        // order 1.
        if (node.DownStreamReach != null)
        {
          currStrahlerOrder = node.DownStreamReach.StrahlerOrder;
        }
        else
        {
          if (node.UpStreamReaches.Count > 0)
            currStrahlerOrder = node.UpStreamReaches.OrderByDescending(r => r.StrahlerOrder).Select(r => r.StrahlerOrder).First();
          else
            currStrahlerOrder = 1;
        }

        // SingleOrDefault throws if two reference sections share the same Strahler order, so the
        // list must hold at most one entry per order.
        StrahlerOrderCrossSection currSection = sections.Where(s => s.StrahlerOrder == currStrahlerOrder).SingleOrDefault();
        if (currSection == null)
        {
          result = "No CrossSection Section defined for Strahler Order " + currStrahlerOrder;
          // Stops at the first node with no matching order, so nodes visited before it keep their
          // new values and later nodes are left untouched.
          break;
        }

        node.CrossSection.BottomWidth = currSection.CrossSection.BottomWidth;
        node.CrossSection.TopWidth = currSection.CrossSection.TopWidth;
        node.CrossSection.Height = currSection.CrossSection.Height;
        node.CrossSection.SectionType = currSection.CrossSection.SectionType;
        // Middle dimensions are copied only for this type; for other types the node keeps whatever
        // middle values it had.
        if (currSection.CrossSection.SectionType == CrossSection.CrossSectionTypes.TrapezoidalFlood)
        {
          node.CrossSection.MiddleHeight = currSection.CrossSection.MiddleHeight;
          node.CrossSection.MiddleWidth = currSection.CrossSection.MiddleWidth;
        }
      }

      return result;
    }

    /// <summary>
    /// Assigns a section to each node using Drainage Area criteria.
    /// </summary>
    /// <param name="drainageNetwork">Drainage network to work</param>
    /// <param name="sections">Reference cross sections defined by user</param>
    /// <returns>Blank if not errors, error string if some mistake encounters</returns>
    public static String FillSectionsWithGivenValues(Network drainageNetwork, IList<DrainageAreaCrossSection> sections)
    {
      String result = String.Empty;

      // Find minimum and maximum section area in sections.
      Double minSectionArea = sections.OrderBy(s => s.DrainageArea).Select(s => s.DrainageArea).First();
      Double maxSectionArea = sections.OrderBy(s => s.DrainageArea).Select(s => s.DrainageArea).Last();

      // Find minimum and maximum drained area in nodes.
      Double minNodeArea = 99999999999;
      Double maxNodeArea = 0;
      foreach (NetworkNode node in drainageNetwork.Nodes)
      {
        if (node.DrainedArea > maxNodeArea)
          maxNodeArea = node.DrainedArea;
        if (node.DrainedArea < minNodeArea)
          minNodeArea = node.DrainedArea;
      }

      if (maxNodeArea > maxSectionArea)
      {
        // Areas are stored in m2 and reported in km2, so 5,000,000 m2 appears as 5 km2.
        Double sectionAreaKm2 = maxSectionArea / 1000000;
        Double nodeAreaKm2 = maxNodeArea / 1000000;
        result = "Cross section definition max drained area is " + sectionAreaKm2 + " km2 but maximum area in nodes is " + nodeAreaKm2 + " km2. Add sections with area higher than maximum node area.";
        return result;
      }

      if (minNodeArea < minSectionArea)
      {
        Double sectionAreaKm2 = minSectionArea / 1000000;
        Double nodeAreaKm2 = minNodeArea / 1000000;
        result = "Cross section definition min drained area is " + sectionAreaKm2 + " km2 but minimum area in nodes is " + nodeAreaKm2 + " km2. Add sections with area lower than minimum node area.";
        return result;
      }

      foreach (NetworkNode currNode in drainageNetwork.Nodes)
      {
        // Find matching matching cross sections for interpolation. A node whose area equals the
        // largest reference area is interpolated between the two largest reference sections.
        DrainageAreaCrossSection lowerSection = sections.Where(s => s.DrainageArea <= currNode.DrainedArea && s.DrainageArea < maxSectionArea).OrderBy(s => s.DrainageArea).Select(s => s).LastOrDefault();
        DrainageAreaCrossSection upperSection = sections.Where(s => s.DrainageArea > currNode.DrainedArea || s.DrainageArea == maxSectionArea).OrderBy(s => s.DrainageArea).Select(s => s).FirstOrDefault();

        if (lowerSection == null || upperSection == null)
        {
          result = "No Cross Section defined for Drainage Area " + currNode.DrainedArea;
          break;
        }

        // Example: references at 10 and 30 km2 with widths 2 and 6 give a node at 20 km2 a width
        // of 4.
        currNode.CrossSection.BottomWidth = InterpolateSection(lowerSection.DrainageArea, upperSection.DrainageArea, lowerSection.CrossSection.BottomWidth, upperSection.CrossSection.BottomWidth, currNode.DrainedArea);
        currNode.CrossSection.TopWidth = InterpolateSection(lowerSection.DrainageArea, upperSection.DrainageArea, lowerSection.CrossSection.TopWidth, upperSection.CrossSection.TopWidth, currNode.DrainedArea);
        currNode.CrossSection.Height = InterpolateSection(lowerSection.DrainageArea, upperSection.DrainageArea, lowerSection.CrossSection.Height, upperSection.CrossSection.Height, currNode.DrainedArea);
        // The type is not interpolated; it is taken from the lower reference section.
        currNode.CrossSection.SectionType = lowerSection.CrossSection.SectionType;

        if (lowerSection.CrossSection.SectionType == CrossSection.CrossSectionTypes.TrapezoidalFlood)
        {
          currNode.CrossSection.MiddleHeight = InterpolateSection(lowerSection.DrainageArea, upperSection.DrainageArea, lowerSection.CrossSection.MiddleHeight, upperSection.CrossSection.MiddleHeight, currNode.DrainedArea);
          currNode.CrossSection.MiddleWidth = InterpolateSection(lowerSection.DrainageArea, upperSection.DrainageArea, lowerSection.CrossSection.MiddleWidth, upperSection.CrossSection.MiddleWidth, currNode.DrainedArea);
        }
      }

      return result;
    }

    /// <summary>
    /// Linear interpolation of section dimensions using two reference sections.
    /// </summary>
    /// <param name="drainageAreaStart">Drainage area of the upstream section</param>
    /// <param name="drainageAreaEnd">Drainage area of the downstream section</param>
    /// <param name="valueStart">Evaluation value in the upstream section</param>
    /// <param name="valueEnd">Evaluation value in the downstream section</param>
    /// <param name="areaEvaluate"> Drainage Area where section is being evaluated</param>
    /// <returns>Interpolated section value</returns>
    private static double InterpolateSection(Double drainageAreaStart, Double drainageAreaEnd, Double valueStart, Double valueEnd, Double drainageAreaEvaluate)
    {
      // Straight-line interpolation; it divides by zero if both areas are equal, which the strict
      // greater-than filter above prevents.
      return (((valueEnd - valueStart) / (drainageAreaEnd - drainageAreaStart)) * (drainageAreaEvaluate - drainageAreaStart)) + valueStart;
    }

    /// <summary>
    /// Assigns a section to each node using Strahler Order criteria.
    /// </summary>
    /// <param name="DNetwork">Drainage Network to work</param>
    public static void FillSectionsWithDefaultValues(Network DNetwork)
    {
      foreach (NetworkNode Node in DNetwork.Nodes)
      {
        // Only nodes with no section yet are filled, so user sections and earlier results are
        // kept.
        if (Node.CrossSection.SectionOrigin == CrossSection.CrossSectionOrigin.Undefined)
        {
          Int32 strahlerOrder;
          //if the node has downstream reach just take it's strahler order value, else if it hasn't
          //take the upstream with greatest Strahler Order
          if (Node.DownStreamReach != null)
            strahlerOrder = Node.DownStreamReach.StrahlerOrder;
          else
            strahlerOrder = Node.UpStreamReaches.OrderByDescending(r => r.StrahlerOrder).Select(r => r.StrahlerOrder).First();

          Node.CrossSection.SectionValues = SectionValuesFromStrahler(strahlerOrder);
          Node.CrossSection.SectionType = CrossSection.CrossSectionTypes.Generic;
          // Marking these as interpolated lets ClearInterpolatedSections remove them again.
          Node.CrossSection.SectionOrigin = CrossSection.CrossSectionOrigin.Interpolated;
        }
      }
    }

    /// <summary>
    /// Interpolates nodes in order to give a cross section definition to every node.
    /// This is intended to be used after the user fills some points with cross sec data.
    /// </summary>
    /// <param name="DNetwork"></param>
    public static void InterpolateKnowSections(Network DNetwork)
    {
      foreach (NetworkNode Node in DNetwork.Nodes)
      {
        // Each user section starts a walk downstream; nodes filled here can later serve as end
        // sections for walks from later nodes in the list.
        if ((Node.CrossSection.SectionOrigin == CrossSection.CrossSectionOrigin.UserDefinedNormal) && (Node.DownStreamReach != null))
        {
          NetworkReach Reach = Node.DownStreamReach;
          Int32 strahlerOrder = Reach.StrahlerOrder;
          NetworkNode EndNode = null;
          Double TotalDist = 0;
          Boolean FoundSection = false;

          // Search for Total Dist and End Node
          while ((Reach != null) && (!FoundSection))
          {
            NetworkNode RNode = DNetwork.GetNodeByID(Reach.DownStreamNodeID);
            switch (RNode.CrossSection.SectionOrigin)
            {
              case CrossSection.CrossSectionOrigin.Undefined:
                TotalDist += Reach.Length;
                break;
              case CrossSection.CrossSectionOrigin.UserDefinedNormal:
                TotalDist += Reach.Length;
                EndNode = RNode;
                FoundSection = true;
                break;
              case CrossSection.CrossSectionOrigin.UserDefinedSingularity:
                TotalDist += Reach.Length;
                break;
              case CrossSection.CrossSectionOrigin.Interpolated:
                TotalDist += Reach.Length;
                EndNode = RNode;
                FoundSection = true;
                break;
            }
            Reach = RNode.DownStreamReach;

            // Enough if we are changing Strahler Order
            if ((Reach == null) || (Reach.StrahlerOrder != strahlerOrder))
            {
              EndNode = RNode;
              FoundSection = true;
            }

          }

          // Interpolate
          Double dist = 0;
          Reach = Node.DownStreamReach;
          // This branch runs only if the first loop never ran; it cannot here because the
          // downstream reach was checked above.
          if (EndNode == null)
          {
            while (Reach != null)
            {
              dist += Reach.Length;
              NetworkNode RNode = DNetwork.GetNodeByID(Reach.DownStreamNodeID);
              RNode.CrossSection.SectionValues = InterpolateKnowSectionsCrossSection(Node, EndNode, TotalDist, dist);
              RNode.CrossSection.SectionType = CrossSection.CrossSectionTypes.Generic;
              RNode.CrossSection.SectionOrigin = CrossSection.CrossSectionOrigin.Interpolated;
              Reach = RNode.DownStreamReach;
            }
          }
          else
          {
            // Nodes strictly between the start and end are overwritten; the end node keeps its own
            // section.
            while (Reach.DownStreamNode.ID != EndNode.ID)
            {
              dist += Reach.Length;
              NetworkNode RNode = DNetwork.GetNodeByID(Reach.DownStreamNodeID);
              RNode.CrossSection.SectionValues = InterpolateKnowSectionsCrossSection(Node, EndNode, TotalDist, dist);
              RNode.CrossSection.SectionType = CrossSection.CrossSectionTypes.Generic;
              RNode.CrossSection.SectionOrigin = CrossSection.CrossSectionOrigin.Interpolated;
              Reach = RNode.DownStreamReach;
            }
          }
        }
      }
    }

    /// <summary>
    /// Interpolates cross sections from Start node to End node
    /// </summary>
    /// <param name="StartNode">Start cross section</param>
    /// <param name="EndNode">End cross section</param>
    /// <param name="TotalDist">Total distance between them</param>
    /// <param name="dist">Distance between start node and current node</param>
    /// <returns>List of points (section values) interpolated</returns>
    private static List<IPoint> InterpolateKnowSectionsCrossSection(NetworkNode StartNode, NetworkNode EndNode, Double TotalDist, Double dist)
    {
      List<IPoint> values = new List<IPoint>();

      // Points are blended pairwise only when both sections have the same number of points;
      // otherwise the start section is copied unchanged.
      if (EndNode != null && StartNode.CrossSection.SectionValues.Count == EndNode.CrossSection.SectionValues.Count)
      {
        for (int i = 0; i < StartNode.CrossSection.SectionValues.Count; i++)
        {
          // Weighted by distance: at dist 25 of TotalDist 100, the result is 75% start and 25%
          // end.
          Double aValueX = ((TotalDist - dist) * StartNode.CrossSection.SectionValues[i].X + dist * EndNode.CrossSection.SectionValues[i].X) / TotalDist;
          Double aValueY = ((TotalDist - dist) * StartNode.CrossSection.SectionValues[i].Y + dist * EndNode.CrossSection.SectionValues[i].Y) / TotalDist;
          values.Add(new Point(aValueX, aValueY));
        }
      }
      else
      {
        foreach (IPoint aPoint in StartNode.CrossSection.SectionValues)
          values.Add(new Point(aPoint.X, aPoint.Y));
      }

      return values;
    }
    
    /// <summary>
    /// Gets Section (points) from a given Strahler Order
    /// </summary>
    /// <param name="StrahlerOrder">Strahler Order to get</param>
    /// <returns>List of points</returns>
    private static List<IPoint> SectionValuesFromStrahler(Int32 StrahlerOrder)
    {
      // Fixed rectangular profiles by order, as width by height points; orders 3 and 4 share one,
      // and orders above 5 or below 1 get the widest.
      if (StrahlerOrder == 1)
        return new List<IPoint>() { new Point(0, 1), new Point(0, 0), new Point(1, 0), new Point(1, 1) };
      else if (StrahlerOrder == 2)
        return new List<IPoint>() { new Point(0, 1.5), new Point(0, 0), new Point(2, 0), new Point(2, 1.5) };
      else if (StrahlerOrder == 3 || StrahlerOrder == 4)
        return new List<IPoint>() { new Point(0, 2), new Point(0, 0), new Point(4, 0), new Point(4, 2) };
      else if (StrahlerOrder == 5)
        return new List<IPoint>() { new Point(0, 3), new Point(0, 0), new Point(10, 0), new Point(10, 3) };
      else
        return new List<IPoint>() { new Point(0, 3), new Point(0, 0), new Point(20, 0), new Point(20, 3) };
    }

    #endregion

    #region Manning

    /// <summary>
    /// Assigns Manning by the order of the downstream reach; outlet nodes keep their current value.
    /// </summary>
    public static void ManningsFromStrahler(Network DNetwork)
    {
      foreach (NetworkNode Node in DNetwork.Nodes)
      {
        NetworkReach Reach = Node.DownStreamReach;
        if (Reach != null)
        {
          switch (Reach.StrahlerOrder)
          {
            case 1:
              Node.Manning = 0.06;
              break;
            case 2:
              Node.Manning = 0.06;
              break;
            case 3:
              Node.Manning = 0.05;
              break;
            case 4:
              Node.Manning = 0.04;
              break;
            case 5:
              Node.Manning = 0.04;
              break;
            default:
              Node.Manning = 0.03;
              break;
          }
        }
      }
    }

    #endregion

    #region Cone Method

    /// <summary>
    /// Rebuilds the node and reach layout of the network file as arrays and writes them into the
    /// HDF file under the Nodes and Reaches groups.
    /// </summary>
    public static void UpdateDrainageNetworkHDF(string netWorkHDFFile, string drainageNetworkFile)
    {
      CalviNor.Shared.Domain.Network DNetwork = new Network(drainageNetworkFile);

      // The node arrays share one index, so ID, X and Y at position i describe the same node.
      int[] nodeID = new int[DNetwork.Nodes.Count];
      double[] nodeX = new double[DNetwork.Nodes.Count];
      double[] nodeY = new double[DNetwork.Nodes.Count];
      for (int i = 0; i < DNetwork.Nodes.Count; i++)
      {
        nodeID[i] = DNetwork.Nodes[i].ID;
        nodeX[i] = DNetwork.Nodes[i].Coordinate.X;
        nodeY[i] = DNetwork.Nodes[i].Coordinate.Y;
      }

      int[] reachUp = new int[DNetwork.Reaches.Count];
      int[] reachDown = new int[DNetwork.Reaches.Count];
      int[] reachID = new int[DNetwork.Reaches.Count];
      for (int i = 0; i < DNetwork.Reaches.Count; i++)
      {
        reachUp[i] = DNetwork.Reaches[i].UpStreamNodeID;
        reachDown[i] = DNetwork.Reaches[i].DownStreamNodeID;
        reachID[i] = DNetwork.Reaches[i].ID;
      }

      // Groups must exist before their data sets are written.
      HDFWriter aDFile = new HDFWriter(netWorkHDFFile, false);

      aDFile.CreateGroup(@"/", @"Nodes");
      aDFile.CreateGroup(@"/", @"Reaches");
      aDFile.WriteDataSet(@"Nodes", @"ID", nodeID);
      aDFile.WriteDataSet(@"Nodes", @"X", nodeX);
      aDFile.WriteDataSet(@"Nodes", @"Y", nodeY);
      aDFile.WriteDataSet(@"Reaches", @"ID", reachID);
      aDFile.WriteDataSet(@"Reaches", @"Up", reachUp);
      aDFile.WriteDataSet(@"Reaches", @"Down", reachDown);

      aDFile.Close();
      aDFile.Dispose();
    }

    #endregion

    #region Time series handling


    /// <summary>
    /// Returns time series of given parameter in given point.
    /// </summary>
    /// <param name="HDFFile">HDF File with data</param>
    /// <param name="Parameter"> Parameter to return time series</param>
    /// <param name="Point">Point to return time series</param>
    /// <returns>Time Series</returns>
    public static TimeSeries GetTimeSeriesFromHDFFile(NetworkBasedHDFFile HDFFile, Parameter Parameter, IPoint Point)
    {
      // Create an empty Time Series 
      TimeSeries Ret = new TimeSeries(Parameter, Point);

      // Get all Data Sets of given Parameter
      foreach (HDFDataSet aDataSet in HDFFile.GetDataSetByParameter(Parameter))   
      {
        // Get network data in that data set
        NetworkData aNetworkData = HDFFile.GetNetworkData(aDataSet.FullDataSetPath);
        // The nearest node is looked up again for every data set even though the point does not
        // change.
        NetworkNode Nearest = HDFFile.Network.GetNearestNode(Point);
        // Values are read at index reach ID minus one, so reach IDs are assumed to start at 1 and
        // follow the order of the stored values; an outlet as nearest node has no downstream reach
        // and uses the highest-order reach entering it.
        NetworkReach NearestReach = Nearest.DownStreamReach ?? Nearest.UpStreamReaches.OrderByDescending(r => r.StrahlerOrder).First();
        TimeSeriesValue aValue = new TimeSeriesValue(aDataSet.DataSetInstant, aNetworkData.DataValues[NearestReach.ID-1]);
        Ret.AddSeriesValue(aValue);
      }

      return Ret;
    }
  
    public static TimeSeries GetTimeSeriesFromHDFFile(NetworkBasedHDFFile HDFFile, Parameter Parameter, NetworkReach nr)
    {
      var nod = nr.UpStreamNode;
      // The series is located at the upstream node of the reach.
      TimeSeries Ret = new TimeSeries(Parameter, NetTopologySuite.Geometries.GeometryFactory.Default.CreatePoint(nod.Coordinate));

      // Get all Data Sets of given Parameter
      foreach (HDFDataSet aDataSet in HDFFile.GetDataSetByParameter(Parameter))   
      {
        // Get network data in that data set
        NetworkData aNetworkData = HDFFile.GetNetworkData(aDataSet.FullDataSetPath);
        TimeSeriesValue aValue = new TimeSeriesValue(aDataSet.DataSetInstant, aNetworkData.DataValues[nr.ID-1]);
        Ret.AddSeriesValue(aValue);
      }

      return Ret;
    }


    #endregion
  }
}
