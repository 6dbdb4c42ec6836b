using System.Collections.Generic;

namespace CurvedNonogramsGenerator
{
    public interface ICurveFlusher
    {
        void FlushCurve(List<Point> controlpoints);
    }
}
