/*
 * Validates a BezierArrangement and its dcel by running independent structural and geometric
 * checks, each of which returns true or false. CheckEverything calls a fixed sequence of them,
 * ANDs the results together and can print each outcome to the console. Most checks walk the
 * half-edge list, the face list, the vertex dictionary or the curve list and stop at the first
 * violation. Pointer checks cover twins, Next cycles, origins, incident faces and shared boundary
 * lists. Geometric checks compare cached bounding boxes, control-point gaps and straight-segment
 * crossings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CurvedNonogramsGenerator
{
    static class IntegrityChecker
    {
        /// <summary>
        /// Performs all integrity checks on the given BezierArrangement.
        /// </summary>
        /// <param name="arr">The arrangement containing everything that should be checked</param>
        /// <param name="write">Defines if the process shall be displayed in the console</param>
        /// <returns>True if all checks passed.</returns>
        public static bool CheckEverything(BezierArrangement arr, bool write = true)
        {
            // Each check is called unconditionally and its result is ANDed in afterwards, so one
            // failure does not stop the later checks and every outcome can still be printed. An
            // exception thrown inside a check, such as the timeout in
            // BezierFaceDoubleIncidenceCheck, is not caught here and ends the whole run.
            bool buff_all = true;

            bool buff_polyloops = PolyBezierContinuityCheck(arr);
            buff_all &= buff_polyloops;

            bool buff_incedent = IncedentEdgeCheck(arr.dcel);
            buff_all &= buff_incedent;

            bool buff_halfedgesBB = BBCheck(arr.dcel);
            buff_all &= buff_halfedgesBB;

            bool buff_faces = FaceAreaCheck(arr.dcel);
            buff_all &= buff_faces;


            bool buff_edges = VertCheck(arr.dcel);
            buff_all &= buff_edges;

            bool buff_outercomps = BoundaryCheck(arr);
            buff_all &= buff_outercomps;

            bool buff_vrtxOnBorder = VertexOnborderCheck(arr.dcel);
            buff_all &= buff_vrtxOnBorder;

            bool buff_twincheck = TwinCheck(arr.dcel);
            buff_all &= buff_twincheck;

            bool buff_edgeuniqueness = EdgeUniqueCheck(arr.dcel);
            buff_all &= buff_edgeuniqueness;

            bool buff_vertexuniqueness = VertexUniqueCheck(arr.dcel);
            buff_all &= buff_vertexuniqueness;

            bool buff_incedentfaces = IncedentFaceCheck(arr);
            buff_all &= buff_incedentfaces;

            bool buff_polybeziers = PolyBezierCheck(arr);
            buff_all &= buff_polybeziers;

            bool buff_halfedgeintersecting = HalfEdgeIntersectCheck(arr);
            buff_all &= buff_halfedgeintersecting;

            // Defaults to true so that, when Program.ALLOWPOLYINTERSECTS allows polybeziers to
            // intersect themselves, the skipped check neither fails the total nor gets printed.
            bool buff_polybeziersself = true;
            if (!Program.ALLOWPOLYINTERSECTS)
            {
                buff_polybeziersself = DebugPolyBezierIntersectCheck(arr);
                buff_all &= buff_polybeziersself;
            }

            bool buff_pbcurves = PolyBezierCurveCheck(arr);
            buff_all &= buff_pbcurves;

            bool buff_face_halfedge = OuterComponentIncedentFaceCheck(arr.dcel);
            buff_all &= buff_face_halfedge;

            bool buff_halfedgecontinuity = BoundaryContinuityCheck(arr.dcel);
            buff_all &= buff_halfedgecontinuity;

            bool buff_halfedgefacepointers = HalfEdgeIncedentFaceCheck(arr);
            buff_all &= buff_halfedgefacepointers;

            bool buff_facecomponentsreference = InnersCheck(arr);
            buff_all &= buff_facecomponentsreference;

            bool buff_innercomponentsinner = InnerComponentsInnerCheck(arr);
            buff_all &= buff_innercomponentsinner;

            bool buff_boundaryreferencing = BoundaryReferenceCheck(arr.dcel);
            buff_all &= buff_boundaryreferencing;

            bool buff_boundaryuniqueness = BoundaryEdgeUniquenessCheck(arr.dcel);
            buff_all &= buff_boundaryuniqueness;

            bool buff_innerComponentsUniquness = InnerComponentsUniquenessCheck(arr);
            buff_all &= buff_innerComponentsUniquness;

            bool buff_beziersIntersect = BezierIntersectCheck(arr);
            buff_all &= buff_beziersIntersect;

            bool buff_beziersDoubleIncidence = BezierFaceDoubleIncidenceCheck(arr);
            buff_all &= buff_beziersDoubleIncidence;

            // Printing happens only after every check has run and follows the call order; the
            // final success line appears only when the combined result is true.
            if (write)
            {
                Console.WriteLine("Performing comprehensive arrangement check");
                Console.WriteLine("Polybezier continuity check: " + buff_polyloops.ToString());
                Console.WriteLine("Vertex Incedent Edge Pointer Check: " + buff_incedent.ToString());
                Console.WriteLine("HalfEdge bounding box check: " + buff_halfedgesBB.ToString());
                Console.WriteLine("Face-Bezier sync check: " + buff_faces.ToString());
                Console.WriteLine("Vertex edge connections check: " + buff_edges.ToString());
                Console.WriteLine("Face Boundary check: " + buff_outercomps.ToString());
                Console.WriteLine("Zombie vertex check: " + buff_vrtxOnBorder.ToString());
                Console.WriteLine("HalfEdge Twin pointer check: " + buff_twincheck.ToString());
                Console.WriteLine("HalfEdge Uniqueness check: " + buff_edgeuniqueness.ToString());
                Console.WriteLine("Vertex Uniqueness check: " + buff_vertexuniqueness.ToString());
                Console.WriteLine("Incedent face pointer check: " + buff_incedentfaces.ToString());
                Console.WriteLine("Bezier/Polybezier pointer check: " + buff_polybeziers.ToString());
                Console.WriteLine("HalfEdge intersection check:" + buff_halfedgeintersecting.ToString());
                if (!Program.ALLOWPOLYINTERSECTS)
                {
                    Console.WriteLine("Polybezier self-intersection check:" + buff_polybeziersself.ToString());
                }
                Console.WriteLine("Polybezier curve pointers check:" + buff_pbcurves.ToString());
                Console.WriteLine("Face-HalfEdge pointer check: " + buff_face_halfedge.ToString());
                Console.WriteLine("HalfEdge continuity check: " + buff_halfedgecontinuity.ToString());
                Console.WriteLine("HalfEdge face pointer check " + buff_halfedgefacepointers.ToString());
                Console.WriteLine("Face inner components reference check " + buff_facecomponentsreference.ToString());
                Console.WriteLine("Face inner components innerness check " + buff_innercomponentsinner.ToString());
                Console.WriteLine("HalfEdges contained in their boundaries check " + buff_boundaryreferencing.ToString());
                Console.WriteLine("Boundary Edge uniqueness check " + buff_boundaryuniqueness.ToString());
                Console.WriteLine("Face inner components uniqueness check " + buff_innerComponentsUniquness.ToString());
                Console.WriteLine("Zombie intersection check " + buff_beziersIntersect.ToString());
                Console.WriteLine("Face/Bezier Double Incidence Check " + buff_beziersDoubleIncidence.ToString());
                if (buff_all)
                {
                    Console.WriteLine("everything seems to be good");
                }
            }
            return buff_all;
        }
        /// <summary>
        /// Requires each half-edge that is marked as an inner boundary and has a face to be
        /// reachable from one of that face's inner components. The component must either share the
        /// very same Boundary list object, or its Boundary list must contain the half-edge.
        /// Half-edges without a face are skipped here; HalfEdgeIncedentFaceCheck reports them
        /// instead.
        /// </summary>
        public static bool InnersCheck(BezierArrangement arr)
        {
            List<HalfEdge> edges = arr.dcel.getHalfEdges();
            foreach (HalfEdge e in edges)
            {
                if (e.Attributes.boundaryType == HalfEdgeAttributes.BoundaryType.Inner && e.IncedentFace != null)
                {
                    bool pass = false;
                    foreach(HalfEdge edge in e.IncedentFace.InnerComponents)
                    {
                        if (edge.Attributes.Boundary == e.Attributes.Boundary)
                        {
                            pass = true;
                        }
                    }
                    // Fallback for a component whose Boundary is a different list that still holds
                    // e; either loop on its own is enough to pass.
                    foreach (HalfEdge edge in e.IncedentFace.InnerComponents)
                    {
                        if (edge.Attributes.Boundary.Contains(e))
                        {
                            pass = true;
                        }
                    }
                    if (!pass) { return false; }
                }
            }
            return true;
        }
        /// <summary>
        /// Verifies that each curve's PolyBezier is listed in arr.polybeziers, matching by Name
        /// rather than by reference, so a different object carrying a listed name also passes.
        /// </summary>
        public static bool PolyBezierCheck(BezierArrangement arr)
        {
            List<Bezier> curves = arr.curves;
            foreach (Bezier b in curves)
            {
                bool match = false;
                foreach (PolyBezier pb in arr.polybeziers)
                {
                    if (pb.Name == b.PolyBezier.Name)
                    {
                        match = true;
                        break;
                    }
                }
                if (!match) { return false; }
            }
            return true;
        }
        /// <summary>
        /// Checks that consecutive segments of every polybezier join. Control point 3 of curve i
        /// must lie within distance 1 of control point 0 of curve i+1; for example, (10,10) to
        /// (10.5,10.5) is about 0.71 and passes. Only adjacent pairs are compared, not the last
        /// curve back to the first, and a polybezier with one curve has nothing to compare.
        /// </summary>
        public static bool PolyBezierContinuityCheck(BezierArrangement arr)
        {
            List<PolyBezier> pbs = arr.polybeziers;
            foreach (PolyBezier pb in pbs)
            {
                for (int i = 0; i < pb.Number_of_Curves - 1; i++)
                {
                    if (GeomOperations.PointDistance(pb.getCurve(i).getControlPoint(3), pb.getCurve(i + 1).getControlPoint(0)) > 1) { return false; }
                }
            }
            return true;
        }
        /// <summary>
        /// For every curve intersection vertex, gathers the distinct polybeziers of the curves
        /// behind its incident half-edges. Fewer than two means a polybezier meets only itself at
        /// that vertex, which fails unless the vertex is excepted.
        /// </summary>
        public static bool DebugPolyBezierIntersectCheck(BezierArrangement arr)
        {
            List<Vertex> intersect_vertices = arr.BezierIntersections;
            foreach (Vertex v in intersect_vertices)
            {
                List<PolyBezier> intersecting_pbs = new List<PolyBezier>();
                bool excepted = false;

                foreach(HalfEdge h in v.AllIncedentEdges)
                {
                    // A half-edge without a curve excepts the vertex outright and ends the scan; a
                    // curve flagged polyselfisectexcepted also excepts it, but the scan continues.
                    if (h.Attributes.CorrespondingBezier == null)
                    {
                        excepted = true;
                        break;
                    }
                    if (h.Attributes.CorrespondingBezier.polyselfisectexcepted)
                    {
                        excepted = true;
                    }
                    if (!intersecting_pbs.Contains(h.Attributes.CorrespondingBezier.PolyBezier))
                    {
                        intersecting_pbs.Add(h.Attributes.CorrespondingBezier.PolyBezier);
                    }
                }
                if(intersecting_pbs.Count < 2 && !excepted)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Back-pointer check: each curve's owning PolyBezier must report that it contains the
        /// curve, complementing PolyBezierCheck, which only matches names.
        /// </summary>
        public static bool PolyBezierCurveCheck(BezierArrangement arr)
        {
            List<Bezier> curves = arr.curves;
            foreach (Bezier c in curves)
            {
                if (!c.PolyBezier.ContainsCurve(c))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Ensures no half-edge is registered as an inner component more than once, whether in two
        /// faces or twice in the same face; the linear Contains makes this quadratic in the number
        /// of components.
        /// </summary>
        public static bool InnerComponentsUniquenessCheck(BezierArrangement arrangement)
        {
            List<HalfEdge> foundcomps = new List<HalfEdge>();
            List<Face> faces = arrangement.dcel.FaceList;
            foreach (Face f in faces)
            {
                foreach (HalfEdge e in f.InnerComponents)
                {
                    if (foundcomps.Contains(e)) { return false; }
                    foundcomps.Add(e);
                }
            }
            return true;
        }

        /// <summary>
        /// Recomputes each half-edge's bounding box with HalfEdge.MakeBoundingBox and requires it
        /// to equal the cached BoundingBox. Any change that alters the recomputed box without
        /// refreshing the cached one makes this fail.
        /// </summary>
        public static bool BBCheck(DCEL dcel)
        {
            var eds = dcel.getHalfEdges();
            foreach (HalfEdge e in eds)
            {
                Xml_Rect r1 = e.BoundingBox;
                Xml_Rect r2 = HalfEdge.MakeBoundingBox(e);
                // Exact field-by-field comparison with no tolerance.
                if (r1.x != r2.x || r1.y != r2.y || r1.width != r2.width || r1.height != r2.height)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// For each face with an outer component, walks that component's Boundary list and fails if
        /// the same target position is reached twice, meaning the outer boundary passes through one
        /// point more than once.
        /// </summary>
        public static bool DebugFaceSelfIntersectCheck(DCEL dcel)
        {
            foreach (Face f in dcel.FaceList)
            {
                List<Point> passed_points = new List<Point>();
                if (f.OuterComponent != null)
                {
                    foreach (HalfEdge e in f.OuterComponent.Attributes.Boundary)
                    {
                        // A target with only one incident edge is a dead end; the walk stops
                        // there, so positions after it are not checked.
                        if (e.Target.AllIncedentEdges.Count == 1) { break; }
                        if (passed_points.Contains(e.Target.Pos))
                        {
                            return false;
                        }
                        else
                        {
                            passed_points.Add(e.Target.Pos);
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Fails if any vertex has no incident edge, meaning it is detached from the edge
        /// structure. Vertices listed in excl are tolerated, and a null excl tolerates none.
        /// </summary>
        public static bool VertexOnborderCheck(DCEL dcel, List<Vertex> excl = null)
        {
            List<Vertex> all_verts = dcel.vertices.Values.ToList();
            foreach(Vertex v in all_verts)
            {
                if(v.IncedentEdge == null)
                {
                    if (excl == null || !excl.Contains(v))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Rotates around each vertex via Twin.Next, which steps from one half-edge leaving the
        /// vertex to the next one leaving it, and expects to come back to the start; a vertex with
        /// three edges closes after three entries.
        /// </summary>
        public static bool VertCheck(DCEL dcel)
        {
            foreach (Vertex v in dcel.vertices.Values)
            {
                List<HalfEdge> passed_halfedges = new List<HalfEdge>();
                if (v.IncedentEdge != null)
                {
                    HalfEdge h = v.IncedentEdge;
                    HalfEdge firstcall = h;
                    passed_halfedges.Add(h);
                    while (h.Twin.Next != firstcall)
                    {
                        h = h.Twin.Next;
                        passed_halfedges.Add(h);
                        // The 500-entry cap turns a rotation that never closes into a failure
                        // instead of an endless loop; it also caps the degree that can pass at
                        // 500.
                        if (passed_halfedges.Count > 500)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Each vertex's IncedentEdge, when set, must start at that vertex; null pointers are left
        /// to VertexOnborderCheck.
        /// </summary>
        public static bool IncedentEdgeCheck(DCEL dcel)
        {
            foreach (Vertex v in dcel.vertices.Values)
            {
                if (v.IncedentEdge != null)
                {
                    if (v.IncedentEdge.Origin != v) { return false; }
                }
            }
            return true;
        }
        /// <summary>
        /// Detects duplicate directed edges. Each origin position maps to the target positions
        /// already seen from it, so two half-edges with the same origin and target positions fail.
        /// A twin pair passes because its direction is reversed.
        /// </summary>
        public static bool EdgeUniqueCheck(DCEL dcel)
        {
            Dictionary<Point, List<Point>> edgeList = new Dictionary<Point, List<Point>>();
            List<HalfEdge> edges = dcel.getHalfEdges();
            foreach (HalfEdge e in edges)
            {
                if (!edgeList.ContainsKey(e.Origin.Pos))
                {
                    edgeList.Add(e.Origin.Pos, new List<Point>());
                }
                if (edgeList[e.Origin.Pos].Contains(e.Target.Pos))
                {
                    return false;
                }
                edgeList[e.Origin.Pos].Add(e.Target.Pos);
            }
            return true;
        }
        /// <summary>
        /// Every non-null IncedentFace must be present in the dcel's face list. All offenders are
        /// collected before the single false is returned.
        /// </summary>
        public static bool IncedentFaceCheck(BezierArrangement arr)
        {
            List<HalfEdge> wrongfaces = new List<HalfEdge>();
            List<HalfEdge> edges = arr.dcel.getHalfEdges();
            foreach (HalfEdge e in edges)
            {
                if (e.IncedentFace != null)
                {
                    if (!arr.dcel.FaceListContains(e.IncedentFace))
                    {
                        wrongfaces.Add(e);
                    }
                }
            }
            if (wrongfaces.Count != 0) { return false; }
            return true;
        }
        /// <summary>
        /// Treats every half-edge as the straight segment between its endpoints and tests each
        /// unordered pair once (j &lt; i). Twins are skipped because they overlap by design. Curved
        /// shape is ignored, and the work grows with the square of the half-edge count.
        /// </summary>
        public static bool HalfEdgeIntersectCheck(BezierArrangement arr)
        {
            for (int i = 0; i < arr.dcel.Number_of_HalfEdges; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    HalfEdge e = arr.dcel.GetHalfEdge(i);
                    HalfEdge oth = arr.dcel.GetHalfEdge(j);
                    if (e.Twin != oth)
                    {
                        Point ptinter = GeomOperations.intersectStraightEdges(e.Origin.Pos, oth.Origin.Pos, e.Target.Pos, oth.Target.Pos);
                        double d1 = GeomOperations.PointDistance(ptinter, e.Origin.Pos);
                        double d2 = GeomOperations.PointDistance(ptinter, e.Target.Pos);
                        // A crossing counts only if one exists and it lies more than 0.5 from both
                        // endpoints of e. Edges meeting at a shared vertex, whose intersection
                        // sits on an endpoint of e, therefore pass. Distance to the endpoints of
                        // oth is not considered.
                        if (!ptinter.nullpoint && d1 > 0.5 && d2 > 0.5)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Vertex names must be unique across the dictionary's values, regardless of position.
        /// </summary>
        public static bool VertexUniqueCheck(DCEL dcel)
        {
            List<string> passedVertices = new List<string>();
            List<Vertex> allVertices = dcel.vertices.Values.ToList<Vertex>();
            foreach (Vertex v in allVertices)
            {
                if (passedVertices.Contains(v.Name))
                {
                    return false;
                }
                else
                {
                    passedVertices.Add(v.Name);
                }
            }
            return true;
        }
        /// <summary>
        /// Each half-edge's Boundary list must form a closed chain: every entry's Target equals the
        /// next entry's Origin, and the last Target wraps round to the first Origin. A shared list
        /// is re-checked once per member, and an empty list would index -1 and throw.
        /// </summary>
        public static bool BoundaryContinuityCheck(DCEL dcel)
        {
            List<HalfEdge> hedges = dcel.getHalfEdges();
            foreach (HalfEdge e in hedges)
            {
                if (e.Attributes.Boundary != null)
                {
                    List<HalfEdge> edgesinboundary = e.Attributes.Boundary;
                    for (int i = 0; i < edgesinboundary.Count() - 1; i++)
                    {
                        if (edgesinboundary[i].Target != edgesinboundary[i + 1].Origin) { return false; }
                    }
                    if (edgesinboundary[edgesinboundary.Count - 1].Target != edgesinboundary[0].Origin) { return false; }
                }
            }
            return true;
        }
        /// <summary>
        /// Stricter than IncedentFaceCheck: every half-edge must have an IncedentFace, so a single
        /// null fails.
        /// </summary>
        public static bool HalfEdgeIncedentFaceCheck(BezierArrangement arrangement)
        {
            List<HalfEdge> edgeBuffer = new List<HalfEdge>();
            List<HalfEdge> hedges = arrangement.dcel.getHalfEdges();
            foreach (HalfEdge e in hedges)
            {
                if (e.IncedentFace == null)
                {
                    edgeBuffer.Add(e);

                }
            }
            if (edgeBuffer.Count > 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Every half-edge registered as a face's inner component must be marked with boundary type
        /// Inner; InnersCheck tests the reverse direction.
        /// </summary>
        public static bool InnerComponentsInnerCheck(BezierArrangement arrangement)
        {
            List<Face> faces = arrangement.dcel.FaceList;
            foreach (Face f in faces)
            {
                foreach (HalfEdge e in f.InnerComponents)
                {
                    if (e.Attributes.boundaryType != HalfEdgeAttributes.BoundaryType.Inner) { return false; }
                }
            }
            return true;
        }
        /// <summary>
        /// First requires every half-edge that has a Boundary list to appear in that list. Then,
        /// for each face's inner components, every half-edge of the component's Boundary, and the
        /// component itself, must belong to the dcel. This stops a face from keeping a hole made of
        /// edges absent from the dcel.
        /// </summary>
        public static bool BoundaryReferenceCheck(DCEL dcel)
        {
            bool allowfailexc1 = false;
            List<HalfEdge> hedges = dcel.getHalfEdges();
            foreach (HalfEdge e in hedges)
            {
                if (e.Attributes.Boundary != null)
                {
                    if (!e.Attributes.Boundary.Contains(e)) { return false; }
                }
            }
            List<Face> faces = dcel.FaceList;
            foreach (Face f in faces)
            {
                HalfEdge ret_removal_map = null;
                foreach (HalfEdge e in f.InnerComponents)
                {
                    List<HalfEdge> foundremaininghedgesfailure = new List<HalfEdge>();
                    foreach (HalfEdge ebcontained in e.Attributes.Boundary)
                    {
                        if (!dcel.HasHalfEdge(ebcontained))
                        {
                            foundremaininghedgesfailure.Add(ebcontained);
                        }
                    }
                    if (foundremaininghedgesfailure.Count != 0)
                    {
                        return false;
                    }
                    if (!dcel.HasHalfEdge(e))
                    {
                        if (allowfailexc1)
                        {
                            ret_removal_map = e;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                if (ret_removal_map != null)
                {
                    f.RemoveInnerComponent(ret_removal_map);
                } 
            }
            return true;
        }
        /// <summary>
        /// Follows Next from each half-edge and fails if the walk enters a cycle that does not pass
        /// through the start. For example, l→a→b→a fails once b.Next = a is found in passed. A walk
        /// that returns to l ends normally, because l itself is never added to passed.
        /// </summary>
        public static bool BoundaryCheck(BezierArrangement arry)
        {
            List<HalfEdge> edges = arry.dcel.getHalfEdges();
            foreach (HalfEdge l in edges)
            {
                List<HalfEdge> passed = new List<HalfEdge>();
                HalfEdge current = l;
                while (current.Next != l)
                {
                    current = current.Next;
                    passed.Add(current);
                    if (passed.Contains(current.Next))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// For faces whose outer component is tied to a curve, that curve's halfedges list must
        /// contain the outer component, keeping the curve-to-half-edge mapping in step with the
        /// faces.
        /// </summary>
        public static bool FaceAreaCheck(DCEL dcel)
        {
            List<Face> faces = dcel.FaceList;
            foreach (Face f in faces)
            {
                if (f.OuterComponent != null && f.OuterComponent.Attributes.CorrespondingBezier != null)
                {
                    if (!f.OuterComponent.Attributes.CorrespondingBezier.halfedges.Contains(f.OuterComponent))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Each face's OuterComponent must point back to that face through IncedentFace; faces
        /// without an outer component are skipped.
        /// </summary>
        public static bool OuterComponentIncedentFaceCheck(DCEL dcel, BezierArrangement arrangement = null)
        {
            if(arrangement == null) { arrangement = new BezierArrangement(); }
            List<Face> faces = dcel.FaceList;
            foreach (Face f in faces)
            {
                if (f.OuterComponent != null)
                {
                    if (f.OuterComponent.IncedentFace != f)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// The twin of a half-edge's twin must be the half-edge itself; a null Twin throws rather
        /// than failing.
        /// </summary>
        public static bool TwinCheck(DCEL dcel)
        {
            List<HalfEdge> hedges = dcel.getHalfEdges();
            foreach (HalfEdge e in hedges)
            {
                if (e.Twin.Twin != e)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Requires boundary lists to be shared, not copied: every member of a half-edge's Boundary
        /// must reference that same list object.
        /// </summary>
        public static bool BoundaryEdgeUniquenessCheck(DCEL dcel)
        {
            List<HalfEdge> edges = dcel.getHalfEdges();
            foreach (HalfEdge e in edges)
            {
                if (e.Attributes.Boundary != null)
                {
                    foreach (HalfEdge b in e.Attributes.Boundary)
                    {
                        if (b.Attributes.Boundary != e.Attributes.Boundary)
                        {
                            return false;
                        }
                    }
                }
            }
            // Also checks that each outer component is still in the dcel and that the members of
            // its boundary share its list.
            List<Face> faces = dcel.FaceList;
            foreach (Face f in faces)
            {
                if(f.OuterComponent != null)
                {
                    if (!dcel.HasHalfEdge(f.OuterComponent))
                    {
                        return false;
                    }
                    foreach (HalfEdge e in f.OuterComponent.Attributes.Boundary)
                    {
                        if (e.Attributes.Boundary != f.OuterComponent.Attributes.Boundary)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// An intersection vertex with two or fewer incident edges fails; a point on a single path
        /// that merely continues has two.
        /// </summary>
        public static bool BezierIntersectCheck(BezierArrangement arrangement)
        {
            List<Vertex> faults = new List<Vertex>();
            List<Vertex> intersections = arrangement.BezierIntersections;
            foreach (Vertex v in intersections)
            {
                if (v.AllIncedentEdges.Count <= 2)
                {
                    faults.Add(v);
                }
            }
            if (faults.Count != 0) { return false; }
            return true;
        }
        /// <summary>
        /// Looks for curve half-edges whose two sides lie in the same non-null face. Each one is
        /// accepted only if walking its face boundary reaches a vertex with one or three incident
        /// edges before one with four. The first walk goes forward along Next from he and tests
        /// Origin degrees; the second starts at the twin and tests Target degrees. If neither walk
        /// succeeds, the method fails. Either walk throws after 5000 steps.
        /// </summary>
        public static bool BezierFaceDoubleIncidenceCheck(BezierArrangement arrangement)
        {
            Face f_previous = null;
            Exception TimeoutExc = new Exception("Timeout while evaluating boundary");
            foreach (Bezier b in arrangement.curves)
            {
                foreach (HalfEdge he in b.halfedges)
                {
                    if (he.IncedentFace == he.Twin.IncedentFace && he.IncedentFace != null && he.IncedentFace != f_previous)
                    {
                        int nPassed = 0;
                        bool check = false;
                        HalfEdge hel = he;
                        do
                        {
                            nPassed++;
                            if (nPassed > 5000)
                            {
                                throw TimeoutExc;
                            }
                            // A full loop that meets neither case leaves check false and falls
                            // through to the twin walk.
                            int vc = hel.Origin.AllIncedentEdges.Count;
                            if (vc == 1 || vc == 3)
                            {
                                check = true;
                                break;
                            }
                            else if (vc==4)
                            {
                                break;
                            }
                            hel = hel.Next;
                        } while (hel != he);
                        // A pass breaks out of the curve's half-edge loop, so the remaining
                        // half-edges of that curve are not examined.
                        if (check) { break; }
                        bool check2 = false;
                        nPassed = 0;
                        hel = he.Twin;
                        do
                        {
                            nPassed++;
                            if (nPassed > 5000)
                            {
                                throw TimeoutExc;
                            }
                            int vc = hel.Target.AllIncedentEdges.Count;
                            if (vc == 1 || vc == 3)
                            {
                                check2 = true;
                                break;
                            }
                            else if (vc == 4)
                            {
                                break;
                            }
                            hel = hel.Next;
                        } while (hel != he.Twin);
                        if (check2) { break; }
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
