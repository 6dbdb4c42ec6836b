/*
 * Turns a line of colored faces into a run-length list of segments and renders that list as text.
 * FromFaceList scans the faces once. It emits a Black segment for each run, with both bounds equal
 * to the run length, a White(1, length) segment between consecutive black runs, and White(0,
 * length) segments at both ends. The accessors then read the list through prefix sums, a 1-based
 * lookup and comma-joined strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CurvedNonogramsGenerator
{
    public struct Description
    {
        /// <summary>
        /// The struct holds only the list reference, so copies of a Description share the same
        /// segments.
        /// </summary>
        private List<SegmentDescription> seglist;

        public Description(List<SegmentDescription> seglist)
        {
            this.seglist = seglist;
        }

        //returns sum of 0..(j-1) of array a
        public int A(int j)
        {
            int sum = 0;
            for (int i=0;i<j;i++)
            {
                sum += seglist[i].a;
            }

            return sum;
        }


        /// <summary>
        /// Same prefix sum as A, over the b fields; for j = 0 both return 0, and j above k throws
        /// from the list indexer.
        /// </summary>
        public int B(int j)
        {
            int sum = 0;
            for (int i=0;i<j;i++)
            {
                sum += seglist[i].b;
            }

            return sum;
        }

        public int k
        {
            get
            {
                return seglist.Count;
            }
        }

        /// <summary>
        /// Joins the a values of the Black segments only, in order; for the segments built from
        /// W,B,B,W,B it gives "2,1". A description with no black runs yields "0" rather than an
        /// empty string.
        /// </summary>
        public string StringRepresentation
        {
              get
            {
                string ret = "";

                foreach (SegmentDescription b in seglist)
                {
                    if (b.sigma == LineSolver.SIGMA.Black)
                    {
                        ret += b.a + ",";
                    }
                }
                // Drops the trailing comma left by the loop.
                if (ret.Count() > 0)
                {
                    ret = ret.Remove(ret.Count() - 1);
                }

                if (ret.Count() == 0)
                {
                    return "0";
                }

                return ret;
            }
        }

        /// <summary>
        /// Same text as StringRepresentation but read from the last segment to the first, using a
        /// copy so seglist keeps its order.
        /// </summary>
        public string ReverseStringRepresentation
        {
            get
            {
                string ret = "";
                List<SegmentDescription> r = new List<SegmentDescription>();
                r.AddRange(seglist);
                r.Reverse();
                foreach (SegmentDescription b in r)
                {
                    if (b.sigma == LineSolver.SIGMA.Black)
                    {
                        ret += b.a + ",";
                    }
                }
                if (ret.Count() > 0)
                {
                    ret = ret.Remove(ret.Count() - 1);
                }

                if (ret.Count() == 0)
                {
                    return "0";
                }

                return ret;
            }
        }

        /// <summary>
        /// Index is 1-based: GetSegment(1) returns the first segment, and 0 throws.
        /// </summary>
        public SegmentDescription GetSegment(int index)
        {
            return seglist[index - 1];
        }

        public static Description FromFaceList(List<Face> flist)
        {
            List<SegmentDescription> seglist = new List<SegmentDescription>();

            int length = flist.Count;

            // Leading White(0, length) segment, so a line that starts with black still has an
            // outer white segment before its first run.
            seglist.Add(new SegmentDescription(LineSolver.SIGMA.White, 0, length));


            LineSolver.SIGMA previouscolor = LineSolver.SIGMA.White;
            int currentiteration = 0;
            for (int i = 0; i < length; i++)
            {
                LineSolver.SIGMA currentcolor = (LineSolver.SIGMA)flist[i].ColorInfo;

                if (currentcolor == previouscolor)
                {
                    currentiteration++;
                }
                else
                {

                    // A white-to-black change adds the separating White(1, length) segment, except
                    // before the first run, where only the leading segment is present. The length
                    // of the white run itself is not kept.
                    if (previouscolor == LineSolver.SIGMA.White)
                    {
                        if (seglist.Count != 1)
                        {
                            seglist.Add(new SegmentDescription(LineSolver.SIGMA.White, 1, length));
                        }
                    }
                    else
                    {
                        // A black-to-white change closes the black run with both bounds equal to
                        // its length.
                        seglist.Add(new SegmentDescription(LineSolver.SIGMA.Black, currentiteration, currentiteration));
                    }
                    currentiteration = 1;
                    previouscolor = currentcolor;
                }

            }

            // A black run that reaches the end of the line is never closed inside the loop.
            if (previouscolor == LineSolver.SIGMA.Black)
            {
                seglist.Add(new SegmentDescription(previouscolor, currentiteration, currentiteration));
            }

            // This happens only when no black segment was added, leaving just the leading white
            // one. It is removed so that the next line restores a single White(0, length). Trace
            // for W,B,B,W,B: W(0,5), B(2,2), W(1,5), B(1,1), W(0,5).
            if (seglist.Last().sigma == LineSolver.SIGMA.White)
            {
                seglist.RemoveAt(seglist.Count - 1);
            }

            seglist.Add(new SegmentDescription(LineSolver.SIGMA.White, 0, length));


            return new Description(seglist);
        }

    }
}
