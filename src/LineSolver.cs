/*
 * Solves nonogram-style lines by dynamic programming and repeats the solving across all lines of a
 * puzzle until no face can be decided further. Fix(i, j) decides whether the first i cells can be
 * covered by the first j segments of a Description. It memoises results in fixArr and records in
 * solution the colour each successful placement gives each cell, so cells that receive both
 * colours end up Unknown. CheckDoubles lets pairs of linked cells veto a placement by re-solving
 * the line. CheckSimple feeds each line's current face colours through Settle and writes newly
 * decided colours back to the shared faces.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CurvedNonogramsGenerator
{
    public class LineSolver
    {
        /// <summary>
        /// The numeric values matter: CheckSimple casts these to and from
        /// HalfEdgeAttributes.ColorInfo, and Fix casts SIGMA to GAMMA, so White and Black map by
        /// value.
        /// </summary>
        public enum GAMMA
        {
            White = 0,
            Black = 1,
            Unknown = 2,
            Double = 3
        }
        public enum Mbool
        {
            False,
            True,
            Unknown
        }
        public enum SIGMA
        {
            White,
            Black
        }
        List<GAMMA> s;
        public int l { get { return s.Count; } }
        Description d;
        List<GAMMA> solution;
        /// <summary>
        /// Pairs of 0-based cell indices that CheckDoubles forces to take the same colour.
        /// </summary>
        List<(int, int)> doubles;
        /// <summary>
        /// Memo for Fix, indexed by cells covered (0..l) and segments used (0..d.k); Unknown means
        /// not computed yet.
        /// </summary>
        Mbool[,] fixArr;
        public LineSolver(List<GAMMA> s, Description d, List<(int, int)> doubles)
        {
            this.s = s;
            this.d = d;
            this.doubles = doubles;
            this.fixArr = new Mbool[l + 1, d.k + 1];
            for (int i = 0; i <= l; i++)
            {
                for(int j = 0; j <= d.k; j++)
                {
                    fixArr[i, j] = Mbool.Unknown;
                }
            }
        }
        /// <summary>
        /// Takes a 1-based index. The first colour written to a cell sticks; a later, different
        /// colour turns the cell into Double, which is then permanent.
        /// </summary>
        void UpdateSolution(int index, GAMMA value)
        {
            index -= 1;
            if (solution[index] == GAMMA.Unknown) { solution[index] = value; }
            switch (solution[index])
            {
                case GAMMA.Black:
                case GAMMA.White:
                    //is already set to different value
                    if(value != solution[index]) { solution[index] = GAMMA.Double; }
                    break;
                case GAMMA.Double:
                    //do nothing - solution is contradictory
                    break;
            }
        }
        /// <summary>
        /// Seeds the base cases and runs Fix(l, d.k), returning null when no placement exists.
        /// Otherwise, every cell that two valid placements colour differently is reported as
        /// Unknown.
        /// </summary>
        List<GAMMA> Settle()
        {
            solution = new List<GAMMA>();
            for (int i = 0; i < l; i++)
            {
                solution.Add(GAMMA.Unknown);
            }
            // Zero cells can be covered by j segments exactly when d.A(j) is 0; any positive
            // number of cells with no segments is impossible.
            for (int j = 0; j <= d.k; j++)
            {
                if (d.A(j) == 0)
                {
                    fixArr[0, j] = Mbool.True;
                }
            }
            for (int i = 1; i <= l; i++)
            {
                fixArr[i, 0] = Mbool.False;
            }
            if(Fix(l, d.k) == Mbool.False) { return null; }
            for(int i=0; i<solution.Count;i++)
            {
                if(solution[i] == GAMMA.Double) { solution[i] = GAMMA.Unknown; }
            }
            return solution;
        }
        /// <summary>
        /// Uses a fresh instance, so the memo and solution never leak between lines or into the
        /// nested solves made by CheckDoubles.
        /// </summary>
        public static List<GAMMA> Settle(List<GAMMA> s, Description d, List<(int, int)> doubles)
        {
            LineSolver lsOverall = new LineSolver(s, d, doubles);
            return lsOverall.Settle();
        }
        /// <summary>
        /// Segment j ends at cell i and starts after h, the end of segment j-1, so its length i-h
        /// must lie in [a, b]; with a = 2, b = 3 and i = 5, h runs over 2..3. t1 also keeps h at or
        /// after the last opposite-colour cell reported by L, so the segment covers no cell that
        /// contradicts it. Ends outside d.A(j)..d.B(j) are rejected immediately.
        /// </summary>
        Mbool Fix(int i, int j)
        {
            if(fixArr[i,j] != Mbool.Unknown) { return fixArr[i, j]; }
            if (i < d.A(j) || i > d.B(j)) {
                fixArr[i, j] = Mbool.False;
                return Mbool.False; }
            int maxlength = d.GetSegment(j).b;
            int t1 = Math.Max(Math.Max(i - maxlength, d.A(j - 1)), L((GAMMA)d.GetSegment(j).sigma, i, s));
            int t2 = Math.Min(i - d.GetSegment(j).a, d.B(j - 1));
            bool check = false;
            // The loop does not stop at the first success: every feasible h records its cells,
            // which is how conflicting placements turn into Double.
            for (int h = t1; h <= t2; h++)
            {
                if (CheckDoubles(h + 1, i, (GAMMA)d.GetSegment(j).sigma) && Fix(h, j - 1) == Mbool.True)
                {
                    for (int k = h + 1; k <= i; k++)
                    {
                        UpdateSolution(k, (GAMMA)d.GetSegment(j).sigma);
                    }
                    fixArr[i, j] = Mbool.True;
                    check = true;
                }
            }
            if (!check)
            {
                fixArr[i, j] = Mbool.False;
                return Mbool.False;
            }
            fixArr[i, j] = Mbool.True;
            return Mbool.True;
        }
        /// <summary>
        /// Paints the 1-based cells start..stop with value in a copy of the line, and also paints
        /// the partner of each linked cell that had to change. If a linked cell changed, the
        /// placement is accepted only when a nested Settle still finds a solution for the modified
        /// line; otherwise it is accepted at once.
        /// </summary>
        bool CheckDoubles(int start, int stop, GAMMA value)
        {
            List<GAMMA> allowStr = new List<GAMMA>();
            allowStr.AddRange(s);
            start -= 1;
            stop -= 1;
            bool isSet = false;
            bool conflict = false;
            for (int i = start; i <= stop; i++)
            {
                if (allowStr[i] != value)
                {
                    allowStr[i] = value;
                    isSet = true;
                    foreach ((int, int) itm in doubles)
                    {
                        if (itm.Item1 == i)
                        {
                            allowStr[itm.Item2] = value;
                            conflict = true;
                        }
                        if (itm.Item2 == i)
                        {
                            allowStr[itm.Item1] = value;
                            conflict = true;
                        }
                    }
                }
            }
            if (!isSet || !conflict)
            {
                return true;
            }
            if (Settle(allowStr, d, doubles) == null) { return false; }
            return true;
        }
        /// <summary>
        /// Returns the 1-based position of the last cell among the first i that holds the colour
        /// opposite to sigma, or 0 if there is none; for example, sigma Black over W,B,x,x with i =
        /// 4 gives 1.
        /// </summary>
        static int L(GAMMA sigma, int i, List<GAMMA> s)
        {
            GAMMA target = GAMMA.Black;
            if (sigma == GAMMA.Black)
            {
                target = GAMMA.White;
            }
            int buffer = -1; // 0-based to 1-based
            for (int j = 0; j < i; j++)
            {
                if (s[j] == target)
                {
                    buffer = j;
                }
            }
            return buffer + 1;
        }
        /// <summary>
        /// Formats a line as, for example, {B,x,W}; Double has no case, so it adds only its
        /// separating comma.
        /// </summary>
        public static string PrintGstring(List<GAMMA> g)
        {
            string o = "{";
            for (int i = 0; i < g.Count; i++)
            {
                switch (g[i])
                {
                    case GAMMA.Black:
                        o += "B";
                        break;
                    case GAMMA.Unknown:
                        o += "x";
                        break;
                    case GAMMA.White:
                        o += "W";
                        break;
                }
                if (i < g.Count - 1) { o += ","; }
            }
            o += "}";
            return o;
        }
        /// <summary>
        /// Resets all face colours to Unknown, then each round settles every line that still has an
        /// Unknown face and writes changed cells back to its faces, which other lines share.
        /// Returns false on a contradiction, or when a round changes nothing while lines remain
        /// open. Returns true once no line has an Unknown face. Without usedoubles, the linked-cell
        /// pairs are replaced by empty lists and the method calls itself.
        /// </summary>
        public static bool CheckSimple(BezierArrangement arr, List<(List<Face>, (Description, List<(int, int)>))> dlist, bool usedoubles)
        {
            if (!usedoubles)
            {
                var buffer = new List<(List<Face>, (Description, List<(int, int)>))>();
                foreach ((List<Face>, (Description, List<(int, int)>)) tpl in dlist)
                {
                    buffer.Add((tpl.Item1, (tpl.Item2.Item1, new List<(int, int)>())));
                }
                return CheckSimple(arr, buffer, true);
            }
            foreach (Face f in arr.dcel.FaceList)
            {
                f.ColorInfo = HalfEdgeAttributes.ColorInfo.Unknown;
            }
            List<(List<Face>, (Description, List<(int, int)>))> processlist = new List<(List<Face>, (Description, List<(int, int)>))>();
            processlist.AddRange(dlist);
            List<(List<Face>, (Description, List<(int, int)>))> nextlist = new List<(List<Face>, (Description, List<(int, int)>))>();
            bool freeze = true;
            while (true)
            {
                freeze = true;
                foreach ((List<Face>, (Description, List<(int, int)>)) tpl in processlist)
                {
                    var allStates = tpl.Item1.Select(f => (GAMMA)f.ColorInfo).ToList();
                    if (allStates.Contains(GAMMA.Unknown))
                    {
                        List<GAMMA> solved = Settle(allStates, tpl.Item2.Item1, tpl.Item2.Item2);
                        if (solved == null)
                        {
                            return false;
                        }
                        else
                        {
                            for (int i = 0; i < allStates.Count; i++)
                            {
                                if (allStates[i] != solved[i])
                                {
                                    freeze = false;
                                    tpl.Item1[i].ColorInfo = (HalfEdgeAttributes.ColorInfo)solved[i];
                                }
                            }
                            // Re-queued even when now fully decided; the next round's Unknown test
                            // drops it.
                            nextlist.Add(tpl);
                        }
                    }
                }
                if (nextlist.Count == 0)
                {
                    return true;
                }
                if (freeze)
                {
                    return false;
                }
                else
                {
                    processlist.Clear();
                    processlist.AddRange(nextlist);
                    nextlist.Clear();
                }
            }
        }
    }
    /// <summary>
    /// Segment colour sigma with minimum length a and maximum length b, as Fix uses them.
    /// </summary>
    public struct SegmentDescription
    {
        public LineSolver.SIGMA sigma;
        public int a;
        public int b;
        public SegmentDescription(LineSolver.SIGMA sigma, int a, int b)
        {
            this.sigma = sigma;
            this.a = a;
            this.b = b;
        }
    }
}
