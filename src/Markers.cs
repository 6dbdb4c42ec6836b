/*
 * Collects annotations to draw over an arrangement: vertices, faces, half-edges, Bezier curves and
 * point-and-number pairs, each paired with a string, plus text markers. Reset empties all six
 * lists, and Join appends another instance's entries, so markers from several sources can be
 * merged into one collection.
 */
using System.Collections.Generic;

namespace CurvedNonogramsGenerator
{
    public class Markers
    {

        public void Reset()
        {
            markedvertices.Clear();
            markedfaces.Clear();
            markedhalfedges.Clear();
            markedbeziers.Clear();
            markedcircles.Clear();
            text.Clear();
        }

        /// <summary>
        /// Appends the other instance's entries after this one's and leaves the other instance's
        /// lists unchanged.
        /// </summary>
        public void Join(Markers other)
        {
            this.markedvertices.AddRange(other.markedvertices);
            this.markedfaces.AddRange(other.markedfaces);
            this.markedhalfedges.AddRange(other.markedhalfedges);
            this.markedbeziers.AddRange(other.markedbeziers);
            this.markedcircles.AddRange(other.markedcircles);
            this.text.AddRange(other.text);
        }

        public List<(Vertex, string)> markedvertices = new List<(Vertex, string)>();
        public List<(Face, string)> markedfaces = new List<(Face, string)>();
        public List<(HalfEdge, string)> markedhalfedges = new List<(HalfEdge, string)>();
        public List<(Bezier, string)> markedbeziers = new List<(Bezier, string)>();
        public List<((Point, double), string)> markedcircles = new List<((Point, double), string)>();

        public List<TextMarker> text = new List<TextMarker>(); 

    }
}
