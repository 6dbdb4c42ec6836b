/*
 * Models one face of a doubly connected edge list: one half-edge of its outer boundary, half-edges
 * standing for holes inside it, an index that forms its name, and a color state that starts
 * Unknown. Hole bookkeeping checks each stored half-edge's Attributes.Boundary list, so a hole is
 * recognized by any half-edge on its boundary cycle, not only by the one stored.
 * findContainingFace looks across the outer boundary: when the twin of the outer component lies on
 * an Inner boundary, it returns the face on that side, and otherwise null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CurvedNonogramsGenerator
{
    public class Face
    {
        private HalfEdge outerComponent;
        private List<HalfEdge> innerComponents;
        public int index;
        HalfEdgeAttributes.ColorInfo cinfo = HalfEdgeAttributes.ColorInfo.Unknown;
        public HalfEdgeAttributes.ColorInfo ColorInfo
        {
            get {
                return cinfo;
            }
            set {
                cinfo = value;
            }

        }
        public Face(int index)
        {
            if (index == 5191 || index == 3644 || index == 2076)
            {
                Console.WriteLine("Break");
            }
            this.index = index;
            this.innerComponents = new List<HalfEdge>();
        }

        public Face findContainingFace()
        {
            if(this.outerComponent == null)
            {
                return null;
            }
            if(this.outerComponent.Twin.Attributes.boundaryType != HalfEdgeAttributes.BoundaryType.Inner)
            {
                return null;
            }
            return this.outerComponent.Twin.IncedentFace;
        }

        public HalfEdge OuterComponent
        {
            get
            {
                return outerComponent;
            }
            set
            {
                outerComponent = value;
            }
        }
        public List<HalfEdge> InnerComponents
        {
            get
            {
                return innerComponents;
            }
            set
            {
                innerComponents = value;
            }
        }

        /// <summary>
        /// Stores he and returns true only when no stored component's boundary cycle already
        /// contains it; false means that hole is already recorded.
        /// </summary>
        public bool AddInnerComponent(HalfEdge he)
        {
            bool notfound = true;
            foreach(HalfEdge he1 in innerComponents)
            {
                if(he1.Attributes.Boundary.Contains(he))
                {
                    // this inner component is already known
                    notfound = false;
                }
            }
            if(notfound)
            {
                innerComponents.Add(he);
            }
            return notfound;
        }

        /// <summary>
        /// Removes every stored component that lies on he's boundary cycle, then he itself, so
        /// whichever half-edge stood for that hole is dropped.
        /// </summary>
        public void RemoveInnerComponent(HalfEdge he)
        {
            foreach (HalfEdge he2 in he.Attributes.Boundary)
            {
                if(innerComponents.Contains(he2))
                {
                    innerComponents.Remove(he2);
                }
            }
            innerComponents.Remove(he);
        }
        /// <summary>
        /// Matches either the exact half-edge or any stored component whose boundary cycle contains
        /// he.
        /// </summary>
        public bool HasInnerComponent(HalfEdge he)
        {
            foreach (HalfEdge he1 in innerComponents)
            {
                if (he1 == he || (he1.Attributes.Boundary.Contains(he)))
                {
                    return true;
                }
            }
            return false;
        }

        public string Name
        {
            get
            {
                return "f" + index;
            }
        }
    }
}
