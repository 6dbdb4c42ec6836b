/*
 * XmlSerializer-mapped classes for the nested groups, paths, rects, circles and text of an SVG
 * document, plus geometry helpers on Xml_Rect and a Transform type for SVG transform attributes.
 * Transform.fromString parses a transform list into a linked chain of affine matrices.
 * ApplyTransforms walks that chain so the last-listed transform acts first, as SVG specifies.
 * Xml_Rect offers overlap and containment tests, sampling on the perimeter and inside, and can be
 * rewritten in place into transformed coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace CurvedNonogramsGenerator
{
    [XmlRoot("svg", Namespace = "http://www.w3.org/2000/svg")]
    public class Xml_SVG : Xml_G
    {
        [XmlAttribute("width")]
        public string width;
        [XmlAttribute("height")]
        public string height;
        [XmlAttribute("viewBox")]
        public string viewBox;
        [XmlAttribute("version")]
        public string version;
    }
    public class Xml_G
    {
        [XmlElement("rect")]
        public Xml_Rect[] rects;
        [XmlElement("path")]
        public Xml_Path[] paths;
        [XmlElement("g")]
        public Xml_G[] gs;
        [XmlElement("circle")]
        public Xml_Circle[] circles;
        [XmlAttribute("id")]
        public string id;
        [XmlAttribute("transform")]
        public string transform;
        [XmlElement("text")]
        public Xml_text[] texts;
    }
    public class Xml_Path
    {
        [XmlAttribute("style")]
        public string style;
        [XmlAttribute("id")]
        public string id;
        /// <summary>
        /// XmlSerializer reads an array-typed attribute as a whitespace-separated list, so the path
        /// data arrives already split into tokens.
        /// </summary>
        [XmlAttribute("d")]
        public string[] d;
        [XmlAttribute("transform")]
        public string transform;
    }
    public class Xml_Rect
    {
        [XmlAttribute("id")]
        public string id;
        [XmlAttribute("width")]
        public double width;
        [XmlAttribute("height")]
        public double height;
        [XmlAttribute("x")]
        public double x;
        [XmlAttribute("y")]
        public double y;
        [XmlAttribute("style")]
        public string style;
        [XmlAttribute("transform")]
        public string transform;
        [XmlAttribute("he")]
        public string[] halfs;

        [XmlIgnore]
        public List<HalfEdge> halfedges = new List<HalfEdge>();

        public bool Intersects(Xml_Rect other, double bufferabs = 0, double bufferrel = 0)
        {
            double right1 = x + width;
            double bottom1 = y + height;
            double left2 = other.x;
            double right2 = other.x + other.width;
            double top2 = other.y;
            double bottom2 = other.y + other.height;

            // The comparisons are inclusive, so rectangles that only touch along an edge or corner
            // count as intersecting.
            return (x <= right2 &&
                    right1 >= left2 &&
                    y <= bottom2 &&
                    bottom1 >= top2);
        }
        public bool BoundaryContains(Point p)
        {
            // Each test checks a single coordinate against one side's line, with no range check on
            // the other coordinate.
            return p.x == x || p.x == x + width || p.y == y || p.y == y + height;
        }

        public bool Contains(Point p)
        {
            return (p.x >= x && p.x <= x + width) && (p.y >= y && p.y <= y + height);
        }

        //Get a point along the perimeter
        public Point this[double t]
        {
            // t runs clockwise from the top-left corner along the top, right, bottom and left
            // sides. With width 4 and height 2 the perimeter is 12, so t = 0.5 gives target 6,
            // which is past the top (4) and the right side (6), and maps to (x+4, y+2). t = 1 or
            // more is logged and returns a null point.
            get
            {
                double perimeter = 2 * height + 2 * width;
                double target = perimeter * t;

                if (target < width) return new Point(x + target, y);
                else if (target < width + height) return new Point(x + width, y + (target - width));
                else if (target < width + height + width) return new Point(x + width - (target - width - height), y + height);
                else if (target < width + height + width + height) return new Point(x, y + height - (target - width - height - width));
                else
                {
                    ExceptionLogger.LogException(new Exception("invalid t"));
                    return new Point(0, 0, true);
                }
            }
        }
        public Point getRandomInternalPoint(double padding)
        {
            // padding is a fraction of each side taken off both ends. With padding 0.1, points
            // fall in the middle 80% of the width and of the height.
            double factor = 1 - 2 * padding;
            Random rand = Program.rand;


            double width2 = width * factor;
            double height2 = height * factor;

            double rx = rand.NextDouble() * width2;
            double ry = rand.NextDouble() * height2;
            return new Point(x + width * padding + rx, y + height * padding + ry);
        }

        public void Transform(Transform transform)
        {
            // Only the corners (x, y) and (x+width, y+height) are mapped. Taking their min and max
            // keeps width and height non-negative even when the transform flips an axis.
            Point topright = new Point(x + width, y + height);
            Point bottomleft = transform.ApplyTransforms(new Point(x, y));
            Point topright2 = transform.ApplyTransforms(topright);

            double maxx = Math.Max(bottomleft.x, topright2.x);
            double minx = Math.Min(bottomleft.x, topright2.x);
            double maxy = Math.Max(bottomleft.y, topright2.y);
            double miny = Math.Min(bottomleft.y, topright2.y);

            bottomleft = new Point(minx, miny);
            topright2 = new Point(maxx, maxy);

            this.x = bottomleft.x;
            this.y = bottomleft.y;
            this.width = topright2.x - bottomleft.x;
            this.height = topright2.y - bottomleft.y;
        }
    }
    public class Xml_Circle
    {
        [XmlAttribute("id")]
        public string id;
        [XmlAttribute("cx")]
        public double x;
        [XmlAttribute("cy")]
        public double y;
        [XmlAttribute("r")]
        public double r;
        [XmlAttribute("style")]
        public string style;
    }
    public class Xml_text
    {
        [XmlAttribute("x")]
        public double x;
        [XmlAttribute("y")]
        public double y;
        [XmlText]
        public string value;
        [XmlAttribute("style")]
        public string style;
    }
    public class Transform
    {
        /// <summary>
        /// The next transform in the parsed chain; it is applied before this one.
        /// </summary>
        public Transform subtransform;

        /// <summary>
        /// The matrix maps (x, y) to (a·x + c·y + e, b·x + d·y + f), using the same order as SVG's
        /// matrix(a,b,c,d,e,f).
        /// </summary>
        public double a;
        public double b;
        public double c;
        public double d;
        public double e;
        public double f;

        public Transform Copy()
        {
            Transform t = new Transform(a, b, c, d, e, f);
            if (subtransform != null) t.subtransform = subtransform.Copy();
            return t;
        }
        public static Transform Identity
        {
            get
            {
                return new Transform(1, 0, 0, 1, 0, 0);
            }
        }
        public Transform Tail
        {
            get
            {
                // Follows subtransform links to the last transform in the chain.
                if (subtransform != null) return subtransform.Tail;
                else return this;
            }
        }


        public static Transform fromString(string str)
        {
            Transform baset = null, parenttransform = null;
            // Splitting on ')' and then '(' yields each function name and its argument list. An
            // empty piece after the final ')' is skipped.
            foreach (string transformstr in str.Split(')'))
            {
                if (transformstr == "") continue;
                string[] split = transformstr.Split('(');
                string tr = split[0];
                // Arguments may be separated by commas and any whitespace, in any mix.
                string[] inner = split[1].Split(new char[] { ',', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                string type = System.Text.RegularExpressions.Regex.Replace(tr, @"[,\s]", string.Empty);
                Transform thist;
                switch (type)
                {
                    case ("translate"):
                        if(inner.Count() != 1 && inner.Count() != 2) ExceptionLogger.LogException(new Exception("invalid transformation " + str));
                        // translate with one argument leaves the y offset at 0.
                        thist = new Transform(1, 0, 0, 1, Double.Parse(inner[0], cult), inner.Count() == 2 ? Double.Parse(inner[1], cult) : 0);
                        break;
                    case ("matrix"):
                        if (inner.Count() != 6) ExceptionLogger.LogException(new Exception("invalid transformation " + str));
                        thist = new Transform(Double.Parse(inner[0], cult), Double.Parse(inner[1], cult),
                                               Double.Parse(inner[2], cult), Double.Parse(inner[3], cult),
                                               Double.Parse(inner[4], cult), Double.Parse(inner[5], cult));
                        break;
                    case ("scale"):
                        if (inner.Count() != 1 && inner.Count() != 2) ExceptionLogger.LogException(new Exception("invalid transformation " + str));
                        // With one argument, index Count-1 is index 0, so scale(s) scales both
                        // axes by s.
                        thist = new Transform(Double.Parse(inner[0], cult), 0,
                                              0, Double.Parse(inner[inner.Count() - 1], cult),
                                              0, 0);
                        break;
                    default:
                        ExceptionLogger.LogException(new Exception("invalid transformation " + str));
                        thist = null;
                        break;
                }
                // The first transform parsed becomes the head and each later one hangs off the
                // previous one, so text order is chain order.
                if (baset == null)
                {
                    baset = thist;
                    parenttransform = baset;
                }
                else
                {
                    parenttransform.subtransform = thist;
                    parenttransform = thist;
                }
            }
            return baset;
        }

        /// <summary>
        /// Parsing uses a culture whose decimal separator is '.', matching SVG numbers whatever the
        /// machine's locale.
        /// </summary>
        public static System.Globalization.CultureInfo cult = System.Globalization.CultureInfo.CreateSpecificCulture("en-GB");
        public Transform(double a, double b, double c, double d, double e, double f)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
            this.e = e;
            this.f = f;
        }

        public Point ApplyTransforms(Point p)
        {
            // The subtransform is applied first. This makes "translate(..) scale(..)" scale before
            // it translates.
            if (subtransform != null)
                p = subtransform.ApplyTransforms(p);


            double x = p.x * a + p.y * c + e;
            double y = p.x * b + p.y * d + f;

            return new Point(x, y, p.nullpoint);
        }
    }
}
