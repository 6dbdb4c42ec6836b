/*
 * Maintains a planar arrangement of cubic Bezier curves inside a bounding rectangle, stored as a
 * DCEL of vertices, half-edges and faces. AddCurve runs a chain of rejection tests and gathers
 * crossings with every existing curve through _HandleIPoint. It then inserts the curve as one twin
 * pair, splits it at split parameters, boundary points, endpoint contacts, existing vertices and
 * new crossings, and rebuilds faces. The static ECE passes and SharpenECE try each change on a
 * CopyArrangement copy, so a failure can be dropped. SetupColorInfo and GetFaceColorMarkers spread
 * black and white across faces, and GenerateDescriptions traces each polybezier through them;
 * thresholds and histogram fields are static and shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CurvedNonogramsGenerator
{
    public class BezierArrangement
    {
        /// <summary>
        /// Tuning thresholds shared by every arrangement. HandleSplitString overwrites
        /// G1CONTINUOUSTHRESHOLD, G1SHORTDIST, G1CONTINUOUSSHORTTHRESHOLD and
        /// ECESPLITCURVETHRESHOLD at run time. makeUniformECEs passes the three G1 values to
        /// IsG1Continuous to decide whether a polybezier joint is kept or broken.
        /// </summary>
        public static double G1CONTINUOUSTHRESHOLD = 12;
        public static double G1CONTINUOUSSHORTTHRESHOLD = 20;
        /// <summary>
        /// Allowed deviation of a sampled angle from a straight 180 in findSplitECEs; a larger bend
        /// marks a place where a curve may be split.
        /// </summary>
        public static double ECESPLITCURVETHRESHOLD = 12;
        public static double G1SHORTDIST = 20;
        public static double MINBBDIST = 1;
        public static double SELFINTERSECTCLOSENESSTHRESHOLD = 1.5;
        /// <summary>
        /// _distToCurveCheck refuses an intersection point from CasteljauIntersect that lies
        /// farther than this from the nearest point of either curve.
        /// </summary>
        public static double MAXDISTINTTOCURVE = 1.75;
        /// <summary>
        /// _checkSmallAngles refuses a crossing whose chord angle lies within this many degrees of
        /// 0, 180 or 360. With 9, crossings at 172 or 188 are refused and 170 is kept.
        /// </summary>
        public static double MININTERSECTANGLE = 9;
        /// <summary>
        /// Largest intersection-to-curve distance seen by _distToCurveCheck. This file only ever
        /// raises it, so it holds a maximum over all points tested.
        /// </summary>
        public static double maxdisttocurv = 0;
        /// <summary>
        /// Snap radius for curve ends. In _HandleIPoint, a curve end this close to another curve
        /// may pull a nearby intersection onto the end. An end this close to an existing vertex is
        /// moved onto that vertex.
        /// </summary>
        public static double ENDPOINTSNAPDISTANCE = 0.82;
        /// <summary>
        /// _badPolyCheck refuses a non-input curve whose smallest control-polygon angle falls below
        /// this.
        /// </summary>
        public static double BOUNDPOLYGONANGLETHRESHOLD = 8;
        /// <summary>
        /// Number of bins that fromCurves asks MakeHistogram to split the curvature values into.
        /// </summary>
        public static int HISTOGRAMCATEGORIES = 5;
        /// <summary>
        /// When true, _BreakBeziersAtIntersect breaks optimised curves regardless of their penalty,
        /// and BreakArrangement skips rescoring after each vertex.
        /// </summary>
        public static bool PENALTYOVERRIDE = true;
        /// <summary>
        /// Distance from the ECE point at which SharpenECE stops its walk along the polybezier and
        /// cuts the curve.
        /// </summary>
        public static double SHARPDIST = 10;
        /// <summary>
        /// Bin counts, lower bound and bin width written by MakeHistogram. _fillHistogram reads
        /// histmin and histstep, so those two must be set before it runs.
        /// </summary>
        public static List<double> histogram;
        public static double histmin;
        public static double histstep;
        /// <summary>
        /// The planar subdivision. The constructor gives it a back-reference to this arrangement,
        /// and CopyArrangement builds a new one for each copy.
        /// </summary>
        public DCEL dcel;
        /// <summary>
        /// CopyArrangement copies this list with AddRange, so it must be assigned before any copy
        /// is made. It starts out null, and AddRange throws on a null argument.
        /// </summary>
        public List<Point> colorpoints;

        /// <summary>
        /// Reads four comma-separated numbers with Program.cult, in the order
        /// G1CONTINUOUSTHRESHOLD, G1SHORTDIST, G1CONTINUOUSSHORTTHRESHOLD, ECESPLITCURVETHRESHOLD;
        /// for example "12,20,20,12" restores the initial values. Fewer than four fields throws
        /// IndexOutOfRangeException, a non-number throws from Double.Parse, and extra fields are
        /// ignored. Each value changes the static setting for every arrangement at once.
        /// </summary>
        public static void HandleSplitString(string splitstr) {
            string[] s = splitstr.Split(',');
            G1CONTINUOUSTHRESHOLD = Double.Parse(s[0], Program.cult);
            G1SHORTDIST = Double.Parse(s[1], Program.cult);
            G1CONTINUOUSSHORTTHRESHOLD = Double.Parse(s[2], Program.cult);
            ECESPLITCURVETHRESHOLD = Double.Parse(s[3], Program.cult);
        }

        /// <summary>
        /// Polybeziers making up the drawing. fromCurves sets this list; _updatePolyBeziers adds to
        /// it, and MergePolyBeziers removes from it.
        /// </summary>
        public List<PolyBezier> polybeziers = new List<PolyBezier>();
        /// <summary>
        /// Every curve currently linked into the DCEL. AddCurve appends a curve only after all its
        /// rejection tests pass, and RemoveBezier takes curves out again.
        /// </summary>
        public List<Bezier> curves = new List<Bezier>();
        /// <summary>
        /// Vertices where curves meet each other or join the rectangle; BreakArrangement walks this
        /// list.
        /// </summary>
        public List<Vertex> BezierIntersections = new List<Vertex>();
        /// <summary>
        /// Curves added through the optimiser rather than from the input. fromCurves adds them
        /// after all input curves. GetFaceColorMarkers passes colour across them unchanged, and
        /// only these curves can be broken by _BreakBeziersAtIntersect.
        /// </summary>
        public List<Bezier> optimcurves = new List<Bezier>();
        /// <summary>
        /// Positions of ECE points. _ECECheck and _HandleIPoint refuse any curve or crossing within
        /// 2 units of one of them.
        /// </summary>
        public List<Point> ECEpoints = new List<Point>();
        /// <summary>
        /// (curve name, point) pairs still open after findSplitECEs or SharpenECEs.
        /// </summary>
        public List<(string, Point)> unresolvedECEs = new List<(string, Point)>();
        /// <summary>
        /// Names of closed polybeziers that _updatePolyBeziers has already opened at one broken
        /// joint.
        /// </summary>
        public List<string> brokenscs = new List<string>();

        /// <summary>
        /// Starts with an empty DCEL. SetupBoundingRect must be called before any curve is added,
        /// since AddCurve and _HandleIPoint read dcel.boundingrect.
        /// </summary>
        public BezierArrangement() {
            dcel = new DCEL(this);
        }

        /// <summary>
        /// Builds an arrangement in order: the rectangle, then each input curve in polybezier
        /// order, then the optimised curves, then a histogram of curvatures. A curve that AddCurve
        /// refuses is reported and left out instead of stopping the build, so the result can hold
        /// fewer curves than the input. Every curve here is added with inputcurve set to true,
        /// which skips the control-polygon test.
        /// </summary>
        public static BezierArrangement fromCurves(Xml_Rect boundingrect, List<PolyBezier> pbs, List<Bezier> optimcurves = null) {
            if (optimcurves == null) optimcurves = new List<Bezier>();
            BezierArrangement barr = new BezierArrangement();
            barr.SetupBoundingRect(boundingrect);
            barr.polybeziers = pbs;
            List<double> controldists = new List<double>();

            // first pass
            foreach (PolyBezier pb in pbs) {
                foreach (Bezier b in pb.getCurves()) {
                    Console.WriteLine("\nAdding curve " + b.Name + "...");
                    // Curves that also appear in optimcurves are held back for the second loop, so
                    // all plain input curves are in place first.
                    if (!optimcurves.Contains(b)) {
                        // Reading the timer here discards the time since the last check, so the
                        // reading after AddCurve covers only this insertion.
                        Program.timer.GetMillisecondsSinceLastChecked();
                        if (!barr.AddCurve(b, true)) {
                            Console.WriteLine("Error adding input curve " + b.Name);
                            ExceptionLogger.LogException(new Exception("error adding curve"));
                        }
                        // The whole DCEL is checked after each insertion, so a problem is reported
                        // at the curve that caused it.
                        if (!IntegrityChecker.CheckEverything(barr)) ExceptionLogger.LogException(new Exception("Error adding input curves"));
                        double millisec = Program.timer.GetMillisecondsSinceLastChecked();
                        Program.timer.Log(millisec, "successfully added input curve", new ScoreBundle(new List<(string, double)>()), -1);
                        Console.WriteLine("Added inputcurve " + b.Name);
                    }
                }
            }
            // Optimised curves go in after every input curve. After each one, the current
            // arrangement is written to the configured output SVG.
            foreach (Bezier optimcurve in optimcurves) {
                Console.WriteLine("Adding curve " + optimcurve.Name + "...");
                if (!barr.AddCurve(optimcurve, true)) {
                    Console.WriteLine("Error adding input curve " + optimcurve.Name);
                    ExceptionLogger.LogException(new Exception("error adding curve"));
                }
                IntegrityChecker.CheckEverything(barr);
                SVGhandler.Output(Program.OUTPUTDIR + Program.OUTFILE, barr, new Markers());
                Console.WriteLine("Added inputcurve " + optimcurve.Name);
            }
            // Curvatures are taken from barr.curves, so refused curves add nothing to the
            // histogram.
            foreach (Bezier b in barr.curves) {
                controldists.AddRange(b.curvatures);
            }

            // MakeHistogram reads the first value, so an arrangement with no curves throws here.
            MakeHistogram(controldists, HISTOGRAMCATEGORIES);
            return barr;
        }



        /// <summary>
        /// Inserts bez into the DCEL and returns true; returns false when a test refuses it or
        /// anything throws. The work runs in three stages. First come rejection tests that leave
        /// the DCEL alone, though _HandleIPoint may move bez's endpoints onto nearby vertices. Next
        /// the curve is created as one twin pair. Last, split points, boundary joins, endpoint
        /// contacts, existing vertices and crossings are resolved in that order, and faces are
        /// rebuilt. A false return after the curve is linked in leaves those changes in place.
        /// findSplitECEs and SharpenECE call it on copies.
        /// </summary>
        public bool AddCurve(Bezier bez, bool inputcurve = false) {
            try {

                // check whether a curve has a badly formed control polygon
                if (!inputcurve) {
                    if (!_badPolyCheck(bez)) return false;
                }

                // check whether a bezier contains an angle too small for floating point precision
                if (!_sharpCheck(bez)) return false;

                // check whether a bezier intersects an endpoint connection ECE
                if (!_ECECheck(bez)) return false;

                // list of interesting intersections, to be "resolved"
                List<Tuple<Bezier, Vertex>> intersections = new List<Tuple<Bezier, Vertex>>();
                // existingpointintersections holds existing vertices of other curves that bez must
                // pass through. endpointintersections holds ((curve whose end touches, that end),
                // curve being touched). newvertices holds crossing vertices that are not yet in
                // the DCEL.
                List<Tuple<Bezier, Vertex>> existingpointintersections = new List<Tuple<Bezier, Vertex>>();
                List<((Bezier, Point), Bezier)> endpointintersections = new List<((Bezier, Point), Bezier)>();
                List<Vertex> newvertices = new List<Vertex>();

                // Split parameters start as the inflection parameters plus whatever findRoots
                // writes. Both of its output lists are inf2 here, so every result lands in one
                // list. After sorting, values outside [0.03, 0.97] are dropped so no split falls
                // at or next to an end. A curve with values 0.01, 0.4 and 0.99 keeps only 0.4.
                List<double> inflections = Bezier.Inflections(bez);
                List<double> inf2 = new List<double>();
                Bezier.findRoots(bez, inf2, inf2);
                inflections.AddRange(inf2);
                inflections.Sort();
                inflections = inflections
                    .Where((inf) => (inf >= 0.03 && inf <= 0.97))
                    .ToList();

                // The self-intersection test cuts the curve at these same filtered parameters.
                if (!_selfIntersectCheck(bez, inflections)) return false;

                // now find intersections with arrangement
                if (Program.FRACTUREBEZIERS) {
                    List<double> extra = bez.getEquidistantTs(10);
                    inflections.AddRange(extra);
                    inflections.Sort();
                    inflections = inflections
                    .Where((inf) => (inf >= 0.03 && inf <= 0.97))
                    .ToList();
                }
                // bez is intersected with every existing curve, skipping itself if it is already
                // listed. One refused point refuses the whole curve. _HandleIPoint sorts each
                // accepted point into the lists above and may remove nearby split parameters from
                // inflections.
                foreach (Bezier b in curves) {
                    if (b != bez) {
                        List<Point> ipts = Bezier.CasteljauIntersect(bez, b);
                        // check overlaps
                        if (!_overlapCheck(bez, b, ipts)) return false;

                        foreach (Point ip in ipts) {
                            if (!_HandleIPoint(ip, bez, b, ipts, 
                                intersections, existingpointintersections, endpointintersections, newvertices,
                                inflections))
                                return false;
                        }
                    }
                }

                // now make the intersections actually exist
                // first make curve
                List<Point> cpts = bez.copyControlPoints();

                // then try to connect it to boundingbox
                List<Point> points = new List<Point>();
                // i = 0 and 1 give k = 0 and 3, the two endpoints. An endpoint on the rectangle
                // boundary is queued for connectCurveToBoundingRect. It is refused instead if it
                // lies within 2 units of the origin of any rectangle half-edge, which covers the
                // corners and points where earlier curves already joined.
                for (int i = 0; i < 2; i++) {
                    int k = 3 * i;
                    if (dcel.boundingrect.BoundaryContains(cpts[k])) {
                        foreach (HalfEdge bound_he in dcel.boundingrect.halfedges) {
                            if (GeomOperations.VectorLength(GeomOperations.PointDiff(cpts[k], bound_he.Origin.Pos)) < 2) {
                                Console.WriteLine("duplicate boundarypoint");
                                return false;
                            }
                        }
                        points.Add(cpts[k]);
                    }
                }

                // handle new vertices
                foreach (Vertex nv in newvertices) {
                    dcel.vertices.Add(nv.Pos, nv);
                    BezierIntersections.Add(nv);
                }

                // The curve first exists as one twin pair. he1 runs from control point 0 to
                // control point 3 in the curve's direction, and he2 runs back.
                HalfEdge he1 = new HalfEdge();
                HalfEdge he2 = new HalfEdge();
                he1.Twin = he2;
                he2.Twin = he1;

                // An endpoint reuses a vertex stored at exactly that position, such as the joint
                // shared with the previous curve of a polybezier or a vertex it was snapped to.
                // Otherwise a vertex with a fresh id is made.
                if (!dcel.vertices.ContainsKey(cpts[0])) {
                    Vertex temp = new Vertex(cpts[0], Program.nextId++);
                    dcel.vertices.Add(temp.Pos, temp);
                }
                if (!dcel.vertices.ContainsKey(cpts[3])) {
                    Vertex temp = new Vertex(cpts[3], Program.nextId++);
                    dcel.vertices.Add(temp.Pos, temp);
                }
                he1.Origin = dcel.vertices[cpts[0]];
                he2.Origin = dcel.vertices[cpts[3]];

                // Each half-edge's directionpoint is the control point next to its origin, which
                // gives the curve's tangent direction there. he1 leaves point 0 toward control
                // point 1; he2 leaves point 3 toward control point 2.
                he1.Attributes.directionpoint = bez.getControlPoint(1);
                he2.Attributes.directionpoint = bez.getControlPoint(2);
                he1.Attributes.CorrespondingBezier = bez;
                he1.Attributes.bezierAligned = true;
                he2.Attributes.CorrespondingBezier = bez;
                he2.Attributes.bezierAligned = false;

                // Both half-edges are hooked in at their origins and registered with the curve and
                // the DCEL before any split. All later splits start from these two.
                DCEL.ConnectEdge(he1, he1.Origin);
                DCEL.ConnectEdge(he2, he2.Origin);
                bez.halfedges.Add(he1);
                bez.halfedges.Add(he2);
                curves.Add(bez);

                dcel.AddHeToList(he1);
                dcel.AddHeToList(he2);

                // Collects every half-edge whose faces are rebuilt after all splits and joins.
                List<HalfEdge> newhalfedges = new List<HalfEdge>();
                newhalfedges.Add(he1);

                // now resolve all of these
                foreach (double t in inflections) {
                    Point p = bez[t];
                    // skip this point if it lies too close to a new intersection vertex
                    bool halt = true;
                    foreach (Vertex v in newvertices) {
                        if (GeomOperations.VectorLength(GeomOperations.PointDiff(p, v.Pos)) < 1) {
                            halt = false;
                            break;
                        }
                    }
                    if (halt) {

                        // we need to split the edge at t and connect it to our vertex p
                        // because our list is ordered, the intersections need to happen in the right order
                        HalfEdge oriedge = bez.FindHalfEdge(t);

                        Vertex newvertex = new Vertex(p, Program.nextId++);
                        dcel.vertices.Add(newvertex.Pos, newvertex);
                        // The vertex gets a fresh id. SplitHalfEdge returns the piece leaving it,
                        // which is queued for face rebuilding.
                        newhalfedges.Add(SplitHalfEdge(bez, oriedge, newvertex));
                    }
                }

                // here, resolve the boundaryconnections
                foreach (Point po in points) {
                    newhalfedges.Add(connectCurveToBoundingRect(bez, po));
                }

                // Each entry is split at the touching curve's end vertex, which must already be in
                // dcel.vertices. A broken face boundary after any entry is reported at once.
                foreach (((Bezier, Point), Bezier) pol in endpointintersections) {
                    newhalfedges.Add(resolveEndpointIntersection(pol.Item1.Item1, pol.Item2, dcel.vertices[pol.Item1.Item2]));
                    if (!IntegrityChecker.BoundaryCheck(this)) ExceptionLogger.LogException(new Exception("Invalid boundaries created while adding curve"));
                }

                // Existing vertices of other curves are threaded into bez next, and new crossings
                // last. Both resolvers are iterators, so AddRange is what actually runs their
                // work.
                foreach (Tuple<Bezier, Vertex> bp in existingpointintersections) {
                    newhalfedges.AddRange(resolveExistingPointIntersection(bez, bp.Item1, bp.Item2));
                }

                foreach (Tuple<Bezier, Vertex> bvi in intersections) {
                    newhalfedges.AddRange(resolveBezierIntersection(bez, bvi.Item1, bvi.Item2));
                }

                // allign new omn vertex with curve
                bool done = false;
                int loopcounter = 0;
                // Compares the straight chord of each aligned half-edge of bez with that of each
                // aligned half-edge of another curve. Suppose two chords cross more than 0.5 from
                // both ends of bez's half-edge. If the curves come within 1 unit near that spot,
                // the curve is refused. Otherwise the longer half-edge is split and the scan
                // starts over. More than 5000 passes are reported as a timeout.
                while (!done) {
                    loopcounter++;
                    if (loopcounter > 5000) ExceptionLogger.LogException(new Exception("Allshort loop timeout"));
                    done = true;
                    foreach (HalfEdge chkhe in bez.halfedges) {
                        if (chkhe.Attributes.bezierAligned) {
                            foreach (HalfEdge omnhe in dcel.getHalfEdges()) {
                                if (omnhe.Attributes.CorrespondingBezier != bez && omnhe.Attributes.bezierAligned) {
                                    Point cross = GeomOperations.intersectStraightEdges(chkhe.Origin.Pos, omnhe.Origin.Pos, chkhe.Target.Pos, omnhe.Target.Pos);
                                    if (!cross.nullpoint) {
                                        if (!(GeomOperations.VectorLength(GeomOperations.PointDiff(cross, chkhe.Origin.Pos)) < 0.5) &&
                                            !(GeomOperations.VectorLength(GeomOperations.PointDiff(cross, chkhe.Target.Pos)) < 0.5)) {
                                            // Maps the chord crossing back onto both curves.
                                            // Points within 1 unit of each other mean the curves
                                            // really meet where no vertex was made.
                                            double t = bez.ClosestT(cross);
                                            double ot = omnhe.Attributes.CorrespondingBezier.ClosestT(cross);
                                            if (GeomOperations.VectorLength(GeomOperations.PointDiff(bez[t], omnhe.Attributes.CorrespondingBezier[ot])) < 1) {
                                                return false;
                                            }
                                            // The longer half-edge is split with mode 2, in the
                                            // middle of its own piece. This shortens its chord, so
                                            // the chord crossing can vanish on a later pass.
                                            HalfEdge bad = chkhe;
                                            if (omnhe.Length > chkhe.Length) bad = omnhe;
                                            HalfEdge middle = _splitatMax(bad.Attributes.CorrespondingBezier, bad, cross, 2);
                                            newhalfedges.Add(middle);
                                            done = false;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (!done) break;
                        }
                    }
                }

                // Face rebuilding. AddEdgeFaceCode returns half-edges for each new edge. Each
                // returned half-edge that is still in the DCEL, lies on an inner boundary and has
                // an unlisted face gets a face from MakeFace. Any exception here refuses the
                // curve.
                try {
                    // check that we haven't done something stupid
                    List<HalfEdge> faces = new List<HalfEdge>();
                    foreach (HalfEdge he in newhalfedges) {
                        faces.AddRange(dcel.AddEdgeFaceCode(he));
                    }
                    foreach (HalfEdge he in faces) {
                        bool hecontained = dcel.getHalfEdges().Contains(he);
                        bool bound = he.Attributes.boundaryType == HalfEdgeAttributes.BoundaryType.Inner;
                        bool contains = dcel.FaceListContains(he.IncedentFace);
                        if (hecontained && bound && !contains) {
                            dcel.MakeFace(he);
                        }
                    }
                } catch (Exception) { return false; }

                return true;
            } catch (Exception e) {
                Console.WriteLine("Failed, catching exception " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Decides what one intersection point ip between the new curve bez and the existing curve
        /// b2 becomes, or returns false to refuse bez. It may move ip or bez's endpoints. It queues
        /// at most one of three things: an endpoint contact (either curve's end on the other), an
        /// existing vertex of b2 to pass through, or a new crossing vertex. It can return true with
        /// nothing queued when bez's end is already a vertex or was moved onto one. excl is the
        /// caller's new-vertex list, and inflections is pruned in place.
        /// </summary>
        public bool _HandleIPoint(Point ip,
            Bezier bez, Bezier b2, List<Point> ipts, 
            List<Tuple<Bezier, Vertex>> intersections, List<Tuple<Bezier, Vertex>> existingpointintersections, 
            List<((Bezier, Point), Bezier)> endpointintersections, List<Vertex> excl, 
            List<double> inflections) {

            // check whether the interection is at a connection
            double bezt = bez.ClosestT(ip);
            // Parameters of ip on both curves. bezt is overridden below when ip is moved onto an
            // end.
            double bez2t = b2.ClosestT(ip);

            // close to endpoint detection
            double bezordist = GeomOperations.PointDistance(ip, bez.getControlPoint(0));
            double bezendist = GeomOperations.PointDistance(ip, bez.getControlPoint(3));
            // For a curve shorter than 4 units, a point within 0.5 of an end counts as being at
            // that end, whatever ClosestT returned.
            if (bez.Length(5) < 4) {
                if (bezordist < 0.5) bezt = 0;
                if (bezendist < 0.5) bezt = 1;
            }

            // check whether the intersection is too close to the endpoint of b1;
            if (bezt < 0.1) {
                if (GeomOperations.PointDistance(bez[0], b2[b2.ClosestT(bez[0])]) < ENDPOINTSNAPDISTANCE) {
                    bool precross = false;
                    foreach (Point alip in ipts) {
                        if (bez.ClosestT(alip) < bezt) precross = true;
                    }
                    if (!precross) {
                        if (GeomOperations.PointDistance(bez.getControlPoint(0), ip) < 4) {
                            ip = bez.getControlPoint(0);
                            bezt = 0;
                        }
                    }
                }
            }
            // check whether the intersection is too close to the endpoint of b1 (again)
            if (bezt > 0.9) {
                if (GeomOperations.PointDistance(bez[1], b2[b2.ClosestT(bez[1])]) < ENDPOINTSNAPDISTANCE) {
                    bool precross = false;
                    foreach (Point alip in ipts) {
                        if (bez.ClosestT(alip) > bezt) precross = true;
                    }
                    if (!precross) {
                        if (GeomOperations.PointDistance(bez.getControlPoint(3), ip) < 4) {
                            ip = bez.getControlPoint(3);
                            bezt = 1;
                        }
                    }
                }
            }

            // mega distance check
            if (!_distToCurveCheck(ip, bez, b2)) return false;

            // angledetection
            if (bezt < 0.02 && GeomOperations.VectorLength(GeomOperations.PointDiff(ip, bez.getControlPoint(0))) < 2) {

                // this is to counter a special edge case bug. 
                if (dcel.boundingrect.BoundaryContains(bez.getControlPoint(0))) {
                    Console.WriteLine("Curve has intersection too close to bounding rectangle");
                    return false;
                }

                if (!dcel.vertices.ContainsKey(bez.getControlPoint(0))) {
                    foreach (Point po in dcel.vertices.Keys) {
                        if (GeomOperations.PointDistance(po, bez.getControlPoint(0)) < ENDPOINTSNAPDISTANCE) {
                            bez.setControlPoint(0, po);
                            return true;
                        }
                    }
                    endpointintersections.Add(((bez, bez.getControlPoint(0)), b2));
                }

                return true;
            } else if (bezt > 0.98 && GeomOperations.VectorLength(GeomOperations.PointDiff(ip, bez.getControlPoint(3))) < 2) {

                // this is to counter a special edge case bug. 
                if (dcel.boundingrect.BoundaryContains(bez.getControlPoint(3))) {
                    Console.WriteLine("Curve has intersection too close to bounding rectangle");
                    return false;
                }

                if (!dcel.vertices.ContainsKey(bez.getControlPoint(3))) {
                    foreach (Point po in dcel.vertices.Keys) {
                        if (GeomOperations.PointDistance(po, bez.getControlPoint(3)) < ENDPOINTSNAPDISTANCE) {
                            bez.setControlPoint(3, po);
                            return true;
                        }
                    }
                    endpointintersections.Add(((bez, bez.getControlPoint(3)), b2));
                }
                return true;
            }

            // Only a real crossing gets this far. Both curves must meet at a wide enough angle,
            // neither may be too sharp at that point, and the crossing must keep 2 units from
            // every ECE point.
            if (!_checkSmallAngles(ip, bez, b2)) return false;

            // check whether an intersection would make a face too small
            if (!_intersectSharpCheck(ip, bez)) return false;
            if (!_intersectSharpCheck(ip, b2)) return false;
            foreach (Point p in ECEpoints) {
                if (GeomOperations.VectorLength(GeomOperations.PointDiff(ip, p)) < 2) {
                    Console.WriteLine("curve would intersect an ece point");
                    return false;
                }
            }

            // drop split points that lie close to this intersection
            List<double> remaining = new List<double>();
            // Split parameters whose point lies within 3 units of ip are removed, so no tiny edge
            // forms beside the crossing vertex. The list is cleared and refilled, not replaced,
            // because AddCurve keeps a reference to it.
            foreach (double inf in inflections) {
                if (GeomOperations.VectorLength(GeomOperations.PointDiff(bez[inf], ip)) > 3) {
                    remaining.Add(inf);
                }
            }
            inflections.Clear();
            inflections.AddRange(remaining);

            // if there is very close bezier already to this intersection point, then the new intersection should be at the existing bezier.
            bool shouldcreateintexception = false;
            HalfEdge closestpoint_halfedge = null;
            // Finds the half-edge of b2 whose origin is nearest ip. Those origins are b2's ends
            // and every vertex already on it. If the nearest is within 2 units, ip is treated as
            // that vertex instead of a new one.
            foreach (HalfEdge he in b2.halfedges) {
                if (closestpoint_halfedge == null) {
                    closestpoint_halfedge = he;
                } else {
                    if (GeomOperations.PointDistance(he.Origin.Pos, ip) < GeomOperations.PointDistance(closestpoint_halfedge.Origin.Pos, ip)) {
                        closestpoint_halfedge = he;
                    }
                }
            }
            HalfEdge avtarget = closestpoint_halfedge;
            if (GeomOperations.PointDistance(avtarget.Origin.Pos, ip) < 2) {
                double possibleBezt = b2.ClosestT(closestpoint_halfedge.Origin.Pos);
                // A vertex with more than two edges already carries something besides b2's two
                // pieces. Passing bez through it would give a triple meeting, so it is refused.
                if (avtarget.Origin.AllIncedentEdges.Count > 2) {
                    Console.WriteLine("Curve creates triple intersection");
                    return false;
                }
                // Two curves of one polybezier, compared by Name, may meet only when
                // ALLOWPOLYINTERSECTS is on or bez has polyselfisectexcepted set.
                if (!(Program.ALLOWPOLYINTERSECTS || bez.polyselfisectexcepted || bez.PolyBezier.Name != b2.PolyBezier.Name)) {
                    Console.WriteLine("Polybezier self-intersection disallowed");
                    return false;
                }
                Vertex closestvertex = closestpoint_halfedge.Origin;
                // The vertex is recorded as an intersection unless it is one of the crossing
                // vertices this AddCurve call created.
                if ((!BezierIntersections.Contains(closestvertex)) && !excl.Contains(closestvertex)) {
                    BezierIntersections.Add(closestvertex);
                }

                // If the vertex is b2's own start or end (parameter past 0.02 or 0.98 and within 1
                // unit), this is b2's end touching bez. It is queued with the curves swapped, so
                // bez gets split there.
                double em = GeomOperations.PointDistance(ip, b2.getControlPoint(0));
                if (possibleBezt < 0.02 && em < 1) {
                    endpointintersections.Add(((b2, b2.getControlPoint(0)), bez));
                    return true;
                }

                double epm = GeomOperations.PointDistance(ip, b2.getControlPoint(3));
                if (possibleBezt > 0.98 && epm < 1) {
                    endpointintersections.Add(((b2, b2.getControlPoint(3)), bez));
                    return true;
                }

                // Otherwise the existing vertex is queued once. add is set when another point of
                // this curve already queued the same vertex.
                shouldcreateintexception = true;
                bool add = false;
                foreach (Tuple<Bezier, Vertex> ip2 in existingpointintersections) {
                    if (ip2.Item2 == avtarget.Origin) add = true;
                }
                if (!add) existingpointintersections.Add(new Tuple<Bezier, Vertex>(b2, avtarget.Origin));
            }

            if (!shouldcreateintexception) {
                // A new crossing must keep 2 units from the ends of both curves, get a fresh id,
                // and lie at least 0.05 from every other crossing found for bez so far.
                if (!_endPointDistanceCheck(bezt, bez2t, bez, b2, ip)) return false;

                Vertex ipvert = new Vertex(ip, Program.nextId++);
                foreach (Vertex v in dcel.vertices.Values.ToList()) {
                    // Reports a fresh id that clashes with a vertex name already in the DCEL.
                    if (v.Name == ipvert.Name) ExceptionLogger.LogException(new Exception("duplicate vertex"));
                }

                foreach (Vertex existingvert in excl) {
                    if (GeomOperations.PointDistance(ipvert.Pos, existingvert.Pos) < 0.05) {
                        Console.WriteLine("Curve intersections too close");
                        return false;
                    }
                }

                if (!(Program.ALLOWPOLYINTERSECTS || bez.polyselfisectexcepted || bez.PolyBezier.Name != b2.PolyBezier.Name)) {
                    Console.WriteLine("Polybezier self-intersection disallowed");
                    return false;
                }
                excl.Add(ipvert);
                intersections.Add(new Tuple<Bezier, Vertex>(b2, ipvert));
            }
            return true;
        }

        // the below tests return false if the bezier is bad, and it should be replaced
        private bool _sharpCheck(Bezier bez) {
            // Refuses a curve whose SmallestAngle is under 7. Input curves are tested here too.
            if (bez.SmallestAngle() < 7) { 
                Console.WriteLine("Bezier is too sharp");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Refuses a curve that comes within 2 units of an ECE point, unless that point is exactly
        /// one of the curve's own endpoints.
        /// </summary>
        private bool _ECECheck(Bezier bez) {
            foreach (Point p in ECEpoints) {
                Point closestOnCurve = bez[bez.ClosestT(p)];
                if (GeomOperations.VectorLength(GeomOperations.PointDiff(p, closestOnCurve)) < 2) {
                    if (!bez.getControlPoint(0).Equals(p) && !bez.getControlPoint(3).Equals(p)) {
                        Console.WriteLine("Curve would pass through an ecepoint");
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Cuts bez at its split parameters and intersects every pair of pieces. Each parameter is
        /// mapped into the remaining tail with ClosestT, and a cut within 0.1 of the tail's ends is
        /// skipped. With splits at 0.3 and 0.6, the tail after 0.3 covers [0.3, 1], so 0.6 maps to
        /// about (0.6 - 0.3) / 0.7 = 0.43 and is cut. Neighbouring pieces may meet within 2 units
        /// of their shared joint; any other hit means the curve crosses itself.
        /// </summary>
        private bool _selfIntersectCheck(Bezier bez, List<double> inflections) {
            //split at intesections, then check curves against eachother
            List<Bezier> segments = new List<Bezier>();
            Bezier remainingBezier = bez;
            List<Tuple<double, double>> ranges = new List<Tuple<double, double>>();
            double currentlowrange = 0;
            for (int i = 0; i < inflections.Count; i++) {
                double tinB = remainingBezier.ClosestT(bez[inflections[i]]);
                if (!(tinB < 0.1) && !(tinB > 0.9)) {
                    List<Bezier> cut = Bezier.Split(remainingBezier, tinB);
                    segments.Add(cut[0]);
                    remainingBezier = cut[1];
                    ranges.Add(new Tuple<double, double>(currentlowrange, inflections[i]));
                    currentlowrange = inflections[i];
                }
            }
            segments.Add(remainingBezier);
            for (int i = 0; i < segments.Count; i++) {
                for (int j = 0; j < i; j++) {
                    Bezier b1 = segments[i];
                    Bezier b2 = segments[j];
                    List<Point> p2 = Bezier.CasteljauIntersect(b1, b2);
                    foreach (Point p in p2) {
                        if (j == i - 1 && GeomOperations.VectorLength(GeomOperations.PointDiff(segments[i].getControlPoint(0), p)) < 2) {
                            continue;
                        }
                        Console.WriteLine("Bezier selfintersects");
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Applied only to non-input curves. It refuses a control polygon whose edges cross, and
        /// one whose smallest angle is under BOUNDPOLYGONANGLETHRESHOLD. It also refuses a curve
        /// longer than 7 with a slim polygon. d1 measures control point 0 against the segment from
        /// control point 2 to 3, d2 measures control point 3 against the segment from 0 to 1, and
        /// either under 5 counts as slim.
        /// </summary>
        private bool _badPolyCheck(Bezier bez) {
            // check whether the control polygon intersects itself
            Point p = GeomOperations.intersectStraightEdges(
            bez.getControlPoint(0), bez.getControlPoint(3), bez.getControlPoint(1), bez.getControlPoint(2));
            if (!p.nullpoint) {
                Console.WriteLine("Bezier polygon self-intersects");
                return false;
            }

            // check whether the control polygon has an extremely small angle
            if (bez.GetSmallestBoundingPolygonAngle() < BOUNDPOLYGONANGLETHRESHOLD) {
                Console.WriteLine("Bezier Polygon makes an extremely sharp angle");
                return false;
            }

            // check whether the control polygon is very slim and also very long
            double d1 = GeomOperations.PointLineSegmentDistance(bez.getControlPoint(0), bez.getControlPoint(2), bez.getControlPoint(3));
            double d2 = GeomOperations.PointLineSegmentDistance(bez.getControlPoint(3), bez.getControlPoint(0), bez.getControlPoint(1));
            if (d1 < 5 || d2 < 5) {
                if (bez.Length(5) > 7) {
                    Console.WriteLine(bez.Length(5));
                    Console.WriteLine("Bezier polygon is ill-formed");
                    return false;
                }
            }
            return true;
        }

        private bool _degenerateInflectionsCheck(List<double> inflections) {
            if (inflections.Where((inf) => inf > 0.97).ToList().Count > 1) {
                Console.WriteLine("curve has degenerate inflection");
                return false;
            }
            if (inflections.Where((inf) => inf < 0.03).ToList().Count > 1) {
                Console.WriteLine("curve has degenerate inflection");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only the count matters. More than two intersection points between one pair of curves
        /// counts as overlap, so a curve may cross another at most twice.
        /// </summary>
        private bool _overlapCheck(Bezier bez, Bezier b2, List<Point> ipts) {
            if (ipts.Count > 2) {
                Console.WriteLine("Curve overlaps");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Measures ip against the closest point of each curve, raises maxdisttocurv, and refuses
        /// the point if either distance exceeds MAXDISTINTTOCURVE.
        /// </summary>
        private bool _distToCurveCheck(Point ip, Bezier bez, Bezier b2) {
            double d1 = GeomOperations.PointDistance(ip, bez[bez.ClosestT(ip)]);
            if (d1 > maxdisttocurv) maxdisttocurv = d1;
            double d2 = GeomOperations.PointDistance(ip, b2[b2.ClosestT(ip)]);
            if (d2 > maxdisttocurv) maxdisttocurv = d2;
            if (d1 > MAXDISTINTTOCURVE || d2 > MAXDISTINTTOCURVE) {
                Console.WriteLine("Curve has intersection too far removed from curve");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Approximates each tangent by the chord from the crossing parameter to 0.04 further
        /// along. When the parameter is 0.96 or more it steps 0.04 back instead, so the step stays
        /// on the curve. Reversing a chord turns the angle by 180, which is harmless because angles
        /// near 0, 180 and 360 are refused alike.
        /// </summary>
        private bool _checkSmallAngles(Point ip, Bezier b1, Bezier b2) {
            double dist = 0.04;
            double dist2 = 0.04;
            double b1ClosestT = b1.ClosestT(ip);
            if (b1ClosestT >= 0.96) dist *= -1;
            double b2ClosestT = b2.ClosestT(ip);
            if (b2ClosestT >= 0.96) dist2 *= -1;
            Point p1 = b1[b1ClosestT];
            Point p1a = b1[Math.Min(b1ClosestT + dist, 1)];
            Point p2 = b2[b2ClosestT];
            Point p2a = b2[Math.Min(b2ClosestT + dist2, 1)];
            //just check whether the angle is too small
            double crossangle = GeomOperations.VectorAngle(p1, p1a, p2, p2a);
            // With MININTERSECTANGLE 9, accepted angles are those strictly between 9 and 171 or
            // between 189 and 351.
            if (crossangle <= MININTERSECTANGLE || crossangle >= 360 - MININTERSECTANGLE ||
                crossangle >= 180 - MININTERSECTANGLE && crossangle <= 180 + MININTERSECTANGLE) {
                Console.WriteLine("Curve has intersection with too small an angle");
                return false;
            }

            return true;
        }

        /// <summary>
        /// An end of either curve is checked only when the crossing parameter lies within 0.05 of
        /// it. The crossing is refused if it lies within 2 units of that end.
        /// </summary>
        private bool _endPointDistanceCheck(double bezt, double bez2t, Bezier bez, Bezier b2, Point ip) {
            double mindist = 2;
            bool ok = true;
            if (bezt > 0.95) {
                if (GeomOperations.PointDistance(ip, bez.getControlPoint(3)) < mindist) ok = false;
            } else if (bezt < 0.05) {
                if (GeomOperations.PointDistance(ip, bez.getControlPoint(0)) < mindist) ok = false;
            }
            if (bez2t > 0.95) {
                if (GeomOperations.PointDistance(ip, b2.getControlPoint(3)) < mindist) ok = false;
            } else if (bez2t < 0.05) {
                if (GeomOperations.PointDistance(ip, b2.getControlPoint(0)) < mindist) ok = false;
            }
            if (!ok) {
                Console.WriteLine("Curve intersects too close to endpoint");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Refuses a crossing at an interior parameter, between 0.01 and 0.99, where bez.AngleAt is
        /// under 45. Points at the very ends are not tested.
        /// </summary>
        private bool _intersectSharpCheck(Point ip, Bezier bez) {
            double t = bez.ClosestT(ip);

            if (bez.AngleAt(t) < 45 && t > 0.01 && t < 0.99) {
                Console.WriteLine("Curve causes extremely small face or missed intersection");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sorts ctrs in place, so the caller's list changes. It then sets histmin to the smallest
        /// value and histstep to the range divided by numBins; values from 0 to 10 in 5 bins give a
        /// step of 2. An empty list throws on ctrs[0].
        /// </summary>
        public static void MakeHistogram(List<double> ctrs, int numBins) {

            ctrs.Sort();
            histmin = ctrs[0];
            histstep = (ctrs[ctrs.Count - 1] - histmin) / numBins;
            histogram = _fillHistogram(ctrs, numBins);
        }
        /// <summary>
        /// Each value's bin is floor((d - histmin) / histstep), clamped to the valid range, so the
        /// maximum lands in the last bin. With histmin 0 and step 2, d = 10 gives 5, clamped to 4,
        /// and d = 3.9 gives 1.
        /// </summary>
        public static List<double> _fillHistogram(List<double> ctrs, int numBins) {
            List<double> nhistogram = new List<double>();
            for (int i = 0; i < numBins; i++) {
                nhistogram.Add(0);
            }
            foreach (double d in ctrs) {
                int bin = (int)Math.Floor((d - histmin) / histstep);
                if (bin < 0) bin = 0;
                if (bin > numBins - 1) bin = numBins - 1;
                nhistogram[bin] = nhistogram[bin] + 1;
            }
            return nhistogram;
        }

        /// <summary>
        /// Split a halfedge of a Bezier at a given Vertex v.
        /// </summary>
        /// <param name="he">The halfedge that we want to split at a vertex.</param>
        /// <param name="v">The vertex at which the halfedge will be split.</param>
        public HalfEdge SplitHalfEdge(Bezier bez, HalfEdge he, Vertex v) {
            HalfEdge t = he.Twin;
            // Splitting at a vertex the half-edge already touches would leave a zero-length piece,
            // so that case is reported.
            if (he.Origin == v || he.Target == v) ExceptionLogger.LogException(new Exception("he is already connected to v"));

            HalfEdge newHE = new HalfEdge(), newHET = new HalfEdge();
            newHE.Twin = newHET;
            newHET.Twin = newHE;
            newHE.Origin = v;
            newHET.Origin = t.Origin;
            // B's IncedentEdge moves to the new twin if it pointed at t, because t no longer
            // leaves B.
            if (t.Origin.IncedentEdge == t) {
                t.Origin.IncedentEdge = newHET;
            }
            t.Origin = v;

            newHE.Attributes.CorrespondingBezier = bez; newHE.Attributes.bezierAligned = true;
            newHET.Attributes.CorrespondingBezier = bez; newHET.Attributes.bezierAligned = false;
            List<Bezier> pieced = Bezier.Split(bez, bez.ClosestT(v.Pos));
            Bezier bh2 = null;
            if (pieced[1].ClosestT(newHET.Origin.Pos) != 0) {
                bh2 = Bezier.Split(pieced[1], pieced[1].ClosestT(newHET.Origin.Pos))[0];
            } else {
                bh2 = pieced[1];
            }
            newHE.Attributes.directionpoint = pieced[1].getControlPoint(1);
            newHET.Attributes.directionpoint = bh2.getControlPoint(2);
            t.Attributes.directionpoint = pieced[0].getControlPoint(2);

            v.IncedentEdge = newHE;
            // This method sets no Next or Prev pointers for the new pieces; that is left to
            // DCEL.ConfigureSingleSplit.
            DCEL.ConfigureSingleSplit(he, newHE);
            bez.halfedges.Add(newHE); bez.halfedges.Add(newHET);
            dcel.AddHeToList(newHE); dcel.AddHeToList(newHET);

            return newHE;
        }
        
        /// <summary>
        /// create the ECEs for making contropoints on the first or last controlpoint of a bezier out of range, or making them a G1 line
        /// returns a list of (bezier name, point) pairs
        /// </summary>
        public static List<(string, Point)> makeUniformECEs(BezierArrangement arrangement) {
            // For each polybezier, tests every joint for G1 continuity with the static thresholds.
            // A broken joint yields two entries, one per curve, and one ECE point. An open
            // polybezier also yields an entry for each free end that is not on the rectangle
            // boundary. The broken joints then go to _updatePolyBeziers, which cuts the
            // polybeziers there. For three closed curves, the joints tested are (0,1), (1,2) and
            // (2,0).
            List<(string, Point)> sharps = new List<(string, Point)>();
            List<(Bezier, Bezier)> broken_simultaneous_curves = new List<(Bezier, Bezier)>();
            foreach (PolyBezier pb in arrangement.polybeziers) {
                int n = pb.Number_of_Curves;
                for (int i = 1; i < n + 1; i++) {
                    Bezier b1, b2;
                    if (i < n) {
                        b1 = pb.getCurve(i - 1);
                        b2 = pb.getCurve(i);
                    } else {
                        // The wrap-around joint is tested only for closed polybeziers, detected by
                        // exact equality of the first start and the last end.
                        if (!pb.getCurve(0).getControlPoint(0).Equals(pb.getCurve(n - 1).getControlPoint(3))) continue;
                        b1 = pb.getCurve(n - 1);
                        b2 = pb.getCurve(0);
                    }

                    if (!b1.IsG1Continuous(b2, G1CONTINUOUSTHRESHOLD, G1SHORTDIST, G1CONTINUOUSSHORTTHRESHOLD, false)) {
                        sharps.Add((b1.Name, b1.getControlPoint(3)));
                        sharps.Add((b2.Name, b2.getControlPoint(0)));
                        broken_simultaneous_curves.Add((b1, b2));
                        arrangement.ECEpoints.Add(b1.getControlPoint(3).Copy());
                    }
                }
                if (!pb.getCurve(0).getControlPoint(0).Equals(pb.getCurve(n - 1).getControlPoint(3))) {
                    if (!arrangement.dcel.boundingrect.BoundaryContains(pb.getCurve(0).getControlPoint(0))) {
                        sharps.Add((pb.getCurve(0).Name, pb.getCurve(0).getControlPoint(0)));
                        arrangement.ECEpoints.Add(pb.getCurve(0).getControlPoint(0).Copy());
                    }
                    if (!arrangement.dcel.boundingrect.BoundaryContains(pb.getCurve(n - 1).getControlPoint(3))) {
                        sharps.Add((pb.getCurve(n - 1).Name, pb.getCurve(n - 1).getControlPoint(3)));
                        arrangement.ECEpoints.Add(pb.getCurve(n - 1).getControlPoint(3).Copy());
                    }
                }
            }
            _updatePolyBeziers(arrangement, broken_simultaneous_curves);
            return sharps;
        }
        /// <summary>
        /// Cuts polybeziers at broken joints, where b1 ends and b2 starts. A closed polybezier not
        /// yet listed in brokenscs is opened rather than cut: its curves are rotated to start at b2
        /// and end at b1, and its name is recorded. For [c0, c1, c2, c3] broken between c1 and c2,
        /// the order becomes c2, c3, c0, c1; a break between c3 and c0 needs no rotation. Any other
        /// break cuts the polybezier in two.
        /// </summary>
        private static void _updatePolyBeziers(BezierArrangement arrangement, List<(Bezier, Bezier)> scbreaks) {
            List<string> broken_splits = arrangement.brokenscs;
            foreach ((Bezier, Bezier) pair in scbreaks) {
                Bezier b1 = pair.Item1, b2 = pair.Item2;
                // b1 and b2 must belong to the same polybezier.
                if (b2.PolyBezier != b1.PolyBezier) ExceptionLogger.LogException(new Exception("Error splitting polybezier"));
                PolyBezier pb = b2.PolyBezier;
                if (!broken_splits.Contains(pb.Name) && pb.getCurve(0).getControlPoint(0).Equals(pb.getCurve(pb.Number_of_Curves - 1).getControlPoint(3))) {
                    broken_splits.Add(pb.Name);
                    List<Bezier> newCurves = new List<Bezier>();
                    int index1 = pb.getCurveIndex(b2);
                    int index2 = pb.getCurveIndex(b1);
                    if (index1 != 0 || index2 != pb.Number_of_Curves - 1) {
                        newCurves.Add(b2);
                        for (int i = index1 + 1; i < pb.Number_of_Curves; i++) newCurves.Add(pb.getCurve(i));
                        for (int i = 0; i < index2; i++) newCurves.Add(pb.getCurve(i));
                        newCurves.Add(b1);
                        pb.SetCurves(newCurves);
                    }
                    continue;
                } else broken_splits.Remove(pb.Name);
                // Curves up to and including b1 stay in the original polybezier. b2 and the curves
                // after it move to pb1, which has a fresh id, and their PolyBezier field is
                // updated.
                PolyBezier pb1 = new PolyBezier(Program.nextId++);
                List<Bezier> curves1 = new List<Bezier>();
                int index = pb.getCurveIndex(b1);
                for (int i = 0; i < index; i++) {
                    curves1.Add(pb.getCurve(i));
                }
                curves1.Add(b1);
                List<Bezier> curves2 = new List<Bezier>();
                curves2.Add(b2);
                for (int i = pb.getCurveIndex(b2) + 1; i < pb.Number_of_Curves; i++) {
                    Bezier b3 = pb.getCurve(i);
                    b3.PolyBezier = pb1;
                    curves2.Add(b3);
                }
                b2.PolyBezier = pb1;
                pb1.SetCurves(curves2);
                b1.PolyBezier.SetCurves(curves1);
                arrangement.polybeziers.Add(pb1);
            }
        }

        /// <summary>
        /// finds existing "s" shapes - because ECE points can't lie on arrangement curves. solves it.
        /// </summary>
        public static BezierArrangement findSplitECEs(BezierArrangement arrangement, double checklength, List<(string, Point)> knowneces, out List<(string, Point)> neweces) {
            neweces = new List<(string, Point)>();
            List<(Point, double, string, double)> eces = new List<(Point, double, string, double)>();
            arrangement = CopyArrangement(arrangement);
            foreach (Bezier b in arrangement.curves) {
                List<(double, double)> smalls = new List<(double, double)>();
                // A curve shorter than checklength gets a single test: the angle at its midpoint
                // between its two ends.
                if (b.Length(5) < checklength) {
                    Point b0 = b[0], b1 = b[1], b5 = b[0.5];
                    double angle = GeomOperations.VectorAngle(b5, b0, b5, b1);
                    if (Math.Abs(angle - 180) > ECESPLITCURVETHRESHOLD) smalls.Add((0.5, Math.Abs(angle - 180)));
                } else {
                    // Longer curves are sampled at t = 0, 0.01, ..., 0.99. distances holds the
                    // chord length between neighbouring samples.
                    Point[] points = new Point[100];
                    for (int j = 0; j < 100; j++) {
                        points[j] = b[j * 0.01];
                    }
                    double[] distances = new double[100];
                    distances[0] = 0;
                    List<(double, double)> candidates = new List<(double, double)>();
                    for (int j = 1; j < 100; j++) {
                        distances[j] = GeomOperations.PointDistance(points[j], points[j - 1]);
                    }
                    // From each start sample j, samples are added until their summed chord length
                    // reaches checklength; half marks the sample where the sum first reached half
                    // of that. The bend is scored at tmid, halfway between samples half - 1 and
                    // half, using the window's first and last samples. For example, half = 40
                    // gives tmid = 0.395.
                    for (int j = 0; j < 98; j++) {
                        double dist = 0;
                        int k = j + 1;
                        int half = -1;
                        for (; (k < 100 && dist < checklength); k++) {
                            dist += distances[k];
                            if (half == -1 && dist >= checklength / 2) half = k;
                        }
                        if (dist >= checklength) {
                            double tmid = half * 0.01 - 0.005;
                            Point origin = points[j];
                            Point close = points[k - 1];
                            Point overlapping = b[tmid];
                            if (Math.Abs(GeomOperations.VectorAngle(overlapping, origin, overlapping, close) - 180) > ECESPLITCURVETHRESHOLD) {
                                if (candidates.Count == 0 || tmid - candidates.Last().Item2 > 2) {
                                    candidates.Add((tmid, tmid));
                                } else {
                                    var m = (candidates.Last().Item1, tmid);
                                    candidates.Remove(candidates.Last());
                                    candidates.Add(m);
                                }
                            }
                        }
                    }
                    // Each candidate range is scored at its middle, cmid. up and down start at the
                    // neighbouring multiples of 0.01, so cmid 0.437 gives 0.44 and 0.42. They step
                    // outward until their points are checklength / 2 from cmid's point or reach
                    // the parameter limit, and the score is the angle's deviation from 180.
                    foreach ((double, double) c in candidates) {
                        double cmid = (c.Item1 + c.Item2) / 2;
                        Point pmid = b[cmid];
                        double up = cmid - cmid % 0.01 + 0.01;
                        for (; GeomOperations.PointDistance(pmid, b[up]) < checklength / 2 && up <= 0.99; up += 0.01) ;
                        double down = cmid - cmid % 0.01 - 0.01;
                        for (; GeomOperations.PointDistance(pmid, b[down]) < checklength / 2 && down >= 0.01; down -= 0.01) ;
                        Point pdown = b[down], pup = b[up];
                        double angle = GeomOperations.VectorAngle(pmid, pdown, pmid, pup);
                        smalls.Add(((c.Item1 + c.Item2) / 2, Math.Abs(angle - 180)));
                    }
                }
                // A candidate within 15 units of a known ECE is ignored. Among new candidates, the
                // last one within 15 units is compared, and the new point replaces it only if its
                // deviation is larger.
                foreach ((double, double) about in smalls) {
                    Point p = b[about.Item1];
                    bool nearknown = false;
                    foreach ((string, Point) s in knowneces) {
                        if (GeomOperations.PointDistance(p, s.Item2) < 15) { nearknown = true; break; }
                    }
                    if (!nearknown) {
                        // The sentinel's Point is built with true as its third argument, which
                        // sets nullpoint and means nothing nearby was found.
                        var nearby = (new Point(0, 0, true), 0.0, "", 0.0);
                        foreach ((Point, double, string, double) ece in eces) {
                            if (GeomOperations.PointDistance(p, ece.Item1) < 15) nearby = ece;
                        }
                        if (nearby.Item1.nullpoint) {
                            eces.Add((p, about.Item2, b.Name, about.Item1));
                        } else {
                            if (nearby.Item2 < about.Item2) {
                                eces.Remove(nearby);
                                eces.Add((p, about.Item2, b.Name, about.Item1));
                            }
                        }
                    }
                }
            }
            // Each candidate is applied to a new copy. The curve is split at its parameter with
            // new ids, the halves take its place in the polybezier, the old curve leaves the DCEL,
            // both halves are added, and the polybezier is cut at the new joint. If anything
            // throws, the copy is dropped and the next candidate starts from the last good
            // arrangement.
            while (eces.Count > 0) {
                var ece = eces[0];
                eces.Remove(ece);
                BezierArrangement barr = CopyArrangement(arrangement);
                Bezier b = barr.findBezier(ece.Item3);
                double t = ece.Item4;
                List<Bezier> newBeziers = Bezier.Split(b, t);
                newBeziers[0].id = Program.nextId++;
                newBeziers[1].id = Program.nextId++;
                try {
                    IntegrityChecker.CheckEverything(barr);
                    PolyBezier bp = b.PolyBezier;
                    int index = bp.getCurveIndex(b);
                    bp.InsertCurveRange(index, newBeziers);
                    bp.RemoveCurve(b);
                    barr.RemoveBezier(b);
                    bool improved = IntegrityChecker.CheckEverything(barr);
                    if (!improved) ExceptionLogger.LogException(new Exception("failed to remove curve"));
                    // Evaluation stops at the first failure, so the second half is added only if
                    // the first was accepted. A failure is reported through ExceptionLogger inside
                    // the try.
                    if (!improved || !barr.AddCurve(newBeziers[0]) || !barr.AddCurve(newBeziers[1]) || !IntegrityChecker.CheckEverything(barr)) {
                        ExceptionLogger.LogException(new Exception("failed to split curve"));
                    }
                    _updatePolyBeziers(barr, new List<(Bezier, Bezier)> { (newBeziers[0], newBeziers[1]) });
                    IntegrityChecker.CheckEverything(barr);
                    arrangement = barr;
                } catch (Exception e) {
                    Console.WriteLine(e.Message); continue;
                }
                // Known ECEs on the split curve move to whichever half passes closer to their
                // point.
                List<((string, Point), (string, Point))> knownToUpdate = new List<((string, Point), (string, Point))>();
                foreach ((string, Point) p in knowneces) {
                    if (p.Item1 == b.Name) {
                        Point p1 = newBeziers[0][newBeziers[0].ClosestT(p.Item2)];
                        Point p2 = newBeziers[1][newBeziers[1].ClosestT(p.Item2)];
                        (string, Point) new_ece;
                        if (GeomOperations.PointDistance(p.Item2, p1) < GeomOperations.PointDistance(p.Item2, p2)) {
                            new_ece = (newBeziers[0].Name, p.Item2);
                        } else {
                            new_ece = (newBeziers[1].Name, p.Item2);
                        }
                        knownToUpdate.Add((p, new_ece));
                    }
                }
                foreach (((string, Point), (string, Point)) p in knownToUpdate) {
                    knowneces.Remove(p.Item1);
                    knowneces.Add(p.Item2);
                }

                List<((Point, double, string, double), (Point, double, string, double))> ecesToUpdate = new List<((Point, double, string, double), (Point, double, string, double))>();
                // Remaining candidates on the split curve are reassigned the same way, with their
                // parameter recomputed on the chosen half.
                foreach ((Point, double, string, double) p in eces) {
                    if (p.Item3 == b.Name) {
                        Point p1 = newBeziers[0][newBeziers[0].ClosestT(p.Item1)];
                        Point p2 = newBeziers[1][newBeziers[1].ClosestT(p.Item1)];
                        (Point, double, string, double) new_ece;
                        if (GeomOperations.PointDistance(p.Item1, p1) < GeomOperations.PointDistance(p.Item1, p2)) {
                            new_ece = (p.Item1, p.Item2, newBeziers[0].Name, newBeziers[0].ClosestT(p.Item1));
                        } else {
                            new_ece = (p.Item1, p.Item2, newBeziers[1].Name, newBeziers[1].ClosestT(p.Item1));
                        }
                        ecesToUpdate.Add((p, new_ece));
                    }
                }
                foreach (((Point, double, string, double), (Point, double, string, double)) p in ecesToUpdate) {
                    eces.Remove(p.Item1);
                    eces.Add(p.Item2);
                }
                // Both halves now end at the split point, so that point is reported once for each
                // half.
                neweces.Add((newBeziers[0].Name, newBeziers[0].getControlPoint(3)));
                neweces.Add((newBeziers[1].Name, newBeziers[1].getControlPoint(0)));
            }
            arrangement.unresolvedECEs = knowneces;
            return arrangement;
        }

        //methods for resolving ECEs
        public static BezierArrangement ResolveECEsingle(BezierArrangement arrangement, Bezier b1, Point pt) {
            if (arrangement == null) ExceptionLogger.LogException(new Exception("Arrangement is null"));
            bool strt = true;
            if (GeomOperations.PointDistance(pt, b1.getControlPoint(0)) > 0.000005) strt = false;
            Bezier b = null;
            foreach (Bezier bez in arrangement.curves) {
                if (bez.Name == b1.Name) {
                    b = bez;
                    break;
                }
            }
            if (b == null) ExceptionLogger.LogException(new Exception("Bezier not found"));
            // At b1's start, the new curve ends at pt. direction1 points from control point 1 to
            // control point 0, so pt + direction1 is control point 1 reflected through pt. After
            // ScaleOppositePoint this becomes the new curve's third control point, so both curves
            // share a tangent line at pt. The first two entries are placeholders, and the curve
            // goes to Optimizer.RandomizeCurve together with randombox.
            if (strt) {
                //make the bezier for ece fixing.
                List<Point> points = new List<Point>() { new Point(0, 0, false), new Point(0, 0, false) };
                Point direction1 = GeomOperations.PointDiff(b.getControlPoint(0), b.getControlPoint(1));
                Point normalized = GeomOperations.ScalePoint(direction1, 1 / GeomOperations.VectorLength(direction1));
                Point oppositepoint = GeomOperations.AddPoints(b.getControlPoint(0), direction1);
                oppositepoint = ScaleOppositePoint(arrangement.dcel.boundingrect, oppositepoint, b.getControlPoint(0));
                points.Add(oppositepoint);
                points.Add(b.getControlPoint(0).Copy());
                // The Point built with true is the nullpoint marker for the G1 vector at the free
                // end; normalized gives the direction at pt.
                Bezier randomCurve = new Bezier(points, b.PolyBezier, Program.nextId++, new Point(0, 0, true), normalized, arrangement.dcel.boundingrect);

                Xml_Rect randombox = _getRandombox(oppositepoint, b.getControlPoint(0), arrangement.dcel.boundingrect);
                arrangement = Optimizer.RandomizeCurve(arrangement, randomCurve, strt, 0, randombox);
                if (Program.RESETFLAG) return null;
                randomCurve = arrangement.findBezier(randomCurve.Name);
                arrangement.optimcurves.Add(randomCurve);
            } else {
                //make the bezier for ece fixing.
                List<Point> points = new List<Point>() { b.getControlPoint(3).Copy() };

                Point orig_direction = GeomOperations.PointDiff(b.getControlPoint(3), b.getControlPoint(2));
                Point normalized = GeomOperations.Normalize(orig_direction);

                Point oppositepoint = GeomOperations.AddPoints(b.getControlPoint(3), orig_direction);
                oppositepoint = ScaleOppositePoint(arrangement.dcel.boundingrect, oppositepoint, b.getControlPoint(3));
                points.Add(oppositepoint);

                points.Add(new Point(0, 0, false));
                points.Add(new Point(0, 0, false));
                Bezier randomCurve = new Bezier(points, b.PolyBezier, Program.nextId++, normalized, new Point(0, 0, true), arrangement.dcel.boundingrect);

                Xml_Rect randombox = _getRandombox(oppositepoint, b.getControlPoint(3), arrangement.dcel.boundingrect);

                arrangement = Optimizer.RandomizeCurve(arrangement, randomCurve, strt, 0, randombox);
                if (Program.RESETFLAG) return null;
                randomCurve = arrangement.findBezier(randomCurve.Name);
                arrangement.optimcurves.Add(randomCurve);
            }

            return arrangement;
        }

        /// <summary>
        /// Builds a box from orig to the rectangle edge on the side where oppositepoint lies,
        /// separately in x and y. With a rectangle from x = 0 to 100 and orig.x = 30,
        /// oppositepoint.x = 20 gives x 0 and width 30, while 40 gives x 30 and width 70. Equal
        /// coordinates take the second branch.
        /// </summary>
        private static Xml_Rect _getRandombox(Point oppositepoint, Point orig, Xml_Rect boundingbox) {
            // make some differnet sized boxes, adapted to the available space
            double randomx, widthx;
            //note: points are topleft
            if (oppositepoint.x < orig.x) {
                randomx = boundingbox.x;
                widthx = orig.x - boundingbox.x;
            } else {
                randomx = orig.x;
                widthx = boundingbox.x + boundingbox.width - orig.x;
            }
            double randomy;
            double widthy;
            if (oppositepoint.y < orig.y) {
                randomy = boundingbox.y;
                widthy = orig.y - boundingbox.y;
            } else {
                randomy = orig.y;
                widthy = boundingbox.y + boundingbox.height - orig.y;
            }
            return new Xml_Rect() { x = randomx, y = randomy, width = widthx, height = widthy };
        }
        /// <summary>
        /// Takes a point, the orig of a curve, and scales oppositepoint so that its distance to the orig lies between
        /// a twelfth of the smaller side of the bounding rectangle and ten times that.
        /// </summary>
        public static Point ScaleOppositePoint(Xml_Rect boundingrect, Point oppositepoint, Point othercontrolpoint) {
            Point newpoint = oppositepoint;
            // need to scale oppositepoint up to at least min (height, width) / 12
            Point direction = GeomOperations.PointDiff(newpoint, othercontrolpoint);
            double direction_length = GeomOperations.VectorLength(direction);
            double mindist = Math.Min(boundingrect.width, boundingrect.height) / 12;
            double maxdist = mindist * 10;
            if (direction_length < mindist) {
                Point unit = GeomOperations.ScalePoint(direction, 1 / direction_length);
                unit = GeomOperations.ScalePoint(unit, mindist);
                newpoint = GeomOperations.AddPoints(othercontrolpoint, unit);
                // The length is recomputed after the first clamp, so the upper test sees the new
                // value.
                direction = GeomOperations.PointDiff(newpoint, othercontrolpoint);
                direction_length = GeomOperations.VectorLength(direction);
            }
            if (direction_length > maxdist) {
                Point unit = GeomOperations.ScalePoint(direction, 1 / direction_length);
                unit = GeomOperations.ScalePoint(unit, maxdist);
                newpoint = GeomOperations.AddPoints(othercontrolpoint, unit);
                direction = GeomOperations.PointDiff(newpoint, othercontrolpoint);
                direction_length = GeomOperations.VectorLength(direction);
            }
            return newpoint;
        }
        /// <summary>
        /// connects a curve to an existing vertex of the arrangement that lies on it
        /// </summary>
        public IEnumerable<HalfEdge> resolveExistingPointIntersection(Bezier b1, Bezier b2, Vertex v) {
            // here we need to find the two edges to connect to - see if these are at the ends of the curve
            double tb = b1.ClosestT(v.Pos);
            HalfEdge he1 = b1.FindHalfEdge(tb);
            // Near t = 1, a piece whose Next is its own twin ends at a vertex with no other edge.
            // Switching to the twin makes that loose end the origin, so the t = 0 case below
            // handles it.
            if (tb >= 0.998) {
                if (he1.Next == he1.Twin) {
                    he1 = he1.Twin;
                    tb = 0;
                }
            }
            if (tb <= 0.01) {
                if (he1.Prev == he1.Twin) {
                    Vertex he1Origin = he1.Origin;
                    // A loose end whose vertex has more than one edge should not occur, and is
                    // reported.
                    if (he1Origin.AllIncedentEdges.Count > 1) {
                        ExceptionLogger.LogException(new Exception("impossible vertex"));
                    }
                    DCEL.ConnectEdge(he1, v);
                    dcel.vertices.Remove(he1Origin.Pos);
                    yield break;
                }
            }
            // he2new is v's IncedentEdge, which leaves v, and he2 is the half-edge before it in
            // its cycle, which arrives at v. b1's split is woven in between these two.
            HalfEdge he2new = v.IncedentEdge;
            HalfEdge he2 = he2new.Prev;

            HalfEdge he1or, he2or;
            List<HalfEdge> toWrap = _checkduplicateEdges(b1, b2, v, he1, he1, he2, he2new, out he1or, out he2or);
            foreach (HalfEdge he in toWrap) yield return he;
            he1 = he1or;
            he2 = he2or;
            // normal path now
            HalfEdge he1new = SplitHalfEdge(b1, he1, v);
            // Both flags are true here; resolveBezierIntersection passes false for a crossing
            // where neither curve had a vertex at v yet.
            DCEL.ConfigureSplitHalfEdges(he1, he2, he1new, he2new, true, true);
            yield return he1new;
            yield break;
        }
        /// <summary>
        /// Joins the end vertex v of one curve into curve b2. b2 is split at v, then every
        /// half-edge that touched v before the split is reconnected with DCEL.ConnectEdge. The list
        /// is copied first because the split sets v's IncedentEdge to the new piece. b1 is not
        /// used.
        /// </summary>
        public HalfEdge resolveEndpointIntersection(Bezier b1, Bezier b2, Vertex v) {
            List<HalfEdge> incs = new List<HalfEdge>();
            incs.AddRange(v.AllIncedentEdges);
            // split b2 at intersect point
            double tb2 = b2.ClosestT(v.Pos);
            HalfEdge he2 = b2.FindHalfEdge(tb2);
            if (he2.Origin == v || he2.Target == v) ExceptionLogger.LogException(new Exception("he2 allready connected to v"));

            HalfEdge he2new = SplitHalfEdge(b2, he2, v);
            // connect incs edges to v
            foreach (HalfEdge he in incs) {
                DCEL.ConnectEdge(he, v);
            }

            return he2new;
        }
        /// <summary>
        /// Resolves a proper crossing at the new vertex v. It finds the half-edges of both curves
        /// that contain v and splits apart any pieces that share a vertex. It then splits both
        /// half-edges at v by hand and lets DCEL.ConfigureSplitHalfEdges weave the four pieces
        /// around v. Direction points come from each curve split at its crossing parameter. As an
        /// iterator, its work runs only as the caller enumerates it.
        /// </summary>
        public IEnumerable<HalfEdge> resolveBezierIntersection(Bezier b1, Bezier b2, Vertex v) {
            Point ppt = v.Pos;
            double t1 = b1.ClosestT(ppt);
            double t2 = b2.ClosestT(ppt);
            HalfEdge he1 = b1.FindHalfEdge(t1, false); //use always take the one away from the endpoint if there is any choice
            HalfEdge he2 = b2.FindHalfEdge(t2, false);

            // resolve all possible cases where we accidentally intersect an edge
            HalfEdge he1or, he2or;
            List<HalfEdge> toWrap = _checkduplicateEdges(b1, b2, v, he1, he1, he2, he2, out he1or, out he2or);
            foreach (HalfEdge he in toWrap) yield return he;
            he1 = he1or;
            he2 = he2or;
            HalfEdge he1tw = he1.Twin;
            HalfEdge he2tw = he2.Twin;

            // normal path now
            HalfEdge he1new = new HalfEdge();
            HalfEdge he1newtw = new HalfEdge();
            he1new.Twin = he1newtw;
            he1newtw.Twin = he1new;
            he1new.Origin = v;
            he1newtw.Origin = he1tw.Origin;
            if (he1tw.Origin.IncedentEdge == he1tw) {
                he1tw.Origin.IncedentEdge = he1newtw;
            }
            he1tw.Origin = v;
            HalfEdge he2new = new HalfEdge();
            HalfEdge he2newtw = new HalfEdge();
            he2new.Twin = he2newtw;
            he2newtw.Twin = he2new;
            he2new.Origin = v;
            he2newtw.Origin = he2tw.Origin;
            if (he2tw.Origin.IncedentEdge == he2tw) {
                he2tw.Origin.IncedentEdge = he2newtw;
            }
            he2tw.Origin = v;

            List<Bezier> pieced1 = Bezier.Split(b1, t1);
            Bezier bh1 = null;
            if (pieced1[1].ClosestT(he1newtw.Origin.Pos) != 0) {
                bh1 = Bezier.Split(pieced1[1], pieced1[1].ClosestT(he1newtw.Origin.Pos))[0];
            } else {
                bh1 = pieced1[1];
            }
            he1new.Attributes.directionpoint = bh1.getControlPoint(1);
            he1newtw.Attributes.directionpoint = bh1.getControlPoint(2);
            he1tw.Attributes.directionpoint = pieced1[0].getControlPoint(2);

            List<Bezier> pieced2 = Bezier.Split(b2, t2);
            Bezier bh2 = null;
            if (pieced2[1].ClosestT(he2newtw.Origin.Pos) != 0) {
                bh2 = Bezier.Split(pieced2[1], pieced2[1].ClosestT(he2newtw.Origin.Pos))[0];
            } else {
                bh2 = pieced2[1];
            }
            he2new.Attributes.directionpoint = bh2.getControlPoint(1);
            he2newtw.Attributes.directionpoint = bh2.getControlPoint(2);
            he2tw.Attributes.directionpoint = pieced2[0].getControlPoint(2);

            v.IncedentEdge = he1new;
            DCEL.ConfigureSplitHalfEdges(he1, he2, he1new, he2new, false, false);
            b1.halfedges.Add(he1new); b2.halfedges.Add(he2new); b1.halfedges.Add(he1newtw); b2.halfedges.Add(he2newtw);
            he1new.Attributes.CorrespondingBezier = b1; he1new.Attributes.bezierAligned = true;
            he1newtw.Attributes.CorrespondingBezier = b1; he1newtw.Attributes.bezierAligned = false;
            he2new.Attributes.CorrespondingBezier = b2; he2new.Attributes.bezierAligned = true;
            he2newtw.Attributes.CorrespondingBezier = b2; he2newtw.Attributes.bezierAligned = false;

            dcel.AddHeToList(he1new); dcel.AddHeToList(he1newtw); dcel.AddHeToList(he2new); dcel.AddHeToList(he2newtw);

            yield return he1new;
            yield return he2new;
        }

        /// <summary>
        /// we need this check twice, which is why its here
        /// </summary>
        private List<HalfEdge> _checkduplicateEdges(Bezier b1, Bezier b2, Vertex v,
            HalfEdge he1or, HalfEdge he1tar, HalfEdge he2or, HalfEdge he2tar,
            out HalfEdge he1orout, out HalfEdge he2orout) {
            List<HalfEdge> toWrap = new List<HalfEdge>();

            // check whether we accidentally intersected an edge
            if (he1or.Origin == he2or.Origin) {
                HalfEdge middle = _splitatMax(b1, he1or, v.Pos, 1);
                toWrap.Add(middle);
                he1or = middle;

                middle = _splitatMax(b2, he2or, v.Pos, 1);
                toWrap.Add(middle);
                he2or = middle;
            }
            if (he1tar.Target == he2tar.Target) {
                HalfEdge middle = _splitatMax(b1, he1tar, v.Pos, 0);
                toWrap.Add(middle);

                middle = _splitatMax(b2, he2tar, v.Pos, 0);
                toWrap.Add(middle);
            }
            if (he1or.Origin == he2tar.Target) {
                HalfEdge middle = _splitatMax(b1, he1or, v.Pos, 1);
                toWrap.Add(middle);
                he1or = middle;

                middle = _splitatMax(b2, he2tar, v.Pos, 0);
                toWrap.Add(middle);
            }
            if (he1tar.Target == he2or.Origin) {
                HalfEdge middle = _splitatMax(b1, he1tar, v.Pos, 0);
                toWrap.Add(middle);

                middle = _splitatMax(b2, he2or, v.Pos, 1);
                toWrap.Add(middle);
                he2or = middle;
            }
            he1orout = he1or; he2orout = he2or;
            return toWrap;
        }
        /// <summary>
        /// Splits he1 at one new vertex and returns the new aligned piece leaving it. The sub-curve
        /// examined runs from origin to intpoint (mode 1), from intpoint to target (mode 0), or
        /// covers the half-edge's own piece (any other value). Geometry comes from he1's own curve;
        /// b1 is only passed on to SplitHalfEdge. Boundary cycles stay consistent: the new piece
        /// goes right after he1 in its cycle, and its twin right before he1's twin, copying
        /// boundary type and face.
        /// </summary>
        private HalfEdge _splitatMax(Bezier b1, HalfEdge he1, Point intpoint, int originconnect) {
            Bezier newBez;
            Bezier curve = he1.Attributes.CorrespondingBezier;
            switch (originconnect) {
                case 1:
                    // A ClosestT of exactly 0 means the origin is the curve's start, so one split
                    // at intpoint is enough. Otherwise the curve is first cut at the origin and
                    // the remainder cut at intpoint.
                    if (curve.ClosestT(he1.Origin.Pos) == 0) {
                        newBez = Bezier.Split(curve, curve.ClosestT(intpoint))[0];
                    } else {
                        newBez = Bezier.Split(Bezier.Split(curve, curve.ClosestT(he1.Origin.Pos))[1],
                        Bezier.Split(curve, curve.ClosestT(he1.Origin.Pos))[1].ClosestT(intpoint))[0];
                    }
                    break;
                case 0:
                    if (curve.ClosestT(he1.Target.Pos) == 1) {
                        newBez = Bezier.Split(curve, curve.ClosestT(intpoint))[1];
                    } else {
                        newBez = Bezier.Split(Bezier.Split(curve, curve.ClosestT(he1.Target.Pos))[0],
                        Bezier.Split(curve, curve.ClosestT(he1.Target.Pos))[0].ClosestT(intpoint))[1];
                    }
                    break;
                default:
                    newBez = curve;
                    if (curve.ClosestT(he1.Origin.Pos) != 0) newBez = Bezier.Split(newBez, newBez.ClosestT(he1.Origin.Pos))[1];
                    if (curve.ClosestT(he1.Target.Pos) != 1) newBez = Bezier.Split(newBez, newBez.ClosestT(he1.Target.Pos))[0];
                    break;
            }
            //before we split them, we need to check whether there is a double intersection.
            List<double> inflects = new List<double>();
            Bezier.findRoots(newBez, inflects, inflects);
            Point split;
            // The split point is the first root findRoots reports if it lies inside (0.1, 0.9),
            // otherwise t = 0.5. No roots, or a first root of 0.95, gives newBez[0.5]; a first
            // root of 0.4 is used as is.
            if (inflects.Count == 0 || inflects[0] >= 0.9 || inflects[0] <= 0.1) {
                split = newBez[0.5];
            } else {
                split = newBez[inflects[0]];
            }
            Vertex middle = new Vertex(split, Program.nextId++);
            dcel.vertices.Add(middle.Pos, middle);
            HalfEdge splitedge = SplitHalfEdge(b1, he1, middle);
            if (he1.Attributes.Boundary != null) {
                int index = he1.Attributes.Boundary.IndexOf(he1);
                he1.Attributes.Boundary.Insert(index + 1, splitedge);
                splitedge.Attributes.Boundary = he1.Attributes.Boundary;
                splitedge.Attributes.boundaryType = he1.Attributes.boundaryType;
                splitedge.IncedentFace = he1.IncedentFace;
            }
            HalfEdge he1tw = he1.Twin;
            if (he1tw.Attributes.Boundary != null) {
                int index = he1tw.Attributes.Boundary.IndexOf(he1tw);
                he1tw.Attributes.Boundary.Insert(index, splitedge.Twin);
                splitedge.Twin.Attributes.Boundary = he1tw.Attributes.Boundary;
                splitedge.Twin.Attributes.boundaryType = he1tw.Attributes.boundaryType;
                splitedge.Twin.IncedentFace = he1tw.IncedentFace;
            }
            return splitedge;
        }

        /// <summary>
        /// resolves a selfintersection, both halfedges of a selfintersect vertex still have to be joined to the vertex
        /// the selfintersect vertex needs to get its incedentedge and the two edges that  are not yet joined also will have to be slightly modified
        /// </summary>
        public IEnumerable<HalfEdge> resolveSelfIntersection(Bezier b1, Vertex v, List<double> inflectranges) {
            // Follows the same steps as resolveBezierIntersection, with both half-edges on b1.
            // ClosestT is limited to the ranges inflectranges[0] to [1] and [2] to [3], so the two
            // passes of the curve through v are told apart.
            double t1 = b1.ClosestT(v.Pos, inflectranges[0], inflectranges[1]);
            double t2 = b1.ClosestT(v.Pos, inflectranges[2], inflectranges[3]);
            HalfEdge he1 = b1.FindHalfEdge(t1);
            HalfEdge he2 = b1.FindHalfEdge(t2);
            HalfEdge he1tw = he1.Twin;
            HalfEdge he2tw = he2.Twin;

            HalfEdge he1new = new HalfEdge();
            HalfEdge he1newtw = new HalfEdge();
            he1new.Twin = he1newtw;
            he1newtw.Twin = he1new;
            he1new.Origin = v;
            he1newtw.Origin = he1tw.Origin;
            if (he1tw.Origin.IncedentEdge == he1tw) {
                he1tw.Origin.IncedentEdge = he1newtw;
            }
            he1tw.Origin = v;
            HalfEdge he2new = new HalfEdge();
            HalfEdge he2newtw = new HalfEdge();
            he2new.Twin = he2newtw;
            he2newtw.Twin = he2new;
            he2new.Origin = v;
            he2newtw.Origin = he2tw.Origin;
            if (he2tw.Origin.IncedentEdge == he2tw) {
                he2tw.Origin.IncedentEdge = he2newtw;
            }
            he2tw.Origin = v;

            List<Bezier> pieced1 = Bezier.Split(b1, t1);
            Bezier bh1 = null;
            if (pieced1[1].ClosestT(he1newtw.Origin.Pos) != 0) {
                bh1 = Bezier.Split(pieced1[1], pieced1[1].ClosestT(he1newtw.Origin.Pos))[0];
            } else {
                bh1 = pieced1[1];
            }
            he1new.Attributes.directionpoint = bh1.getControlPoint(1);
            he1newtw.Attributes.directionpoint = bh1.getControlPoint(2);
            he1tw.Attributes.directionpoint = pieced1[0].getControlPoint(2);

            List<Bezier> pieced2 = Bezier.Split(b1, t2);
            Bezier bh2 = null;
            if (pieced2[1].ClosestT(he2newtw.Origin.Pos) != 0) {
                bh2 = Bezier.Split(pieced2[1], pieced2[1].ClosestT(he2newtw.Origin.Pos))[0];
            } else {
                bh2 = pieced2[1];
            }
            he2new.Attributes.directionpoint = bh2.getControlPoint(1);
            he2newtw.Attributes.directionpoint = bh2.getControlPoint(2);
            he2tw.Attributes.directionpoint = pieced2[0].getControlPoint(2);

            v.IncedentEdge = he1new;
            DCEL.ConfigureSplitHalfEdges(he1, he2, he1new, he2new, false, false);
            b1.halfedges.Add(he1new); b1.halfedges.Add(he2new); b1.halfedges.Add(he1newtw); b1.halfedges.Add(he2newtw);
            he1new.Attributes.CorrespondingBezier = b1; he1new.Attributes.bezierAligned = true;
            he1newtw.Attributes.CorrespondingBezier = b1; he1newtw.Attributes.bezierAligned = false;
            he2new.Attributes.CorrespondingBezier = b1; he2new.Attributes.bezierAligned = true;
            he2newtw.Attributes.CorrespondingBezier = b1; he2newtw.Attributes.bezierAligned = false;

            dcel.AddHeToList(he1new); dcel.AddHeToList(he1newtw); dcel.AddHeToList(he2new); dcel.AddHeToList(he2newtw);

            yield return he1new;
            yield return he2new;
        }

        /// <summary>
        /// adds the bounding rectangle to the arrangement
        /// </summary>
        public void SetupBoundingRect(Xml_Rect rect) {
            Point p1 = new Point(rect.x, rect.y);
            Point p2 = new Point(rect.x + rect.width, rect.y);
            Point p3 = new Point(rect.x, rect.y + rect.height);
            Point p4 = new Point(rect.x + rect.width, rect.y + rect.height);
            Edge e1 = new Edge(p1, p2);
            Edge e2 = new Edge(p1, p3);
            Edge e3 = new Edge(p2, p4);
            Edge e4 = new Edge(p3, p4);

            Dictionary<Point, Vertex> vertices;
            List<HalfEdge> halfedges;
            DCEL.makeHalfEdges(new List<Edge>() { e1, e2, e3, e4 }, out vertices, out halfedges, true);
            dcel.boundingrect = rect;
            dcel.boundingrect.halfedges = halfedges;
            foreach (HalfEdge he in halfedges) {
                dcel.AddHeToList(he);
            }
            dcel.MakeFaces();
            foreach (Vertex v in vertices.Values) {
                dcel.vertices.Add(v.Pos, v);
            }
        }

        /// <summary>
        /// connects a curve to the bounding rectangle
        /// this differs from "resolveIntersect" in that it doesnt split the arrangement edge - the endpoints where we connect to are known to be unused
        /// </summary>
        public HalfEdge connectCurveToBoundingRect(Bezier b, Point i) {
            // A point whose y exactly matches the rectangle's top or bottom is placed on a
            // horizontal side; any other point is treated as lying on the left or right side.
            bool checkHorizontal = i.y == dcel.boundingrect.y || i.y == dcel.boundingrect.y + dcel.boundingrect.height;
            HalfEdge prevEdge = null;
            foreach (HalfEdge he in dcel.boundingrect.halfedges) {
                if (checkHorizontal) {
                    // Only a half-edge running toward increasing x, or increasing y on vertical
                    // sides, passes the strict range test, so corners never match. Whether it or
                    // its twin becomes prevEdge decides which side the curve is spliced on. New
                    // pieces are appended to boundingrect.halfedges, so later joins find the
                    // sub-edge that now spans their point.
                    if (he.Origin.Pos.x < i.x && i.x < he.Target.Pos.x && he.Origin.Pos.y == i.y) {
                        if (i.y == dcel.boundingrect.y) {
                            prevEdge = he.Twin;
                        } else {
                            prevEdge = he;
                        }
                        break;
                    }
                } else {
                    if (he.Origin.Pos.y < i.y && i.y < he.Target.Pos.y && he.Origin.Pos.x == i.x) {
                        if (i.x == dcel.boundingrect.x) {
                            prevEdge = he;
                        } else {
                            prevEdge = he.Twin;
                        }
                        break;
                    }
                }
            }
            if (prevEdge == null) {
                ExceptionLogger.LogException(new Exception("halfedge not found"));
            }
            // toConnect is the curve half-edge leaving the endpoint, and its origin vertex is
            // where the rectangle side is split.
            HalfEdge toConnect = null;
            foreach (HalfEdge he in b.halfedges) {
                if (he.Origin.Pos.Equals(i)) {
                    toConnect = he;
                    break;
                }
            }

            if (toConnect == null) {
                ExceptionLogger.LogException(new Exception("halfedge not found"));
            }

            // With prevEdge running A to B: prevEdge now ends at v, its twin runs v to A, he1 runs
            // v to B and he2 runs B to v. prevEdge is followed by toConnect, and toConnect's twin
            // is followed by he1 and then prevEdge's old successor.
            Vertex v = toConnect.Origin;
            HalfEdge he1 = new HalfEdge(), he2 = new HalfEdge();
            he1.Twin = he2;
            he2.Twin = he1;
            he1.Origin = v;
            he2.Origin = prevEdge.Twin.Origin;
            // B's IncedentEdge becomes he2, which now leaves B.
            he2.Origin.IncedentEdge = he2;
            prevEdge.Twin.Origin = v;
            he1.Next = prevEdge.Next; he1.Next.Prev = he1;
            he1.Prev = toConnect.Twin; he1.Prev.Next = he1;
            he2.Prev = prevEdge.Twin.Prev; he2.Prev.Next = he2;
            he2.Next = prevEdge.Twin; he2.Next.Prev = he2;
            prevEdge.Next = toConnect; prevEdge.Next.Prev = prevEdge;

            dcel.AddHeToList(he1); dcel.AddHeToList(he2);
            dcel.boundingrect.halfedges.Add(he1);
            dcel.boundingrect.halfedges.Add(he2);

            BezierIntersections.Add(v);

            return he1;
        }

        /// <summary>
        /// method for fixing overdivided curves that are correct but too sharp. bad name.
        /// </summary>
        public BezierArrangement SharpenECEs(BezierArrangement arrangement, List<(string, Point)> ecelist) {
            BezierArrangement newarr = CopyArrangement(arrangement);
            List<((string, string), Point)> pairlist = new List<((string, string), Point)>();
            for (int i = 0; i < ecelist.Count; i++) {
                for (int j = 0; j < i; j++) {
                    (string, Point) ece1 = ecelist[i];
                    (string, Point) ece2 = ecelist[j];
                    if (ece1.Item2.Equals(ece2.Item2)) {
                        pairlist.Add(((ecelist[i].Item1, ecelist[j].Item1), ecelist[i].Item2));
                    }
                }
            }
            while (pairlist.Count > 0) {
                var ecepair = pairlist[0];
                pairlist.Remove(ecepair);

                BezierArrangement validcand = SharpenECE(newarr, ecepair, ecelist, pairlist);
                if (validcand != null) {
                    newarr = validcand;
                } else {
                    ecelist.Remove((ecepair.Item1.Item1, ecepair.Item2));
                    ecelist.Remove((ecepair.Item1.Item2, ecepair.Item2));
                    Bezier b1 = newarr.findBezier(ecepair.Item1.Item1);
                    Bezier b2 = newarr.findBezier(ecepair.Item1.Item2);
                    newarr.MergePolyBeziers(b1, b2, ecepair.Item2);
                }
            }
            newarr.unresolvedECEs = ecelist;
            return newarr;
        }
        /// <summary>
        /// Finds overly broken sharp corners with nearby curves and tries to see if it can improve the arrangement by unbreaking
        /// </summary>
        public BezierArrangement SharpenECE(BezierArrangement oldarr, 
            ((string, string), Point) ece, 
            List<(string, Point)> oldecelist, 
            List<((string, string), Point)> oldpairlist) {
            BezierArrangement barr = CopyArrangement(oldarr);
            Bezier bezier1 = barr.findBezier(ece.Item1.Item1);
            Bezier bezier2 = barr.findBezier(ece.Item1.Item2);
            if (bezier1 == null || bezier2 == null) ExceptionLogger.LogException(new Exception("couldn't find bezier"));
            Point pointToSmooth = ece.Item2;
            List<Bezier> newBeziers = new List<Bezier>();

            List<(string, Point)> ecelist = new List<(string, Point)>();
            ecelist.AddRange(oldecelist);
            List<((string, string), Point)> pairlist = new List<((string, string), Point)>();
            pairlist.AddRange(oldpairlist);

            List<Bezier> todo = new List<Bezier>() { bezier1, bezier2 };
            foreach (Bezier b in todo) {
                // atend is true when the curve starts at the ECE point, so the walk runs forward
                // through t and through later curves of the polybezier; otherwise it runs
                // backward.
                bool atend = false;
                if (GeomOperations.PointDistance(b.getControlPoint(0), pointToSmooth) < 0.01) {
                    atend = true;
                } else if (GeomOperations.PointDistance(b.getControlPoint(3), pointToSmooth) > 0.01) {
                    ExceptionLogger.LogException(new Exception("ece lies at neither endpoint"));
                }
                double startpoint, direction;
                Bezier currentbezier = b;
                int currentPBIndex = b.PolyBezier.getCurveIndex(b);
                int plusind, scbforward;
                if (atend) {
                    startpoint = 0;
                    direction = 0.01;
                    plusind = 1;
                    scbforward = 0;
                } else {
                    startpoint = 1;
                    direction = -0.01;
                    plusind = -1;
                    scbforward = 1;
                }
                List<Bezier> changed = new List<Bezier>();
                bool set = false;
                (Bezier, double) settup = (null, 0);
                while (!set) {
                    double t = startpoint;
                    while (t != 1 - startpoint) {
                        t = Math.Min(Math.Max(0.01, t), 0.99);
                        if (GeomOperations.PointDistance(currentbezier[t], pointToSmooth) > SHARPDIST) {
                            set = true;
                            settup = (currentbezier, t);
                            break;
                        }
                        t += direction;
                    }
                    // it's important that the go-beyond is executed after t stuff, or else something similar to pingpong bounce happens
                    currentPBIndex = currentPBIndex + plusind;
                    // Running past either end of the polybezier stops the walk on the current
                    // curve, with the t value the loop ended at.
                    if (currentPBIndex < 0 || currentPBIndex > currentbezier.PolyBezier.Number_of_Curves - 1) { set = true; settup = (currentbezier, t); } else {
                        changed.Add(currentbezier);
                        currentbezier = currentbezier.PolyBezier.getCurve(currentPBIndex);
                    }
                }
                Bezier smooth = settup.Item1;
                if (smooth == null) ExceptionLogger.LogException(new Exception("No breaking bezier found"));
                double tupdated = settup.Item2;
                // A cut strictly inside the curve. b2 is the piece away from the ECE point:
                // split[1] when walking forward, split[0] when walking backward. b3 runs from the
                // cut point to the ECE point, reversed when walking forward so it starts at the
                // ECE point. Both go in at smooth's old index in path order.
                if (tupdated != 0 && tupdated != 1) {
                    PolyBezier pb = smooth.PolyBezier;
                    List<Bezier> split = Bezier.Split(smooth, tupdated);
                    Bezier b2 = split[1 - scbforward];
                    Point interceptpoint = split[0].getControlPoint(3);
                    List<Point> linepoints = new List<Point>();
                    linepoints.Add(interceptpoint);
                    linepoints.Add(pointToSmooth);
                    if (atend) linepoints.Reverse();
                    Bezier b3 = new Bezier(linepoints, pb, Program.nextId++, new Point(0, 0, true), new Point(0, 0, true), null, true);
                    b2.id = Program.nextId++;
                    int index = pb.getCurveIndex(smooth);
                    if (atend) {
                        pb.InsertCurve(index, b2);
                        pb.InsertCurve(index, b3);
                    } else {
                        pb.InsertCurve(index, b3);
                        pb.InsertCurve(index, b2);
                    }
                    foreach (Bezier b0 in changed) {
                        barr.RemoveBezier(b0);
                    }
                    barr.RemoveBezier(smooth);
                    bool valid = barr.AddCurve(b2, true) && barr.AddCurve(b3, true);
                    newBeziers.Add(b2); newBeziers.Add(b3);
                    if (!valid || !IntegrityChecker.CheckEverything(barr, false)) {
                        return null;
                    }
                    // ECE entries of the removed curves move to b2, except the entry at the ECE
                    // point itself, which now belongs to segment b3. Pairs that name smooth are
                    // renamed to b2.
                    List<(string, Point)> updatedEces = new List<(string, Point)>();
                    foreach ((string, Point) tuple in ecelist) {
                        if (tuple.Item1 == smooth.Name || tuple.Item1 == b.Name) {
                            if (!tuple.Item2.Equals(pointToSmooth)) {
                                updatedEces.Add((b2.Name, tuple.Item2));
                            } else {
                                updatedEces.Add((b3.Name, tuple.Item2));
                            }
                        } else {
                            updatedEces.Add(tuple);
                        }
                    }
                    ecelist.Clear();
                    ecelist.AddRange(updatedEces);
                    List<((string, string), Point)> updatedPairs = new List<((string, string), Point)>();
                    foreach (var updatedPair in pairlist) {
                        if (updatedPair.Item1.Item1 == smooth.Name) {
                            updatedPairs.Add(((b2.Name, updatedPair.Item1.Item2), updatedPair.Item2));
                        } else if (updatedPair.Item1.Item2 == smooth.Name) {
                            updatedPairs.Add(((updatedPair.Item1.Item1, b2.Name), updatedPair.Item2));
                        } else {
                            updatedPairs.Add(updatedPair);
                        }
                    }
                    pairlist.Clear();
                    pairlist.AddRange(updatedPairs);
                } else { //now handle the simple changed sca path.
                    // The walk ended at t of exactly 0 or 1. A single segment from the ECE point
                    // to that curve point replaces the walked stretch, and every entry of the
                    // removed curves moves to it.
                    Point r = smooth[tupdated];
                    //need to make a curve out of interceptpoint and pointtosmooth
                    List<Point> linepoints = new List<Point>();
                    linepoints.Add(pointToSmooth);
                    linepoints.Add(r);
                    if (!atend) linepoints.Reverse();
                    Bezier b2 = new Bezier(linepoints, smooth.PolyBezier, Program.nextId++, new Point(0, 0, true), new Point(0, 0, true), null, true);
                    b2.PolyBezier.InsertCurve(b2.PolyBezier.getCurveIndex(smooth), b2);
                    foreach (Bezier b0 in changed) {
                        barr.RemoveBezier(b0);
                    }
                    barr.RemoveBezier(smooth);
                    bool valid = barr.AddCurve(b2, true);
                    newBeziers.Add(b2);
                    if (!valid || !IntegrityChecker.CheckEverything(barr, false)) {
                        return null;
                    }
                    List<(string, Point)> updatedEces = new List<(string, Point)>();
                    foreach ((string, Point) tuple in ecelist) {
                        if (tuple.Item1 == smooth.Name || tuple.Item1 == b.Name) {
                            updatedEces.Add((b2.Name, tuple.Item2));
                        } else {
                            updatedEces.Add(tuple);
                        }
                    }
                    ecelist.Clear();
                    ecelist.AddRange(updatedEces);

                    List<((string, string), Point)> updatedPairs = new List<((string, string), Point)>();
                    foreach (((string, string), Point) updatedPair in pairlist) {
                        if (updatedPair.Item1.Item1 == smooth.Name) {
                            updatedPairs.Add(((b2.Name, updatedPair.Item1.Item2), updatedPair.Item2));
                        } else if (updatedPair.Item1.Item2 == smooth.Name) {
                            updatedPairs.Add(((updatedPair.Item1.Item1, b2.Name), updatedPair.Item2));
                        } else {
                            updatedPairs.Add(updatedPair);
                        }
                    }
                    pairlist.Clear();
                    pairlist.AddRange(updatedPairs);
                }
            }
            oldpairlist.Clear();
            oldpairlist.AddRange(pairlist);
            oldecelist.Clear();
            oldecelist.AddRange(ecelist);
            return barr;
        }
        /// <summary>
        /// Removes every half-edge of b1 through dcel.RemoveHalfEdge, passing allowmerge through.
        /// RemoveHalfEdge must take each one out of b1.halfedges, or this loop never ends. A closed
        /// polybezier is turned with turnCircle before b1 is taken out of it, and then b1 leaves
        /// curves.
        /// </summary>
        public void RemoveBezier(Bezier b1, int allowmerge = 0) {
            // the bezier also needs to be removed from its polybezier
            while (b1.halfedges.Count() != 0) {
                dcel.RemoveHalfEdge(b1.halfedges[0], this, allowmerge);
            }
            if (b1.PolyBezier.ContainsCurve(b1) && b1.PolyBezier.isCircular()) {
                b1.PolyBezier.turnCircle(b1);
            }
            b1.PolyBezier.RemoveCurve(b1);
            curves.Remove(b1);
        }
        /// <summary>
        /// Makes a deep copy keyed by Name, in two passes. First an empty object is made for every
        /// vertex, half-edge, face, polybezier and curve. Then each copy's references are filled by
        /// looking up the old references by name. Names must be unique. Every half-edge needs Twin,
        /// Prev, Next, Origin, IncedentFace and a Boundary list, and every vertex an IncedentEdge,
        /// or a lookup throws. The unbounded face must be named f0.
        /// </summary>
        public static BezierArrangement CopyArrangement(BezierArrangement oldarr) {
            Dictionary<string, Vertex> newVert = new Dictionary<string, Vertex>();
            Dictionary<string, HalfEdge> newEdge = new Dictionary<string, HalfEdge>();
            Dictionary<string, Face> newFace = new Dictionary<string, Face>();
            Dictionary<string, Bezier> newBeziers = new Dictionary<string, Bezier>();
            Dictionary<string, PolyBezier> newPolyBeziers = new Dictionary<string, PolyBezier>();
            foreach (Vertex v in oldarr.dcel.vertices.Values) {
                if (newVert.ContainsKey(v.Name)) ExceptionLogger.LogException(new Exception("duplicate name"));
                newVert.Add(v.Name, new Vertex(v.Pos.Copy(), v.index));
            }
            foreach (HalfEdge e in oldarr.dcel.getHalfEdges()) {
                if (newEdge.ContainsKey(e.Name)) ExceptionLogger.LogException(new Exception("duplicate name"));
                newEdge.Add(e.Name, new HalfEdge());
            }
            foreach (Face f in oldarr.dcel.FaceList) {
                if (newFace.ContainsKey(f.Name)) ExceptionLogger.LogException(new Exception("duplicate name"));
                newFace.Add(f.Name, new Face(f.index));
            }
            foreach (PolyBezier pb in oldarr.polybeziers) {
                if (newPolyBeziers.ContainsKey(pb.Name)) ExceptionLogger.LogException(new Exception("duplicate name"));
                newPolyBeziers.Add(pb.Name, new PolyBezier(pb.id));
            }
            foreach (Bezier b in oldarr.curves) {
                if (newVert.ContainsKey(b.Name)) ExceptionLogger.LogException(new Exception("duplicate name"));
                List<Point> points = new List<Point>();
                points.AddRange(b.copyControlPoints());
                newBeziers.Add(b.Name, new Bezier(points, newPolyBeziers[b.PolyBezier.Name],
                    b.id, b.G1Vector1, b.G1Vector2));
            }
            foreach (Vertex v in oldarr.dcel.vertices.Values) {
                newVert[v.Name].IncedentEdge = newEdge[v.IncedentEdge.Name];
            }

            foreach (HalfEdge e in oldarr.dcel.getHalfEdges()) {
                HalfEdge n = newEdge[e.Name];
                n.Twin = newEdge[e.Twin.Name];
                n.Prev = newEdge[e.Prev.Name];
                n.Next = newEdge[e.Next.Name];
                n.Origin = newVert[e.Origin.Name];
                n.IncedentFace = newFace[e.IncedentFace.Name];
                n.Attributes.bezierAligned = e.Attributes.bezierAligned;
                n.Attributes.boundaryType = e.Attributes.boundaryType;
                if (e.Attributes.CorrespondingBezier != null) n.Attributes.CorrespondingBezier = newBeziers[e.Attributes.CorrespondingBezier.Name];
                // Each boundary cycle is rebuilt once. The first of its half-edges reached creates
                // one shared list and sets it on every member, so the rest of the cycle skip this
                // step.
                if (n.Attributes.Boundary == null) {
                    List<HalfEdge> boundaries = new List<HalfEdge>();
                    foreach (HalfEdge he in e.Attributes.Boundary) {
                        HalfEdge heedge = newEdge[he.Name];
                        boundaries.Add(heedge);
                        heedge.Attributes.Boundary = boundaries;
                    }
                }
                n.Attributes.directionpoint = e.Attributes.directionpoint;
                n.Attributes.ColorInformation = e.Attributes.ColorInformation;
            }
            foreach (Face f in oldarr.dcel.FaceList) {
                Face n = newFace[f.Name];
                if (f.OuterComponent != null) n.OuterComponent = newEdge[f.OuterComponent.Name];
                // Inner components that are not in the half-edge list are dropped.
                foreach (HalfEdge he in f.InnerComponents) {
                    if (newEdge.ContainsKey(he.Name))
                        n.AddInnerComponent(newEdge[he.Name]);
                }
            }
            foreach (Bezier b in oldarr.curves) {
                Bezier n = newBeziers[b.Name];
                foreach (HalfEdge e in b.halfedges) {
                    n.halfedges.Add(newEdge[e.Name]);
                }
                n.penalty = b.penalty;
                n.polyselfisectexcepted = b.polyselfisectexcepted;
            }
            foreach (PolyBezier pb in oldarr.polybeziers) {
                PolyBezier n = newPolyBeziers[pb.Name];
                foreach (Bezier b in pb.getCurves()) {
                    n.AddCurve(newBeziers[b.Name]);
                }
            }
            Xml_Rect newrect = new Xml_Rect();
            newrect.id = oldarr.dcel.boundingrect.id;
            newrect.x = oldarr.dcel.boundingrect.x;
            newrect.y = oldarr.dcel.boundingrect.y;
            newrect.width = oldarr.dcel.boundingrect.width;
            newrect.height = oldarr.dcel.boundingrect.height;
            newrect.style = oldarr.dcel.boundingrect.style;
            foreach (HalfEdge he in oldarr.dcel.boundingrect.halfedges) {
                newrect.halfedges.Add(newEdge[he.Name]);
            }

            // The DCEL is built against a throwaway arrangement and then pointed at the real copy
            // through arry. Static fields such as the histogram are shared, not copied.
            DCEL newdcel = new DCEL(new BezierArrangement());
            newdcel.boundingrect = newrect;
            newdcel.unboundedface = newFace["f0"];
            Dictionary<Point, Vertex> newverts = new Dictionary<Point, Vertex>();
            foreach (Vertex v in newVert.Values) {
                newverts.Add(v.Pos, v);
            }
            newdcel.vertices = newverts;
            newdcel.setHalfEdges(newEdge.Values.ToList());
            newdcel.FaceList = newFace.Values.ToList();

            BezierArrangement newarr = new BezierArrangement();
            newdcel.arry = newarr;
            newarr.dcel = newdcel;
            List<Point> eceptscpy = new List<Point>();
            eceptscpy.AddRange(oldarr.ECEpoints);
            newarr.ECEpoints = eceptscpy;
            List<Point> colptscpy = new List<Point>();
            colptscpy.AddRange(oldarr.colorpoints);
            newarr.colorpoints = colptscpy;
            newarr.curves = newBeziers.Values.ToList();
            newarr.polybeziers = newPolyBeziers.Values.ToList();
            // Intersection vertices, optimised curves, unresolved ECEs and broken polybezier names
            // are carried over, mapped onto the copies by name.
            foreach (Vertex v in oldarr.BezierIntersections) {
                newarr.BezierIntersections.Add(newVert[v.Name]);
            }
            foreach (Bezier b in oldarr.optimcurves) {
                newarr.optimcurves.Add(newBeziers[b.Name]);
            }
            foreach ((string, Point) tuple in oldarr.unresolvedECEs) {
                newarr.unresolvedECEs.Add((tuple.Item1, tuple.Item2));
            }
            foreach (string s in oldarr.brokenscs) {
                newarr.brokenscs.Add(s);
            }


            return newarr;
        }

        /// <summary>
        /// Linear search by Name; returns the first match, or null if none, so callers must handle
        /// null.
        /// </summary>
        public Bezier findBezier(string name) {
            foreach (Bezier b in curves) {
                if (b.Name == name) return b;
            }
            return null;
        }
        public Face findFace(string name) {
            foreach (Face f in dcel.FaceList) {
                if (f.Name == name) return f;
            }
            return null;
        }

        //this function is just for analysis purposes, it wont occur or be called during normal arrangement generation.
        public List<Tuple<string, string>> BreakArrangement(ComboScorer scorer) {
            // For each intersection vertex, breaks the optimised curves that pass through it.
            // Returns the curve names of the two half-edges of each break, read after relabelling,
            // so they name the new pieces.
            List<Tuple<HalfEdge, HalfEdge>> breaks = new List<Tuple<HalfEdge, HalfEdge>>();
            foreach (Vertex v in BezierIntersections) {
                breaks.AddRange(_BreakBeziersAtIntersect(v));
                if (!BezierArrangement.PENALTYOVERRIDE) scorer.Score(this);
            }
            List<Tuple<string, string>> names = new List<Tuple<string, string>>();
            foreach (Tuple<HalfEdge, HalfEdge> t in breaks) {
                names.Add(new Tuple<string, string>(t.Item1.Attributes.CorrespondingBezier.Name, t.Item2.Attributes.CorrespondingBezier.Name));
            }
            return names;
        }

        /// <summary>
        /// An optimised curve that owns two half-edges at v passes through v rather than ending
        /// there. If it has a penalty, or PENALTYOVERRIDE is set, it is replaced by two curves
        /// split at v, whose shared end is set exactly to v.Pos. Half-edges are only relabelled,
        /// not rewired. The pieces replace the curve in curves, optimcurves and its polybezier, in
        /// the order h1, h2, and v becomes an ECE point.
        /// </summary>
        public List<Tuple<HalfEdge, HalfEdge>> _BreakBeziersAtIntersect(Vertex v) {
            List<Tuple<HalfEdge, HalfEdge>> breakIntersects = new List<Tuple<HalfEdge, HalfEdge>>();
            Dictionary<Bezier, HalfEdge> dict = new Dictionary<Bezier, HalfEdge>();
            List<Tuple<HalfEdge, HalfEdge>> toBreak = new List<Tuple<HalfEdge, HalfEdge>>();
            foreach (HalfEdge he in v.AllIncedentEdges) {
                Bezier b = he.Attributes.CorrespondingBezier;
                if (b != null && optimcurves.Contains(b)) {
                    if (b.penalty != 0 || PENALTYOVERRIDE) {
                        if (!dict.ContainsKey(b)) {
                            dict.Add(b, he);
                        } else {
                            toBreak.Add(new Tuple<HalfEdge, HalfEdge>(he, dict[b]));
                        }
                    }
                }
            }
            foreach (Tuple<HalfEdge, HalfEdge> het in toBreak) {
                Bezier bez2 = het.Item1.Attributes.CorrespondingBezier;

                double t2 = bez2.ClosestT(v.Pos);
                List<Bezier> breakup = Bezier.Split(bez2, bez2.ClosestT(v.Pos));
                Bezier h1 = breakup[0], h2 = breakup[1];
                // connect segments to this v halfedge, then connect halfedges to the segments
                h1.setControlPoint(3, v.Pos);
                h1.UpdateBezierValues();
                h2.setControlPoint(0, v.Pos);
                h2.UpdateBezierValues();
                h1.id = Program.nextId++;
                h2.id = Program.nextId++;
                h1.polyselfisectexcepted = bez2.polyselfisectexcepted;
                h2.polyselfisectexcepted = bez2.polyselfisectexcepted;
                foreach (HalfEdge he in bez2.halfedges) {
                    // With t2 = 0.5, a half-edge from 0.2 to 0.5 has an end before 0.5 and goes to
                    // h1, while one from 0.5 to 0.8 goes to h2.
                    double hetorigin = bez2.ClosestT(he.Origin.Pos);
                    double hettarget = bez2.ClosestT(he.Target.Pos);
                    if (hetorigin < t2 || hettarget < t2) {
                        h1.halfedges.Add(he);
                        he.Attributes.CorrespondingBezier = h1;
                    } else {
                        h2.halfedges.Add(he);
                        he.Attributes.CorrespondingBezier = h2;
                    }
                }
                curves.Add(h1); curves.Add(h2);
                curves.Remove(bez2);
                optimcurves.Add(h1); optimcurves.Add(h2);
                optimcurves.Remove(bez2);

                breakIntersects.Add(new Tuple<HalfEdge, HalfEdge>(het.Item1, het.Item2));
                ECEpoints.Add(v.Pos);
                // Distinct keeps ECEpoints free of repeats when several curves break at the same
                // vertex.
                ECEpoints = ECEpoints.Distinct().ToList();
                {
                    int index = bez2.PolyBezier.getCurveIndex(bez2);
                    bez2.PolyBezier.InsertCurve(index, h2);
                    bez2.PolyBezier.InsertCurve(index, h1);
                    bez2.PolyBezier.RemoveCurve(bez2);
                }
            }
            return breakIntersects;
        }
        /// <summary>
        /// Moves every curve of b2's polybezier into b1's and drops b2's from the list. The new
        /// order puts the merge point in the middle. b1's chain comes first, reversed and mirrored
        /// if the merge point is b1's start. b2's chain follows, reversed and mirrored if the merge
        /// point is b2's end. For [a, b1] ending at the point and [b2, c] starting there, the
        /// result is [a, b1, b2, c].
        /// </summary>
        public void MergePolyBeziers(Bezier b1, Bezier b2, Point mergepoint) {
            // case of 2 linebreaks: both polybeziers are connected to both vertices
            // in this case, we need to manually set the first two and the last two curves to be similiar to one polybezier and the middle two to the other
            // this case we can handle, no problem
            PolyBezier pb = b2.PolyBezier;
            foreach (Bezier b in pb.getCurves()) {
                b.PolyBezier = b1.PolyBezier;
            }
            polybeziers.Remove(pb);
            List<Bezier> w = new List<Bezier>();
            if (mergepoint.Equals(b1.getControlPoint(0))) {
                for (int i = b1.PolyBezier.Number_of_Curves - 1; i >= 0; i--) {
                    Bezier bez = b1.PolyBezier.getCurve(i);
                    bez.Mirror();
                    w.Add(bez);
                }
            } else if (mergepoint.Equals(b1.getControlPoint(3))) {
                w.AddRange(b1.PolyBezier.getCurves());
            } else {
                ExceptionLogger.LogException(new Exception("bad poly merge"));
            }
            if (mergepoint.Equals(b2.getControlPoint(0))) {
                w.AddRange(pb.getCurves());
            } else if (mergepoint.Equals(b2.getControlPoint(3))) {
                for (int i = pb.Number_of_Curves - 1; i >= 0; i--) {
                    Bezier bez = pb.getCurve(i);
                    bez.Mirror();
                    w.Add(bez);
                }
            } else {
                ExceptionLogger.LogException(new Exception("bad poly merge"));
            }
            b1.PolyBezier.SetCurves(w);
        }
        /// <summary>
        /// For each black point, casts a ray to the left. Among half-edges whose y-span contains
        /// the point, it takes the one whose chord crosses that height at the largest x still left
        /// of the point. A half-edge that IsLeft is swapped for its twin. Its whole boundary cycle
        /// is then marked Black, and every twin White. Each point needs some half-edge to its left,
        /// or inhe stays null and the access throws.
        /// </summary>
        public void SetupColorInfo(List<Point> blackpoints) {
            foreach (Point p in blackpoints) {
                // the rule we could use is that the most left halfedge that contains the blackpoint is always outside
                HalfEdge inhe = null;
                double inlocation = 0;
                foreach (HalfEdge he in dcel.getHalfEdges()) {
                    if (GeomOperations.PointIsInInterval(p.y, he.Origin.Pos.y, he.Target.Pos.y)) {
                        double loc = GeomOperations.interpolateX(he.Origin.Pos, he.Target.Pos, p);
                        if (loc < p.x) {
                            if (inhe == null || loc > inlocation) {
                                inhe = he;
                                inlocation = loc;
                            }
                        }
                    }
                }
                if (inhe.IsLeft) {
                    inhe = inhe.Twin;
                }
                foreach (HalfEdge he in inhe.Attributes.Boundary) {
                    he.Attributes.ColorInformation = HalfEdgeAttributes.ColorInfo.Black;
                    he.Twin.Attributes.ColorInformation = HalfEdgeAttributes.ColorInfo.White;
                }
            }
        }
        /// <summary>
        /// Flood-fills colour over bounded faces until each has one. A face takes the colour of the
        /// last known-coloured half-edge on its outer boundary, or keeps a colour a neighbour
        /// pushed onto it. It then pushes colour across: flipped across input curves, unchanged
        /// across optimised curves. On the outer boundary, half-edges with no curve push nothing.
        /// Unfinished faces keep the loop going, with a timeout reported after 5000 rounds. Black
        /// faces are marked gray and white ones white.
        /// </summary>
        public Markers GetFaceColorMarkers() {
            bool allColored = false;
            List<Face> coloredFaces = new List<Face>();
            int failsaveCounter = 0;
            while (!allColored) {
                failsaveCounter++;
                if (failsaveCounter > 5000) {
                    ExceptionLogger.LogException(new Exception("timeout when trying to get color markers"));
                }
                allColored = true;
                foreach (Face face in dcel.FaceList) {
                    if (face.OuterComponent != null) {
                        if (!coloredFaces.Contains(face)) {
                            foreach (HalfEdge he in face.OuterComponent.Attributes.Boundary) {
                                // go around outer component
                                if (he.Attributes.ColorInformation != HalfEdgeAttributes.ColorInfo.Unknown)
                                    face.ColorInfo = he.Attributes.ColorInformation;
                            }
                            if (face.ColorInfo != HalfEdgeAttributes.ColorInfo.Unknown) {
                                foreach (HalfEdge he in face.OuterComponent.Attributes.Boundary) {
                                    // go around outer component
                                    if (he.Attributes.CorrespondingBezier != null) {
                                        if (!optimcurves.Contains(he.Attributes.CorrespondingBezier)) {
                                            if (face.ColorInfo == HalfEdgeAttributes.ColorInfo.Black) {
                                                he.Twin.IncedentFace.ColorInfo = HalfEdgeAttributes.ColorInfo.White;
                                            }
                                            if (face.ColorInfo == HalfEdgeAttributes.ColorInfo.White) {
                                                he.Twin.IncedentFace.ColorInfo = HalfEdgeAttributes.ColorInfo.Black;
                                            }
                                        } else {
                                            he.Twin.IncedentFace.ColorInfo = face.ColorInfo;
                                        }
                                    }
                                }
                                foreach (HalfEdge he in face.InnerComponents) {
                                    if (!optimcurves.Contains(he.Attributes.CorrespondingBezier)) {
                                        if (face.ColorInfo == HalfEdgeAttributes.ColorInfo.Black) {
                                            he.Twin.IncedentFace.ColorInfo = HalfEdgeAttributes.ColorInfo.White;
                                        }
                                        if (face.ColorInfo == HalfEdgeAttributes.ColorInfo.White) {
                                            he.Twin.IncedentFace.ColorInfo = HalfEdgeAttributes.ColorInfo.Black;
                                        }
                                    } else {
                                        he.Twin.IncedentFace.ColorInfo = face.ColorInfo;
                                    }
                                }
                                coloredFaces.Add(face);
                            } else {
                                allColored = false;
                            }
                        }
                    }
                }
            }
            // Every bounded face must have a colour by now; an unknown one is reported.
            Markers faceColorsAndETCMarkers = new Markers();
            foreach (Face face in dcel.FaceList) {
                if (face.OuterComponent != null) {
                    if (face.ColorInfo == HalfEdgeAttributes.ColorInfo.Black) {
                        faceColorsAndETCMarkers.markedfaces.Add((face, "gray"));
                    }
                    if (face.ColorInfo == HalfEdgeAttributes.ColorInfo.White) {
                        faceColorsAndETCMarkers.markedfaces.Add((face, "white"));
                    }
                    if (face.ColorInfo == HalfEdgeAttributes.ColorInfo.Unknown) {
                        ExceptionLogger.LogException(new Exception("failed to get the color of each face"));
                    }
                }
            }
            return faceColorsAndETCMarkers;
        }
        /// <summary>
        /// Writes a debug SVG with one random colour per polybezier. Each polybezier is then traced
        /// through the DCEL from the half-edge at t = 0 of its first curve, listing faces on its
        /// left and right without consecutive repeats. It returns, for each polybezier, the left
        /// list and the reversed right list, each with its Description and every index pair (j, i)
        /// where a face recurs. A second SVG shows the descriptions at the two ends.
        /// </summary>
        public List<(List<Face>, (Description, List<(int, int)>))> GenerateDescriptions(string path) {
            List<(List<Face>, (Description, List<(int, int)>))> ret = new List<(List<Face>, (Description, List<(int, int)>))>();
            Markers lines = new Markers();

            Markers colors = new Markers();
            Dictionary<string, string> colorscheme = new Dictionary<string, string>();
            foreach (Bezier b in curves) {
                // A random 24-bit number written as six hex digits, so 0x00A1FF gives #00A1FF. A
                // polybezier keeps the colour drawn for its first curve.
                int v = Program.rand.Next(1 << 24);
                String color = "#" + v.ToString("X6");
                if (!colorscheme.ContainsKey(b.PolyBezier.Name)) {
                    colorscheme.Add(b.PolyBezier.Name, color);
                }
                colors.markedbeziers.Add((b, colorscheme[b.PolyBezier.Name]));
            }
            SVGhandler.Output(Program.OUTPUTDIR + "polies2.svg", this, colors, true, new Random(), 500);

            List<PolyBezier> pbs = polybeziers;
            foreach (PolyBezier pb in pbs) {

                HalfEdge current = pb.getCurve(0).FindHalfEdge(0);
                List<Face> left = new List<Face>();
                List<Face> right = new List<Face>();

                left.Add(current.IncedentFace); right.Add(current.Twin.IncedentFace);
                List<HalfEdge> heHist = new List<HalfEdge>();
                bool reachedEnd = false;
                while (true) {
                    heHist.Add(current);
                    // Either face list growing longer than the face count is treated as a loop.
                    // The trace is drawn to timeout.svg and an exception is thrown.
                    if (right.Count > dcel.FaceList.Count() || left.Count > dcel.FaceList.Count()) {
                        Markers timeout_markers = new Markers();
                        foreach (Face f in left) timeout_markers.markedfaces.Add((f,"yellow"));
                        foreach (Bezier b in pb.getCurves()) timeout_markers.markedbeziers.Add((b, "red"));
                        SVGhandler.Output(Program.OUTPUTDIR + "timeout.svg", this, timeout_markers, true);
                        throw new Exception("Line tracing timeout");
                    }
                    if (left.Last() != current.IncedentFace) left.Add(current.IncedentFace);
                    if (current.IncedentFace.Name == "f36515") Console.WriteLine("break");
                    if (right.Last() != current.Twin.IncedentFace) right.Add(current.Twin.IncedentFace);
                    // A Next on the same curve continues the trace. A Next with no curve means the
                    // rectangle was reached, which is the only normal end.
                    if (current.Next.Attributes.CorrespondingBezier == current.Attributes.CorrespondingBezier) {
                        current = current.Next;
                    } else if (current.Next.Attributes.CorrespondingBezier == null) {
                        // we're at the end of the path! break then
                        reachedEnd = true;
                        break;
                    } else {
                        // Otherwise the trace moves to another curve. It goes straight into the
                        // next curve of this polybezier when the vertex does not have four edges
                        // and that half-edge is unvisited. If not, it goes two edges round the
                        // vertex via Next.Twin.Next, which at a four-edge crossing is the opposite
                        // edge. Landing on another polybezier ends the trace early, which throws
                        // below.
                        HalfEdge firstOfNew = current.Next.Attributes.CorrespondingBezier.FindHalfEdge(0);
                        if (current.Target.AllIncedentEdges.Count != 4 && current.Next == firstOfNew && current.Next.Attributes.CorrespondingBezier.PolyBezier == pb &&
                            !heHist.Contains(current.Next)) {
                            current = current.Next;
                        } else {
                            current = current.Next.Twin.Next;
                            if (current.Attributes.CorrespondingBezier.PolyBezier != pb) { // will be taking a turn to another polybezier
                                break;
                            }
                        }
                    }

                }
                if (!reachedEnd) throw new Exception("bad curve trace");

                // The right list is reversed so it runs from the polybezier's far end, where
                // AddDescriptionMarkers places its description.
                right.Reverse();

                Description leftDescription = Description.FromFaceList(left);
                Description rightDescription = Description.FromFaceList(right);
                AddDescriptionMarkers(pb, leftDescription, lines, true);
                AddDescriptionMarkers(pb, rightDescription, lines, false);


                // Every pair (j, i) with j < i and the same face at both positions is listed, so a
                // face that appears three times gives three pairs.
                List<(int, int)> cl = new List<(int, int)>();
                for (int i = 0; i < left.Count; i++) {
                    for (int j = 0; j < i; j++) {
                        if (left[i] == left[j]) {
                            cl.Add((j, i));
                        }
                    }
                }
                List<(int, int)> cr = new List<(int, int)>();
                for (int i = 0; i < right.Count; i++) {
                    for (int j = 0; j < i; j++) {
                        if (right[i] == right[j]) {
                            cr.Add((j, i));
                        }
                    }
                }
                ret.Add((left, (leftDescription, cl)));
                ret.Add((right, (rightDescription, cr)));
            }

            SVGhandler.Output(path, this, lines, true, null, -1, 170);
            return ret;
        }

        /// <summary>
        /// Draws a leader line at one end of the polybezier: the start when first is true,
        /// otherwise the end. The line runs extension_length from the end point, in the direction
        /// MirrorPoint gives from the neighbouring control point. The description text goes
        /// description_distance away, perpendicular to the half-edge leaving that end into the
        /// curve. At the end, the twin of the last half-edge is used, so both ends measure from an
        /// inward-pointing half-edge.
        /// </summary>
        private void AddDescriptionMarkers(PolyBezier pb, Description desc, Markers descmarks, bool first, double extension_length = 50, double description_distance = 20) {
            Bezier curv = pb.getCurve(0);
            if (!first) curv = pb.getCurve(pb.Number_of_Curves - 1);
            Point lp1 = curv.getControlPoint(0); if (!first) lp1 = curv.getControlPoint(3);
            Point dir = curv.getControlPoint(1);
            if (!first) dir = curv.getControlPoint(2);
            Point lp2 = GeomOperations.MirrorPoint(dir, lp1);
            lp2 = GeomOperations.PointDiff(lp2, lp1);
            lp2 = GeomOperations.ScaleVectorToLength(lp2, extension_length);
            lp2 = GeomOperations.AddPoints(lp1, lp2);
            List<Point> linpts = new List<Point>();
            linpts.Add(lp1);
            linpts.Add(lp2);
            // The leader line is only a marker. It gets id 0 and a new throwaway polybezier and is
            // not added to the arrangement.
            Bezier linecurv = new Bezier(linpts, new PolyBezier(0), 0, new Point(0, 0, true), new Point(0, 0, true), null, true);
            descmarks.markedbeziers.Add((linecurv, "black"));
            HalfEdge ref_he = curv.FindHalfEdge(0);
            if (!first) ref_he = curv.FindHalfEdge(1).Twin;
            Point point = GeomOperations.PointDiff(ref_he.Target.Pos, ref_he.Origin.Pos);
            point = GeomOperations.GetPerpendicularVector(point);
            point = GeomOperations.ScaleVectorToLength(point, description_distance);
            descmarks.text.Add(new TextMarker(GeomOperations.AddPoints(point, linecurv.getControlPoint(3)), desc.StringRepresentation, "black", 10));
        }
    }
}
