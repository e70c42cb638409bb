// Stand-in for SharpMap's SharpMap.Utilities.SpatialIndexing.QuadTree: a spatial index of boxes with
// uint ids, handing on to NetTopologySuite's quadtree.
using System.Collections.ObjectModel;
using NetTopologySuite.Index.Quadtree;

namespace SharpMap.Utilities.SpatialIndexing
{
    /// <summary>Tree-building settings of SharpMap's quadtree; the NTS tree sizes itself, so they are kept only.</summary>
    public struct Heuristic
    {
        public int maxdepth;
        public double minerror;
        public int tartricnt;
        public int mintricnt;
    }

    public class QuadTree
    {
        /// <summary>An indexed item: its box and its id.</summary>
        public struct BoxObjects
        {
            public Envelope Box;
            public uint ID;
        }

        private readonly Quadtree<BoxObjects> tree = new Quadtree<BoxObjects>();

        /// <summary>A new, empty tree; the NTS tree grows to any extent, so box is not kept.</summary>
        public static QuadTree CreateRootNode(Envelope box)
        {
            return new QuadTree();
        }

        public void AddNode(BoxObjects o, Heuristic h)
        {
            tree.Insert(o.Box, o);
        }

        /// <summary>Ids of the items whose box intersects box. Safe to call from several threads once filled.</summary>
        public Collection<uint> Search(Envelope box)
        {
            var result = new Collection<uint>();
            foreach (var o in tree.Query(box))
            {
                if (o.Box.Intersects(box))
                    result.Add(o.ID);
            }
            return result;
        }
    }
}
