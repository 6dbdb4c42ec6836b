/*
 * Scores a Bezier arrangement by the sharpest angle at its vertices. Curve intersections and
 * ECE-point vertices are checked. At each one, the smallest non-zero angle between neighbouring
 * incident edges below the threshold adds its shortfall to the penalty and marks the vertex. Every
 * curve through that vertex also gets the weighted shortfall added to its own penalty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CurvedNonogramsGenerator
{
    class VertexAngleScorer : IScorer
    {
        double threshold;
        Markers markers;
        public static string COLOR = "orange";
        public string Name => "VertexAngleScorer";
        public double weight;

        public double Weight => weight;

        public VertexAngleScorer(double threshold, double weight)
        {
            this.threshold = threshold;
            this.weight = weight;
            this.markers = new Markers();
        }
        public double Score(BezierArrangement arrangement)
        {
            double penalty = 0;
            // Markers are cleared on each call, so they show only the latest scoring.
            markers.Reset();

            List<Vertex> Vertices = new List<Vertex>();
            Vertices.AddRange(arrangement.BezierIntersections);
            foreach (Point p in arrangement.ECEpoints)
            {
                // An ECE point counts only if it is a DCEL vertex, and a vertex already listed as
                // an intersection is not added twice.
                if (arrangement.dcel.vertices.ContainsKey(p) && !Vertices.Contains(arrangement.dcel.vertices[p]))
                    Vertices.Add(arrangement.dcel.vertices[p]);
            }



            foreach (Vertex v in Vertices)
            {
                List<Bezier> beziers = new List<Bezier>();

                List<HalfEdge> adjecentEdges = v.AllIncedentEdges;
                foreach (HalfEdge h in adjecentEdges)
                {
                    if (h.Attributes.CorrespondingBezier != null)
                        beziers.Add(h.Attributes.CorrespondingBezier);
                }
                // Several half-edges can belong to the same curve, so curves are deduplicated to
                // charge each one only once per vertex.
                beziers = beziers.Distinct().ToList();
                

                double minAngle = 360;
                // Edges come in rotation order, so consecutive pairs give the angles between
                // neighbours. The pair after the loop closes the circle from the last edge to the
                // first. Zero angles are skipped.
                for (int i = 1; i < adjecentEdges.Count; i++)
                {
                    double angle = GeomOperations.VectorAngle(adjecentEdges[i - 1].Origin.Pos, adjecentEdges[i-1].DirectionPoint, adjecentEdges[i].Origin.Pos, adjecentEdges[i].DirectionPoint);
                    if (angle < minAngle && angle != 0) minAngle = angle;
                }
                double angle2 = GeomOperations.VectorAngle(adjecentEdges[adjecentEdges.Count - 1].Origin.Pos, adjecentEdges[adjecentEdges.Count-1].DirectionPoint, adjecentEdges[0].Origin.Pos,adjecentEdges[0].DirectionPoint);
                if (angle2 < minAngle && angle2 != 0) minAngle = angle2;

                if (minAngle < threshold)
                {
                    // With threshold 30 and a smallest angle of 20, the shortfall is 10. It adds
                    // 10 to the raw penalty and weight × 10 to each curve at this vertex.
                    double badness = threshold - minAngle;
                    penalty += badness;

                    markers.markedvertices.Add((v, COLOR));
                    foreach (Bezier bez in beziers)
                        bez.penalty += weight * badness;
                }
            }
            // The sum is scaled once here, so the return value equals the total added to all
            // curves' penalties only when each vertex has exactly one curve.
            return weight * penalty;
        }

        public Markers GetMarkers()
        {
            return markers;
        }
    }
}
