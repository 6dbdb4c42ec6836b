/*
 * Scores an arrangement by how far the curvature distribution of the curves in optimcurves lies
 * from that of all other curves. Both sets of curvature samples are binned into
 * HISTOGRAMCATEGORIES bins, and each histogram vector is normalized. The score is the distance
 * between the two vectors times weight.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CurvedNonogramsGenerator
{
    class StraightCurvedScorer : IScorer
    {
        public string Name
        {
            get { return "StraightCurvedScorer"; }
        }

        public double weight;
        public double Weight { get => weight; }
        Markers markers = new Markers();

        public StraightCurvedScorer(double weight,int numbins)
        {
            // numbins is stored in a static field of BezierArrangement, so it sets the bin count
            // for every histogram built afterwards, whichever scorer builds it.
            BezierArrangement.HISTOGRAMCATEGORIES = numbins;
            this.weight = weight;
        }

        public Markers GetMarkers()
        {
            return markers;
        }

        public double Score(BezierArrangement arrangement)
        {
            List<double> currentcurvatures = new List<double>();
            List<double> outputcurvatures = new List<double>();

            foreach (Bezier b in arrangement.curves)
            {

                if (arrangement.optimcurves.Contains(b))
                {
                    outputcurvatures.AddRange(b.curvatures);
                }
                else
                {
                    currentcurvatures.AddRange(b.curvatures);
                }
            }

            // MakeHistogram leaves its result in the static BezierArrangement.histogram, which is
            // read right after, so these two steps must stay together.
            BezierArrangement.MakeHistogram(currentcurvatures, BezierArrangement.HISTOGRAMCATEGORIES);

            List<double> cathistogram = BezierArrangement.histogram;

            List<double> opthistogram = BezierArrangement._fillHistogram(outputcurvatures, BezierArrangement.HISTOGRAMCATEGORIES);
            double dist = GeomOperations.VectorDist(GeomOperations.Normalize(cathistogram.ToArray()), GeomOperations.Normalize(opthistogram.ToArray()));

            Console.WriteLine("Unweighted Straight/Curved score is " + dist);


            return weight * dist;
        }
    }
}
