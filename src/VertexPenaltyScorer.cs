/*
 * Scores how closely vertices crowd together: it gathers the Bezier intersection vertices plus any
 * DCEL vertex keyed at an ECE point, then checks every pair. Each pair closer than threshold adds
 * its shortfall to the score and marks both vertices when weight is positive. It also raises the
 * penalty of the curves on their incident edges. Markers are rebuilt on each call, but curve
 * penalties only accumulate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CurvedNonogramsGenerator
{
    class VertexPenaltyScorer : IScorer
    {
        public static string COLOR = "purple";

        /// <summary>
        /// Pairs at exactly this distance add nothing.
        /// </summary>
        public double threshold;
        private Markers markers;
        public double weight;

        public VertexPenaltyScorer(double threshold, double weight)
        {
            this.threshold = threshold;
            this.weight = weight;
            this.markers = new Markers();
        }

        public string Name { get {
                return "VertexPenaltyScorer";
        } }
        public double Weight { get {
                return this.weight;
        } }
        public Markers GetMarkers()
        {
            return this.markers;
        }
        public double Score(BezierArrangement arrangement)
        {
            this.markers.Reset();

            double score = 0;
            List<Vertex> list = new List<Vertex>();
            list.AddRange(arrangement.BezierIntersections);
            // Only ECE points matching a DCEL vertex key count, and each vertex is kept once.
            foreach(Point pt in arrangement.ECEpoints)
            {
                //matching point to existing vertex
                if (arrangement.dcel.vertices.ContainsKey(pt) && !list.Contains(arrangement.dcel.vertices[pt]))
                    list.Add(arrangement.dcel.vertices[pt]);
            }
            // Each unordered pair is checked once (j < i).
            for(int i=0; i<list.Count();i++)
            {
                for(int j = 0; j < i; j++)
                {
                    var len = GeomOperations.VectorLength(GeomOperations.PointDiff(list[i].Pos, list[j].Pos));
                    if (len < this.threshold)
                    {
                        // Example: threshold 10 and distance 4 give 6; with weight 0.5 the score
                        // and each nearby curve's penalty grow by 3.
                        var increasescore = this.threshold - len;
                        score += increasescore;
                        //markers and penalties of beziers
                        if(this.weight > 0.0)
                        {
                            this.markers.markedvertices.Add((list[i], COLOR));
                            this.markers.markedvertices.Add((list[j], COLOR));
                        }
                        //find nearby beziers
                        var relattrs = new List<Bezier>();
                        foreach(var edge in list[i].AllIncedentEdges)
                        {
                            if(edge.Attributes.CorrespondingBezier != null)
                                relattrs.Add(edge.Attributes.CorrespondingBezier);
                        }
                        foreach (var edge in list[j].AllIncedentEdges)
                        {
                            if (edge.Attributes.CorrespondingBezier != null)
                                relattrs.Add(edge.Attributes.CorrespondingBezier);
                        }
                        // A curve touching both vertices is penalized once per pair.
                        relattrs = relattrs.Distinct().ToList();
                        foreach(var crv in relattrs)
                        {
                            // Added to the curve's existing penalty; nothing here resets it.
                            crv.penalty += this.weight * increasescore;
                        }
                    }
                }
            }

            // A vertex in several close pairs was added once per pair.
            this.markers.markedvertices = this.markers.markedvertices.Distinct().ToList();
            return this.weight * score;
        }
    }
}
