/*
 * Provides static 2D helpers in which a Point serves both as a position and as a vector, plus a
 * few helpers on double arrays. Most helpers build on PointDiff, VectorLength, DotProduct and
 * CrossProduct. On top of these come segment intersection, turning angles, rotation, point
 * reflection, point-to-segment distance and horizontal interpolation along a segment. A larger
 * routine converts an SVG elliptical arc into the four control points of one cubic Bézier. A
 * failed intersection is returned as a Point with nullpoint set, not as null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CurvedNonogramsGenerator
{
    class GeomOperations
    {
        public static double PointDistance(Point p1, Point p2)
        {
            return GeomOperations.VectorLength(GeomOperations.PointDiff(p1, p2));
        }
        /// <summary>
        /// Writes the segments s1→e1 and s2→e2 as O + x·s and A + c·t and solves for s and t with
        /// cross products. A near-zero x×c means the segments are parallel.
        /// </summary>
        public static Point intersectStraightEdges(Point s1, Point s2, Point e1, Point e2)
        {
            Point O = s1;
            Point x = GeomOperations.PointDiff(e1, s1);
            Point A = s2;
            Point c = GeomOperations.PointDiff(e2, s2);
            //if( O + x*s = A + c*t) -> solve for s and t
            if(Math.Abs(GeomOperations.CrossProduct(x,c))< 0.000001)
            {
                // lines are parallel.
                if (Math.Abs(GeomOperations.CrossProduct(GeomOperations.PointDiff(A, O),x)) > 0.000001)
                {
                    // they do not even go through the same point
                    return new Point(0, 0, nullpoint: true);
                }
                // if there is a shared endpoint return that one
                if(s1.Equals(s2) || s1.Equals(e2))
                {
                    // Collinear segments yield only a shared endpoint; overlapping segments
                    // without a common endpoint yield a nullpoint.
                    return s1;
                }

                if(e1.Equals(s2) || e1.Equals(e2))
                {
                    return e1;
                }
                return new Point(0, 0, nullpoint: true);
            }

            // Example: s1=(0,0), e1=(2,0), s2=(1,−1), e2=(1,1) give x=(2,0), c=(0,2) and
            // A−O=(1,−1). Then x×c=4, s=2/4=0.5 and t=2/4=0.5, so the intersection is (1,0).
            double s = GeomOperations.CrossProduct(GeomOperations.PointDiff(A, O), c) / GeomOperations.CrossProduct(x,c);
            double t = GeomOperations.CrossProduct(GeomOperations.PointDiff(A, O), x) / GeomOperations.CrossProduct(x,c);

            // The bounds are inclusive, so segments that only touch at an end still intersect.
            if(s >= 0 && s <= 1 && t >= 0 && t <= 1)
            {
                return GeomOperations.AddPoints(O, GeomOperations.ScalePoint(x, s));
            }

            return new Point(0, 0, nullpoint: true);
        }

        public static double DotProduct(Point p1, Point p2)
        {
            return p1.x * p2.x + p1.y * p2.y;
        }

        /// <summary>
        /// The result is p1 − p2, so PointDiff(target, origin) points from origin to target.
        /// </summary>
        public static Point PointDiff(Point p1, Point p2)
        {
            double dx = p1.x - p2.x;
            double dy = p1.y - p2.y;
            return new Point(dx, dy, nullpoint: false);
        }

        public static Point ScalePoint(Point p, double c)
        {
            return new Point(p.x * c, p.y * c, nullpoint: false);
        }

        public static Point AddPoints(Point p1, Point p2)
        {
            return new Point(p1.x + p2.x, p1.y + p2.y, nullpoint: false);
        }

        /// <summary>
        /// This is the z component of the 3D cross product; it is positive when p2 lies
        /// counterclockwise of p1 in a y-up frame, and zero when they are parallel.
        /// </summary>
        public static double CrossProduct(Point p1, Point p2)
        {
            return p1.x * p2.y - p1.y * p2.x;
        }

        /* this function determines the angle of the path going from s1 to e1 to s2 to e2 */
        public static double VectorAngle(Point s1, Point e1, Point s2, Point e2) // This examines the course of travel from s1 to e1 to s2 to e2
        {
            // Only the directions e1−s1 and e2−s2 matter. atan2(cross, dot) gives the signed turn
            // from v1 to v2, which is then mapped into [0,360). Example: v1=(1,0) and v2=(0,−1)
            // give −90, which becomes 270.
            Point v1 = GeomOperations.PointDiff(e1, s1);
            Point v2 = GeomOperations.PointDiff(e2, s2);

            double dot = GeomOperations.DotProduct(v1, v2);
            double det = GeomOperations.CrossProduct(v1, v2);
            double angleinrad = Math.Atan2(det, dot);
            double angle = angleinrad *180/Math.PI;// in degree

            if (angle < 0)
            {
                angle = angle + 360; // positive angles is better for markabrush
            }
            return angle;
        }

        /* is p in the intervall from i1 to i2, including these*/
        public static bool PointIsInInterval(double p, double i1, double i2)
        {
            // The order of the bounds does not matter; both ends are included.
            double m = Math.Min(i1, i2);
            double ma = Math.Max(i1, i2);
            return p >= m && p <= ma;
        }

        public static double VectorLength(Point p)
        {
            return Math.Sqrt(p.x * p.x + p.y * p.y);
        }

        
        public static Point ScaleVectorToLength(Point v, double desired_length)
        {
            // Example: (3,4) scaled to length 10 becomes (6,8).
            double factor = desired_length / GeomOperations.VectorLength(v);
            return GeomOperations.ScalePoint(v, factor);
        }

        public static Point GetPerpendicularVector(Point p)
        {
            // Turns the vector by −90° in a y-up frame: (1,0) becomes (0,−1).
            return new Point(p.y, -1 * p.x, false);
        }

        public static Point RotatePoint(Point p, double angle, Point origin)
        {
            // The angle is in degrees and is applied about origin. Example: p=(2,1), origin=(1,1)
            // and 90 give (1,2).
            double theta = angle * Math.PI / 180.0;
            Point p1 = GeomOperations.PointDiff(p, origin);
            double sinTheta = Math.Sin(theta);
            double cosTheta = Math.Cos(theta);
            Point p2 = GeomOperations.AddPoints(new Point(p1.x * cosTheta - p1.y * sinTheta,p1.y *cosTheta + p1.x * sinTheta, false),origin);
            return p2;
        }
        public static Point Normalize(Point p)
        {
            double length = GeomOperations.VectorLength(p);

            // Divides by the Euclidean length, giving a unit vector.
            return new Point(p.x / length, p.y / length, false);
        }

        public static Point MirrorPoint(Point p, Point origin)
        {
            // Function aka point reflection
            Point diff = GeomOperations.PointDiff(origin, p);

            // The result is 2·origin − p. Example: p=(1,0) and origin=(3,2) give (5,4).
            return GeomOperations.AddPoints(origin, diff);
        }

        public static Point MirrorPoint(Point p, Point origin, double distance)
        {
            Point diff = GeomOperations.PointDiff(origin, p);
            // Puts the point on the far side of origin, at the given distance along the direction
            // p→origin. Example: p=(0,0), origin=(3,4) and distance 10 give (9,12).
            Point perpendicular_unit = GeomOperations.ScalePoint(GeomOperations.ScalePoint(diff, 1 / GeomOperations.VectorLength(diff)), distance);

            return GeomOperations.AddPoints(origin, perpendicular_unit);
        }

        public static double[] VectorDiff(double[] a, double[] b)
        {

            if(a.Count() != b.Count())
            {
                ExceptionLogger.LogException(new Exception("Vectors of unequal length"));
            }
            // The result takes a's length and subtracts entry by entry.
            double[] result = new double[a.Count()];
            for (int i = 0; i < a.Count(); i++)
            {
                result[i] = a[i] - b[i];
            }
            return result;
        }

        public static double VectorLength(double[] v)
        {
            double result = 0;
            for(int i = 0; i < v.Count(); i++)
            {
                result += Math.Pow(v[i], 2);
            }
            return Math.Sqrt(result);
        }

        public static double VectorDist(double[] a, double[] b)
        {
            return GeomOperations.VectorLength(GeomOperations.VectorDiff(a, b));
        }

        public static double[] Normalize(double[] v)
        {
            double sum = v.Sum();
            double[] result = new double[v.Count()];
            for(int i = 0; i < v.Count(); i++)
            {
                // Divides by the sum, not by the length, so the entries add up to 1: [1,3] becomes
                // [0.25,0.75].
                result[i] = v[i] / sum;
            }
            return result;
        }

        // https://www.w3.org/TR/SVG/implnote.html+
        //thetadeg = rotation relative to the ellipse
        // p1 -> p2 = target point
        public static List<Point> GetControlPointsFromArc(Point p1, double rx, double ry, double thetadeg, bool fa, bool fs, Point p2)
        {
            double thetarad = thetadeg * (Math.PI / 180); 
            List<Point> result = new List<Point>{ p1 };

            double x1 = p1.x;
            double x2 = p2.x;
            double y1 = p1.y;
            double y2 = p2.y;

            // Half the chord, rotated by −θ into the ellipse's own axes; this is the first step of
            // converting an endpoint-parameterized arc to a center-parameterized one.
            double deltax = (x1 - x2) / 2;
            double deltay = (y1 - y2) / 2;

            
            double xdiff = Math.Cos(thetarad) * deltax + Math.Sin(thetarad) * deltay; // xdiff' in *w3c
            double ydiff = Math.Sin(-1 * thetarad) * deltax + Math.Cos(thetarad) * deltay; // ydiff' in *w3c

            // corrections, for errors and impossible points
            double num = rx * rx * ry * ry - rx * rx * ydiff * ydiff - ry * ry * xdiff * xdiff;
            // A negative num means the ellipse cannot span the chord. Example: a chord of
            // half-length 2 with rx=ry=1 gives scale 2, so both radii become 2 and the center
            // falls on the chord midpoint.
            if (num < 0)
            {
                // radii too small to reach the end point are scaled up until they just do
                double scale = Math.Sqrt(xdiff * xdiff / (rx * rx) + ydiff * ydiff / (ry * ry));
                rx = rx * scale;
                ry = ry * scale;
                num = 0; // prohibit celing to imaginary numbers
            }
            double den = rx * rx * ydiff * ydiff + ry * ry * xdiff * xdiff;

            double norm = Math.Sqrt(num / den);

            // Of the two ellipses through both points, fa == fs selects the center with the
            // opposite sign.
            if(fa == fs)
            {
                norm = -1 * norm;
            }
            // The center stays in the rotated, midpoint-relative frame and is never mapped back,
            // because only angles are taken from it.
            double centerx = norm * (rx * ydiff / ry);
            double centery = norm * -1 * (ry * xdiff / rx);


            // These are the endpoints relative to the center, scaled onto the unit circle; the
            // angle between them is the sweep.
            Point endpoint1 = new Point((xdiff - centerx)/rx, (ydiff - centery) / ry, false);
            Point endpoint2 = new Point((-1 * xdiff - centerx)/rx, (-1 * ydiff- centery) / ry, false);

            double numdomain = GeomOperations.DotProduct(endpoint1, endpoint2) / (GeomOperations.VectorLength(endpoint1) * GeomOperations.VectorLength(endpoint2));
            numdomain = Math.Acos(numdomain) * 180 / Math.PI;
            // A negative cross product of the two unit-circle endpoints makes the sweep negative.
            if(endpoint1.y * endpoint2.x > endpoint1.x * endpoint2.y ){
                numdomain = -1 * numdomain;
            }
            double domain = (numdomain) % 360;
            // fs fixes the direction: with fs false the sweep is made negative, with fs true
            // positive, by one full turn. Example: fs true and −90 becomes 270.
            if (!fs && domain > 0) domain -= 360;
            if (fs && domain < 0) domain += 360;
            


            Point starting = new Point(1, 0, false);
            // The start angle is measured from (1,0) to the first endpoint, with the sign taken
            // from the same cross-product test.
            Point endpoint = new Point((xdiff - centerx) / rx, (ydiff - centery) / ry, false);

            double numstartrad = GeomOperations.DotProduct(starting, endpoint) / (GeomOperations.VectorLength(starting) * GeomOperations.VectorLength(endpoint));
            numstartrad = Math.Acos(numstartrad) * 180 / Math.PI;
            if (starting.y * endpoint.x > starting.x * endpoint.y)
            {
                numstartrad = -1 * numstartrad;
            }
            double startAngle = numstartrad * (Math.PI / 180);
            double endAngle = startAngle + (domain * (Math.PI / 180));


            // This is the derivative of the ellipse (rx cos φ, ry sin φ) rotated by θ, taken at
            // the start and end angles; it gives the tangent directions for the two handles.
            double derivx = -1 * rx * Math.Cos(thetarad) * Math.Sin(startAngle) - ry * Math.Sin(thetarad) * Math.Cos(startAngle);
            double derivy = -1 * rx * Math.Sin(thetarad) * Math.Sin(startAngle) + ry * Math.Cos(thetarad) * Math.Cos(startAngle);

            Point startD = new Point(derivx, derivy, false);

            double derivx2 = -1 * rx * Math.Cos(thetarad) * Math.Sin(endAngle) - ry * Math.Sin(thetarad) * Math.Cos(endAngle);
            double derivy2 = -1 * rx * Math.Sin(thetarad) * Math.Sin(endAngle) + ry * Math.Cos(thetarad) * Math.Cos(endAngle);

            Point endD = new Point(derivx2, derivy2, false);

            // Example: a quarter turn gives 4/3·tan(22.5°) ≈ 0.552 times the radius, the usual
            // handle length for a circular quarter arc.
            double factor = 4.0 / 3.0 * Math.Tan((endAngle - startAngle) / 4); // one cubic for the whole sweep, also past 180 degrees

            // The result is ordered p1, p1 + handle along the start tangent, p2 − handle along the
            // end tangent, p2.
            Point b1 = GeomOperations.AddPoints(p1,GeomOperations.ScalePoint(startD, factor));
            result.Add(b1);

            Point b2 = GeomOperations.PointDiff(p2,GeomOperations.ScalePoint(endD, factor));
            result.Add(b2);
            result.Add(p2);

            return result;
        }

        /* Calculates the ?intersection? of the line p1_p2 and q by intersecting the horizontal line to q through y of p */ 
        public static double interpolateX(Point p1, Point p2, Point q)
        {
            // q.y lying outside the segment's y-range is only logged; the computation still runs.
            if (!GeomOperations.PointIsInInterval(q.y, p1.y, p2.y))
            {
                ExceptionLogger.LogException(new Exception("Point not in interval"));
            }
            if(p1.y == p2.y)
            {
                // For a horizontal segment, q.x is clamped into the segment's x-range.
                if (PointIsInInterval(q.x, p1.x, p2.x))
                {
                    return q.x;
                }
                else if (q.x < Math.Min(p1.x, p2.x))
                {
                    return Math.Min(p1.x, p2.x);
                }
                else
                {
                    return Math.Max(p1.x, p2.x);
                }
            }
            if (p1.x == p2.x)
            {
                return p1.x;
            }
            Point top;
            Point bottom;
            if (p1.y > p2.y)
            {
                bottom = p1;
                top = p2;
            }
            else
            {
                top = p1;
                bottom = p2;
            }
            double distx = Math.Abs(top.x - bottom.x);
            // distq is the horizontal offset from bottom at q's height. Example: p1=(0,0),
            // p2=(4,2) and q.y=1 make bottom (4,2), distx 4 and distq 1/0.5 = 2; bottom is to the
            // right, so the result is 4−2 = 2.
            double gamma = Math.Atan(Math.Abs(top.y - bottom.y) / distx);
            double distq = Math.Abs(q.y - bottom.y) / Math.Tan(gamma);
            if (bottom.x < top.x)
            {
                return bottom.x + distq;
            }
            return bottom.x - distq;
        }

        public static double PointLineSegmentDistance(Point p, Point s1, Point s2)
        {
            double x = p.x;
            double y = p.y;
            double x1 = s1.x;
            double y1 = s1.y;
            double x2 = s2.x;
            double y2 = s2.y;
            double A = x - x1;
            double B = y - y1;
            double C = x2 - x1;
            double D = y2 - y1;

            double dot = A * C + B * D;
            // param is the projection of p onto the segment as a fraction of its length; values
            // outside [0,1] snap to the nearer endpoint. A zero-length segment keeps −1, so the
            // distance to s1 is returned.
            double len_sq = C * C + D * D;
            double param = -1;
            if (len_sq != 0)
            {//in case of 0 length line
                param = dot / len_sq;
            }

            double xx, yy;

            if (param < 0)
            {
                xx = x1;
                yy = y1;
            }
            else if (param > 1)
            {
                xx = x2;
                yy = y2;
            }
            else
            {
                xx = x1 + param * C;
                yy = y1 + param * D;
            }

            double dx = x - xx;
            double dy = y - yy;
            // Example: p=(1,1), s1=(0,0) and s2=(2,0) give param 0.5, the nearest point (1,0) and
            // a distance of 1.
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
