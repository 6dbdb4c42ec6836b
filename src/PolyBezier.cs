using System.Collections.Generic;

namespace CurvedNonogramsGenerator
{
    /// <summary>
    /// The chain of Bezier curves that one drawn line is made of, ordered first to last:
    /// each curve's end point is the next curve's start point.
    /// </summary>
    public class PolyBezier
    {
        public int id;
        private List<Bezier> curves = new List<Bezier>();

        public PolyBezier(int id)
        {
            this.id = id;
        }

        public string Name
        {
            get
            {
                return "poly" + id;
            }
        }

        public int Number_of_Curves
        {
            get
            {
                return curves.Count;
            }
        }

        public Bezier getCurve(int i)
        {
            return curves[i];
        }

        // a copy, so that callers can reorder the chain or move its curves while they iterate
        public List<Bezier> getCurves()
        {
            return new List<Bezier>(curves);
        }

        public int getCurveIndex(Bezier b)
        {
            return curves.IndexOf(b);
        }

        public bool ContainsCurve(Bezier b)
        {
            return curves.Contains(b);
        }

        /// <summary>
        /// Nothing checks that b starts where the chain ends; callers keep the chain linked.
        /// </summary>
        public void AddCurve(Bezier b)
        {
            curves.Add(b);
        }

        public void AddCurveRange(List<Bezier> bs)
        {
            curves.AddRange(bs);
        }

        public void InsertCurve(int index, Bezier b)
        {
            curves.Insert(index, b);
        }

        public void InsertCurveRange(int index, List<Bezier> bs)
        {
            curves.InsertRange(index, bs);
        }

        public void SetCurves(List<Bezier> bs)
        {
            // Copies bs, so later changes to the caller's list don't reach this chain.
            curves = new List<Bezier>(bs);
        }

        public void RemoveCurve(Bezier b)
        {
            curves.Remove(b);
        }

        public bool isCircular()
        {
            // An empty chain is never circular. Control point 3 is taken as a curve's end point.
            return curves.Count > 0 && curves[0].getControlPoint(0).Equals(curves[curves.Count - 1].getControlPoint(3));
        }

        /// <summary>
        /// Rotates a closed chain so that the curve after b comes first and b is last.
        /// </summary>
        public void turnCircle(Bezier b)
        {
            // With b at index 2 of c0..c4, the result is c3,c4,c0,c1,c2. If b isn't in the chain,
            // IndexOf gives -1 and the order stays the same.
            int index = curves.IndexOf(b);
            List<Bezier> turned = curves.GetRange(index + 1, curves.Count - index - 1);
            turned.AddRange(curves.GetRange(0, index + 1));
            curves = turned;
        }

        /// <summary>
        /// Reverses the chain: the order of its curves and each curve itself.
        /// </summary>
        public void Mirror()
        {
            // Both steps are needed: reversing only the list would leave each curve's end point
            // off the next curve's start point.
            curves.Reverse();
            foreach (Bezier b in curves)
            {
                b.Mirror();
            }
        }
    }
}
