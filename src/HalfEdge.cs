/*
 * Models one half-edge of a doubly connected edge list, which stores its origin vertex, twin,
 * incident face, and next and previous half-edges along a face boundary. Each half-edge also owns
 * an attributes object created with it and caches an axis-aligned bounding box. Target is not
 * stored; it is read from the twin's origin, so Twin must be set before Origin, Target, Name,
 * Length or the box is used. The Origin and Twin setters recompute the box once both ends are
 * known, and Origin also refreshes the twin's box. The setters for Origin, Next and Prev log an
 * exception on a degenerate link.
 */
using System;
using System.Linq;

namespace CurvedNonogramsGenerator
{
    public class HalfEdge
    {
        private Vertex origin;
        private HalfEdge twin;
        private Face incedentFace;
        private HalfEdge next;
        private HalfEdge prev;
        private HalfEdgeAttributes attributes;
        private Xml_Rect boundingbox;

        public HalfEdge()
        {
            this.attributes = new HalfEdgeAttributes(this);
        }

        // BoundingBox
        // The boundingbox of an edge is the square containing it
        public Xml_Rect BoundingBox
        {
            get
            {
                // Returns the box from the last UpdateBoundingBox call; it stays null until the
                // first one.
                return boundingbox;
            }
        }

        public void UpdateBoundingBox()
        {
            this.boundingbox = MakeBoundingBox(this);
        }

        public Vertex Origin
        {
            get
            {
                return origin;
            }
            set
            {
                // Rejects an origin equal to the current target, which would collapse the edge;
                // reading Target here requires Twin to be set.
                if (value == this.Target)
                {
                    ExceptionLogger.LogException(new Exception("HalfEdge cant have same target as twin"));
                }
                origin = value;
                if (this.Target != null)
                {
                    this.UpdateBoundingBox();
                    // The twin spans the same segment with its ends swapped, so its box is
                    // refreshed as well.
                    this.Twin.UpdateBoundingBox();
                }
            }
        }
        public HalfEdge Twin
        {
            get
            {
                return twin;
            }
            set
            {
                twin = value;

                // Only this side is refreshed; the twin's box is updated when its own origin is
                // set.
                if(this.Origin != null && this.Target != null)
                {
                    this.UpdateBoundingBox();
                }
            }
        }
        
        
        public Vertex Target{
            get
            {
                return this.Twin.Origin;
            }
        }

        public bool IsLeft{
            get
            {
                // True when the origin has the larger y; for a horizontal edge, true when the edge
                // runs toward larger x. For two distinct end positions, exactly one half-edge of a
                // twin pair is left.
                if(Origin.Pos.y == Target.Pos.y)
                {
                    return Origin.Pos.x < Target.Pos.x;
                }
                return Origin.Pos.y > Target.Pos.y;
            }
        }
        public Face IncedentFace{
            get
            {
                return incedentFace;
            }
            set
            {
                if (this.Name != null && this.Name == "e653620580" && this.IncedentFace != null && this.IncedentFace.Name == "f21435" && value.Name != "f21435" )
                {
                    Console.WriteLine("break");
                }
                incedentFace = value;
            }
        }

        public double Length
        {
            get
            {
                return GeomOperations.VectorLength(GeomOperations.PointDiff(this.Target.Pos, this.Origin.Pos));
            }
        }
        public HalfEdge Next{
            get
            {
                return next;
            }
            set
            {
                if (value == this)
                {
                    ExceptionLogger.LogException(new Exception("HalfEdge cant have self as next"));
                }
                next = value;
            }
        }
        public HalfEdge Prev{
            get
            {
                return prev;
            }
            set
            {
                if (value == this)
                {
                    ExceptionLogger.LogException(new Exception("HalfEdge cant have self as prev"));
                }
                prev = value;
            }
        }
        public HalfEdgeAttributes Attributes{
            get
            {
                return attributes;
            }
            set
            {
                attributes = value;
            }
        }

        // returns null when origin or target is not set
        public string Name
        {
            get
            {
                if (this.Origin == null || this.Target == null)
                {
                    return null;
                }
                // Example: origin vertex index 3 and target index 7 give "e3_7".
                return "e" + this.Origin.index + "_" + this.Target.index;
            }
        }

        // If Shorter than 3, there is no control point
        public Point DirectionPoint
        {
            get
            {
                if (this.attributes.directionpoint.nullpoint || this.Length < 3)
                {
                    // Falling back to the target position makes the direction that of the straight
                    // edge itself.
                    return this.Target.Pos;
                }
                return this.attributes.directionpoint;
            }
        }
        

        /// <summary>
        /// Builds the box spanning both end positions; its width or height is 0 for axis-parallel
        /// edges. Example: (3,5)→(1,2) gives x=1, y=2, width 2 and height 3.
        /// </summary>
        public static Xml_Rect MakeBoundingBox(HalfEdge he1)
        {
            double xp1 = he1.Origin.Pos.x;
            double minx, maxx, miny, maxy;

            double xp2 = he1.Target.Pos.x;
            double yp1 = he1.Origin.Pos.y;
            double yp2 = he1.Target.Pos.y;
            minx = Math.Min(xp1, xp2);
            maxx = Math.Max(xp1, xp2);
            miny = Math.Min(yp1, yp2);
            maxy = Math.Max(yp1, yp2);
            Xml_Rect rect = new Xml_Rect
            {
                x= minx,
                y= miny,
                width= maxx - minx,
                height= maxy - miny,
                id="hebb"
            };
            return rect;
        }
    }
}
