/*
 * Scores faces whose outline folds back on itself, meaning two corners that lie far apart along
 * the boundary but close together in the plane. For each face with an outer component, it walks
 * the outer cycle forward through Next and stores, for each half-edge, the distance from the start
 * to its origin. It then walks backward through Prev and stores the distance from each origin
 * forward to the start. For every pair of half-edges in the boundary list, it takes the shorter
 * way around the cycle between their origins, skips pairs closer than BOUNDDISTTHRESHOLD, and
 * divides by their straight-line distance. The largest ratio above threshold adds its squared
 * excess times weight to the score and to both half-edges' Bézier penalties, and a marker
 * half-edge joins the two origins.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CurvedNonogramsGenerator
{
    class FaceShapeScorer : IScorer
    {
        // minimum distance between 2 face corners (distance along the cycle / 2)
        public static double BOUNDDISTTHRESHOLD;
        public double threshold;
        public double weight;

        public string Name
        {
            get
            {
                return "FaceShapeScorer";
            }
        }

        public double Weight
        {
            get
            {
                return weight;
            }
        }

        public FaceShapeScorer(double weight, double threshold)
        {
            this.threshold = threshold;
            this.weight = weight;
            this.markers = new Markers();
        }
        Markers markers;

        public Markers GetMarkers()
        {
            return markers;
        }

        public double Score(BezierArrangement arrangement)
        {
            markers.Reset();
            double score = 0;
            foreach (Face f in arrangement.dcel.FaceList)
            {
                // consider only inner faces
                if (f.OuterComponent != null)
                {
                    HalfEdge outerHe = f.OuterComponent;
                    double cycledistance = 0;
                    int counter = 0;
                    // assuming unlappingContour, this is at most the number of vertices of the graph
                    int maxnumvertices = outerHe.Attributes.Boundary.Count();
                    // distance along cycle
                    Dictionary<HalfEdge, double> distanceAlongCycle = new Dictionary<HalfEdge, double>();

                    // nearest beziers along outer contour, clockwise
                    List<Bezier> incbeziers = new List<Bezier>();
                    HalfEdge lastedge = outerHe;
                    // The start half-edge's origin is the reference point, at distance 0.
                    distanceAlongCycle.Add(outerHe, 0);
                    while(lastedge.Next != outerHe){
                        counter++;
                        // Reports a timeout once the walk exceeds the boundary size by more than 5
                        // steps, which catches a Next chain that never returns to outerHe.
                        if(counter > maxnumvertices + 5)
                        {
                            ExceptionLogger.LogException(new Exception("Boundary traversal time-out"));
                        }
                        if(lastedge.Attributes.CorrespondingBezier != null && !incbeziers.Contains(lastedge.Attributes.CorrespondingBezier))
                        {
                            incbeziers.Add(lastedge.Attributes.CorrespondingBezier);
                        }
                        cycledistance += lastedge.Length;
                        // The guard keeps Add from throwing if the same half-edge is reached
                        // twice.
                        if (!distanceAlongCycle.ContainsKey(lastedge.Next))
                        {
                            distanceAlongCycle.Add(lastedge.Next, cycledistance);
                        }
                        lastedge = lastedge.Next;
                    }
                    // The loop stops before it processes the final half-edge, so that half-edge's
                    // Bézier is collected here.
                    if (lastedge.Attributes.CorrespondingBezier != null && !incbeziers.Contains(lastedge.Attributes.CorrespondingBezier))
                    {
                        incbeziers.Add(lastedge.Attributes.CorrespondingBezier);
                    }

                    // distance to next edge, counterclockwise
                    Dictionary<HalfEdge, double> distanceBackAlongCycle = new Dictionary<HalfEdge, double>();
                    counter = 0;
                    // lastedge is now the final half-edge, whose Next is outerHe; outerHe's origin
                    // is the start, so its distance is 0 in both directions.
                    distanceBackAlongCycle.Add(lastedge.Next, 0);
                    double distbac = 0;
                    while (lastedge != outerHe)
                    {
                        counter++;
                        if (counter > maxnumvertices + 5)
                        {
                            ExceptionLogger.LogException(new Exception("Boundary traversal time-out"));
                        }
                        // Each entry is the length from that half-edge's origin forward to the
                        // start, so its forward and back distances add up to the cycle length.
                        distbac += lastedge.Length;

                        if (!distanceBackAlongCycle.ContainsKey(lastedge))
                        {
                            distanceBackAlongCycle.Add(lastedge, distbac);
                        }
                        lastedge = lastedge.Prev;
                    }

                    double max = 0;
                    HalfEdge maxe1 = null;
                    HalfEdge maxe2 = null;
                    List<HalfEdge> boundary = outerHe.Attributes.Boundary.ToList();
                    // Every half-edge in Boundary must have been reached by both walks; otherwise
                    // the dictionary lookups below throw.
                    for (int i = 0; i < boundary.Count; i++)
                    {
                        for (int j = 0; j < i; j++)
                        {
                            // This is the shorter way around the cycle: either the direct
                            // difference of positions, or the route through the start, where each
                            // point takes its nearer side.
                            double traveldist = Math.Min(Math.Abs(distanceAlongCycle[boundary[i]] - distanceAlongCycle[boundary[j]]),
                                Math.Min(distanceAlongCycle[boundary[i]], distanceBackAlongCycle[boundary[i]]) +
                                Math.Min(distanceAlongCycle[boundary[j]], distanceBackAlongCycle[boundary[j]]));
                            
                            if(traveldist < BOUNDDISTTHRESHOLD)
                            {
                                // ignore close points 
                                continue;
                            }

                            double dist = GeomOperations.PointDistance(boundary[i].Origin.Pos, boundary[j].Origin.Pos);
                            // Coincident origins are skipped so the ratio never divides by zero.
                            if(dist == 0)
                            {
                                continue;
                            }
                            // Example: corners 10 apart along the boundary and 2 apart in the
                            // plane give a ratio of 5; with threshold 3 and weight 1, the score
                            // gains (5−3)² = 4.
                            double ratio_closedist_distondual =  traveldist / dist;
                            if(ratio_closedist_distondual > max)
                            {
                                max = ratio_closedist_distondual;
                                maxe1 = boundary[i];
                                maxe2 = boundary[j];
                            }
                        }
                    }

                    if (max > threshold)
                    {
                        double scorecontribution = Math.Pow(max - threshold,2) * this.weight;
                        score += scorecontribution;
                        if(maxe1.Attributes.CorrespondingBezier != null)
                        {
                            maxe1.Attributes.CorrespondingBezier.penalty += scorecontribution;
                        }
                        if (maxe2.Attributes.CorrespondingBezier != null)
                        {
                            maxe2.Attributes.CorrespondingBezier.penalty += scorecontribution;
                        }

                        // The twins are linked before the origins are set because the Origin
                        // setter reads Target through Twin. Setting virtualedge2's origin last
                        // lets both bounding boxes be computed. This pair exists only to be drawn
                        // as a marker between the two corners.
                        HalfEdge virtualedge1 = new HalfEdge();
                        HalfEdge virtualedge2 = new HalfEdge();
                        virtualedge1.Twin = virtualedge2;
                        virtualedge2.Twin = virtualedge1;
                        virtualedge1.Origin = maxe1.Origin;
                        virtualedge2.Origin = maxe2.Origin;
                        markers.markedhalfedges.Add((virtualedge1, "yellow"));
                    }
                }
            }
            return score;
        }

        
    }
}
