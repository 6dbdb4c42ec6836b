/*
 * Searches for a lower-scoring curve arrangement by simulated annealing, with a separate hill
 * climb over pairs of joined curves. Each SimulatedAnnealing step asks the curve getter for two
 * curves and builds one neighbor on a copy. Two end segments may be removed and handed to
 * CurveConnector, a single end segment is replaced through ChangeCurve, or an inner curve is cut
 * out by DisconnectCurve, which splits its polybezier and grows a new curve on each open end.
 * ChangeCurve and DisconnectCurve both rely on RandomizeCurve, which retries random placements
 * until the arrangement passes IntegrityChecker. Randomness comes from Program.rand, timing goes
 * to Program.timer, and Program.RESETFLAG carries a reset request from RandomizeCurve out through
 * SimulatedAnnealing.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace CurvedNonogramsGenerator
{
    class Optimizer
    {
        /// <summary>
        /// Builds a neighbor in which one end curve of its polybezier is replaced by a randomized
        /// one. Returns null only when the curve cannot be removed while keeping integrity. If
        /// randomizing or the final check fails, the unchanged input arrangement is returned, and
        /// SimulatedAnnealing then scores the input itself.
        /// </summary>
        private static BezierArrangement ChangeCurve(BezierArrangement arrangement, string movbezname)
        {
            BezierArrangement changedarrange = BezierArrangement.CopyArrangement(arrangement);
            IntegrityChecker.CheckEverything(changedarrange, true);
            Bezier movbez = changedarrange.findBezier(movbezname);
            PolyBezier pol = movbez.PolyBezier;
            // Records which end is being replaced: true for the curve at index 0, false for the
            // last one. RandomizeCurve uses it to choose which control points to randomize and
            // where to insert the new curve.
            bool first = false;
            if (pol.getCurve(0) == movbez)
            {
                first = true;
            }
            else if (pol.getCurve(pol.Number_of_Curves - 1) == movbez)
            {
                first = false;
            }
            else
            {
                ExceptionLogger.LogException(new Exception("Cannot move this curve"));
            }
            //remove the chosen curve
            changedarrange.RemoveBezier(movbez, 0);
            // The curve is dropped from optimcurves as well; an entry under its name is added back
            // below once a replacement exists.
            changedarrange.optimcurves.Remove(movbez);

            bool valid = IntegrityChecker.CheckEverything(changedarrange, false);

            // If the removal breaks integrity, it is retried on a fresh copy with the curve's
            // half-edge list reversed first. A second failure gives null, which SimulatedAnnealing
            // treats as no neighbor; first keeps its value from the first try.
            if (!valid)
            {
                changedarrange = BezierArrangement.CopyArrangement(arrangement);
                movbez = changedarrange.findBezier(movbezname);
                pol = movbez.PolyBezier;

                movbez.halfedges.Reverse();

                changedarrange.RemoveBezier(movbez, 0);
                changedarrange.optimcurves.Remove(movbez);
                valid = IntegrityChecker.CheckEverything(changedarrange, true);

                if (!valid)
                {
                    return null;
                }
            }


            // RANDATTEMPTS caps the retries; null from RandomizeCurve means no placement passed
            // within them.
            changedarrange = RandomizeCurve(changedarrange, movbez, first, Program.RANDATTEMPTS, null, true);
            if (changedarrange == null)
            {
                return arrangement;
            }
            movbez = arrangement.findBezier(movbez.Name); //but stash the original one in the new arrangement;
            changedarrange.optimcurves.Add(movbez);

            // Final check on the assembled copy; on failure the input is returned, as in the case
            // above.
            if (!IntegrityChecker.CheckEverything(changedarrange, false))
            {
                return arrangement;
            }


            return changedarrange;
        }


        /// <summary>
        /// Places movbez at random and inserts it at the start (first is true) or the end of its
        /// polybezier, retrying until AddCurve succeeds and the arrangement passes
        /// IntegrityChecker. The first attempt works directly on the passed arrangement; each
        /// failed attempt restores a fresh copy of the snapshot taken on entry. A positive attempts
        /// value caps the tries and returns null when they run out. Zero means no cap, bounded only
        /// by Program.RESETITS when that is positive. randombox limits where the interior control
        /// point is drawn and defaults to the bounding rectangle.
        /// </summary>
        public static BezierArrangement RandomizeCurve(BezierArrangement arrangement, Bezier movbez, bool first, int attempts, Xml_Rect randombox = null, bool breakbox = true)
        {
            if (!IntegrityChecker.CheckEverything(arrangement, false))
            {
                Console.WriteLine("Corrupt arrangement to be copied");
            }

            // attempts = 0 switches the per-call cap off.
            bool attemptsenabled = true;
            if (attempts == 0)
            {
                attemptsenabled = false;
            }
            if (arrangement == null)
            {
                ExceptionLogger.LogException(new Exception("Arrangement is null"));
            }
            // Snapshot of the entry state, restored after every failed attempt; if even the copy
            // fails the check, no attempt is made and null is returned.
            BezierArrangement copy = BezierArrangement.CopyArrangement(arrangement);

            if (!IntegrityChecker.CheckEverything(copy, false))
            {
                return null;
            }

            if (randombox == null)
            {
                randombox = arrangement.dcel.boundingrect;
            }
            PolyBezier pol = movbez.PolyBezier; //to be inserted into
            Random rand = Program.rand;
            bool valid = false;
            int i = 0;
            while (!valid)
            {
                bool validoption = true;
                Program.timer.GetMillisecondsSinceLastChecked();
                // i is incremented inside this output, so the checks below see 1 on the first
                // attempt. With attempts = 3, attempts 1 to 3 run and the fourth pass returns
                // null.
                Console.WriteLine("Randomizing curve. Attempt " + (i++));

                if (i == 6)
                {
                    Console.WriteLine("break");
                }
                // Without a cap, once more than half of RESETITS attempts have run, the interior
                // point is drawn from the whole bounding rectangle instead of randombox. For
                // RESETITS = 40 the switch happens from attempt 21.
                if (!attemptsenabled)
                {
                    if (Program.RESETITS > 0)
                    {
                        if (i > Program.RESETITS / 2)
                        {
                            randombox = arrangement.dcel.boundingrect;
                        }
                    }
                }
                if (attemptsenabled)
                {
                    if (i > attempts)
                    {                       
                        return null;
                    }

                }
                // Past RESETITS uncapped attempts the call gives up and raises Program.RESETFLAG,
                // which makes SimulatedAnnealing return null after its current step.
                if (!attemptsenabled && Program.RESETITS > 0)
                {
                    if (i > Program.RESETITS)
                    {
                        Program.RESETFLAG = true;
                        return null;
                    }
                }
                // Past SAFETYRANDATTEMPTS uncapped attempts, and only when polybezier
                // self-intersections are not allowed globally, this curve gets
                // polyselfisectexcepted set. The flag stays set for all later attempts.
                if (!attemptsenabled && i > Program.SAFETYRANDATTEMPTS && !Program.ALLOWPOLYINTERSECTS)
                {
                    if (Program.SAFETYRANDATTEMPTS > 0)
                    {
                        movbez.polyselfisectexcepted = true;
                    }
                    
                }


                // Two random points per attempt: one from the bounding rectangle, indexed by a
                // random fraction in [0, 1), becomes control point 0 or 3. The other, drawn inside
                // randombox, becomes the control point next to it.
                double r1 = rand.NextDouble();

                Point randintstart = arrangement.dcel.boundingrect[r1];
                Point randintend = randombox.getRandomInternalPoint(0);
                Bezier randBez = null;

                // Replacing the first curve: control points 0 and 1 are random, point 3 stays at
                // the joint, and point 2 is placed along G1Vector2 from point 3 so the tangent
                // direction at the joint is kept. After clipping to the bounding rectangle, the
                // last piece is inserted at index 0.
                if (first)
                {
                    movbez.setControlPoint(0, randintstart);
                    movbez.setControlPoint(1, randintend);
                    movbez.setControlPoint(2, _RandomizeOppositePoint(movbez.G1Vector2, movbez.getControlPoint(3), arrangement.dcel.boundingrect));
                    movbez.UpdateBezierValues();
                    Program.DEBUGstashedarrange = arrangement;

                    List<Bezier> clips = Bezier.ClipBezier(movbez, arrangement.dcel.boundingrect, 0);

                    // No piece inside the rectangle fails this attempt without inserting anything
                    // into the polybezier.
                    if (clips.Count == 0)
                    {
                        validoption = false;
                    }
                    else
                    {
                        randBez = clips.Last();
                        pol.InsertCurve(0, randBez);
                    }
                }
                else
                {
                    // Mirror case for the last curve: points 3 and 2 are random, point 1 follows
                    // G1Vector1 from point 0, and the first clipped piece is appended.
                    movbez.setControlPoint(3, randintstart);
                    movbez.setControlPoint(2, randintend);
                    movbez.setControlPoint(1, _RandomizeOppositePoint(movbez.G1Vector1, movbez.getControlPoint(0), arrangement.dcel.boundingrect));
                    movbez.UpdateBezierValues();
                    Program.DEBUGstashedarrange = arrangement;

                    List<Bezier> clips = Bezier.ClipBezier(movbez, arrangement.dcel.boundingrect, 0);

                    if (clips.Count == 0)
                    {
                        validoption = false;
                    }
                    else
                    {
                        randBez = clips.First();
                        pol.AddCurve(randBez);
                    }
                }

                bool added = false;
                if (validoption)
                {
                    arrangement.curves.Add(randBez);
                    arrangement.curves.Remove(randBez);
                    // The loop ends only when AddCurve succeeds and the whole arrangement then
                    // passes the integrity check.
                    added = arrangement.AddCurve(randBez, false);
                    valid = added && IntegrityChecker.CheckEverything(arrangement, false);
                }
                else
                {
                    valid = false;
                }

                // Rollback: the arrangement becomes a fresh copy of the entry snapshot, and movbez
                // loses the half-edges it gained. Both pol and movbez.PolyBezier are rebound to
                // the same-named polybezier in that copy, because the curve was inserted into the
                // discarded one.
                if (!valid)
                {
                    if (added)
                    {
                        IntegrityChecker.CheckEverything(arrangement, true);
                    }
                    double timer = Program.timer.GetMillisecondsSinceLastChecked();
                    Program.timer.Log(timer, "failed adding a randomized curve", new ScoreBundle(new List<(string, double)>()), -1);
                    arrangement = BezierArrangement.CopyArrangement(copy);
                    movbez.halfedges.Clear();
                    foreach (PolyBezier poly in arrangement.polybeziers)
                    {
                        if (poly.Name == movbez.PolyBezier.Name)
                        {
                            pol = poly;
                        }
                    }

                    movbez.PolyBezier = pol;
                }
            }
            Console.WriteLine("Succesfully randomized curve");
            if (arrangement == null)
            {
                ExceptionLogger.LogException(new Exception("Arrangement is null"));
            }


            // On success this is the caller's own arrangement if the first attempt passed,
            // otherwise one of the copies.
            return arrangement;
        }

        /// <summary>
        /// Returns origin moved along g1Vector by a random length in [s/12, 10s/12), where s is the
        /// shorter side of boundingrect. For a 120 by 240 rectangle the length lies in [10, 100),
        /// and r3 = 0.5 gives 55. That is the actual distance when g1Vector has unit length, as
        /// with the normalized vectors built in DisconnectCurve.
        /// </summary>
        public static Point _RandomizeOppositePoint(Point g1Vector, Point origin, Xml_Rect boundingrect)
        {
            if (g1Vector.nullpoint)
            {
                ExceptionLogger.LogException(new Exception("Point is null"));
            }

            double shortestside = Math.Min(boundingrect.width, boundingrect.height);
            double shortestg1 = shortestside / 12;
            double longestg1 = shortestg1 * 10;
            double range = longestg1 - shortestg1;

            double r3 = Program.rand.NextDouble();

            double g1size = shortestg1 + (r3 * range);


            return GeomOperations.AddPoints(origin, GeomOperations.ScalePoint(g1Vector, g1size));
        }

        /// <summary>
        /// Runs annealing from a copy of inputarr. Each iteration builds at most one neighbor,
        /// accepts it if its score sum is lower or with probability getOdds, and then multiplies T
        /// by declinerate. Returns the best arrangement seen, or null when RandomizeCurve requested
        /// a reset; a neighbor scoring 0 ends the run at once.
        /// </summary>
        public static BezierArrangement SimulatedAnnealing(BezierArrangement inputarr, double starttemp, double declinerate, ComboScorer scorer, ICurveGetter curvegetter)
        {
            BezierArrangement bestarrange = null;

            BezierArrangement currentarrange = BezierArrangement.CopyArrangement(inputarr);
            ScoreBundle currentscore = scorer.Score(currentarrange);

            ScoreBundle bestscore = currentscore;

            double T = starttemp;

            int iterationno = 0;
            int bestiterationno = 0;
            int noimprovementcounter = 0;

            bool terminate = false;

            while (!terminate)
            {

                // With SNAPSHOTTIME = n above 0, the current arrangement is written as SVG at
                // iterations 0, n, 2n and so on.
                if (Program.SNAPSHOTTIME != 0)
                {
                    if (iterationno % Program.SNAPSHOTTIME == 0)
                    {
                        SVGhandler.Output(Program.OUTPUTDIR + "snapshot" + iterationno + Program.OUTFILE, currentarrange, new Markers());
                    }
                }
                Console.WriteLine("Temperature is: " + T);

                // Only the first curve is moved on its own; the second is used only when
                // reconnecting two end segments.
                List<Bezier> movbezs = curvegetter.GetCurves(currentarrange, 2);
                Bezier movbez = movbezs[0];

                BezierArrangement neighbor = null;

                if (movbez.IsEndSegment)
                {
                    bool changecurve = true;
                    // Two distinct end segments, with reconnections enabled, are removed together
                    // on a copy. For each one, the curve next to it and the joint point are
                    // recorded: index 0 gives curve 1 and control point 3, any other index gives
                    // the previous curve and control point 0. ConnectBeziers then receives both
                    // pairs, and if the check or the connection fails, the single-curve change
                    // below runs instead.
                    if (movbezs[1].IsEndSegment && movbezs[1] != movbez)
                    {
                        if (Program.ALLOWRECONNECTIONS)
                        {
                            BezierArrangement disconncopy = BezierArrangement.CopyArrangement(currentarrange);
                            List<Tuple<Bezier, Point>> disconncurves = new List<Tuple<Bezier, Point>>();
                            foreach (Bezier b in movbezs)
                            {
                                Bezier disb = disconncopy.findBezier(b.Name);
                                if (disb.PolyIndex == 0)
                                {
                                    disconncurves.Add(new Tuple<Bezier, Point>(disb.PolyBezier.getCurve(1), disb.getControlPoint(3)));
                                }
                                else
                                {
                                    disconncurves.Add(new Tuple<Bezier, Point>(disb.PolyBezier.getCurve(disb.PolyIndex - 1), disb.getControlPoint(0)));
                                }

                                disconncopy.optimcurves.Remove(disb);
                                disconncopy.RemoveBezier(disb, 0);
                            }

                            if (IntegrityChecker.CheckEverything(disconncopy, false))
                            {
                                neighbor = CurveConnector.ConnectBeziers(disconncopy, disconncurves[0], disconncurves[1], 0.5, 2);
                                if (neighbor != null)
                                {
                                    changecurve = false;
                                }
                            }
                        }
                    }


                    if (changecurve)
                    {
                        neighbor = ChangeCurve(currentarrange, movbez.Name);
                    }
                }
                else
                {
                    // A curve that is not an end segment is cut out, splitting its polybezier in
                    // two.
                    neighbor = DisconnectCurve(currentarrange, movbez.Name);
                }

                // A reset requested while building the neighbor aborts the whole run with null.
                if (Program.RESETFLAG)
                {
                    return null;
                }

                if (neighbor != null)
                {
                    ScoreBundle neighborscore = scorer.Score(neighbor);

                    double odds = getOdds(currentscore.sum, neighborscore.sum, T);

                    double r2 = Program.rand.NextDouble();

                    Console.WriteLine("oldscore:" + currentscore.sum + " newscore:" + neighborscore.sum + " prob:" + odds + " r:" + r2);
                    // Strictly lower scores always pass; otherwise r2 in [0, 1) must fall below
                    // odds. With T not equal to 1 and a nonzero old score, an equal score gives
                    // odds 1 and so passes.
                    if (neighborscore.sum < currentscore.sum || r2 < odds)
                    {
                        double timer = Program.timer.GetMillisecondsSinceLastChecked();
                        Program.timer.Log(timer, "Succesfully made neighbor and accepted", neighborscore, T);

                        // Resets the convergence counter for improvements and for accepted worse
                        // moves, but not for the equal-score case where odds is exactly 1.
                        if (odds != 1 || neighborscore.sum < currentscore.sum)
                        {
                            noimprovementcounter = 0;
                        }

                        currentscore = neighborscore;
                        currentarrange = BezierArrangement.CopyArrangement(neighbor);

                        // bestarrange stays null until some neighbor beats the starting score.
                        if (neighborscore.sum < bestscore.sum)
                        {
                            // A best score above 10000000 is logged as an exception before it is
                            // stored.
                            if (neighborscore.sum > 10000000)
                            {
                                ExceptionLogger.LogException(new Exception("fatal scoring error"));
                            }
                            bestiterationno = iterationno;
                            bestscore = neighborscore;
                            bestarrange = BezierArrangement.CopyArrangement(neighbor);
                            Console.WriteLine("New best solution found at iteration " + iterationno + " with score " + bestscore.sum);
                            if (neighborscore.sum == 0)
                            {
                                return bestarrange;
                            }
                        }
                    }
                    else
                    {
                        double timer = Program.timer.GetMillisecondsSinceLastChecked();
                        Program.timer.Log(timer, "Succesfully made neighbor and rejected", neighborscore, T);
                    }
                }
                else
                {
                    Console.WriteLine("Could not succesfully make a neighbor in the given number of attempts");
                    double timer = Program.timer.GetMillisecondsSinceLastChecked();
                    Program.timer.Log(timer, "Failed at generating neighbor", currentscore, T);
                }

                // Cooling: T becomes T * declinerate while that stays at least 1. With starttemp
                // 100 and declinerate 0.9, the 44th iteration yields about 0.97. That ends the run
                // unless FORCECONVERGENCE holds T at 1, where getOdds accepts only strict
                // improvements.
                double newT = T * declinerate;
                if (newT >= 1)
                {
                    T = newT;
                }
                else if (!Program.FORCECONVERGENCE)
                {
                    terminate = true;
                }
                else
                {
                    T = 1;
                }

                // Under FORCECONVERGENCE the run also ends once the counter passes 100, about a
                // hundred iterations after its last reset, whatever T is.
                if (Program.FORCECONVERGENCE)
                {
                    noimprovementcounter++;
                    Console.WriteLine("Convergencetimer: " + noimprovementcounter);
                    if (noimprovementcounter > 100)
                    {
                        terminate = true;
                    }
                }


                iterationno++;

            }
            // Without any improvement over the start, the last accepted arrangement is returned.
            if (bestarrange == null)
            {
                Console.WriteLine("Original arrangement was best");
                return currentarrange;
            }
            Console.WriteLine("Best arrangement found after " + bestiterationno + " iterations");
            return bestarrange;
        }

        /// <summary>
        /// Acceptance probability from the relative change: newscore is expressed as a percentage
        /// of oldscore, and odds = exp(-(change - 100) / T). Example: old 200, new 210 and T = 10
        /// give change 105 and exp(-0.5), about 0.61; an improvement gives a value above 1. T
        /// exactly 1 turns this into a strict-improvement test, and an old score of 0 always gives
        /// 0.
        /// </summary>
        public static double getOdds(double oldscore, double newscore, double T)
        {
            if (T == 1)
            {
                if (newscore < oldscore)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }

            }
            if (oldscore == 0)
            {
                return 0;
            }
            double onepercentold = oldscore / 100;

            double change = newscore / onepercentold;

            return Math.Exp(-((change - 100) / T));
        }

        /// <summary>
        /// Hill climb over joined curve pairs looked up by name. Each iteration moves curve1's
        /// handle at a random pair's joint, sets curve2's handle from it, and re-adds both curves.
        /// The result is kept only if it is valid, every intersection vertex afterwards is found in
        /// the list taken before, and the score sum drops. orig holds the best accepted arrangement
        /// and currentbest the working copy, which is reset from orig after any rejection.
        /// </summary>
        public static BezierArrangement OptimizePairs(BezierArrangement arrangement, List<Tuple<string, string>> pairs, int iterations, ComboScorer scorer)
        {
            BezierArrangement orig = BezierArrangement.CopyArrangement(arrangement);
            BezierArrangement currentbest = BezierArrangement.CopyArrangement(orig);

            ScoreBundle currentscore = scorer.Score(currentbest);

            Console.WriteLine("Score before optimizing pairs is " + currentscore);

            Random rand = Program.rand;
            for (int i = 0; i < iterations; i++)
            {
                var pair = pairs[rand.Next(pairs.Count)];
                Bezier curve1 = currentbest.findBezier(pair.Item1);
                Bezier curve2 = currentbest.findBezier(pair.Item2);
                Console.WriteLine("Optimizing curve pair " + curve1.Name + " , " + curve2.Name);
                // Orders the pair so that curve1 ends where curve2 starts; linkpoint is then that
                // shared point.
                if (curve1.getControlPoint(0).Equals(curve2.getControlPoint(3)))
                {
                    var c = curve1;
                    curve1 = curve2;
                    curve2 = c;
                }
                if (!curve1.getControlPoint(3).Equals(curve2.getControlPoint(0)))
                {
                    ExceptionLogger.LogException(new Exception("Invalid pair"));
                }

                // d1 and d2 are the two handle lengths at the joint. The new curve1 handle is a
                // random point near its old one, given min(d1, d2). MirrorPoint about linkpoint
                // sets curve2's handle at the new handle length times d2/d1. Example: d1 = 10, d2
                // = 20 and a new handle 8 from the joint give length 16.
                Point linkpoint = curve1.getControlPoint(3);
                var d1 = GeomOperations.PointDistance(linkpoint, curve1.getControlPoint(2));
                var d2 = GeomOperations.PointDistance(linkpoint, curve2.getControlPoint(1));
                var dratio = d2 / d1;
                var newcontrolpoint = Point.GetRandomNearPoint(curve1.getControlPoint(2), Math.Min(d1, d2));


                var newlength = GeomOperations.PointDistance(linkpoint, newcontrolpoint) * dratio;
                var mirrpoint = GeomOperations.MirrorPoint(newcontrolpoint, linkpoint, newlength);


                // Positions are read before removal so both curves go back into the same slots of
                // their polybeziers.
                int o1 = curve1.PolyBezier.getCurveIndex(curve1);
                int o2 = curve2.PolyBezier.getCurveIndex(curve2);






                currentbest.RemoveBezier(curve1, 2);
                currentbest.RemoveBezier(curve2, 1);

                curve1.setControlPoint(2, newcontrolpoint);
                curve2.setControlPoint(1, mirrpoint);

                curve1.UpdateBezierValues();
                curve2.UpdateBezierValues();

                // Snapshot of the intersection vertices before curve1 is re-added, compared
                // against the list afterwards.
                List<Vertex> original = new List<Vertex>();
                original.AddRange(currentbest.BezierIntersections);

                curve1.PolyBezier.InsertCurve(o1, curve1);
                curve2.PolyBezier.InsertCurve(o2, curve2);

                bool success = true;
                // Short-circuit: the integrity check runs only if AddCurve succeeded.
                success = success && currentbest.AddCurve(curve1, false);
                success = success && IntegrityChecker.CheckEverything(currentbest, false);

                if (success)
                {
                    foreach (Vertex v in currentbest.BezierIntersections)
                    {
                        if (!original.Contains(v))
                        {
                            success = false;
                        }
                    }
                }

                if (!success)
                {
                    double timer = Program.timer.GetMillisecondsSinceLastChecked();
                    Program.timer.Log(timer, "unsuccessfully moved pair", new ScoreBundle(new List<(string, double)>()), -1);
                    currentbest = BezierArrangement.CopyArrangement(orig);
                    continue;
                }

                // Same test for curve2, against a fresh snapshot that now includes curve1's
                // intersections.
                success = true;
                original = new List<Vertex>();
                original.AddRange(currentbest.BezierIntersections);



                success = success && currentbest.AddCurve(curve2, false);
                success = success && IntegrityChecker.CheckEverything(currentbest, false);

                if (success)
                {
                    foreach (Vertex v in currentbest.BezierIntersections)
                    {
                        if (!original.Contains(v))
                        {
                            success = false;
                        }
                    }
                }

                if (!success)
                {
                    double timer = Program.timer.GetMillisecondsSinceLastChecked();
                    Program.timer.Log(timer, "unsuccessfully moved pair", new ScoreBundle(new List<(string, double)>()), -1);
                    currentbest = BezierArrangement.CopyArrangement(orig);
                    continue;
                }

                ScoreBundle newscore = scorer.Score(currentbest);

                Console.WriteLine("New solution has score " + newscore.sum);

                // Only strict improvements are kept; an equal or worse score reverts currentbest
                // to orig.
                if (newscore.sum < currentscore.sum)
                {
                    Console.WriteLine("New best score found");
                    orig = BezierArrangement.CopyArrangement(currentbest);
                    currentscore = newscore;
                }
                else
                {
                    currentbest = BezierArrangement.CopyArrangement(orig);
                }

                double timer2 = Program.timer.GetMillisecondsSinceLastChecked();
                Program.timer.Log(timer2, "succesfully changed pair", newscore, -1);

                if (currentscore.sum == 0)
                {
                    Program.timer.Log(0, "found optimal solution", new ScoreBundle(new List<(string, double)>()), -1);
                    return orig;
                }

            }

            return orig;
        }

        /// <summary>
        /// Cuts an inner curve out of its polybezier. Curves before it stay in the old polybezier
        /// ending at pb, and the rest move to a new polybezier starting at nb. Each open end then
        /// gets a new randomized curve, and both new curves go into optimcurves. Returns null when
        /// the split fails the integrity check or either RandomizeCurve call gives up.
        /// </summary>
        public static BezierArrangement DisconnectCurve(BezierArrangement arrangement, string dccurve) //dccurve stands for disconnection curve
        {
            BezierArrangement copy = BezierArrangement.CopyArrangement(arrangement);
            Bezier currentb = copy.findBezier(dccurve);

            PolyBezier pol = currentb.PolyBezier;
            int currentindex = pol.getCurveIndex(currentb);
            // Index 0 or the last index has no neighbor on one side, while pb and nb below need
            // both.
            if (currentindex < 1 || currentindex > pol.Number_of_Curves - 2)
            {
                ExceptionLogger.LogException(new Exception("Not a connected curve"));
            }
            Bezier pb = pol.getCurve(currentindex - 1);
            Bezier nb = pol.getCurve(currentindex + 1);
            copy.RemoveBezier(currentb, 0);

            // Only with reconnections enabled is the removed curve also dropped from optimcurves.
            if (Program.ALLOWRECONNECTIONS)
            {
                copy.optimcurves.Remove(currentb);
            }


            // The new polybezier and each new curve take fresh ids from Program.nextId.
            PolyBezier newpol = new PolyBezier(Program.nextId++);


            List<Bezier> fbeziers = new List<Bezier>();

            // Positions before currentindex stay in the old polybezier, and those from
            // currentindex onward move to newpol. For 5 curves cut at index 2, fbeziers gets
            // curves 0 and 1 and lbeziers gets what pol holds at 2 to 4.
            for (int i = 0; i < currentindex; i++)
            {
                fbeziers.Add(pol.getCurve(i));
            }

            List<Bezier> lbeziers = new List<Bezier>();

            for (int i = currentindex; i < pol.Number_of_Curves; i++)
            {
                Bezier curr = pol.getCurve(i);
                curr.PolyBezier = newpol;
                lbeziers.Add(curr);
            }

            nb.PolyBezier = newpol;

            newpol.SetCurves(lbeziers);
            pb.PolyBezier.SetCurves(fbeziers);

            copy.polybeziers.Add(newpol);

            if (!IntegrityChecker.CheckEverything(copy, true))
            {
                return null;
            }

            // Seed for the curve after pb: control point 0 is pb's endpoint, and normtodummy, the
            // normalized direction of pb's last handle, goes into the first vector slot.
            // RandomizeCurve with first false overwrites points 3, 2 and 1, so the scaled
            // extension and the two placeholders only fill the list.
            List<Point> dummystart = new List<Point>();

            dummystart.Add(pb.getControlPoint(3));


            Point btodummy = GeomOperations.PointDiff(pb.getControlPoint(3), pb.getControlPoint(2));

            Point normtodummy = GeomOperations.Normalize(btodummy);

            Point dummyend = GeomOperations.AddPoints(pb.getControlPoint(3), btodummy);

            dummyend = BezierArrangement.ScaleOppositePoint(copy.dcel.boundingrect, dummyend, pb.getControlPoint(3));


            dummystart.Add(dummyend);
            dummystart.Add(new Point(0, 0, false));
            dummystart.Add(new Point(0, 0, false));

            Bezier dummy1 = new Bezier(dummystart, pb.PolyBezier, Program.nextId++, normtodummy, new Point(0, 0, true), copy.dcel.boundingrect, false);


            copy = RandomizeCurve(copy, dummy1, false, Program.RANDATTEMPTS, null, true);

            if (copy == null)
            {
                return null;
            }
            // Curves are looked up again by name because RandomizeCurve may return a copy holding
            // different objects.
            dummy1 = copy.findBezier(dummy1.Name);

            copy.optimcurves.Add(dummy1);

            nb = copy.findBezier(nb.Name);

            // Mirror seed before nb: control point 3 is nb's start, and the normalized reverse of
            // nb's first handle goes into the second vector slot. RandomizeCurve with first true
            // rewrites points 0 to 2 and inserts the result at the front of nb's polybezier.
            List<Point> dummystart2 = new List<Point>();
            dummystart2.Add(new Point(0, 0, false));
            dummystart2.Add(new Point(0, 0, false));


            Point btodummy2 = GeomOperations.PointDiff(nb.getControlPoint(0), nb.getControlPoint(1));

            Point normtodummy2 = GeomOperations.Normalize(btodummy2);

            Point dummyend2 = GeomOperations.AddPoints(nb.getControlPoint(0), btodummy2);

            dummyend2 = BezierArrangement.ScaleOppositePoint(copy.dcel.boundingrect, dummyend2, nb.getControlPoint(0));


            dummystart2.Add(dummyend2);
            dummystart2.Add(nb.getControlPoint(0));

            Bezier dummy2 = new Bezier(dummystart2, nb.PolyBezier, Program.nextId++, new Point(0, 0, true), normtodummy2, copy.dcel.boundingrect, false);


            copy = RandomizeCurve(copy, dummy2, true, Program.RANDATTEMPTS, null, true);

            if (copy == null)
            {
                return null;
            }

            dummy2 = copy.findBezier(dummy2.Name);
            copy.optimcurves.Add(dummy2);


            return copy;
        }
    }
}
