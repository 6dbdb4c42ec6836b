/*
 * Checks the scoring and optimisation steps on arrangements the program has already extended:
 * ComboScorer totals and markers, penalty resets between scorings, penalty-driven choice of added
 * curves, simulated annealing, pair optimisation, and the face-area scorer after breaking. Most
 * tests call RunAndLoad with the same lens.svg arguments, so the program runs once and each test
 * loads a fresh copy of its saved.xml after the statics are reset with seed 5. A test can
 * therefore change its loaded arrangement without affecting the others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace CurvedNonogramsGenerator.Tests
{
    public class ScoringAndAnnealingTests
    {
        private static ComboScorer Scorer(BezierArrangement arrangement, string weights)
        {
            // thresholds are parsed from Program.THRESHOLDSTRING against the arrangement's frame,
            // and the weights come from the given comma list of six values.
            return ComboScorer.FromStrings(Program.HandleThresholdString(Program.THRESHOLDSTRING, arrangement.dcel.boundingrect), weights);
        }

        [Fact]
        public void TheComboScoreIsMadeOfTheWeightedScorersOnly()
        {
            // the extensions of the lens meet the drawing and each other at angles below the 20 degree threshold
            BezierArrangement arrangement = Fixtures.RunAndLoad("lens.svg", "-me", "temp=0", "seed=5");
            // three of the weights are non-zero, so exactly three scorers are expected below, in
            // the order checked next.
            ComboScorer scorer = Scorer(arrangement, "0,1,2,0,1,0");

            ScoreBundle bundle = scorer.Score(arrangement);

            Assert.Equal(new[] { "VertexAngleScorer", "FaceAreaScorer", "StraightCurvedScorer" }, bundle.scores.Select(score => score.Item1));
            // the sum is compared with its parts to 9 decimal places, as floating-point addition
            // may differ in the last bits.
            Assert.Equal(bundle.scores.Sum(score => score.Item2), bundle.sum, 9);
            // a positive angle share shows the low-angle crossings are penalised, and the marked
            // vertices must carry that scorer's colour.
            Assert.True(bundle.scores[0].Item2 > 0);
            Assert.Contains(scorer.GetMarkers().markedvertices, marked => marked.Item2 == VertexAngleScorer.COLOR);
            // the default weight string scores this same arrangement at exactly 0.
            Assert.Equal(0, ComboScorer.FromStrings(Program.HandleThresholdString(Program.THRESHOLDSTRING, arrangement.dcel.boundingrect), Program.WEIGHTSTRING).Score(arrangement).sum);

            // -wone weighs every scorer
            string weights = Program.WEIGHTSTRING;
            // parsing rewrites the static WEIGHTSTRING, which is restored afterwards so later
            // readers of Program.WEIGHTSTRING see the value saved above.
            Program.ParseCommandLineArguments(new[] { "indir=" + Program.OUTPUTDIR, "file=lens.svg", "-wone" });
            Assert.Equal(5, Scorer(arrangement, Program.WEIGHTSTRING).Score(arrangement).scores.Count);
            Program.WEIGHTSTRING = weights;
        }

        [Fact]
        public void ScoringResetsThePenaltiesFirst()
        {
            BezierArrangement arrangement = Fixtures.RunAndLoad("lens.svg", "-me", "temp=0", "seed=5");
            ComboScorer scorer = Scorer(arrangement, "1,1,1,1,1,1");

            scorer.Score(arrangement);
            List<double> penalties = arrangement.curves.Select(b => b.penalty).ToList();
            scorer.Score(arrangement);

            // at least one penalty must be positive, or two equal lists of zeros would prove
            // nothing about resetting.
            Assert.Contains(penalties, penalty => penalty > 0);
            // a second scoring leaves the same penalties rather than adding to them.
            Assert.Equal(penalties, arrangement.curves.Select(b => b.penalty));
        }

        [Fact]
        public void TheCurveGetterPicksAddedCurvesByPenalty()
        {
            BezierArrangement arrangement = Fixtures.RunAndLoad("lens.svg", "-me", "temp=0", "seed=5");
            Bezier drawn = arrangement.curves.First(b => !arrangement.optimcurves.Contains(b));
            Bezier heavy = arrangement.optimcurves[2];
            // the drawn curve gets the larger penalty, yet every pick must be the added curve, as
            // only curves in optimcurves are candidates.
            drawn.penalty = 100;
            heavy.penalty = 5;
            ProportionalCurveGetter getter = new ProportionalCurveGetter();

            for (int i = 0; i < 10; i++)
            {
                Assert.Same(heavy, getter.GetCurve(arrangement));
            }
            // asking for two gives the heaviest first and then a different added curve, so no
            // curve is returned twice.
            List<Bezier> two = getter.GetCurves(arrangement, 2);
            Assert.Same(heavy, two[0]);
            Assert.NotSame(heavy, two[1]);
            Assert.Contains(two[1], arrangement.optimcurves);
        }

        [Fact]
        public void AnnealingKeepsTheDrawingAndAValidArrangement()
        {
            BezierArrangement arrangement = Fixtures.RunAndLoad("lens.svg", "-me", "temp=0", "seed=5");
            List<string> drawn = arrangement.curves.Where(b => !arrangement.optimcurves.Contains(b)).Select(b => b.Name).ToList();

            // annealing works on the loaded copy; the checks below compare it with the drawn names
            // and added count taken before.
            BezierArrangement annealed = Optimizer.SimulatedAnnealing(arrangement, 2, 0.5, Scorer(arrangement, "1,1,1,1,1,1"), new ProportionalCurveGetter());

            Assert.True(IntegrityChecker.CheckEverything(annealed, false));
            Assert.All(drawn, name => Assert.NotNull(annealed.findBezier(name)));
            Assert.Equal(arrangement.optimcurves.Count, annealed.optimcurves.Count);
            Assert.All(annealed.optimcurves, added => Assert.True(added.IsEndSegment));
        }

        [Fact]
        public void PairOptimisationBreaksAddedCurvesAtCrossingsAndKeepsThemSmooth()
        {
            string dir = Fixtures.NewDir("lens.svg");
            // a fresh folder keeps this run apart from the cached lens runs, which use other
            // arguments.
            string output = Fixtures.Run(dir, "file=lens.svg", "-me", "pairits=2", "weights=1,1,1,1,1,1", "temp=0", "seed=5");
            Assert.Contains("Optimizing curve pair", output);
            // the run happened in another process, so the statics are reset here before loading
            // what it saved.
            Fixtures.ResetIn(5, dir);
            BezierArrangement optimised = XMLHandler.LoadFullArrangement(dir + "saved.xml");
            Assert.True(IntegrityChecker.CheckEverything(optimised, false));

            // no added curve runs on through a crossing: it ends there, and the next piece goes on in (about) the same direction
            int joints = 0;
            foreach (Vertex crossing in optimised.BezierIntersections)
            {
                // halfedges with no corresponding Bezier give null and are dropped, and drawn
                // curves are left out.
                List<Bezier> through = crossing.AllIncedentEdges.Select(he => he.Attributes.CorrespondingBezier)
                    .Where(b => b != null && optimised.optimcurves.Contains(b)).ToList();
                // a repeated curve would mean one added curve passes through this crossing instead
                // of ending there.
                Assert.Equal(through.Count, through.Distinct().Count());
                // only pieces whose last control point is the crossing and which lie off the frame
                // have a next piece to join, so only these are checked.
                foreach (Bezier piece in through.Where(b => b.getControlPoint(3).Equals(crossing.Pos) && !Fixtures.OnFrame(optimised, crossing.Pos)))
                {
                    Assert.True(piece.IsG1Continuous(piece.PolyBezier.getCurve(piece.PolyIndex + 1), 1, 0, 1));
                    joints++;
                }
            }
            // the count makes sure the loop tested at least one joint.
            Assert.True(joints > 0);
        }

        [Fact]
        public void FaceAreaFollowsBrokenPiecesThatEndAtTheirCurvesStart()
        {
            // breaking the house's added curves leaves halfedges that end at t = 0 of their curve
            BezierArrangement arrangement = Fixtures.RunAndLoad("house.svg", "-me", "temp=0", "seed=1");
            ComboScorer scorer = Scorer(arrangement, "1,1,1,1,1,1");

            arrangement.BreakArrangement(scorer);
            ScoreBundle bundle = scorer.Score(arrangement);

            Assert.True(bundle.scores.Single(score => score.Item1 == "FaceAreaScorer").Item2 > 0);
        }
    }
}
