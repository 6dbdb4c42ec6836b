/*
 * Turns the control points of each parsed curve into Bezier objects through the ICurveFlusher
 * interface. LoadArrangementCurveFlusher removes duplicate points and transforms the rest. A very
 * short curve is used only to move an adjacent chain's endpoint. Any other curve is clipped to the
 * bounding rectangle, and each piece is snapped to nearby known vertices, reoriented to match a
 * neighbour, and joined into a PolyBezier chain when the join is G1 continuous. The caller's list
 * of (PolyBezier, (start, end)) entries is edited in place as chains grow, flip and merge, and the
 * static SVGhandler.initverts snap list and the Program.nextId counter are shared with other code.
 * NaiveCurveFlusher only collects raw Beziers and does none of this.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CurvedNonogramsGenerator
{
    public interface ICurveFlusher
    {
        void FlushCurve(List<Point> controlpoints);
   }
    public class LoadArrangementCurveFlusher : ICurveFlusher
    {
        /// <summary>
        /// Each entry pairs a chain with its current first and last points. Tuples are values, so
        /// an endpoint change is made by removing the entry and adding a rebuilt one; this also
        /// moves the entry to the end of the list.
        /// </summary>
        private List<(PolyBezier, (Point, Point))> polybezierendpoints;
        private Xml_Rect boundingrect;
        public Transform transform;
        /// <summary>
        /// The list is stored by reference, so every edit below changes the caller's list.
        /// </summary>
        public LoadArrangementCurveFlusher(List<(PolyBezier,(Point, Point) )> polybezierendpoints, Xml_Rect boundingrect, Transform transform)
        {
            this.polybezierendpoints = polybezierendpoints;
            this.boundingrect = boundingrect;
            this.transform = transform;
        }
        public void FlushCurve(List<Point> controlpoints)
        {
            // Distinct compares by x and y only, so a repeated position is dropped wherever it
            // occurs, not only when adjacent. With one point or none left there is no curve to
            // build.
            List<Point> controlpointsnodup = controlpoints.Distinct().ToList();
            if (controlpointsnodup.Count <= 1) return;

            // Only the deduplicated points are transformed, so the duplicate test runs in source
            // coordinates.
            for (int i = 0; i < controlpointsnodup.Count; i++)
                controlpointsnodup[i] = transform.ApplyTransforms(controlpointsnodup[i]);

            // The curve starts on a placeholder PolyBezier with id 0, and later checks read id 0
            // as "not yet in a chain". It takes a fresh id from the shared counter.
            Bezier bez = new Bezier(controlpointsnodup, new PolyBezier(0), Program.nextId++, new Point(0,0,true), new Point(0,0,true), boundingrect, true);


            // A curve shorter than the threshold is not kept as a curve of its own. When a chain
            // ends at its start point, that chain's endpoint is moved to the short curve's end
            // instead.
            if (bez.Length(5) < SVGhandler.BEZIERLENGTHTHRESHOLD)
            {
                // The snap runs with add false, so a short curve never registers new snap
                // vertices.
                _snapToExistingPoints(bez, false);
                List<(PolyBezier, (Point,Point))> besidebezs = new List<(PolyBezier, (Point, Point))>();
                foreach ((PolyBezier, (Point, Point) ) current in polybezierendpoints)
                {
                    if (current.Item2.Item1.Equals(bez.getControlPoint(0)) || current.Item2.Item2.Equals(bez.getControlPoint(0)))
                        besidebezs.Add(current);
                }
                
                // More than one neighbour is only logged. The loop below still acts on the first
                // neighbour that has a non-zero id.
                if(besidebezs.Count > 1) ExceptionLogger.LogException(new NotImplementedException());
                foreach ((PolyBezier, (Point, Point)) current in besidebezs)
                {
                    // The endpoint that matches decides which end of the neighbour moves. Its old
                    // position in initverts is replaced by the short curve's end so later snaps
                    // find the new location. The method then returns, so the short curve is never
                    // added. With no such neighbour, control falls through to the normal path.
                    if(current.Item1.id != 0)
                    {
                        if (current.Item2.Item1.Equals(bez.getControlPoint(0)))
                        {
                            Bezier curves0 = current.Item1.getCurve(0);

                            SVGhandler.initverts.Remove(curves0.getControlPoint(0));
                            SVGhandler.initverts.Add(bez.getControlPoint(3));

                            curves0.setControlPoint(0, bez.getControlPoint(3));
                            polybezierendpoints.Remove(current);
                            polybezierendpoints.Add((current.Item1, (bez.getControlPoint(3), current.Item2.Item2)));

                        }
                        else
                        {
                            Bezier lastcurve = current.Item1.getCurve(current.Item1.Number_of_Curves-1);
                            SVGhandler.initverts.Remove(lastcurve.getControlPoint(3));
                            SVGhandler.initverts.Add(bez.getControlPoint(3));

                            lastcurve.setControlPoint(3, bez.getControlPoint(3));
                            polybezierendpoints.Remove(current);
                            polybezierendpoints.Add((current.Item1, (current.Item2.Item1, bez.getControlPoint(3))));

                        }
                        return;
                    }
                }
            }



            BezierArrangement flow = new BezierArrangement();
            flow.dcel = new DCEL(flow);
            flow.dcel.boundingrect = boundingrect;

            

            // Each clipped piece gets its own id and is linked into chains on its own.
            foreach (Bezier bezier in Bezier.ClipBezier(bez, boundingrect, 0))
            {
                bezier.id = Program.nextId++;

                //Connect to existing eec points
                _snapToExistingPoints(bezier, true);


                // The two ends are handled in order. After the start joins a chain, the piece
                // belongs to that chain, and the end can then merge that whole chain into a second
                // neighbour.
                List<Point> cpts = new List<Point>() { bezier.getControlPoint(0), bezier.getControlPoint(3) };
                // This stays false only if neither end joined an existing chain; in that case a
                // new chain is created below.
                bool connectedInT1 = false;
                for(int i = 0; i < cpts.Count; i++)
                {

                    List<(PolyBezier, (Point, Point))> besidebezs = new List<(PolyBezier, (Point, Point))>();
                    foreach ((PolyBezier, (Point, Point)) current in polybezierendpoints)
                    {
                        // The piece's own chain is skipped so an end can't be joined back onto the
                        // chain it already belongs to.
                        if (bezier.PolyBezier != current.Item1)
                        {
                            var checkpts = new List<Point> { current.Item2.Item1, current.Item2.Item2 };
                            foreach (Point bez_besidept in checkpts)
                            {
                                // An entry is added once per matching endpoint, so a chain whose
                                // start and end both sit at this point appears twice.
                                if (cpts[i].Equals(bez_besidept)) besidebezs.Add(current);
                            }
                        }
                    }
                    foreach((PolyBezier, (Point, Point)) current in besidebezs)
                    {
                        {
                            var checkpts = new List<Point> { current.Item2.Item1, current.Item2.Item2 };
                            foreach (Point bez_besidept in checkpts)
                            {
                                if (cpts[i].Equals(bez_besidept))
                                {
                                    Point EECptonbez = cpts[i];

                                    Bezier curvesbesidebez;
                                    Bezier left, right;
                                    // When the shared point is the neighbour's start, the piece is
                                    // placed before the neighbour's first curve; otherwise it goes
                                    // after the neighbour's last curve. A point that matches both
                                    // ends is treated as the start.
                                    if (EECptonbez.Equals(current.Item2.Item1))
                                    {
                                        curvesbesidebez = current.Item1.getCurve(0);
                                        left = bezier;
                                        right = curvesbesidebez;
                                    }
                                    else
                                    {
                                        curvesbesidebez = current.Item1.getCurve(current.Item1.Number_of_Curves - 1);
                                        left = curvesbesidebez;
                                        right = bezier;
                                    }

                                    // Start meeting start, or end meeting end, means the two run
                                    // in opposite directions. A piece not yet in a chain is
                                    // reversed alone. Otherwise its whole chain is reversed and
                                    // the stored start and end are swapped to match. Left and
                                    // right were chosen before this, so after reversing, left's
                                    // end meets right's start.
                                    if (bezier.getControlPoint(0).Equals(curvesbesidebez.getControlPoint(0)) || bezier.getControlPoint(3).Equals(curvesbesidebez.getControlPoint(3)))
                                    {
                                        if (bezier.PolyBezier == curvesbesidebez.PolyBezier) ExceptionLogger.LogException(new Exception("Impossible input curve geometry"));
                                        if (bezier.PolyBezier.id == 0)
                                        {
                                            bezier.Mirror();
                                        }
                                        else
                                        {
                                            bezier.PolyBezier.Mirror();
                                            foreach ((PolyBezier, (Point, Point)) current2 in polybezierendpoints)
                                            {
                                                if (current2.Item1 == bezier.PolyBezier)
                                                {
                                                    // The list is changed inside a foreach over that
                                                    // same list, so the break is required. Without it,
                                                    // the next step of the enumerator would throw
                                                    // InvalidOperationException. The same holds for each
                                                    // remove-and-add loop below.
                                                    polybezierendpoints.Remove(current2);
                                                    polybezierendpoints.Add((current2.Item1, (current2.Item2.Item2, current2.Item2.Item1)));
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // Only a G1-continuous join links the pieces into one chain.
                                    // At a sharper corner the point is still shared, but the
                                    // chains stay separate.
                                    if (left.IsG1Continuous(right, BezierArrangement.G1CONTINUOUSTHRESHOLD, BezierArrangement.G1SHORTDIST, BezierArrangement.G1CONTINUOUSSHORTTHRESHOLD, false))
                                    {
                                        connectedInT1 = true;
                                        if (bezier.PolyBezier.id == 0)
                                        {
                                            // The piece joins the neighbour's chain at the front
                                            // or the back, and the stored start or end is moved to
                                            // the piece's outer point.
                                            bezier.PolyBezier = curvesbesidebez.PolyBezier;

                                            if (left == bezier)
                                            {
                                                
                                                bezier.PolyBezier.InsertCurve(0, bezier);
                                                foreach ((PolyBezier, (Point, Point)) current2 in polybezierendpoints)
                                                {
                                                    if (current2.Item1 == bezier.PolyBezier)
                                                    {
                                                        polybezierendpoints.Remove(current2);
                                                        polybezierendpoints.Add((current2.Item1, (bezier.getControlPoint(0), current2.Item2.Item2)));
                                                        break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                bezier.PolyBezier.AddCurve(bezier);
                                                foreach ((PolyBezier, (Point, Point)) current2 in polybezierendpoints)
                                                {
                                                    if (current2.Item1 == bezier.PolyBezier)
                                                    {
                                                        polybezierendpoints.Remove(current2);
                                                        polybezierendpoints.Add((current2.Item1, (current2.Item2.Item1, bezier.getControlPoint(3) )));
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        else if (bezier.PolyBezier != curvesbesidebez.PolyBezier)
                                        {
                                            foreach ((PolyBezier, (Point, Point)) current2 in polybezierendpoints)
                                            {
                                                if (current2.Item1 == bezier.PolyBezier)
                                                {
                                                    polybezierendpoints.Remove(current2);
                                                    break;
                                                }
                                            }

                                            if (left == bezier)
                                            {
                                                
                                                curvesbesidebez.PolyBezier.InsertCurveRange(0, bezier.PolyBezier.getCurves());
                                                foreach ((PolyBezier, (Point, Point)) current2 in polybezierendpoints)
                                                {
                                                    if (current2.Item1 == curvesbesidebez.PolyBezier)
                                                    {
                                                        polybezierendpoints.Remove(current2);
                                                        polybezierendpoints.Add((current2.Item1, (curvesbesidebez.PolyBezier.getCurve(0).getControlPoint(0), current2.Item2.Item2)));
                                                        break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                curvesbesidebez.PolyBezier.AddCurveRange(bezier.PolyBezier.getCurves());
                                                foreach ((PolyBezier, (Point, Point)) current2 in polybezierendpoints)
                                                {
                                                    if (current2.Item1 == curvesbesidebez.PolyBezier)
                                                    {
                                                        polybezierendpoints.Remove(current2);
                                                        polybezierendpoints.Add((current2.Item1, (current2.Item2.Item1, curvesbesidebez.PolyBezier.getCurve(curvesbesidebez.PolyBezier.Number_of_Curves-1).getControlPoint(3))));
                                                        break;
                                                    }
                                                }
                                            }
                                            // The foreach source is evaluated once. So reassigning
                                            // the piece's own PolyBezier during the loop still
                                            // walks the old chain's list, and every moved curve,
                                            // including the piece itself, ends up pointing to the
                                            // merged chain.
                                            foreach (Bezier curve in bezier.PolyBezier.getCurves())
                                            {
                                                curve.PolyBezier = curvesbesidebez.PolyBezier;
                                            }
                                        }
                                    }

                                    
                                }
                            }
                        }
                    }
                    
                }
                if(!connectedInT1)
                {
                    // The unjoined piece becomes a one-curve chain with a fresh id, and both of
                    // its ends are registered for later curves to find.
                    PolyBezier polyBezier = new PolyBezier(Program.nextId++);

                    bezier.PolyBezier = polyBezier;
                    polyBezier.AddCurve(bezier);
                    polybezierendpoints.Add((polyBezier, (bezier.getControlPoint(0), bezier.getControlPoint(3))));
                }



            }
        }
        /// <summary>
        /// Moves each end of a curve onto the closest point in SVGhandler.initverts that lies
        /// within CPTSNAPDISTANCE. The closest distance seen so far is tracked even when it is out
        /// of range, so a later point replaces an earlier snap only if it is closer. Both ends are
        /// read before the loop, so snapping one end doesn't change the distances measured for the
        /// other.
        /// </summary>
        static void _snapToExistingPoints(Bezier bez, bool add)
        {
            bool snappedcp0 = false;
            bool snappedcp3 = false;
            double mindist1 = double.MaxValue;
            double mindist2 = double.MaxValue;
            // each end snaps to the nearest point to its own position
            Point cp0 = bez.getControlPoint(0);
            Point cp3 = bez.getControlPoint(bez.Number_of_control_points - 1);
            foreach (Point init in SVGhandler.initverts)
            {
                double dist1 = GeomOperations.PointDistance(init, cp0);
                if (dist1 < SVGhandler.CPTSNAPDISTANCE && dist1 < mindist1)
                {
                    bez.setControlPoint(0, init);
                    snappedcp0 = true;
                }
                if (dist1 < mindist1) mindist1 = dist1;

                double dist2 = GeomOperations.PointDistance(init, cp3);
                if (dist2 < SVGhandler.CPTSNAPDISTANCE && dist2 < mindist2)
                {
                    bez.setControlPoint(bez.Number_of_control_points - 1, init);
                    snappedcp3 = true;
                }
                if (dist2 < mindist2) mindist2 = dist2;
            }

            // Unsnapped ends are added only after the scan, so a curve's end can never snap to its
            // own other end. Later curves can then snap to these positions.
            if (add)
            {
                if (!snappedcp0) SVGhandler.initverts.Add(bez.getControlPoint(0));
                if (!snappedcp3) SVGhandler.initverts.Add(bez.getControlPoint(bez.Number_of_control_points - 1));
            }
        }
    }
    public class NaiveCurveFlusher : ICurveFlusher
    {
        public List<Bezier> bezlist;
        public NaiveCurveFlusher()
        {
            bezlist = new List<Bezier>();
        }
        /// <summary>
        /// No deduplication, transform, clipping or chaining is done. Each Bezier gets id 0 and a
        /// null chain and rectangle.
        /// </summary>
        public void FlushCurve(List<Point> controlpoints)
        {
            Point empty = new Point(0,0,true);
            Bezier bez = new Bezier(controlpoints, null, 0, empty, empty, null, false);
            bezlist.Add(bez);
        }
    }
}
