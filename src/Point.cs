/*
 * Small 2D point value used for geometry and as a dictionary key: equality and hashing use x and
 * y, ordering is by y and then by x, and nullpoint is a flag carried along by copies and
 * transforms.
 */
using System;

namespace CurvedNonogramsGenerator
{
    public struct Point : IComparable<Point>, IEquatable<Point>
    {
        public readonly double x;
        public readonly double y;
        public readonly bool nullpoint;
        public Point(double x, double y, bool nullpoint = false)
        {
            this.x = x;
            this.y = y;
            this.nullpoint = nullpoint;
        }
        

        public int CompareTo(Point other)
        {
            if (other.y == this.y)
            {
                return Math.Sign(this.x - other.x);
            }
            else
            {
                return Math.Sign(this.y - other.y);
            }
        }
        /// <summary>
        /// Exact floating-point comparison. nullpoint is ignored, so a null point at (0,0) equals a
        /// real point at (0,0).
        /// </summary>
        public bool Equals(Point other)
        {
            return this.x == other.x && this.y == other.y;
        }
        public override int GetHashCode()
        {
            return (int)(this.x * 1000) << 4 + (int)(this.y * 1000);
        }
        public Point Copy() { return new Point(this.x, this.y, this.nullpoint); }

        public static Point GetRandomNearPoint(Point p, double maxdist)
        {
            Random rand = Program.rand;
            double ran1 = rand.NextDouble();
            double ran2 = rand.NextDouble();
            // The larger of two uniform draws becomes the radius fraction and the ratio of smaller
            // to larger sets the angle. This spreads the results evenly over the disc of radius
            // maxdist around p.
            if (ran2 < ran1)
            {
                double t = ran1;
                ran1 = ran2;
                ran2 = t;
            }
            
            return GeomOperations.AddPoints(new Point(ran2 * maxdist * Math.Cos(2 * Math.PI * ran1 / ran2), ran2 * maxdist * Math.Sin(2 * Math.PI * ran1 / ran2)), p);
        }
    }
}
