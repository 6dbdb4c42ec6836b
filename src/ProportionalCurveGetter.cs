/*
 * Chooses curves from the arrangement's optimcurves at random. Each draw is weighted by the
 * curve's penalty field, which ComboScorer.Score resets to 0 and its scorers then add to.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CurvedNonogramsGenerator
{
    /// <summary>
    /// Picks the added curves (optimcurves) with a probability proportional to their penalty, uniformly when no curve has one.
    /// </summary>
    public class ProportionalCurveGetter : ICurveGetter
    {
        public Bezier GetCurve(BezierArrangement arrangement)
        {
            return GetCurves(arrangement, 1)[0];
        }

        // the curves are all different while there are enough candidates
        public List<Bezier> GetCurves(BezierArrangement arrangement, int number)
        {
            // Distinct keeps a curve that optimcurves lists twice from getting a double share of
            // the draws.
            List<Bezier> candidates = arrangement.optimcurves.Distinct().ToList();
            if (candidates.Count == 0)
            {
                ExceptionLogger.LogException(new Exception("no curves to optimize"));
            }
            List<Bezier> chosen = new List<Bezier>();
            List<Bezier> pool = new List<Bezier>();
            // A drawn curve leaves the pool, and the pool refills with every candidate once it is
            // empty. With two candidates and number 3, the first two picks differ and the third
            // may repeat either.
            while (chosen.Count < number)
            {
                if (pool.Count == 0)
                {
                    pool.AddRange(candidates);
                }
                Bezier pick = _pickProportional(pool);
                pool.Remove(pick);
                chosen.Add(pick);
            }
            return chosen;
        }

        private static Bezier _pickProportional(List<Bezier> pool)
        {
            double total = pool.Sum(b => b.penalty);
            if (total <= 0)
            {
                return pool[Program.rand.Next(pool.Count)];
            }
            // With penalties 1 and 3, r lies in [0, 4), and an r below 1 ends on the first curve.
            // If rounding leaves r at or above 0, the return after the loop applies.
            double r = Program.rand.NextDouble() * total;
            foreach (Bezier b in pool)
            {
                r -= b.penalty;
                if (r < 0)
                {
                    return b;
                }
            }
            return pool.Last(b => b.penalty > 0);
        }
    }
}
