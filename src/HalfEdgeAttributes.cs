using System;
using System.Collections.Generic;
using System.Linq;

namespace CurvedNonogramsGenerator
{
    /// <summary>
    /// Per-half-edge data: boundary cycle, boundary type, colour and an optional Bezier.
    /// </summary>
    public class HalfEdgeAttributes
    {
        HalfEdge he;
        // contains all edges going from left to right, including he and he1 clockwise
        // Can change through coalescion. Should allways be cyclic.
        // When you want to unify Dcels, update this to the part of the combined dcel you care about, then delete the other dcel
        // This will not break other edges as they dont include this one
        public List<HalfEdge> Boundary;
        /// <summary>
        /// Face.findContainingFace follows a twin only when it is marked Inner.
        /// </summary>
        public enum BoundaryType { Outer, Inner, Unknown };
        private BoundaryType bType = BoundaryType.Unknown;

        public BoundaryType boundaryType
        {
            get
            {
                return bType;
            }
            set
            {
                bType = value;
            }
        }
        public Point directionpoint = new Point(0, 0, nullpoint: true); // The User Supplied Point of the HalfEdge this edge is twin of
        public enum ColorInfo { White, Black, Unknown }

        private ColorInfo colorinfo = ColorInfo.Unknown;

        public HalfEdgeAttributes(HalfEdge he)
        {
            this.he = he;
        }

        // contains the bezier corresponding to this half edge if there is one. Else it is null
        public Bezier CorrespondingBezier;
        
        public ColorInfo ColorInformation
        {
            get
            {
                return colorinfo;
            }
            set

            {
                // A known colour can still be overwritten, but a change is logged; going from
                // Unknown or repeating the same colour logs nothing.
                if (colorinfo != ColorInfo.Unknown && colorinfo != value)
                {
                    ExceptionLogger.LogException(new Exception("contradictory color info"));
                    
                }
                colorinfo = value;
            }
        }
        
        public bool bezierAligned;
    }
}
