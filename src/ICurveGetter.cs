/*
 * Contract for choosing one Bezier curve, or a given number of them, from an arrangement.
 */
using System.Collections.Generic;

namespace CurvedNonogramsGenerator
{
    public interface ICurveGetter
    {
        Bezier GetCurve(BezierArrangement arrangement);
        List<Bezier> GetCurves(BezierArrangement arrangement, int number);
    }
}
