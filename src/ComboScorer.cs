using System;
using System.Collections.Generic;
using System.Linq;

namespace CurvedNonogramsGenerator
{
    /// <summary>
    /// Scores an arrangement with every scorer whose weight is not 0.
    /// </summary>
    public class ComboScorer
    {
        private List<IScorer> scorers = new List<IScorer>();

        /// <summary>
        /// Both strings are comma separated. The thresholds are the seven values of Program.HandleThresholdString;
        /// the weights are those of vertex distance, intersection angle, face area, face compactness,
        /// straight/curved distance and face shape. Missing weights count as 0.
        /// </summary>
        public static ComboScorer FromStrings(string thresholds, string weights)
        {
            // Program.cult keeps the decimal separator independent of the machine's locale. A
            // malformed value throws FormatException. Thresholds need seven values whenever the
            // face shape weight is set.
            List<double> t = thresholds.Split(',').Select(s => Double.Parse(s, Program.cult)).ToList();
            List<double> w = weights.Split(',').Select(s => Double.Parse(s, Program.cult)).ToList();
            while (w.Count < 6)
            {
                w.Add(0);
            }

            ComboScorer combo = new ComboScorer();
            if (w[0] != 0)
            {
                combo.scorers.Add(new VertexPenaltyScorer(t[0], w[0]));
            }
            if (w[1] != 0)
            {
                combo.scorers.Add(new VertexAngleScorer(t[1], w[1]));
            }
            // Area and compactness share one scorer, added once when either weight is nonzero.
            if (w[2] != 0 || w[3] != 0)
            {
                combo.scorers.Add(new FaceAreaScorer(t[2], t[3], w[2], w[3]));
            }
            if (w[4] != 0)
            {
                // The sixth threshold is truncated to an int, so 3.7 becomes 3.
                combo.scorers.Add(new StraightCurvedScorer(w[4], (int)t[5]));
            }
            if (w[5] != 0)
            {
                // This field is static, so the last combo built sets it for every FaceShapeScorer.
                FaceShapeScorer.BOUNDDISTTHRESHOLD = t[4];
                combo.scorers.Add(new FaceShapeScorer(w[5], t[6]));
            }
            return combo;
        }

        public ScoreBundle Score(BezierArrangement arrangement)
        {
            // the scorers add to the penalties, which are read as this arrangement's
            foreach (Bezier b in arrangement.curves)
            {
                b.penalty = 0;
            }
            // Scores keep the order of the weights.
            List<(string, double)> scores = new List<(string, double)>();
            foreach (IScorer scorer in scorers)
            {
                scores.Add((scorer.Name, scorer.Score(arrangement)));
            }
            return new ScoreBundle(scores);
        }

        public Markers GetMarkers()
        {
            Markers markers = new Markers();
            foreach (IScorer scorer in scorers)
            {
                markers.Join(scorer.GetMarkers());
            }
            return markers;
        }
    }
}
