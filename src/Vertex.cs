/*
 * Vertex of a DCEL, holding a position, one incident half-edge, attributes and an index.
 * AllIncedentEdges recovers every edge around the vertex from that single stored edge.
 */
using System;
using System.Collections.Generic;

namespace CurvedNonogramsGenerator
{
    public class Vertex
    {
        private Point pos;
        private HalfEdge incedentEdge;
        private VertexAttributes attributes = new VertexAttributes();
        public int index;



        public Vertex(Point pos, int index)
        {
            this.pos = pos;
            this.index = index;
        }
        public Point Pos
        {
            get { return pos; }
        }
        public HalfEdge IncedentEdge
        {
            get { return incedentEdge; }
            set { incedentEdge = value; }
        }
        public List<HalfEdge> AllIncedentEdges
        {
            get
            {
                List<HalfEdge> hes = new List<HalfEdge>();
                // A vertex with no stored edge gives an empty list.
                if (incedentEdge == null)
                    return hes; 
                HalfEdge current = incedentEdge;
                HalfEdge last = incedentEdge;
                hes.Add(current);
                int cnt = 0;
                // Stepping from an edge to its twin and then to that twin's next edge reaches the
                // following edge around this vertex. The walk stops on returning to the starting
                // edge, so each edge is listed once, in rotation order.
                while (current.Twin.Next != last)
                {
                    cnt++;
                    // The count only logs and does not stop the walk.
                    if (cnt > 10000) ExceptionLogger.LogException(new Exception("loopcount timeout"));
                    current = current.Twin.Next;
                    hes.Add(current);
                }
                return hes;
            }
        }

        public VertexAttributes Attributes
        {
            get { return attributes; }
        }
        public string Name
        {
            get { return "v" + index; }
        }

        public void Print()
        {
            Console.WriteLine(Name + ":  (" + Pos.x + "," + Pos.y + ")");
        }
    }
}
