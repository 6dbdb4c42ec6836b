/*
 * Pairs a start point and an end point as the two ends of an edge.
 */
namespace CurvedNonogramsGenerator
{
    public class Edge
    {
        public Point startpoint;
        public Point endpoint;
        public Edge(Point startpoint, Point endpoint)
        {
            this.startpoint = startpoint;
            this.endpoint = endpoint;
        }
    }
}
