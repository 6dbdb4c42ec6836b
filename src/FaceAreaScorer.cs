/*
 * Scores an arrangement by penalizing faces that are too small or too elongated. For each face
 * with an outer component, it walks that component's boundary list and sums a signed shoelace area
 * and the perimeter. A straight half-edge adds one segment; a Bézier-backed half-edge is sampled
 * into NUMLINES chords between the curve parameters closest to its ends. An area below threshold,
 * or a compactness (area over perimeter squared) below compactnessThreshold, adds the shortfall to
 * the score, adds it weighted to the penalty of each distinct incident Bézier, and marks the face.
 * Markers and compactnessScore are reset at the start of each Score call, so GetMarkers reflects
 * the last call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CurvedNonogramsGenerator
{
    class FaceAreaScorer : IScorer
    {
        /// <summary>
        /// Number of chords per Bézier half-edge; more chords give a closer area and perimeter at a
        /// higher cost.
        /// </summary>
        private const int NUMLINES = 50;
        public double threshold;
        public double compactnessThreshold;
        public double compactnessScore = 0;
        public static string AREACOLOR = "red";
        public static string COMPACTNESSCOLOR = "yellow";
        Markers markers;

        public double areaweight;
        public double compactnessweight;

        public string Name
        {
            get
            {
                return "FaceAreaScorer";
            }
        }

        /// <summary>
        /// Reports only the area weight; the compactness weight is applied inside Score.
        /// </summary>
        public double Weight
        {
            get
            {
                return areaweight;
            }
        }

        public FaceAreaScorer(double threshold, double compactnessThreshold, double areaweight, double compactnessweight)
        {
            this.threshold = threshold;
            this.compactnessThreshold = compactnessThreshold;
            this.areaweight = areaweight;
            this.compactnessweight = compactnessweight;
            this.markers = new Markers();
        }

        public double Score(BezierArrangement arrangement)
        {
            markers.Reset();
            double distancefrombestthreshold = 0;
            compactnessScore = 0;

            foreach (Face f in arrangement.dcel.FaceList)
            {
                if (f.OuterComponent != null)
                {
                    double facearea = 0;
                    double perimeter = 0;
                    List<HalfEdge> hedges = f.OuterComponent.Attributes.Boundary;
                    List<Bezier> incbeziers = new List<Bezier>();
                    foreach (HalfEdge he in hedges)
                    {
                        // Each segment adds (x_origin − x_target)(y_origin + y_target)/2, the
                        // trapezoid term of the shoelace formula. Summed over the closed cycle
                        // this gives the signed area, whose sign depends on orientation and is
                        // removed later by Math.Abs.
                        if(he.Attributes.CorrespondingBezier == null)
                        {
                            // compute as linear edge
                            double area = (he.Origin.Pos.x - he.Target.Pos.x) * (he.Origin.Pos.y + he.Target.Pos.y) * 0.5;
                            facearea += area;
                            perimeter += GeomOperations.VectorLength(GeomOperations.PointDiff(he.Target.Pos, he.Origin.Pos));
                        } else
                        {
                            // approximate by lines:
                            incbeziers.Add(he.Attributes.CorrespondingBezier);
                            Bezier corbez = he.Attributes.CorrespondingBezier;
                            // t2 may be smaller than t1; delt is then negative and the curve is
                            // sampled backwards, following the half-edge's direction.
                            double t1 = corbez.ClosestT(he.Origin.Pos);
                            double t2 = corbez.ClosestT(he.Target.Pos);
                            double delt = (t2 - t1) / NUMLINES;
                            Point lastpoint = corbez[t1];
                            for (int i = 1; i <= NUMLINES; i++)
                            {
                                // The last sample uses t2 exactly, so rounding in t1 + i·delt
                                // cannot leave a gap. Example: t1=0.2 and t2=0.7 give delt=0.01
                                // and samples 0.21, 0.22, …, 0.7.
                                double t = i == NUMLINES ? t2 : t1 + i * delt;
                                Point point = corbez[t];
                                double area = (lastpoint.x - point.x) * (lastpoint.y + point.y) * 0.5;
                                facearea += area;
                                perimeter += GeomOperations.VectorLength(GeomOperations.PointDiff(lastpoint, point));
                                lastpoint = point;
                            }
                        }
                    }
                    // Several half-edges can share one Bézier; Distinct keeps each curve from
                    // being penalized more than once per face and criterion.
                    incbeziers = incbeziers.Distinct().ToList();
                    facearea = Math.Abs(facearea);
                    if (facearea < threshold)
                    {
                        double distancefrombestthresh = threshold - facearea;
                        distancefrombestthreshold += distancefrombestthresh;
                        // mark face with red
                        if (areaweight > 0)
                        {
                            markers.markedfaces.Add((f, AREACOLOR));
                        }
                        foreach (Bezier beztopunish in incbeziers)
                        {
                            // Example: threshold 10, area 4 and areaweight 2 add 2·6 = 12 to each
                            // incident Bézier.
                            beztopunish.penalty += this.areaweight * distancefrombestthresh;
                        }
                    }

                    // Example: a square of side 2 has area 4 and perimeter 8, so its compactness
                    // is 4/64 = 0.0625; a circle reaches the maximum, 1/(4π) ≈ 0.0796.
                    double compactness = facearea / Math.Pow(perimeter, 2);
                    if (compactness < compactnessThreshold)
                    {
                        double distancefrombestthresh = (compactnessThreshold - compactness);
                        this.compactnessScore += distancefrombestthresh;
                        // mark face with yellow
                        if (compactnessweight > 0)
                        {
                            markers.markedfaces.Add((f, COMPACTNESSCOLOR));
                        }
                        foreach (Bezier beztopunish in incbeziers)
                        {
                            beztopunish.penalty += this.compactnessweight * distancefrombestthresh;
                        }
                    }
                }
            }
            // The returned value weights the two summed shortfalls; the per-Bézier penalties are
            // side effects on the Bézier objects.
            return areaweight * distancefrombestthreshold + compactnessweight * compactnessScore;
        }

        public Markers GetMarkers()
        {
            return markers;
        }
    }
}
