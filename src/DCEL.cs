/*
 * Maintains a doubly connected edge list for an arrangement of curve pieces: vertices keyed by
 * position, half-edges linked through Twin, Next and Prev, and faces that each have one outer
 * component and a list of inner components. makeHalfEdges creates twin pairs and uses ConnectEdge
 * to splice each pair into the ordering at its endpoint. MakeFaces then walks every Next-cycle
 * with MakeBoundary, classifies it as outer or inner from the turn at its leftmost vertex, and
 * attaches inner cycles to the face found by a leftward horizontal search. Edge insertion
 * (AddEdgeFaceCode) and removal (RemoveHalfEdge with DisconnectEdge) rebuild only the affected
 * faces through MakeFace, which recurses to place holes. Every consistency check reports through
 * ExceptionLogger, which rewrites an XML log and then rethrows, so the current operation is
 * aborted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CurvedNonogramsGenerator
{
    /// <summary>
    /// Owns the half-edge, face and vertex collections of one arrangement. The unbounded face is
    /// created with id 0 and is always the first entry of the face list when construction finishes.
    /// Faces made later take ids from the shared Program.nextId counter.
    /// </summary>
    public class DCEL
    {
        /// <summary>
        /// Working list of half-edges that face building, ray searches and removal scan. It holds
        /// half-edges in insertion order, so indexes shift after any removal. setHalfEdges can
        /// replace it wholesale.
        /// </summary>
        private List<HalfEdge> halfedges;
        private List<Face> faces;
        /// <summary>
        /// Keyed by exact position, so two vertices at the same Point cannot coexist.
        /// DisconnectEdge deletes entries when a vertex loses its last edge or is merged away.
        /// </summary>
        public Dictionary<Point, Vertex> vertices;
        /// <summary>
        /// The constructor does not set this. It must be assigned before RemoveHeFromList runs, or
        /// before the merge branch of DisconnectEdge, because both dereference its halfedges list.
        /// </summary>
        public Xml_Rect boundingrect;
        public BezierArrangement arry;
        /// <summary>
        /// Receives as inner components every cycle that has nothing to its left in the ray
        /// searches of MakeFaces and MakeFace.
        /// </summary>
        public Face unboundedface = new Face(0);

        /// <summary>
        /// Only the unbounded face is registered here; vertices and half-edges are added later
        /// through makeHalfEdges, setHalfEdges or AddHeToList.
        /// </summary>
        public DCEL(BezierArrangement arry)
        {
            halfedges = new List<HalfEdge>();
            faces = new List<Face>();
            faces.Add(unboundedface);
            vertices = new Dictionary<Point, Vertex>();
            this.arry = arry;
        }

        /// <summary>
        /// Removal goes ahead when the half-edge is not on the bounding rectangle or when the flag
        /// is set; otherwise LogException throws. The non-short-circuit | evaluates both sides, so
        /// boundingrect must be non-null even when the flag is true.
        /// </summary>
        public void RemoveHeFromList(HalfEdge he1, bool DEBUGremovebound = false)
        {
            if (!boundingrect.halfedges.Contains(he1) | DEBUGremovebound)
            {
                halfedges.Remove(he1);
            }
            else
            {
                ExceptionLogger.LogException(new Exception("No removing the boundary!"));
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so a caller that adds to or removes from it changes
        /// this DCEL directly.
        /// </summary>
        public List<HalfEdge> getHalfEdges()
        {
            return halfedges;
        }

        /// <summary>
        /// Throws for an index outside 0..Number_of_HalfEdges-1, as List indexing does.
        /// </summary>
        public HalfEdge GetHalfEdge(int index)
        {
            return halfedges[index];
        }

        public void setHalfEdges(List<HalfEdge> halfedges)
        {
            this.halfedges = halfedges;
        }

        public int Number_of_HalfEdges
        {
            get
            {
                return halfedges.Count;
            }
        }

        /// <summary>
        /// Linear scan of the whole list on every call.
        /// </summary>
        public bool HasHalfEdge(HalfEdge he)
        {
            return halfedges.Contains(he);
        }

        /// <summary>
        /// Linear scan that returns the first half-edge whose Name matches, or null if none
        /// matches.
        /// </summary>
        public HalfEdge findHalfEdge(string name)
        {
            HalfEdge found = null;
            foreach (HalfEdge he in halfedges)
            {
                if (he.Name == name)
                {
                    found = he;
                    break;
                }
            }
            return found;
        }


        public void AddHeToList(HalfEdge he1)
        {
            halfedges.Add(he1);
        }

        public void AddFaceToList(Face f)
        {
            faces.Add(f);
        }

        /// <summary>
        /// Removes only the first occurrence. Passing a face that is not listed, or null, leaves
        /// the list unchanged.
        /// </summary>
        public void RemoveFaceFromList(Face f)
        {
            faces.Remove(f);
        }

        /// <summary>
        /// MakeFace uses this to tell a face that is still live from one already removed before a
        /// rebuild.
        /// </summary>
        public bool FaceListContains(Face f)
        {
            return faces.Contains(f);
        }

        /// <summary>
        /// Both accessors expose the live list itself, so the setter replaces the list that holds
        /// the unbounded face.
        /// </summary>
        public List<Face> FaceList
        {
            get
            {
                return faces;
            }
            set
            {
                faces = value;
            }
        }

        //Constructs a list of halfedges from an edgelist
        public static void makeHalfEdges(List<Edge> edges, out Dictionary<Point, Vertex> verts, out List<HalfEdge> halfedges, bool bothedges)
        {
            //First, get all nodes
            List<Point> nodes = new List<Point>();
            // Collects both endpoints of every edge. Distinct then merges equal Points, so edges
            // that share an endpoint share one Vertex: for example, (0,0)-(1,0) and (1,0)-(1,1)
            // give three vertices.
            foreach (Edge e in edges)
            {
                nodes.Add(e.startpoint);
                nodes.Add(e.endpoint);
            }

            nodes = nodes.Distinct().ToList();

            Dictionary<Point, Vertex> createdVertices = new Dictionary<Point, Vertex>();

            foreach (Point p in nodes)
            {
                // Vertex ids come from the same global counter that MakeFaces and MakeFace use for
                // faces.
                Vertex newv = new Vertex(p, Program.nextId++);
                createdVertices.Add(p, newv);
            }

            halfedges = new List<HalfEdge>();

            // Each edge becomes a twin pair: newhe starts at the edge's startpoint and twinhe
            // starts at its endpoint.
            foreach (Edge edge in edges)
            {
                Vertex V1 = createdVertices[edge.startpoint];
                Vertex V2 = createdVertices[edge.endpoint];

                HalfEdge newhe = new HalfEdge();
                HalfEdge twinhe = new HalfEdge();

                newhe.Twin = twinhe;
                twinhe.Twin = newhe;

                newhe.Origin = V1;
                twinhe.Origin = V2;

                // Twin and Origin must already be set here, because ConnectEdge reads the twin and
                // the origin's position to find where the half-edge belongs in the vertex
                // ordering.
                ConnectEdge(newhe, V1);
                ConnectEdge(twinhe, V2);

                halfedges.Add(newhe);
                // With bothedges false, only the forward half-edge is listed, although its twin is
                // still fully linked. Two edges then yield two listed half-edges instead of four.
                if (bothedges)
                {
                    halfedges.Add(twinhe);
                }
            }
            // The out parameter is assigned only after all vertices exist, so it is complete when
            // the method returns.
            verts = createdVertices;
        }

        /// <summary>
        /// Follows Next from he until it comes back to he, and collects the cycle. Along the way it
        /// tracks the leftmost half-edge: smallest origin x, then smallest origin y, then, for the
        /// same origin, the lower target. For the square (0,0)-&gt;(1,0)-&gt;(1,1)-&gt;(0,1), the
        /// half-edge leaving (0,0) wins. Every half-edge on the cycle gets this same list object as
        /// its Boundary, so a later removal from it is seen from every member.
        /// </summary>
        public List<HalfEdge> MakeBoundary(HalfEdge he, out HalfEdge leftmost)
        {
            List<HalfEdge> currentboundary = new List<HalfEdge>();

            leftmost = he;
            HalfEdge current = he;
            do
            {
                // The third clause separates two half-edges that leave the same vertex and keeps
                // the one that heads lower.
                if ((current.Origin.Pos.x < leftmost.Origin.Pos.x) || (current.Origin.Pos.x == leftmost.Origin.Pos.x && current.Origin.Pos.y < leftmost.Origin.Pos.y)
                    || (current.Origin.Pos.Equals(leftmost.Origin.Pos) && leftmost.Target.Pos.y > current.Target.Pos.y))
                {
                    leftmost = current;
                }
                currentboundary.Add(current);

                // A cycle longer than 5000 half-edges is treated as a Next chain that never
                // closes, and LogException throws out of the walk.
                if (currentboundary.Count() > 5000)
                {
                    ExceptionLogger.LogException(new Exception("boundary overflow"));
                }

                current.Attributes.Boundary = currentboundary;
                current = current.Next;
            }
            while (current != he);

            return currentboundary;
        }

        /// <summary>
        /// First pass: each half-edge not yet on a cycle starts a new cycle. The cycle is
        /// classified by the angle at its leftmost vertex between the reversed previous half-edge
        /// and the leftmost half-edge. Second pass: inner cycles are given the face of the nearest
        /// half-edge to their left.
        /// </summary>
        public void MakeFaces()
        {
            List<HalfEdge> boundaryleftmosts = new List<HalfEdge>();

            foreach (HalfEdge he in halfedges)
            {
                if (he.Attributes.Boundary == null)
                {
                    HalfEdge leftmost;
                    List<HalfEdge> currentboundary = MakeBoundary(he, out leftmost);

                    bool searching = true;
                    int counter = 0;
                    // An angle of exactly 180 means the path runs straight through the leftmost
                    // vertex, so that vertex cannot decide the cycle's type. The search moves to
                    // the next half-edge and tests again.
                    while (searching)
                    {
                        counter++;
                        // Runs only when every tested vertex keeps giving 180; the logger throws
                        // after 10000 steps.
                        if (counter > 10000)
                        {
                            ExceptionLogger.LogException(new Exception("MakeFaces timeout"));
                        }
                        HalfEdge prev = leftmost.Prev;

                        double angle = GeomOperations.VectorAngle(leftmost.Origin.Pos, prev.Twin.DirectionPoint, leftmost.Origin.Pos, leftmost.DirectionPoint);
                        // Angles strictly between 0 and 180 make the cycle the outer boundary of a
                        // new bounded face. An angle of 0 or above 180 marks the cycle as inner,
                        // and its face is settled in the second pass.
                        if (angle == 180)
                        {
                            leftmost = leftmost.Next;
                        }
                        else if (angle != 0 && angle < 180)
                        {
                            //means it's on an outer boundary
                            Face newf = new Face(Program.nextId++);
                            AddFaceToList(newf);
                            newf.OuterComponent = leftmost;
                            foreach (HalfEdge edg in currentboundary)
                            {
                                edg.Attributes.boundaryType = HalfEdgeAttributes.BoundaryType.Outer;
                                edg.IncedentFace = newf;
                            }
                            searching = false;
                        }
                        else
                        {
                            foreach (HalfEdge edg in currentboundary)
                            {
                                edg.Attributes.boundaryType = HalfEdgeAttributes.BoundaryType.Inner;
                            }
                            searching = false;
                        }
                    }
                    // Every cycle's leftmost half-edge is kept, outer or inner, but the second
                    // pass acts only on inner cycles that have no face yet.
                    boundaryleftmosts.Add(leftmost);
                }
            }
            // Repeats full passes until no inner cycle has to wait for a neighbour to receive its
            // face first. The pass count is capped at 10000 by a throwing log call.
            bool alldone = false;
            int counter2 = 0;
            while (!alldone)
            {
                counter2++;
                if (counter2 > 10000)
                {
                    ExceptionLogger.LogException(new Exception("Allconnect timeout"));
                }
                alldone = true;
                foreach (HalfEdge he in boundaryleftmosts)
                {
                    if (he.Attributes.boundaryType == HalfEdgeAttributes.BoundaryType.Inner && he.IncedentFace == null)
                    {
                        HalfEdge edgecorrect = null;
                        // Candidates are half-edges whose y-span contains the leftmost origin's y
                        // and whose origin lies further left. The candidate with the largest
                        // origin x wins; unlike findRightmost, ranking uses the origin's x, not
                        // the x where the half-edge crosses that height. For a leftmost point at
                        // (5,2), a candidate with origin (3,1) beats one with origin (1,0).
                        foreach (HalfEdge innerhe in halfedges)
                        {
                            if (GeomOperations.PointIsInInterval(he.Origin.Pos.y, innerhe.Origin.Pos.y, innerhe.Target.Pos.y) && innerhe.Origin.Pos.x < he.Origin.Pos.x)
                            {
                                if (edgecorrect == null || innerhe.Origin.Pos.x > edgecorrect.Origin.Pos.x)
                                {
                                    edgecorrect = innerhe;
                                }
                            }
                        }

                        // With nothing to the left, the cycle is a hole of the unbounded face.
                        if (edgecorrect == null)
                        {
                            //belongs to the unbounded face.
                            foreach (HalfEdge edge in he.Attributes.Boundary)
                            {
                                edge.IncedentFace = unboundedface;
                            }
                            unboundedface.AddInnerComponent(he);
                        }
                        else
                        {
                            // Flips the candidate to the twin that points upward, so the face read
                            // from it is always taken from the same side of the edge.
                            if (edgecorrect.Origin.Pos.y > edgecorrect.Target.Pos.y)
                            {
                                edgecorrect = edgecorrect.Twin;
                            }

                            // An outer candidate lends its face directly. An inner candidate lends
                            // its face only once it has one; otherwise the pass is marked
                            // incomplete and the cycle is retried after other cycles receive
                            // faces.
                            if (edgecorrect.Attributes.boundaryType == HalfEdgeAttributes.BoundaryType.Outer)
                            {
                                edgecorrect.IncedentFace.AddInnerComponent(he);
                                foreach (HalfEdge edge in he.Attributes.Boundary)
                                {
                                    edge.IncedentFace = edgecorrect.IncedentFace;
                                }
                            }
                            else if (edgecorrect.IncedentFace != null)
                            {
                                edgecorrect.IncedentFace.AddInnerComponent(he);
                                foreach (HalfEdge edge in he.Attributes.Boundary)
                                {
                                    edge.IncedentFace = edgecorrect.IncedentFace;
                                }
                            }
                            else
                            {
                                alldone = false;
                                continue;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the face information for the cycle through he after neighbouring edges have
        /// been added or removed. An outer cycle gets a new face, and holes that now lie inside it
        /// are moved in. An inner cycle is attached to the face of the nearest half-edge to its
        /// left, and the method first recurses on that half-edge's cycle when that face is no
        /// longer live.
        /// </summary>
        public void MakeFace(HalfEdge he)
        {
            //This is used when recursively and iteratively joining faces together when removing a halfedge.

            HalfEdge leftmost;
            List<HalfEdge> currentboundary = MakeBoundary(he, out leftmost);

            //record previous boundaries
            List<Face> previousfaces = new List<Face>();
            foreach (HalfEdge current in currentboundary)
            {
                if (current.IncedentFace != null)
                {
                    previousfaces.Add(current.IncedentFace);
                }
            }

            previousfaces = previousfaces.Distinct().ToList();


            // isOuterBoundary may step past straight-through vertices, so leftmost is replaced
            // with the half-edge where the decision was actually made.
            if (isOuterBoundary(currentboundary, leftmost, out leftmost))
            {
                //New face must be made.
                Face newf = new Face(Program.nextId++);
                AddFaceToList(newf);
                newf.OuterComponent = leftmost;
                foreach (HalfEdge edg in currentboundary)
                {
                    // A half-edge that was a hole representative of its old face is dropped from
                    // that face. When its twin still lies in that same face, the twin takes its
                    // place, so the old face keeps a reference to that hole.
                    if (edg.Attributes.boundaryType == HalfEdgeAttributes.BoundaryType.Inner)
                    {
                        if (edg.IncedentFace.InnerComponents.Contains(edg))
                        {
                            edg.IncedentFace.RemoveInnerComponent(edg);
                            if (edg.Twin.IncedentFace == edg.IncedentFace)
                            {
                                edg.IncedentFace.AddInnerComponent(edg.Twin);
                            }
                        }
                    }
                    edg.Attributes.boundaryType = HalfEdgeAttributes.BoundaryType.Outer;
                    edg.IncedentFace = newf;
                }

                // For each face whose findContainingFace result is non-null, the cycle on the
                // other side of the face's outer component is built. The code then repeatedly
                // follows the nearest half-edge to the left of that cycle to decide whether the
                // cycle now lies inside the new face.
                foreach (Face f in FaceList)
                {
                    if (f.findContainingFace() != null)
                    {
                        HalfEdge unboundedleftmost;
                        List<HalfEdge> unboundedboundary = MakeBoundary(f.OuterComponent.Twin, out unboundedleftmost);
                        HalfEdge leftmost2 = unboundedleftmost;

                        bool searching = false;
                        while (!searching)
                        {
                            // No half-edge to the left means the cycle reaches the unbounded
                            // region, so it stays where it is.
                            HalfEdge rightmostbelow = findRightmost(unboundedleftmost);

                            if (rightmostbelow == null)
                            {
                                searching = true;
                                break;
                            }
                            //There are 2 cases to consider - Either we've hit a boundary of the current new face, or we've hit an unbounded boundary.

                            else if (currentboundary.Contains(rightmostbelow) || (rightmostbelow.Attributes.boundaryType == HalfEdgeAttributes.BoundaryType.Inner && rightmostbelow.IncedentFace == newf))
                            {
                                // Hitting the new face's own boundary, or a hole already assigned
                                // to it, means the cycle is inside the new face. It is detached
                                // from its previous face and becomes a hole of the new face,
                                // unless isOuterBoundary says it is itself an outer boundary.
                                if (leftmost2.IncedentFace != null)
                                {
                                    leftmost2.IncedentFace.RemoveInnerComponent(leftmost2);
                                }

                                if (!isOuterBoundary(unboundedboundary, leftmost2, out leftmost2))
                                {
                                    newf.AddInnerComponent(leftmost2);
                                    foreach (HalfEdge e in unboundedboundary)
                                    {
                                        e.IncedentFace = newf;
                                    }
                                }

                                searching = true;
                                break;
                            }
                            else if (rightmostbelow.Attributes.boundaryType == HalfEdgeAttributes.BoundaryType.Outer)
                            {
                                // Hitting another face's outer boundary first means the cycle
                                // belongs to that face and not to the new one.
                                searching = true;
                                break;
                            }
                            else
                            {
                                // Otherwise the search continues from the cycle of the inner
                                // half-edge just found. Returning to the starting cycle would loop
                                // forever, so that case throws through the logger.
                                if (rightmostbelow.Attributes.Boundary != null && rightmostbelow.Attributes.Boundary.Contains(unboundedleftmost))
                                {
                                    ExceptionLogger.LogException(new Exception("bad recursion"));
                                }
                                else
                                {
                                    MakeBoundary(rightmostbelow, out unboundedleftmost);
                                }
                            }
                        }
                    }
                }
                return;
            }
            else
            {
                // Non-outer cycle: all its half-edges become inner, and the face is taken from the
                // nearest half-edge to the left of its leftmost point.
                foreach (HalfEdge current in currentboundary)
                {
                    current.Attributes.boundaryType = HalfEdgeAttributes.BoundaryType.Inner;
                }

                HalfEdge rightmost = findRightmost(leftmost);
                if (rightmost == null)
                {
                    foreach (HalfEdge edg in leftmost.Attributes.Boundary)
                    {
                        edg.IncedentFace = unboundedface;
                    }
                    unboundedface.AddInnerComponent(leftmost);
                    return;
                }

                HalfEdge right = rightmost;

                bool searching = true;
                int counter = 0;
                while (searching)
                {
                    counter++;
                    if (counter > 10000)
                    {
                        ExceptionLogger.LogException(new Exception("Check2count timeout"));
                    }
                    // Outer half-edges, and inner ones whose face is still in the face list, hand
                    // over their face at once.
                    if (right.Attributes.boundaryType == HalfEdgeAttributes.BoundaryType.Outer)
                    {
                        right.IncedentFace.AddInnerComponent(leftmost);
                        foreach (HalfEdge edg in leftmost.Attributes.Boundary)
                        {
                            edg.IncedentFace = right.IncedentFace;
                        }
                    }
                    else if (right.IncedentFace != null && FaceListContains(right.IncedentFace))
                    {
                        right.IncedentFace.AddInnerComponent(leftmost);
                        foreach (HalfEdge edg in leftmost.Attributes.Boundary)
                        {
                            edg.IncedentFace = right.IncedentFace;
                        }
                    }
                    else
                    {
                        // The half-edge to the left sits on a cycle without a live face. That
                        // cycle is rebuilt recursively first, and the same half-edge is then
                        // checked again. Recursing on he itself would not end, so that case
                        // throws.
                        if (right == he)
                        {
                            ExceptionLogger.LogException(new Exception("bad recursion"));
                        }
                        MakeFace(right);
                        continue;
                    }
                    searching = false;
                }
            }
        }

        /// <summary>
        /// Uses the same angle test as MakeFaces but measures toward Target.Pos instead of
        /// DirectionPoint. It advances past vertices where the angle is exactly 180. For example,
        /// 90 returns true, while 0 or 270 returns false. When every vertex of the cycle is
        /// straight, the step count passes the cycle length and the logger throws.
        /// </summary>
        public bool isOuterBoundary(List<HalfEdge> boundary, HalfEdge origleftmost, out HalfEdge leftmost)
        {
            leftmost = origleftmost;
            int counter = 0;
            double angle;
            HalfEdge prev;
            while (true)
            {
                counter++;
                if (counter > boundary.Count)
                {
                    ExceptionLogger.LogException(new Exception("bad boundary"));
                }
                prev = leftmost.Prev;
                angle = GeomOperations.VectorAngle(leftmost.Origin.Pos, prev.Twin.Target.Pos, leftmost.Origin.Pos, leftmost.Target.Pos);
                if (angle != 180)
                {
                    break;
                }
                leftmost = leftmost.Next;
            }

            if (angle == 0 || angle > 180)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Casts a horizontal ray to the left from he's origin and returns the half-edge it meets
        /// first. The search ignores he, its twin and every half-edge of he's own cycle, so
        /// he.Attributes.Boundary must already be set. If interpolateX gives 2 for one candidate
        /// and 4 for another at a test x of 5, the 4 candidate wins. Values of 5 or more are
        /// ignored. The result is flipped so its origin is not above its target.
        /// </summary>
        public HalfEdge findRightmost(HalfEdge he)
        {
            Point testpoint = he.Origin.Pos;

            HalfEdge rightmost = null;
            double xvalue = double.MinValue;
            foreach (HalfEdge found in halfedges)
            {
                if (found != he && found != he.Twin && !he.Attributes.Boundary.Contains(found) && GeomOperations.PointIsInInterval(testpoint.y, found.Origin.Pos.y, found.Target.Pos.y))
                {
                    double lineval = GeomOperations.interpolateX(found.Origin.Pos, found.Target.Pos, testpoint);
                    if (lineval < testpoint.x)
                    {
                        if (rightmost == null || lineval > xvalue)
                        {
                            rightmost = found;
                            xvalue = lineval;
                        }
                    }
                }
            }

            if (rightmost != null && rightmost.Origin.Pos.y > rightmost.Target.Pos.y)
            {
                rightmost = rightmost.Twin;
            }

            return rightmost;
        }

        /// <summary>
        /// Splices one split edge: he1new is linked right after he1, and he1new's twin right before
        /// he1's twin. When he1 was a dead end (its Next was its own twin), he1new turns back onto
        /// its own twin instead. With he1lock set, he1new.Next and he2new.Prev are left as the
        /// caller set them, and they must be non-null because both are dereferenced below.
        /// </summary>
        public static void ConfigureSingleSplit(HalfEdge he1, HalfEdge he1new, bool he1lock = false)
        {
            HalfEdge he2new = he1new.Twin;
            HalfEdge he2 = he1.Twin;

            if (!he1lock)
            {
                if (he1.Next == he2)
                {
                    he1new.Next = he2new;
                }
                else
                {
                    he1new.Next = he1.Next;
                }
            }
            he1new.Prev = he1;

            he1.Next = he1new;

            he2new.Next = he2;
            if (!he1lock)
            {
                he2new.Prev = he2.Prev;
            }

            // These back-links make the neighbours on both sides point at the new half-edges, so
            // walking Prev finds the same cycle as walking Next.
            he1new.Next.Prev = he1new;

            he2new.Prev.Next = he2new;
            he2.Prev = he2new;
        }

        /// <summary>
        /// Splits two crossing edges at one shared new vertex. Edge 1 is spliced first with
        /// ConfigureSingleSplit. The two pieces of edge 1 at the crossing are then ordered relative
        /// to he2new, and edge 2 is threaded between them. The lock flags keep caller-set links, as
        /// in ConfigureSingleSplit.
        /// </summary>
        public static void ConfigureSplitHalfEdges(HalfEdge he1, HalfEdge he2, HalfEdge he1new, HalfEdge he2new,
            bool he1lock = false, bool he2lock = false)
        {
            HalfEdge he1newtwin = he1new.Twin;
            HalfEdge he1twin = he1.Twin;
            HalfEdge he2twin = he2.Twin;
            HalfEdge he2newtwin = he2new.Twin;

            ConfigureSingleSplit(he1, he1new, he1lock);

            //Constructs everything we need to know enough to determine which of the new halfedges of edge 1 is going to be used.

            HalfEdge nextclose;
            HalfEdge nextdistant;

            // Compares how far he2new's direction must turn to reach he1new and to reach he1twin.
            // For example, 90 against 270 picks the first branch: he1new is the distant neighbour
            // and he1 the close one.
            if (GeomOperations.VectorAngle(he2new.Origin.Pos, he2new.DirectionPoint, he1new.Origin.Pos, he1new.DirectionPoint) <=
                    GeomOperations.VectorAngle(he2new.Origin.Pos, he2new.DirectionPoint, he1twin.Origin.Pos, he1twin.DirectionPoint))
            {
                nextdistant = he1new;
                nextclose = he1;
            }
            else
            {
                nextdistant = he1twin;
                nextclose = he1newtwin;
            }

            // The same dead-end rule as for edge 1: if he2 turned back onto its twin, the new
            // pieces turn back onto each other; otherwise they inherit he2's old neighbours.
            if (!he2lock)
            {
                if (he2.Next == he2twin)
                {
                    he2new.Next = he2newtwin;
                }
                else
                {
                    he2new.Next = he2.Next;
                    he2new.Next.Prev = he2new;
                }

                if (he2twin.Prev == he2)
                {
                    he2newtwin.Prev = he2new;
                }
                else
                {
                    he2newtwin.Prev = he2twin.Prev;
                    he2newtwin.Prev.Next = he2newtwin;
                }
            }

            //We know determine which edge is connected to he2new and he1new. Pointers are updated to reflect the fact that
            //he1new is connected to 1. he1newtwin is connected to the el next to the original edge2 twin, and loops around 
            //to he2twin.
            //he2new is connected to 2. he2newtwin is connected to the el next to the original edge1 twin, and loops around
            //to he1twin.

            nextclose.Next = he2new;
            // nextclose's twin now leads into he2, and nextdistant's twin now continues into
            // he2twin, so each of the four faces around the crossing is closed by one piece of
            // each edge.
            nextclose.Twin.Prev = he2;

            nextdistant.Prev = he2newtwin;
            nextdistant.Twin.Next = he2twin;

            // These final links set the reverse pointers of the same four connections, so Next and
            // Prev stay mutual inverses.
            he2.Next = nextclose.Twin;
            he2twin.Prev = nextdistant.Twin;

            he2new.Prev = nextclose;
            he2newtwin.Next = nextdistant;
        }

        /// <summary>
        /// Inserts he1 into the ordering around v1 just before the incident half-edge with the
        /// smallest angle from he1's direction. For incident half-edges at 45 and 200 degrees, the
        /// 45 one is chosen. When v1 has no edges, the twin's Next points back to he1, which makes
        /// a tip.
        /// </summary>
        public static void ConnectEdge(HalfEdge he1, Vertex v1)
        {
            //Connects the new halfedge to the relevant Vertex.

            HalfEdge he1twin = he1.Twin;

            List<HalfEdge> incedentedges = v1.AllIncedentEdges;
            if (incedentedges.Count == 0)
            {
                v1.IncedentEdge = he1;
                he1twin.Next = he1;
                he1.Prev = he1twin;
                return;
            }

            double angleclosest = 360;
            HalfEdge closestedge = null;
            foreach (HalfEdge test in incedentedges)
            {
                HalfEdge testedge = test;
                double angle = GeomOperations.VectorAngle(he1.Origin.Pos, he1.DirectionPoint, testedge.Origin.Pos, testedge.DirectionPoint);
                // An angle within one degree of 0 or 360 means the two curves leave v1 almost
                // tangent. The code then walks along that neighbour's following half-edges on the
                // same PolyBezier and compares their directions, stopping when the curve changes
                // or has no Bezier.
                while (angle < 1 || angle > 359)
                {
                    testedge = testedge.Next;
                    if (testedge.Attributes.CorrespondingBezier == null || testedge.Attributes.CorrespondingBezier.PolyBezier != test.Attributes.CorrespondingBezier.PolyBezier)
                    {
                        break;
                    }
                    angle = GeomOperations.VectorAngle(he1.Origin.Pos, he1.DirectionPoint, testedge.Origin.Pos, testedge.DirectionPoint);
                }
                // Only the original incident half-edge is recorded, because the splice must happen
                // at v1 even when a later piece decided the order.
                if (angle < angleclosest)
                {
                    angleclosest = angle;
                    closestedge = test;
                }
            }
            // After splicing, the old predecessor of closestedge flows into he1, and he1's twin
            // flows into closestedge.
            closestedge.Prev.Next = he1;
            he1.Prev = closestedge.Prev;

            he1twin.Next = closestedge;
            closestedge.Prev = he1twin;
        }

        /// <summary>
        /// Rebuilds faces on both sides of a newly inserted half-edge and returns the inner
        /// components of every face it replaced, so the caller can reassign those holes. The face
        /// on each side is found by walking Next until a half-edge is both outer and assigned to a
        /// face.
        /// </summary>
        public List<HalfEdge> AddEdgeFaceCode(HalfEdge he1)
        {
            List<HalfEdge> InnerCompBackups = new List<HalfEdge>();
            Face oldfacenew;
            HalfEdge he1test;
            HalfEdge he1twin = he1.Twin;
            //Before the face-merging algorithm, we must determine whether the faces were changed in the first place.
            //If the old halfedge did lead to a new face from it's next edge, the face was changed
            if (he1.IncedentFace == null)
            {
                // Records every visited half-edge so a Next chain that loops without returning to
                // he1 throws instead of spinning.
                List<HalfEdge> bound = new List<HalfEdge>();
                oldfacenew = null;
                he1test = he1;
                while (he1test.Next != he1)
                {
                    he1test = he1test.Next;
                    bound.Add(he1test);
                    if (he1test.IncedentFace != null && he1test.Attributes.boundaryType == HalfEdgeAttributes.BoundaryType.Outer)
                    {
                        oldfacenew = he1test.IncedentFace;
                        break;
                    }
                    else if (bound.Contains(he1test.Next))
                    {
                        ExceptionLogger.LogException(new Exception("Corrupt arrangement"));
                    }
                }
                if (oldfacenew != null)
                {
                    InnerCompBackups.AddRange(oldfacenew.InnerComponents);
                }
                // When no outer face was found, oldfacenew is null and removing it changes
                // nothing. The unbounded face is never removed from the list.
                if (oldfacenew != unboundedface)
                {
                    RemoveFaceFromList(oldfacenew);
                }

                MakeFace(he1);

            }
            // If rebuilding he1's side already gave the twin a face, both sides share one cycle
            // and nothing more is needed.
            if (he1twin.IncedentFace != null)
            {
                return InnerCompBackups;
            }
            oldfacenew = null;

            he1test = he1twin;
            while (he1test.Next != he1twin)
            {
                he1test = he1test.Next;
                if (he1test.IncedentFace != null && he1test.Attributes.boundaryType == HalfEdgeAttributes.BoundaryType.Outer)
                {
                    oldfacenew = he1test.IncedentFace;
                    break;
                }
            }

            if (oldfacenew != null)
            {
                InnerCompBackups.AddRange(oldfacenew.InnerComponents);
            }
            // When the twin's side led back to the face just made for he1, that face is neither
            // removed nor rebuilt again.
            if (oldfacenew != unboundedface && oldfacenew != he1.IncedentFace)
            {
                RemoveFaceFromList(oldfacenew);
            }
            if (oldfacenew != he1.IncedentFace)
            {
                MakeFace(he1twin);
            }
            return InnerCompBackups;
        }

        /// <summary>
        /// Detaches he1 from its origin vertex. The switch uses the vertex degree counted before
        /// detaching. Degree 1 deletes the vertex. Degree 2 turns the remaining edge into a tip.
        /// Degree 3, with merging allowed, may join the two remaining edges into one and delete the
        /// vertex. Other cases, and merges that are refused, fall through to a plain splice that
        /// skips the pair.
        /// </summary>
        private void DisconnectEdge(HalfEdge he1, Vertex v1, BezierArrangement arrangement = null, bool allowmerge = true)
        {
            HalfEdge he2 = he1.Twin;
            Vertex v2 = he1.Origin;
            int rawdeg = v2.AllIncedentEdges.Count;
            switch (rawdeg)
            {
                // The vertex had only this edge, so it is deleted from the vertices map and from
                // the arrangement's intersection list.
                case 1:
                    vertices.Remove(v2.Pos);
                    if (arrangement != null)
                        arrangement.BezierIntersections.Remove(v2);
                    return;
                case 2:
                    // prev is the only other edge coming in; pointing it at its own twin makes a
                    // dead end at this vertex.
                    HalfEdge prev = he1.Prev;
                    prev.Next = prev.Twin;
                    prev.Next.Prev = prev;
                    v2.IncedentEdge = prev.Twin;
                    return;
                case 3:
                    if (allowmerge)
                    {
                        HalfEdge prev1 = he1.Prev;
                        HalfEdge next2 = he2.Next;

                        if (arrangement != null)
                            arrangement.BezierIntersections.Remove(v2);

                        // The two remaining edges are joined only when they come from the same
                        // Bezier. Edges without a Bezier, such as bounding-rectangle edges, also
                        // need an angle of exactly 0 or 180 between them, meaning they are
                        // collinear.
                        if (prev1.Attributes.CorrespondingBezier == next2.Attributes.CorrespondingBezier)
                        {
                            if (prev1.Attributes.CorrespondingBezier != null || GeomOperations.VectorAngle(prev1.Target.Pos, prev1.Origin.Pos, next2.Origin.Pos, next2.Target.Pos) == 0 || GeomOperations.VectorAngle(prev1.Target.Pos, prev1.Origin.Pos, next2.Origin.Pos, next2.Target.Pos) == 180)
                            {
                                HalfEdge next1 = prev1.Twin;
                                HalfEdge prev2 = next2.Twin;

                                bool blocked = false;
                                // The join is refused when an edge already connects the two far
                                // endpoints, because the merged edge would duplicate it.
                                foreach (HalfEdge testhe in prev1.Origin.AllIncedentEdges)
                                {
                                    if (testhe.Target == prev2.Origin)
                                    {
                                        blocked = true;
                                        break;
                                    }
                                }

                                if (!blocked)
                                {
                                    // The join is also refused when any half-edge truly crosses
                                    // the straight segment between the two far endpoints. Null
                                    // results and touches at any of the four endpoints are
                                    // ignored.
                                    foreach (HalfEdge testhe in halfedges)
                                    {
                                        Point int1 = GeomOperations.intersectStraightEdges(testhe.Origin.Pos, prev1.Origin.Pos, testhe.Target.Pos, prev2.Origin.Pos);
                                        if (int1.nullpoint || int1.Equals(testhe.Origin.Pos) || int1.Equals(testhe.Target.Pos) || int1.Equals(prev1.Origin.Pos) || int1.Equals(prev2.Origin.Pos))
                                        {
                                            continue;
                                        }
                                        blocked = true;
                                        break;
                                    }
                                }

                                if (!blocked)
                                {
                                    vertices.Remove(v2.Pos);

                                    // prev1 takes over the whole span: its twin becomes the far
                                    // side's reversed half-edge. next1 and next2, the halves that
                                    // met at the removed vertex, are then dropped from every list
                                    // that holds them.
                                    prev1.Twin = prev2;
                                    prev1.Twin.Twin = prev1;

                                    prev1.Next = next2.Next;
                                    prev1.Next.Prev = prev1;
                                    prev1.Twin.Next = next1.Next;
                                    prev1.Twin.Next.Prev = prev1.Twin;

                                    // The true flag is needed because next1 and next2 may lie on
                                    // the bounding rectangle, which RemoveHeFromList otherwise
                                    // refuses to remove.
                                    RemoveHeFromList(next1, true);
                                    RemoveHeFromList(next2, true);

                                    if (prev1.Attributes.CorrespondingBezier != null)
                                    {
                                        prev1.Attributes.CorrespondingBezier.halfedges.Remove(next2);
                                        prev1.Attributes.CorrespondingBezier.halfedges.Remove(next1);
                                    }
                                    else
                                    {
                                        // For edges without a Bezier, exactly two
                                        // bounding-rectangle half-edges must disappear; any other
                                        // count throws.
                                        int original_count = boundingrect.halfedges.Count;
                                        boundingrect.halfedges.Remove(next1);
                                        boundingrect.halfedges.Remove(next2);
                                        if (boundingrect.halfedges.Count != original_count - 2)
                                        {
                                            ExceptionLogger.LogException(new Exception("failure when removing old halfedges"));
                                        }
                                    }

                                    next2.Attributes.Boundary.Remove(next2);

                                    // Faces whose outer component or inner-component entry pointed
                                    // at a deleted half-edge are redirected to the surviving
                                    // half-edge on the same side.
                                    if (next2.IncedentFace.OuterComponent == next2)
                                    {
                                        next2.IncedentFace.OuterComponent = prev1;
                                    }


                                    next1.Attributes.Boundary.Remove(next1);

                                    if (next1.IncedentFace.OuterComponent == next1)
                                    {
                                        next1.IncedentFace.OuterComponent = prev1.Twin;
                                    }


                                    if (next2.IncedentFace.HasInnerComponent(next2))
                                    {
                                        next2.IncedentFace.RemoveInnerComponent(next2);
                                        next2.IncedentFace.AddInnerComponent(prev1);
                                    }
                                    if (next1.IncedentFace.HasInnerComponent(next1))
                                    {
                                        next1.IncedentFace.RemoveInnerComponent(next1);
                                        next1.IncedentFace.AddInnerComponent(prev1.Twin);
                                    }

                                    // Both end vertices may have used a deleted half-edge as their
                                    // IncedentEdge, so they are reset to the survivors.
                                    prev1.Twin.Origin.IncedentEdge = prev1.Twin;
                                    prev1.Origin.IncedentEdge = prev1;
                                    return;
                                }
                            }
                        }
                    }
                    break;
            }

            // General splice: the edge coming into the vertex before he1 now continues with the
            // edge that followed he1's twin.
            HalfEdge prev2a = he1.Prev;
            prev2a.Next = he2.Next;
            prev2a.Next.Prev = prev2a;
            v2.IncedentEdge = prev2a.Next;
        }

        /// <summary>
        /// Removes the twin pair he1/he1twin and repairs the faces on both sides. allowmerge 0 lets
        /// both endpoints merge away. With 1, an endpoint at curve parameter 0.05 or below is kept;
        /// with 2, one at 0.95 or above is kept. For example, with mode 1, t1 = 0.02 keeps he1's
        /// origin while t2 = 0.6 may merge. Both half-edges need a non-null CorrespondingBezier,
        /// and neither may lie on the bounding rectangle.
        /// </summary>
        public void RemoveHalfEdge(HalfEdge he1, BezierArrangement arrangement = null, int allowmerge = 0)
        {
            //he1 will only be an edge return from this tree if at least one of it's two points are not redundant. 
            //next is always the outer face of he1.

            HalfEdge he1twin = he1.Twin;
            // prev1 and prev2 stay null on a side where the edge was a tip, because there the
            // previous half-edge is the twin itself.
            HalfEdge prev1 = null;
            if (he1.Prev != he1twin)
            {
                prev1 = he1.Prev;
            }

            HalfEdge prev2 = null;
            if (he1twin.Prev != he1)
            {
                prev2 = he1twin.Prev;
            }

            // The twin's face is captured before any changes so it can be dropped if both sides
            // end up in one face.
            Face inner = he1twin.IncedentFace;

            RemoveHeFromList(he1, false);
            RemoveHeFromList(he1twin, false);

            he1.Attributes.CorrespondingBezier.halfedges.Remove(he1);
            he1twin.Attributes.CorrespondingBezier.halfedges.Remove(he1twin);

            // The cycle lists are shared objects, so removing the pair from them here updates
            // every half-edge of those cycles.
            if (prev1 != null)
            {
                prev1.Attributes.Boundary.Remove(he1);
                prev1.Attributes.Boundary.Remove(he1twin);
            }
            if (prev2 != null)
            {
                prev2.Attributes.Boundary.Remove(he1twin);
                prev2.Attributes.Boundary.Remove(he1);
            }

            if (allowmerge == 0)
            {
                DisconnectEdge(he1, he1.Origin, arrangement, true);
                DisconnectEdge(he1twin, he1twin.Origin, arrangement, true);
            }
            else if (allowmerge == 1)
            {
                double t1 = he1.Attributes.CorrespondingBezier.ClosestT(he1.Origin.Pos);
                double t2 = he1twin.Attributes.CorrespondingBezier.ClosestT(he1twin.Origin.Pos);

                if (t1 <= 0.05)
                {
                    DisconnectEdge(he1, he1.Origin, arrangement, false);
                }
                else
                {
                    DisconnectEdge(he1, he1.Origin, arrangement, true);
                }

                if (t2 <= 0.05)
                {
                    DisconnectEdge(he1twin, he1twin.Origin, arrangement, false);
                }
                else
                {
                    DisconnectEdge(he1twin, he1twin.Origin, arrangement, true);
                }
            }
            else
            {
                double t1 = he1.Attributes.CorrespondingBezier.ClosestT(he1.Origin.Pos);
                double t2 = he1twin.Attributes.CorrespondingBezier.ClosestT(he1twin.Origin.Pos);

                if (t1 >= 0.95)
                {
                    DisconnectEdge(he1, he1.Origin, arrangement, false);
                }
                else
                {
                    DisconnectEdge(he1, he1.Origin, arrangement, true);
                }

                if (t2 >= 0.95)
                {
                    DisconnectEdge(he1twin, he1twin.Origin, arrangement, false);
                }
                else
                {
                    DisconnectEdge(he1twin, he1twin.Origin, arrangement, true);
                }
            }

            Face nf = null;
            if (prev1 != null)
            {
                // An outer cycle on he1's side is rebuilt: its face and holes are saved, the face
                // is removed and recreated by MakeFace. When prev2's side lands in the same new
                // face, its holes are merged in too. Each saved hole is then moved to the new
                // face, skipping the removed pair.
                if (prev1.Attributes.boundaryType == HalfEdgeAttributes.BoundaryType.Outer)
                {
                    List<HalfEdge> check2b = new List<HalfEdge>();
                    check2b.AddRange(prev1.IncedentFace.InnerComponents);
                    List<HalfEdge> check3 = new List<HalfEdge>();
                    if (prev2 != null)
                    {
                        check3.AddRange(prev2.IncedentFace.InnerComponents);
                    }
                    RemoveFaceFromList(prev1.IncedentFace);
                    MakeFace(prev1);
                    nf = prev1.IncedentFace;
                    if (prev2 != null && prev2.IncedentFace == nf)
                    {
                        check2b.AddRange(check3);
                    }
                    foreach (HalfEdge he in check2b)
                    {
                        if (he != he1 && he != he1twin)
                        {
                            foreach (HalfEdge he2 in he.Attributes.Boundary)
                            {
                                he2.IncedentFace = nf;
                            }
                        }
                    }
                    foreach (HalfEdge he in check2b)
                    {
                        if (he != he1 && he != he1twin)
                        {
                            nf.AddInnerComponent(he);
                        }
                    }
                }
                else if (prev1.Attributes.boundaryType == HalfEdgeAttributes.BoundaryType.Inner)
                {
                    // On an inner cycle, the hole representative is moved from a removed half-edge
                    // to prev1. The twin is only checked when prev2 is null, because only then
                    // does the twin's side form no separate cycle.
                    if (prev1.IncedentFace.HasInnerComponent(he1))
                    {
                        prev1.IncedentFace.RemoveInnerComponent(he1);
                        prev1.IncedentFace.AddInnerComponent(prev1);
                    }
                    else if (prev2 == null && prev1.IncedentFace.HasInnerComponent(he1twin))
                    {
                        prev1.IncedentFace.RemoveInnerComponent(he1twin);
                        prev1.IncedentFace.AddInnerComponent(prev1);
                    }
                }
                else
                {
                    ExceptionLogger.LogException(new Exception("Invalid boundary type"));
                }
            }
            else if (prev2 == null)
            {
                // With no neighbours on either side, the edge was an isolated hole, and its face
                // just forgets it.
                he1.IncedentFace.RemoveInnerComponent(he1);
            }

            if (prev2 != null)
            {
                // The twin's side is rebuilt unless the first branch already rebuilt it into the
                // same new face. In that case only the twin's old face is discarded, because both
                // sides are now one face.
                if (nf == null || (prev1 != null && prev1.Attributes.boundaryType == HalfEdgeAttributes.BoundaryType.Inner)
                    || prev2.IncedentFace != nf)
                {
                    if (prev2.Attributes.boundaryType == HalfEdgeAttributes.BoundaryType.Outer)
                    {
                        List<HalfEdge> check2 = new List<HalfEdge>();
                        check2.AddRange(prev2.IncedentFace.InnerComponents);
                        RemoveFaceFromList(prev2.IncedentFace);
                        MakeFace(prev2);
                        nf = prev2.IncedentFace;
                        foreach (HalfEdge he in check2)
                        {
                            if (he != he1 && he != he1twin)
                            {
                                foreach (HalfEdge he2 in he.Attributes.Boundary)
                                {
                                    he2.IncedentFace = nf;
                                }
                            }
                        }
                        foreach (HalfEdge he in check2)
                        {
                            if (he != he1 && he != he1twin)
                            {
                                nf.AddInnerComponent(he);
                            }
                        }
                    }
                    else if (prev2.Attributes.boundaryType == HalfEdgeAttributes.BoundaryType.Inner)
                    {
                        if (prev2.IncedentFace.HasInnerComponent(he1twin))
                        {
                            prev2.IncedentFace.RemoveInnerComponent(he1twin);
                            prev2.IncedentFace.AddInnerComponent(prev2);
                        }
                        else if (prev1 == null && prev2.IncedentFace.HasInnerComponent(he1))
                        {
                            prev2.IncedentFace.RemoveInnerComponent(he1);
                            prev2.IncedentFace.AddInnerComponent(prev2);
                        }
                    }
                    else
                    {
                        ExceptionLogger.LogException(new Exception("Invalid boundary type"));
                    }
                }
                else if (inner != null)
                {
                    RemoveFaceFromList(inner);
                }
            }
            else if (prev1 == null)
            {
                he1twin.IncedentFace.RemoveInnerComponent(he1twin);
            }
        }
    }
    /// <summary>
    /// Keeps every exception logged during the process. On each report it rewrites the whole list
    /// to exceptions.xml under Program.OUTPUTDIR and then throws the exception, so callers never
    /// continue past a LogException call.
    /// </summary>
    class ExceptionLogger
    {
        static List<XML_Exception> elist = new List<XML_Exception>();

        public static void LogException(Exception e)
        {
            elist.Add(new XML_Exception(e));
            OutputExceptionLog(Program.OUTPUTDIR + "exceptions.xml");
            throw e;
        }

        /// <summary>
        /// FileMode.Create overwrites the file each time, so the file always holds the complete
        /// list so far, not just the newest entry.
        /// </summary>
        static void OutputExceptionLog(string path)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(XML_ExceptionList));
            FileStream fs = new FileStream(path, FileMode.Create);
            XML_ExceptionList exceptionlist = new XML_ExceptionList();
            exceptionlist.exceptions = elist.ToArray();
            serializer.Serialize(fs, exceptionlist);
            fs.Flush();
            fs.Close();
        }
    }


    /// <summary>
    /// The serialized form is an Elist root with one Exception element per logged entry.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("Elist")]
    public class XML_ExceptionList
    {
        [System.Xml.Serialization.XmlElementAttribute("Exception")]
        public XML_Exception[] exceptions;
    }

    /// <summary>
    /// Serializable snapshot of one exception; XmlSerializer needs the parameterless constructor
    /// below.
    /// </summary>
    public class XML_Exception
    {
        [System.Xml.Serialization.XmlAttribute("Message")]
        public string message;

        [System.Xml.Serialization.XmlAttribute("Source")]
        public string source;

        [System.Xml.Serialization.XmlAttribute("Method")]
        public string method;

        [System.Xml.Serialization.XmlElementAttribute("InnerException")]
        public XML_Exception exception;

        [System.Xml.Serialization.XmlElementAttribute("Data")]
        public System.Xml.Linq.XElement data;

        [System.Xml.Serialization.XmlElementAttribute("StackTrace")]
        public string stacktrace;

        [System.Xml.Serialization.XmlElementAttribute("LogTime")]
        public DateTime time;

        public XML_Exception() { }
        /// <summary>
        /// Inner exceptions are converted recursively, so a chain becomes nested InnerException
        /// elements. For an exception created but not yet thrown, as in every LogException call in
        /// DCEL, TargetSite and StackTrace are null, so method and stacktrace stay unset.
        /// </summary>
        public XML_Exception(Exception e)
        {
            if (e.InnerException != null)
            {
                exception = new XML_Exception(e.InnerException);
            }

            message = e.Message;
            source = e.Source;
            if (e.TargetSite != null)
            {
                method = e.TargetSite.Name;
            }

            if (e.Data != null && e.Data.Count > 0)
            {
                // Each Data entry becomes a child element named by its key's ToString, so each key
                // must form a valid XML name or the XElement constructor throws.
                data = new System.Xml.Linq.XElement("Data", e.Data.Cast<System.Collections.DictionaryEntry>().Select(keyValue => new System.Xml.Linq.XElement(keyValue.Key.ToString(), keyValue.Value)));
            }

            stacktrace = e.StackTrace;
            // Local time of the conversion, not of the original failure.
            time = DateTime.Now;
        }
    }
}
