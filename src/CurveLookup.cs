using System;

namespace CurvedNonogramsGenerator
{
    public class CurveLookup
    {
        /// <summary>
        /// Fills output with npoints points of the Bezier curve (of any degree) whose control points are x0,y0,x1,y1,... in controlcoords.
        /// The points lie at t = i/(npoints-1) and are stored x,y interleaved. Uses de Casteljau's algorithm.
        /// </summary>
        public void Bezier2D(double[] controlcoords, int npoints, double[] output)
        {
            double[] work = new double[controlcoords.Length];
            // controlcoords holds x,y pairs, so 8 values are 4 points, a cubic. output must hold 2
            // * npoints values.
            int degree = controlcoords.Length / 2 - 1;
            for (int i = 0; i < npoints; i++)
            {
                // npoints must be at least 2; with 1 this is 0/0, which is NaN.
                double t = i / (double)(npoints - 1);
                // work is refilled for each t because the levels overwrite it in place.
                Array.Copy(controlcoords, work, controlcoords.Length);
                for (int level = degree; level > 0; level--)
                {
                    for (int k = 0; k < 2 * level; k++)
                    {
                        // Each level blends neighbouring points, leaving one fewer, until work[0],
                        // work[1] is the point at t.
                        work[k] = (1 - t) * work[k] + t * work[k + 2];
                    }
                }
                output[2 * i] = work[0];
                output[2 * i + 1] = work[1];
            }
        }
    }
}
