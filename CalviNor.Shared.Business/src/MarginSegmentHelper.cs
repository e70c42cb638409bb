/*
 * Pairs a line segment with an ID and two bank grid point IDs.
 */
using NetTopologySuite.Geometries;


namespace CalviNor.Shared.Business
{
   public class MarginSegmentHelper
    {
       public int ID { get; set; }
       public LineSegment LineSegment { get; set; }
       public int BankGridPointUpID { get; set; }
       public int BankGridPointDownID { get; set; }
    }
}
