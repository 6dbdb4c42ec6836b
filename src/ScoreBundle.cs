using System.Collections.Generic;
using System.Linq;

namespace CurvedNonogramsGenerator
{
    /// <summary>
    /// The named partial scores of an arrangement and their sum.
    /// </summary>
    public class ScoreBundle
    {
        public List<(string, double)> scores;
        public double sum;

        public ScoreBundle(List<(string, double)> scores)
        {
            this.scores = scores;
            // The sum is taken once here, so later changes to the scores list are not reflected in
            // it.
            this.sum = scores.Sum(score => score.Item2);
        }

        public override string ToString()
        {
            return sum + " (" + string.Join(", ", scores.Select(score => score.Item1 + ": " + score.Item2)) + ")";
        }
    }
}
