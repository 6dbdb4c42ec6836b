using System;
using System.Collections.Generic;
using System.Linq;

namespace CurvedNonogramsGenerator
{
    /// <summary>
    /// Connects ECEs (entries of unresolvedECEs) to each other instead of extending them to the frame.
    /// </summary>
    public abstract class CurveConnector
    {
        public abstract BezierArrangement MakeConnectedArrangement(BezierArrangement arrangement, double ratio);

        /// <summary>
        /// Adds a cubic curve from end1's point to end2's point, G1-continuous with both curves, so that one chain runs
        /// end1's curves, the new curve, end2's curves. Works on a copy; returns null when no attempt gives a valid arrangement.
        /// </summary>
        public static BezierArrangement ConnectBeziers(BezierArrangement arrangement, Tuple<Bezier, Point> end1, Tuple<Bezier, Point> end2, double handleratio, int attempts)
        {
            Point p1 = end1.Item2;
            Point p2 = end2.Item2;
            double distance = GeomOperations.PointDistance(p1, p2);
            for (int attempt = 0; attempt < attempts; attempt++)
            {
                Console.WriteLine("Connecting " + end1.Item1.Name + " to " + end2.Item1.Name + ". Attempt " + attempt);
                BezierArrangement copy = BezierArrangement.CopyArrangement(arrangement);
                Bezier b1 = copy.findBezier(end1.Item1.Name);
                Bezier b2 = copy.findBezier(end2.Item1.Name);
                Point g1 = _outwardDirection(b1, p1);
                Point g2 = _outwardDirection(b2, p2);
                Point handle1 = GeomOperations.AddPoints(p1, GeomOperations.ScalePoint(g1, Program.rand.NextDouble() * handleratio * distance));
                Point handle2 = GeomOperations.AddPoints(p2, GeomOperations.ScalePoint(g2, Program.rand.NextDouble() * handleratio * distance));

                PolyBezier own = new PolyBezier(Program.nextId++);
                Bezier connection = new Bezier(new List<Point>() { p1, handle1, handle2, p2 }, own, Program.nextId++, g1, g2);
                own.AddCurve(connection);
                copy.polybeziers.Add(own);
                copy.MergePolyBeziers(b1, connection, p1);
                if (b2.PolyBezier != connection.PolyBezier)
                {
                    copy.MergePolyBeziers(connection, b2, p2);
                }

                if (copy.AddCurve(connection, false) && IntegrityChecker.CheckEverything(copy, false))
                {
                    copy.optimcurves.Add(connection);
                    return copy;
                }
            }
            return null;
        }

        // the direction in which the curve leaves its end point p, pointing away from the curve
        private static Point _outwardDirection(Bezier b, Point p)
        {
            if (p.Equals(b.getControlPoint(0)))
            {
                return GeomOperations.Normalize(GeomOperations.PointDiff(b.getControlPoint(0), b.getControlPoint(1)));
            }
            return GeomOperations.Normalize(GeomOperations.PointDiff(b.getControlPoint(3), b.getControlPoint(2)));
        }

        // connects floor(ratio x ECEs / 2) pairs, one a round as the strategy chooses; stops early when it finds none
        protected static BezierArrangement ConnectRounds(BezierArrangement arrangement, double ratio, Func<BezierArrangement, BezierArrangement> round)
        {
            int number = (int)Math.Floor(ratio * arrangement.unresolvedECEs.Count / 2);
            for (int i = 0; i < number; i++)
            {
                BezierArrangement connected = round(arrangement);
                if (connected == null)
                {
                    break;
                }
                arrangement = connected;
            }
            return arrangement;
        }

        // every two unresolved ECEs that don't lie at the same point
        protected static List<((string, Point), (string, Point))> ECEPairs(BezierArrangement arrangement)
        {
            List<((string, Point), (string, Point))> pairs = new List<((string, Point), (string, Point))>();
            List<(string, Point)> eces = arrangement.unresolvedECEs;
            for (int i = 0; i < eces.Count; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    if (!eces[i].Item2.Equals(eces[j].Item2))
                    {
                        pairs.Add((eces[j], eces[i]));
                    }
                }
            }
            return pairs;
        }

        // connects the two ECEs as the annealing does and removes both from unresolvedECEs; null when they don't connect
        protected static BezierArrangement ConnectECEs(BezierArrangement arrangement, ((string, Point), (string, Point)) pair)
        {
            var (ece1, ece2) = pair;
            BezierArrangement connected = ConnectBeziers(arrangement,
                new Tuple<Bezier, Point>(arrangement.findBezier(ece1.Item1), ece1.Item2),
                new Tuple<Bezier, Point>(arrangement.findBezier(ece2.Item1), ece2.Item2), 0.5, 2);
            if (connected != null)
            {
                connected.unresolvedECEs.Remove(ece1);
                connected.unresolvedECEs.Remove(ece2);
            }
            return connected;
        }

        // the connection of one of the pairs whose arrangement scores lowest; null when none connects
        protected static BezierArrangement LowestScoringConnection(BezierArrangement arrangement, List<((string, Point), (string, Point))> pairs, ComboScorer scorer)
        {
            BezierArrangement best = null;
            double bestscore = double.MaxValue;
            foreach (var pair in pairs)
            {
                BezierArrangement connected = ConnectECEs(arrangement, pair);
                if (connected != null)
                {
                    double score = scorer.Score(connected).sum;
                    if (best == null || score < bestscore)
                    {
                        best = connected;
                        bestscore = score;
                    }
                }
            }
            return best;
        }
    }

    /// <summary>
    /// Tries the pairs of ECEs in a random order.
    /// </summary>
    public class RandomCurveConnector : CurveConnector
    {
        public override BezierArrangement MakeConnectedArrangement(BezierArrangement arrangement, double ratio)
        {
            return ConnectRounds(arrangement, ratio, current => ECEPairs(current).OrderBy(pair => Program.rand.Next())
                .Select(pair => ConnectECEs(current, pair)).FirstOrDefault(connected => connected != null));
        }
    }

    /// <summary>
    /// Each round keeps the connection of all remaining pairs whose arrangement scores lowest.
    /// </summary>
    public class GreedyCurveConnector : CurveConnector
    {
        private ComboScorer scorer;

        public GreedyCurveConnector(ComboScorer scorer)
        {
            this.scorer = scorer;
        }

        public override BezierArrangement MakeConnectedArrangement(BezierArrangement arrangement, double ratio)
        {
            return ConnectRounds(arrangement, ratio, current => LowestScoringConnection(current, ECEPairs(current), scorer));
        }
    }

    /// <summary>
    /// Each round takes one ECE at random and keeps its lowest-scoring connection with any other ECE.
    /// </summary>
    public class SemiGreedyCurveConnector : CurveConnector
    {
        private ComboScorer scorer;

        public SemiGreedyCurveConnector(ComboScorer scorer)
        {
            this.scorer = scorer;
        }

        public override BezierArrangement MakeConnectedArrangement(BezierArrangement arrangement, double ratio)
        {
            return ConnectRounds(arrangement, ratio, current => current.unresolvedECEs.OrderBy(ece => Program.rand.Next()).ToList()
                .Select(ece => LowestScoringConnection(current, ECEPairs(current).Where(pair => pair.Item1.Equals(ece) || pair.Item2.Equals(ece)).ToList(), scorer))
                .FirstOrDefault(connected => connected != null));
        }
    }
}
