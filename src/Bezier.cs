/*
 * Models one planar Bezier segment of a PolyBezier, normally cubic, since the constructor can
 * raise 2- or 3-point input to four points. Every change of control points goes through
 * UpdateBezierValues, which rebuilds a table of 2000 sampled points and the curvature list.
 * Sampled queries read that table: ClosestT, DistanceAlongCurve and LineCurveIntersect. The
 * indexer evaluates exact points. Static helpers build bounding boxes from derivative roots, split
 * at a parameter, intersect curves by recursive halving with a fallback to line sampling, and clip
 * to a rectangle one side at a time. Errors go to ExceptionLogger, after which many methods return
 * 0 or a null point (third Point argument true).
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace CurvedNonogramsGenerator
{
	public class Bezier
	{
		/// <summary>
		/// Compared with the area of b1's bounding box in CasteljauIntersect; below it, the box
		/// center is reported as the intersection.
		/// </summary>
		public static double CASTELJAUPRECISION = 0.27;
		/// <summary>
		/// Plane distance under which _filterIntersections merges two candidates, if they are also
		/// this close along each curve's arc.
		/// </summary>
		public static double CASTELJAUDISTANCE = 5;
		/// <summary>
		/// Offset in t on each side used by AngleAt; e.g. t = 0.5 compares the points at 0.4 and
		/// 0.6.
		/// </summary>
		public static double ANGLEBUFFER = 0.1;

		/// <summary>
		/// Number of sampled points; the flat table holds twice as many doubles, and
		/// LineCurveIntersect maps sample k to t = k / 2000.
		/// </summary>
		public static double LKPARRAYSIZE = 2000;

		/// <summary>
		/// Interleaved x, y samples, rebuilt by SetupLkpArray after each control-point change.
		/// </summary>
		private double[] lkparray;
		private List<Point> cpts;
		private PolyBezier polybezier;

		public int id;
		public double penalty = 0;
		
		public bool polyselfisectexcepted = false;

		/// <summary>
		/// Each call resamples the whole table and recomputes all curvatures, so a run of
		/// single-point edits pays that cost each time.
		/// </summary>
		public void setControlPoint(int i, Point p)
		{
			cpts[i] = p;
			UpdateBezierValues();
		}

		/// <summary>
		/// Keeps the caller's list object itself, not a copy, then refreshes the derived values.
		/// </summary>
		public void setControlPoints(List<Point> pts)
		{
			cpts = pts;
			UpdateBezierValues();
		}

		public Point getControlPoint(int i)
		{
			return cpts[i];
		}

		/// <summary>
		/// Copies each Point, so callers can change the returned list without touching this curve.
		/// </summary>
		public List<Point> copyControlPoints()
		{
			List<Point> newpts = new List<Point>();
			foreach (Point p in cpts)
			{
				newpts.Add(p.Copy());
			}

			return newpts;
		}

		public int Number_of_control_points
		{
			get
			{
				return cpts.Count;
			}
		}

		public PolyBezier PolyBezier
		{
			get
			{
				return polybezier;
			}
			set
			{
				polybezier = value;
			}
		}

		/// <summary>
		/// Half-edges along this curve; FindHalfEdge searches them by parameter and Mirror flips
		/// their alignment flag.
		/// </summary>
		public List<HalfEdge> halfedges = new List<HalfEdge>();
		/// <summary>
		/// One value per parameter from getEquidistantTs, refilled by setCurvatures.
		/// </summary>
		public List<double> curvatures = new List<double>();
		/// <summary>
		/// Split gives G1Vector1 to the first half and G1Vector2 to the second, and Mirror swaps
		/// them, so the first belongs to the curve's start and the second to its end.
		/// </summary>
		public Point G1Vector1;
		public Point G1Vector2;

		/// <summary>
		/// Snaps the end points to the optional rectangle and optionally raises the point count to
		/// four. It then copies the points into a new list and builds the table and curvatures; the
		/// G1 vectors are stored only after that.
		/// </summary>
		public Bezier(List<Point> controlpoints, PolyBezier pb, int id, Point G1Vector1, Point G1Vector2, Xml_Rect boundingrect = null, bool elevate = true)
		{
			this.id = id;

			if (boundingrect != null)
			{
				// A step of Count - 1 visits only the first and last point, so inner points are
				// never snapped; a coordinate within 0.0001 of a rectangle edge is set exactly
				// onto it.
				for (int i = 0; i < controlpoints.Count(); i += controlpoints.Count() - 1)
				{
					if (Math.Abs(controlpoints[i].x - boundingrect.x) <= 0.0001)
					{
						controlpoints[i] = new Point(boundingrect.x, controlpoints[i].y);
					}
					if (Math.Abs(controlpoints[i].x - boundingrect.x - boundingrect.width) <= 0.0001)
					{
						controlpoints[i] = new Point(boundingrect.x + boundingrect.width, controlpoints[i].y);
					}
					if (Math.Abs(controlpoints[i].y - boundingrect.y) <= 0.0001)
					{
						controlpoints[i] = new Point(controlpoints[i].x, boundingrect.y);
					}
					if (Math.Abs(controlpoints[i].y - boundingrect.y - boundingrect.height) <= 0.0001)
					{
						controlpoints[i] = new Point(controlpoints[i].x, boundingrect.y + boundingrect.height);
					}
				}
			}

			if (elevate)
			{
				// Consecutive duplicates are dropped first, so P0, P0, P1, P1 is treated as the
				// line P0–P1 and elevated to an evenly spaced cubic line.
				List<Point> distinctpts = new List<Point>();
				distinctpts.Add(controlpoints[0]);
				for (int i = 1; i < controlpoints.Count(); i++)
				{
					if (!controlpoints[i].Equals(controlpoints[i - 1]))
					{
						distinctpts.Add(controlpoints[i]);
					}
				}

				// When four distinct points remain, the list is used as given.
				if (distinctpts.Count() != 4)
				{
					controlpoints = Elevate(distinctpts);
				}
			}
			
			// A fresh list, so setControlPoint never writes into the caller's list.
			this.cpts = new List<Point>();
			cpts.AddRange(controlpoints);
			PolyBezier = pb;
			UpdateBezierValues();

			this.G1Vector1 = G1Vector1;
			this.G1Vector2 = G1Vector2;
		}

		public string Name
		{
			get
			{
				return "bez" + id;
			}
		}

		/// <summary>
		/// The table feeds the sampled queries; the curvature list is cleared and rebuilt from
		/// scratch.
		/// </summary>
		public void UpdateBezierValues()
		{
			SetupLkpArray();
			setCurvatures();
		}

		/// <summary>
		/// Needs PolyBezier set; true for the first or last curve of it.
		/// </summary>
		public bool IsEndSegment
		{
			get
			{
				return PolyBezier.getCurve(0) == this || PolyBezier.getCurve(PolyBezier.Number_of_Curves - 1) == this;
			}
		}

		public int PolyIndex
		{
			get
			{
				return PolyBezier.getCurveIndex(this);
			}
		}

		/// <summary>
		/// Flattens the control points into x, y pairs and lets CurveLookup.Bezier2D fill a fresh
		/// table of LKPARRAYSIZE points.
		/// </summary>
		private void SetupLkpArray()
		{
			lkparray = new double[(int)LKPARRAYSIZE * 2];
			CurveLookup lkp = new CurveLookup();
			double[] lkpC = new double[cpts.Count * 2];
			int j = 0;
			foreach (Point p in cpts)
			{
				lkpC[j++] = p.x;
				lkpC[j++] = p.y;
			}
			lkp.Bezier2D(lkpC, (int)LKPARRAYSIZE, lkparray);
		}

		/// <summary>
		/// Reverses point order so t runs the other way along the same shape; the G1 vectors are
		/// swapped and each half-edge's bezierAligned flag negated to match.
		/// </summary>
		public void Mirror()
		{
			List<Point> newpts = new List<Point>();
			for (int i = Number_of_control_points - 1; i >= 0; i--)
			{
				newpts.Add(getControlPoint(i));
			}
			this.cpts = newpts;
			UpdateBezierValues();
			Point temp = G1Vector1;
			G1Vector1 = G1Vector2;
			G1Vector2 = temp;

			foreach (HalfEdge edge in halfedges)
			{
				edge.Attributes.bezierAligned = !edge.Attributes.bezierAligned;
			}
		}

		public double ClosestT(Point p)
		{
			return ClosestT(p, 0, 1);
		}

		/// <summary>
		/// Brute-force nearest sample. mint and maxt scale to flat indices, and i0 is bumped to an
		/// even index so it lands on an x value; e.g. mint 0.5, maxt 1 gives indices 2000 to 4000.
		/// The result is the flat index over the array length, in steps of 0.0005 from 0 to 0.9995,
		/// never 1.
		/// </summary>
		public double ClosestT(Point p, double mint, double maxt)
		{
			int i0 = (int)(mint * lkparray.Count());
			if (i0 % 2 == 1) i0++;
			int i1 = (int)(maxt * lkparray.Count());
			// When i0 >= i1 the loop runs no times, so if the logger returns, the answer is 0.
			if (i0 >= i1) ExceptionLogger.LogException(new Exception("invalid indices"));

			double lowestdist = double.MaxValue;
			int lowesti = 0;
			for (int i = i0; i < i1; i += 2)
			{
				Point test = new Point(lkparray[i], lkparray[i + 1]);
				double dist = GeomOperations.VectorLength(GeomOperations.PointDiff(p, test));
				if (dist < lowestdist)
				{
					lowestdist = dist;
					lowesti = i;
				}
			}

			// E.g. nearest sample at flat index 2000 gives 2000 / 4000 = 0.5.
			return lowesti / (double)lkparray.Count();
		}

		/// <summary>
		/// Finds the half-edge covering parameter t. The first pass checks bezier-aligned edges
		/// only, comparing t with the parameters of the edge's origin and target projected onto the
		/// curve. The second pass accepts any edge whose box holds the point at t, widening the
		/// range when needed. With dontcheckbb false and no match, it retries once with the
		/// default; otherwise it logs and returns null.
		/// </summary>
		public HalfEdge FindHalfEdge(double t, bool dontcheckbb = true)
		{
			Point base_pt = this[t];

			foreach (HalfEdge half in halfedges)
			{
				if (half.Attributes.bezierAligned)
				{
					//if the edge fits exactly with the bezier, that would be caught with the ClosestT test below
					if (t >= 0.998 && half.Target.Pos.Equals(getControlPoint(3))) return half; //special exception for edge case0
					if (t <= 0.002 && half.Origin.Pos.Equals(getControlPoint(0))) return half;

					double closestt_o = ClosestT(half.Origin.Pos);
					double closestt_t = ClosestT(half.Target.Pos);

					// With the default dontcheckbb, the box test is skipped and the projected
					// range alone decides.
					bool bbboundscontain = dontcheckbb || half.BoundingBox.Contains(base_pt);
					// In range but outside the stored box: that box is compared with a freshly
					// built one, and a mismatch is logged and ends the search with null.
					if (t >= closestt_o && t <= closestt_t && !bbboundscontain)
					{
						bbboundscontain = half.BoundingBox.Contains(base_pt);

						Xml_Rect halfrect = half.BoundingBox;
						Xml_Rect correct = HalfEdge.MakeBoundingBox(half);

						if (halfrect.x != correct.x || halfrect.y != correct.y || halfrect.width != correct.width || halfrect.height != correct.height)
						{
							ExceptionLogger.LogException(new Exception("Invalid bounding box"));
							return null;
						}
					}

					if ((t >= closestt_o && t <= closestt_t) && bbboundscontain)
					{
						return half;
					}
				}
			}

			foreach (HalfEdge half in halfedges)
			{
				if (half.BoundingBox.Contains(base_pt))
				{
					double closestt_o = ClosestT(half.Origin.Pos);
					double closestt_t = ClosestT(half.Target.Pos);
					double minrange = closestt_o;
					double maxrange = closestt_t;
					// If t lies before the origin's projection, the origin is projected again onto
					// only the part before it, so a vertex the curve passes near twice can yield
					// the earlier parameter; the target is redone towards 1 the same way.
					if (t < minrange) minrange = ClosestT(half.Origin.Pos, 0, minrange - 0.002);
					if (t > maxrange) maxrange = ClosestT(half.Target.Pos, maxrange + 0.002, 1);
					if (t >= minrange && t <= maxrange) //weird floating point error happened
					{
						return half;
					}
				}
			}

			if (!dontcheckbb)
			{
				return FindHalfEdge(t);
			}

			ExceptionLogger.LogException(new Exception("Halfedge not found"));
			return null;
		}
		
		/// <summary>
		/// Builds the hodograph from differences of neighbouring points without the degree factor
		/// (scale 1). A cubic thus gives a three-point curve whose zeros match the true
		/// derivative's at a third of its size. elevate is false so the three points stay three;
		/// the new curve still builds its own table and curvatures.
		/// </summary>
		public static Bezier derivative(Bezier b)
		{
			List<Point> derpts = new List<Point>();
			for (int i = 1; i < b.Number_of_control_points; i++)
			{
				Point diff = GeomOperations.ScalePoint(GeomOperations.PointDiff(b.getControlPoint(i), b.getControlPoint(i - 1)), 1);
				derpts.Add(diff);
			}
			return new Bezier(derpts, b.PolyBezier, b.id, new Point(0, 0, true), new Point(0, 0, true), null, false);
		}

		/// <summary>
		/// Angle at each interior control point between its neighbours, folded with 360 - angle,
		/// and the smallest is returned; a right-angle corner gives 90.
		/// </summary>
		public double GetSmallestBoundingPolygonAngle()
		{
			if (Number_of_control_points < 3)
			{
				ExceptionLogger.LogException(new Exception("Not enough control points"));
			}

			double smallestangle = double.MaxValue;
			for (int i = 1; i < Number_of_control_points - 1; i++)
			{
				double angle = GeomOperations.VectorAngle(getControlPoint(i), getControlPoint(i - 1), getControlPoint(i), getControlPoint(i + 1));
				angle = Math.Min(angle, 360 - angle);
				if (angle < smallestangle)
				{
					smallestangle = angle;
				}
			}
			return smallestangle;
		}

		/// <summary>
		/// Evaluates the Bernstein form for 4, 3 or 2 points; for a cubic at t = 0.5 the weights
		/// are 0.125, 0.375, 0.375, 0.125. A t outside 0–1 or another point count is logged and a
		/// null point returned.
		/// </summary>
		public Point this[double t]
		{
			get
			{
				if (t < 0 || t > 1)
				{
					ExceptionLogger.LogException(new Exception("invalid value for t"));
					return new Point(0, 0, true);
				}

				if (Number_of_control_points == 4)
				{
					Point one = GeomOperations.ScalePoint(getControlPoint(0), Math.Pow(1 - t, 3));
					Point two = GeomOperations.ScalePoint(getControlPoint(1), 3 * Math.Pow(1 - t, 2) * t);
					Point three = GeomOperations.ScalePoint(getControlPoint(2), 3 * (1 - t) * Math.Pow(t, 2));
					Point four = GeomOperations.ScalePoint(getControlPoint(3), Math.Pow(t, 3));
					return GeomOperations.AddPoints(GeomOperations.AddPoints(GeomOperations.AddPoints(one, two), three), four);
				}
				else if (Number_of_control_points == 3)
				{
					Point one = GeomOperations.ScalePoint(getControlPoint(0), Math.Pow(1 - t, 2));
					Point two = GeomOperations.ScalePoint(getControlPoint(1), 2 * (1 - t) * t);
					Point three = GeomOperations.ScalePoint(getControlPoint(2), Math.Pow(t, 2));
					return GeomOperations.AddPoints(GeomOperations.AddPoints(one, two), three);
				}
				else if (Number_of_control_points == 2)
				{
					return GeomOperations.AddPoints(getControlPoint(0), GeomOperations.ScalePoint(GeomOperations.PointDiff(getControlPoint(1), getControlPoint(0)), t));
				}
				else
				{
					ExceptionLogger.LogException(new Exception("Invalid number of control points"));
					return new Point(0, 0, true);
				}
			}
		}

		/// <summary>
		/// Moves the first control point to the origin and rotates all points about it by theta,
		/// the angle between the chord to the last point and the positive x-axis. The offset and
		/// angle are returned through the out parameters, and the result is not elevated.
		/// </summary>
		public static Bezier alignBezier(Bezier b, out Point translation, out double theta)
		{
			List<Point> controlpoints = b.copyControlPoints();
			translation = controlpoints[0];
			List<Point> translatedpoints = new List<Point>();
			foreach (Point point in controlpoints)
			{
				Point translatedpoint = GeomOperations.PointDiff(point, translation);
				translatedpoints.Add(translatedpoint);
			}

			Point last_point = translatedpoints[b.Number_of_control_points - 1];
			double length = GeomOperations.VectorLength(GeomOperations.PointDiff(last_point, translatedpoints[0]));
			theta = GeomOperations.VectorAngle(new Point(0, 0), last_point, new Point(0, 0), new Point(length, 0));

			List<Point> rotated = new List<Point>();
			foreach (Point point in translatedpoints)
			{
				Point rotatedpoint = GeomOperations.RotatePoint(point, theta, translatedpoints[0]);
				rotated.Add(rotatedpoint);
			}

			return new Bezier(rotated, b.PolyBezier, b.id, new Point(0, 0, true), new Point(0, 0, true), null, false);
		}

		/// <summary>
		/// Estimates the circle through three curve points 0.05 apart in t, clamped to 0 and 1, by
		/// intersecting the chords' perpendicular bisectors. At t = 0 the first two points
		/// coincide, so ad is 0 and the null point is returned, which CurvatureByCircle turns into
		/// 0.
		/// </summary>
		public static Point circleAtT(Bezier b, double t)
		{
			double epsilon = 0.05;
			Point before = b[Math.Max(0, t - epsilon)];
			Point current = b[t];
			Point after = b[Math.Min(1, t + epsilon)];

			double am = (current.y - before.y);
			double ad = (current.x - before.x);
			double bm = (after.y - current.y);
			double bd = (after.x - current.x);
			if (ad == 0 || bd == 0) //if there are infinities, return null and just zero out the curvature
			{
				return new Point(0, 0, true);
			}

			double m1 = am / ad;
			double m2 = bm / bd;
			if (m2 == m1) //two lines are directly parallel - the difference is probably just floating point innacuracy. this creates an infinite radius and should just return null to zero out the curvature
			{
				return new Point(0, 0, true);
			}

			double xcenter = (m1 * m2 * (before.y - after.y) + m2 * (before.x + current.x) - m1 * (current.x + after.x)) / (2 * (m2 - m1));
			if (m1 == 0) //one slope is zero, which means that somehow these points are co-linear, which shouldn't happen. return 0 curvature
			{
				return new Point(0, 0, true);
			}

			// The center lies on the first chord's perpendicular bisector, slope -1/m1 through its
			// midpoint, which is why m1 must not be 0.
			double ycenter = (-1 * ((xcenter - (before.x + current.x) / 2)) / m1) + (before.y + current.y) / 2;

			return new Point(xcenter, ycenter);
		}

		/// <summary>
		/// Exact box from the end points plus each parameter where the derivative's x or y part is
		/// zero. Each call also takes a new id from Program.nextId, advancing that shared counter.
		/// </summary>
		public static Xml_Rect boundingBox(Bezier b)
		{
			List<double> rootst = new List<double>();
			findRoots(b, rootst, rootst); //the enum of each is the same, so we can just pass it twice instead of caring about the root x and y individually

			// The ends are added here because _findComponentRoots drops roots near 0 and 1.
			rootst.Add(0);
			rootst.Add(1);
			double maxx = double.MinValue;
			double maxy = double.MinValue;
			double minx = double.MaxValue;
			double miny = double.MaxValue;


			foreach (double root in rootst)
			{
				Point rt = b[root];
				if (rt.x > maxx) maxx = rt.x;
				if (rt.x < minx) minx = rt.x;
				if (rt.y > maxy) maxy = rt.y;
				if (rt.y < miny) miny = rt.y;
			}

			Xml_Rect rect = new Xml_Rect();
			rect.id = "rect" + Program.nextId++;
			rect.x = minx;
			rect.y = miny;
			rect.width = maxx - minx;
			rect.height = maxy - miny;
			rect.style = "opacity:0.1;fill:none;stroke:#000000;stroke-width:1";
			return rect;
		}

		/// <summary>
		/// Appends to the given lists rather than replacing them.
		/// </summary>
		public static void findRoots(Bezier bez, List<double> xRoots, List<double> yRoots)
		{
			Bezier derivative = Bezier.derivative(bez);
			List<double> xComponents;
			List<double> yComponents;
			_splitIntoComponents(derivative, out xComponents, out yComponents);

			xRoots.AddRange(_findComponentRoots(xComponents));
			yRoots.AddRange(_findComponentRoots(yComponents));
		}

		/// <summary>
		/// Converts the Bernstein coefficients d0, d1, d2 of a quadratic to a t² + b t + c and
		/// keeps roots strictly between 0.0001 and 0.9999. E.g. d = -1, 0, 1 gives a = 0, b = 2, c
		/// = -1, and the linear branch returns 0.5. Needs three entries, so only a cubic's
		/// derivative fits.
		/// </summary>
		public static List<double> _findComponentRoots(List<double> derpts)
		{
			List<double> roots = new List<double>();
			double componenta = derpts[0] - 2 * derpts[1] + derpts[2];
			double componentb = 2 * (derpts[1] - derpts[0]);
			double componentc = derpts[0];

			if (componenta == 0) //divide by zero would occur
			{
				// If b is also 0 this gives infinity or NaN, both failing the range test, so a
				// constant derivative yields no roots.
				double root = (-1 * componentc) / componentb; //solve quadratic equation (linear)
				if (root > 0.0001 && root < 0.9999)
				{
					roots.Add(root);
				}
			}
			else
			{
				double disc = componentb * componentb - 4 * componenta * componentc; //define discriminant
				if (disc >= 0)
				{
					double rootdisc = Math.Sqrt(disc); //calculate root of discriminant
					double root1 = (-1 * componentb + rootdisc) / (2 * componenta); //root to quadratic formula
					double root2 = (-1 * componentb - rootdisc) / (2 * componenta); //other root to quadratic formula
					if (root1 > 0.0001 && root1 < 0.9999)
					{
						roots.Add(root1);
					}
					// A double root from a zero discriminant is added once.
					if (root1 != root2 && root2 > 0.0001 && root2 < 0.9999)
					{
						roots.Add(root2);
					}
				}
			}
			return roots;
		}

		public static void _splitIntoComponents(Bezier bez, out List<double> xComp, out List<double> yComp)
		{
			xComp = new List<double>();
			yComp = new List<double>();
			foreach (Point point in bez.copyControlPoints())
			{
				xComp.Add(point.x);
				yComp.Add(point.y);
			}
		}

		/// <summary>
		/// Cuts a cubic at z with the closed form of de Casteljau's construction; mid is the curve
		/// point at z. E.g. z = 0.5 makes the first half P0, (P0+P1)/2, (P0+2P1+P2)/4, mid. Both
		/// halves keep id and PolyBezier, the outer G1 vectors stay at the outer ends, and the cut
		/// ends get null points. A bad z or point count is logged, not stopped.
		/// </summary>
		public static List<Bezier> Split(Bezier b, double z)
		{
			if (z <= 0 || z >= 1) ExceptionLogger.LogException(new Exception("cannot split on an endpoint"));
			if (b.Number_of_control_points != 4) ExceptionLogger.LogException(new NotImplementedException());

			List<Point> controlpoints = b.copyControlPoints();
			List<Point> newpoints1 = new List<Point>();
			List<Point> newpoints2 = new List<Point>();

			newpoints1.Add(controlpoints[0]);
			newpoints1.Add(GeomOperations.PointDiff(GeomOperations.ScalePoint(controlpoints[1], z), GeomOperations.ScalePoint(controlpoints[0], z - 1)));
			newpoints1.Add(GeomOperations.AddPoints(GeomOperations.PointDiff(GeomOperations.ScalePoint(controlpoints[2], Math.Pow(z, 2)), GeomOperations.ScalePoint(controlpoints[1], 2 * z * (z - 1))), GeomOperations.ScalePoint(controlpoints[0], Math.Pow(z - 1, 2))));
			Point mid = GeomOperations.PointDiff(GeomOperations.AddPoints(GeomOperations.PointDiff(GeomOperations.ScalePoint(controlpoints[3], Math.Pow(z, 3)), GeomOperations.ScalePoint(controlpoints[2], 3 * Math.Pow(z, 2) * (z - 1))), GeomOperations.ScalePoint(controlpoints[1], 3 * z * Math.Pow(z - 1, 2))), GeomOperations.ScalePoint(controlpoints[0], Math.Pow(z - 1, 3)));
			newpoints1.Add(mid);
			newpoints2.Add(mid);
			newpoints2.Add(GeomOperations.AddPoints(GeomOperations.PointDiff(GeomOperations.ScalePoint(controlpoints[3], Math.Pow(z, 2)), GeomOperations.ScalePoint(controlpoints[2], 2 * z * (z - 1))), GeomOperations.ScalePoint(controlpoints[1], Math.Pow(z - 1, 2))));
			newpoints2.Add(GeomOperations.PointDiff(GeomOperations.ScalePoint(controlpoints[3], z), GeomOperations.ScalePoint(controlpoints[2], z - 1)));
			newpoints2.Add(controlpoints[3]);

			return new List<Bezier>() { new Bezier(newpoints1, b.PolyBezier, b.id, b.G1Vector1, new Point(0, 0, true)),
				new Bezier(newpoints2, b.PolyBezier, b.id, new Point(0, 0, true), b.G1Vector2) };
		}
		
		/// <summary>
		/// Finds where segment s–e meets b1 by scanning the table instead of solving. A
		/// non-horizontal segment is handled by rotating b1's points and e about s until the
		/// segment is level. Hits are evaluated on the unrotated b1, so results are in original
		/// coordinates.
		/// </summary>
		public static List<Point> LineCurveIntersect(Bezier b1, Point s, Point e, Bezier b2 = null)
		{
			List<Point> result = new List<Point>();

			double anglediff = GeomOperations.VectorAngle(s, e, s, new Point(e.x, s.y));
			List<double> intersection_ts = new List<double>();
			Bezier b = b1;
			int whichaxis = 1; //1 is y axis, 0 is x
			double src = s.y;
			if (anglediff != 0)
			{
				List<Point> newpoints = new List<Point>();
				foreach (Point p in b1.copyControlPoints())
				{
					newpoints.Add(GeomOperations.RotatePoint(p, anglediff, s));
				}
				e = GeomOperations.RotatePoint(e, anglediff, s);

				// After rotation e must share s's y; more than 0.1 off is logged.
				if (Math.Abs(s.y - e.y) > 0.1) ExceptionLogger.LogException(new Exception("error rotating point"));

				b = new Bezier(newpoints, b1.PolyBezier, b1.id, new Point(0, 0, true), new Point(0, 0, true), null ,false);
			}
			else if(e.x == s.x)
			{
				whichaxis = 0;
				src = s.x;
			}

			double len_min = Math.Min(s.x, e.x);
			double len_max = Math.Max(s.x, e.x);
			double bounding_min = Math.Min(s.y, e.y);
			double bounding_max = Math.Max(s.y, e.y);
			for (int i = 0; i < LKPARRAYSIZE; i++)
			{
				double axis_val = b.lkparray[2 * i + whichaxis];
				double len_val = b.lkparray[2 * i + (whichaxis +1) % 2];
				// Each sample within 0.2 of the line and between the segment's ends counts, so one
				// crossing yields a run of neighbouring hits that _filterIntersections merges.
				if (Math.Abs(axis_val - src) < 0.2)
				{
					if ((whichaxis == 0 && (len_val >= bounding_min && len_val <= bounding_max)) || (whichaxis == 1 && (len_val >= len_min && len_val <= len_max)))
					{
						intersection_ts.Add(i / LKPARRAYSIZE);
					}
				}
			}

			foreach (double i in intersection_ts)
			{
				result.Add(b1[i]);
			}

			return _filterIntersections(result, b1, b2);
		}

		/// <summary>
		/// Intersects two cubics by recursive halving. A curve whose box is under 1 unit wide or
		/// high is treated as the straight line between its end points. Two such curves use a
		/// segment test; one uses LineCurveIntersect against the other curve. Otherwise, disjoint
		/// boxes end the branch.
		/// </summary>
		public static List<Point> CasteljauIntersect(Bezier b1, Bezier b2)
		{
			List<Point> result = new List<Point>();
			bool last_call_b1 = false;
			bool last_call_b2 = false;
			Xml_Rect rect1 = boundingBox(b1);
			if (rect1.width < 1 || rect1.height < 1)
			{
				last_call_b1 = true;
			}
			Xml_Rect rect2 = boundingBox(b2);
			if (rect2.width < 1 || rect2.height < 1)
			{
				last_call_b2 = true;
			}

			if (last_call_b1)
			{
				if (last_call_b2)
				{
					Point p = GeomOperations.intersectStraightEdges(b1.getControlPoint(0), b2.getControlPoint(0), b1.getControlPoint(3), b2.getControlPoint(3));
					if (!p.nullpoint) result.Add(p);
					return result;
				}
				else
				{
					return LineCurveIntersect(b2, b1.getControlPoint(0), b1.getControlPoint(3), b1);
				}
			}
			else if (last_call_b2)
			{
				return LineCurveIntersect(b1, b2.getControlPoint(0), b2.getControlPoint(3), b2);
			}

			

			if (rect1.Intersects(rect2) == false)
			{
				return result;
			}
			if (rect1.height * rect1.width < CASTELJAUPRECISION)
			{
				Point intersect = new Point(rect1.x + rect1.width / 2, rect1.y + rect1.height / 2);
				result.Add(intersect);
				return result;
			}

			// Entries 0 and 1 are b1's halves and 2 and 3 are b2's, so the four calls cover every
			// pairing; each level shrinks the boxes until a line branch ends it.
			List<Bezier> subbeziers = Split(b1, 0.5);
			subbeziers.AddRange(Split(b2, 0.5));
			result.AddRange(CasteljauIntersect(subbeziers[0], subbeziers[2]));
			result.AddRange(CasteljauIntersect(subbeziers[0], subbeziers[3]));
			result.AddRange(CasteljauIntersect(subbeziers[1], subbeziers[2]));
			result.AddRange(CasteljauIntersect(subbeziers[1], subbeziers[3]));
			// Removes repeats reported by neighbouring pairings before nearby points are merged.
			result = result.Distinct().ToList();
			return _filterIntersections(result, b1, b2);
		}

		/// <summary>
		/// Merges a candidate into an already kept one within CASTELJAUDISTANCE if it is also that
		/// close in arc length along b1 and, if given, b2. Points close in the plane but far apart
		/// along a curve, as where it loops back, stay separate. Earlier candidates win, and a kept
		/// point must be under 2 units from each curve's nearest sample point. Lists of zero or one
		/// point skip all checks.
		/// </summary>
		private static List<Point> _filterIntersections(List<Point> intersections, Bezier b1, Bezier b2)
		{
			if (intersections.Count < 2)
			{
				return intersections;
			}
			List<Point> result = new List<Point>();
			for (int i = 0; i < intersections.Count(); i++)
			{
				bool add = true;
				for (int k = 0; k < result.Count(); k++)
				{
					if (GeomOperations.VectorLength(GeomOperations.PointDiff(intersections[i], result[k])) < CASTELJAUDISTANCE)
					{
						//check if they're actually adjacent on either curve:
						int verif = 0;
						List<Bezier> bs = new List<Bezier>();
						bs.Add(b1);
						if (b2 != null) bs.Add(b2);
						foreach (Bezier b in bs)
						{
							double t1 = b.ClosestT(intersections[i]);
							double t2 = b.ClosestT(result[k]);
							if (b.DistanceAlongCurve(t1, t2) < CASTELJAUDISTANCE) verif++;
						}
						// verif must reach the number of curves checked, so one curve that puts
						// the points far apart keeps both.
						if (verif >= bs.Count())
						{
							add = false;
							break;
						}
					}
				}
				double dist = GeomOperations.VectorLength(GeomOperations.PointDiff(intersections[i], b1[b1.ClosestT(intersections[i])]));
				double dist2 = 0;
				if (b2 != null) dist2 = GeomOperations.VectorLength(GeomOperations.PointDiff(intersections[i], b2[b2.ClosestT(intersections[i])]));
				if (add && dist < 2 && dist2 < 2) result.Add(intersections[i]);
			}
			return result;
		}

		/// <summary>
		/// Sums chord lengths between table samples from t1 to t2, in either order. Here t maps to
		/// sample t × (LKPARRAYSIZE − 1), so t = 1 reaches the last sample; t1 = 0, t2 = 0.5 covers
		/// samples 0 to 999.
		/// </summary>
		public double DistanceAlongCurve(double t1, double t2)
		{
			if (t1 > t2)
			{
				double temp = t1;
				t1 = t2;
				t2 = temp;
			}

			int i1 = 2 * (int)(t1 * (LKPARRAYSIZE - 1));
			int i2 = 2 * (int)(t2 * (LKPARRAYSIZE - 1));
			double dist = 0;
			Point last = new Point(lkparray[i1], lkparray[i1 + 1]);
			for (int i = i1 + 2; i < i2+2; i += 2)
			{
				Point cur = new Point(lkparray[i], lkparray[i + 1]);

				dist += GeomOperations.PointDistance(cur, last);
				last = cur;
			}

			return dist;
		}

		/// <summary>
		/// Solves a quadratic in t on the aligned copy. Only x of points 1–3 and y of points 1–2
		/// enter, matching the form where the first point is the origin and the last lies on the
		/// x-axis. Roots strictly inside 0–1 are kept, a double root once.
		/// </summary>
		public static List<double> Inflections(Bezier b1)
		{
			List<double> inflections = new List<double>();
			Point trans;
			double theta;

			Bezier b = alignBezier(b1, out trans, out theta);
			List<Point> cpts = b.copyControlPoints();
			double d1 = cpts[2].x * cpts[1].y;
			double d2 = cpts[3].x * cpts[1].y;
			double d3 = cpts[1].x * cpts[2].y;
			double d4 = cpts[3].x * cpts[2].y;
			double a = 18 * (-3 * d1 + 2 * d2 + 3 * d3 - d4);
			double b2 = 18 * (3 * d1 - d2 - 3 * d3);
			double c = 18 * (d3 - d1);

			// A negative discriminant means no inflection; when a is 0 the divisions give
			// infinities or NaN, which fail both range tests.
			double disc = b2 * b2 - 4 * a * c;
			if (disc < 0) return inflections;

			double r1 = (-1 * b2 + Math.Sqrt(disc)) / (2 * a);
			double r2 = (-1 * b2 - Math.Sqrt(disc)) / (2 * a);

			if (r1 > 0 && r1 < 1)
			{
				inflections.Add(r1);
			}

			if (r2 != r1 && r2 > 0 && r2 < 1)
			{
				inflections.Add(r2);
			}

			return inflections;
		}

		/// <summary>
		/// Raises 2 or 3 points to four without changing the shape: 2 points get inner points at
		/// one and two thirds along; 3 points are degree-elevated, e.g. (0,0), (3,3), (6,0) becomes
		/// (0,0), (2,2), (4,2), (6,0). Other counts are logged.
		/// </summary>
		public static List<Point> Elevate(List<Point> pts)
		{
			if (pts.Count == 2)
			{
				List<Point> outpts = new List<Point>();
				Point diff = GeomOperations.PointDiff(pts[1], pts[0]);
				diff = GeomOperations.ScalePoint(diff, (1.0/3.0));
				outpts.Add(pts[0]);
				outpts.Add(GeomOperations.AddPoints(pts[0], diff));
				outpts.Add(GeomOperations.PointDiff(pts[1], diff));
				outpts.Add(pts[1]);
				return outpts;
			}

			if (pts.Count != 3)
			{
				ExceptionLogger.LogException(new Exception("invalid number of points"));
			}
			return new List<Point>() { pts[0], new Point(((1.0 / 3.0) * pts[0].x) + ((2.0 / 3.0) * pts[1].x), ((1.0 / 3.0) * pts[0].y) + ((2.0 / 3.0) * pts[1].y)), new Point((2.0 / 3.0) * pts[1].x + (1.0 / 3.0) * pts[2].x, (2.0 / 3.0) * pts[1].y + (1.0 / 3.0) * pts[2].y), pts[2] };
		}

		/// <summary>
		/// Folded to at most 180, so a straight stretch gives 180 and sharper bends give less.
		/// </summary>
		public double AngleAt(double t)
		{
			Point first = this[Math.Max(0, t - ANGLEBUFFER)];
			Point second = this[t];
			Point third = this[Math.Min(1, t + ANGLEBUFFER)];

			

			double angle = GeomOperations.VectorAngle(second, first, second, third);
			if (angle > 180) angle = 360 - angle;
			return angle;
		}

		/// <summary>
		/// Checks only derivative zeros and inflections; with none, 180 is returned.
		/// </summary>
		public double SmallestAngle()
		{
			List<double> ts = new List<double>();
			findRoots(this, ts, ts);
			ts.AddRange(Inflections(this));

			double smallestangle = 180;
			foreach (double t in ts)
			{
				double angle = AngleAt(t);
				if (angle < smallestangle) smallestangle = angle;
			}
			return smallestangle;
		}

		/// <summary>
		/// Polyline estimate with about numlines chords, stepping t by 1 / numlines; Length(5) uses
		/// steps of 0.2.
		/// </summary>
		public double Length(int numlines)
		{
			double length = 0;
			double increment = 1.0 / numlines;
			Point last = this[0.0];
			for (double i = increment; i <= 1.0; i+=increment) {
				Point cur = this[i];
				length += GeomOperations.PointDistance(last, cur);
				last = cur;
			}
			return length;
		}

		/// <summary>
		/// Walks t from 0.01 to below 1 in steps of 0.01, summing chords, and records t whenever
		/// the sum exceeds distance, then resets it to 0, dropping the excess. For a straight curve
		/// of length 100 at even speed and distance 10, each step adds about 1, so a t is recorded
		/// about every 11 steps.
		/// </summary>
		public List<double> getEquidistantTs(double distance)
		{
			List<double> result = new List<double>();
			result.Add(0.01);
			Point last = this[0.01];
			double dist = 0;
			for (double i = 0.02; i < 1.0; i += 0.01)
			{
				Point cur = this[i];
				dist += GeomOperations.PointDistance(cur, last);
				last = cur;
				if (dist > distance)
				{
					dist = 0;
					result.Add(i);
				}
			}

			return result;
		}

		/// <summary>
		/// Reciprocal of the distance from the estimated center to the curve point; a null center
		/// gives 0.
		/// </summary>
		public double CurvatureByCircle(double t)
		{
			Point center = circleAtT(this, t);
			if (center.nullpoint) return 0;
			return 1 / GeomOperations.VectorLength(GeomOperations.PointDiff(center, this[t])); //you could make this more efficient by keeping track of the side instead of taking the distance from the t using the lookup
		}

		private void setCurvatures()
		{
			curvatures.Clear();
			foreach(double t in getEquidistantTs(Program.CURVATUREDISTANCE))
			{
				curvatures.Add(CurvatureByCircle(t));
			}
		}

		/// <summary>
		/// Clips to rect one edge per call: y = rect.y, then x = rect.x + width, y = rect.y +
		/// height, x = rect.x. The curve is kept whole if every control point passes rect.Contains.
		/// It is dropped if none is contained without also passing BoundaryContains. Otherwise it
		/// is cut at each crossing and each piece moves to the next side.
		/// </summary>
		public static List<Bezier> ClipBezier(Bezier b, Xml_Rect rect, int side = 0)
		{
			List<Bezier> result = new List<Bezier>();
			bool inside = true;
			bool totallyoutside = true;
			foreach (Point p in b.copyControlPoints())
			{
				if (!rect.Contains(p))
				{
					inside = false;
				}
				else if (!rect.BoundaryContains(p))
				{
					totallyoutside = false;
				}
			}

			if (inside)
			{
				result.Add(b);
				return result;
			}
			else if (totallyoutside)
			{
				return result;
			}
			else if (side > 3)
			{
				ExceptionLogger.LogException(new Exception("Error during curve clipping"));
			}

			Point topleftrect = new Point(rect.x, rect.y);
			Point toprightrect = new Point(rect.x + rect.width, rect.y);
			Point botleftrect = new Point(rect.x, rect.y + rect.height);
			Point botrightrect = new Point(rect.x + rect.width, rect.y + rect.height);

			List<Point> pts = new List<Point>();
			pts.Add(topleftrect);
			pts.Add(toprightrect);
			pts.Add(botleftrect);
			pts.Add(botrightrect);
			foreach (Point p in pts)
			{
				// A curve within 0.005 of a corner is logged as not implemented.
				if (b.DistanceToPoint(p) < 0.005)
				{
					ExceptionLogger.LogException(new NotImplementedException());
				}
			}

			var sides = new List<(Point, Point)> { (topleftrect, toprightrect), (toprightrect, botrightrect), (botrightrect, botleftrect), (botleftrect, topleftrect) };
			var edge = sides[side];

			Bezier tocheck = b;
			List<Point> intersections = LineCurveIntersect(b, edge.Item1, edge.Item2);
			// Sorting by parameter along b makes the cuts run from start to end.
			intersections.Sort(b._CompareTs);
			List<Bezier> subcurves = new List<Bezier>();
			foreach (Point pt in intersections)
			{
				// t is taken on the remaining tail, not on b, since earlier cuts re-parameterised
				// it; a t of 0 or 1 would cut nothing.
				double t = tocheck.ClosestT(pt);
				if (t == 1.0 || t == 0) continue;
				List<Bezier> subbeziers = Split(tocheck, t);

				//floating point error correction
				if (side % 2 == 0)
				{
					subbeziers[0].setControlPoint(3, new Point(subbeziers[0].getControlPoint(3).x, edge.Item1.y));
					subbeziers[1].setControlPoint(0, new Point(subbeziers[1].getControlPoint(0).x, edge.Item1.y));
				}
				else
				{
					subbeziers[0].setControlPoint(3, new Point(edge.Item1.x, subbeziers[0].getControlPoint(3).y));
					subbeziers[1].setControlPoint(0, new Point(edge.Item1.x, subbeziers[1].getControlPoint(0).y));
				}

				subcurves.Add(subbeziers[0]);
				tocheck = subbeziers[1];
			}
			subcurves.Add(tocheck);

			// Pieces whose box still straddles the edge line are removed.
			if (side % 2 == 0) subcurves = _filterDegenerateSubBeziers(subcurves, edge.Item1.y, false);
			else subcurves = _filterDegenerateSubBeziers(subcurves, edge.Item1.x, true);

			// After side 3, pieces are returned without further inside tests; results are sorted
			// by where their starts project onto b.
			if (side < 3)
			{
				foreach (Bezier bez in subcurves)
				{
					result.AddRange(ClipBezier(bez, rect, side + 1));
				}
			}
			else
			{
				result.AddRange(subcurves);
			}
			result.Sort(b._CompareSubCurves);
			return result;
		}

		/// <summary>
		/// Keeps a piece only if checkval is at or beyond one end of its box on the checked axis:
		/// for an edge at y = 10, a piece spanning y 4 to 10 stays and one spanning 8 to 12 goes.
		/// </summary>
		private static List<Bezier> _filterDegenerateSubBeziers(List<Bezier> subs, double checkval, bool xcheck)
		{
			List<Bezier> result = new List<Bezier>();
			foreach (Bezier bez in subs)
			{
				Xml_Rect bounding = boundingBox(bez);
				if (xcheck)
				{
					if (checkval <= bounding.x || checkval >= bounding.x + bounding.width) result.Add(bez);
				}
				if (!xcheck)
				{
					if (checkval <= bounding.y || checkval >= bounding.y + bounding.height) result.Add(bez);
				}
			}
			return result;
		}

		private int _CompareSubCurves(Bezier a, Bezier b)
		{
			return _CompareTs(a.getControlPoint(0), b.getControlPoint(0));
		}

		/// <summary>
		/// Each comparison runs two full table scans.
		/// </summary>
		private int _CompareTs(Point a, Point b)
		{
			double at = this.ClosestT(a);
			double bt = this.ClosestT(b);
			return at.CompareTo(bt);
		}

		/// <summary>
		/// Distance to the exact curve point at the nearest sample's parameter.
		/// </summary>
		public double DistanceToPoint(Point p)
		{
			return GeomOperations.PointDistance(this[ClosestT(p)], p);
		}

		/// <summary>
		/// End points must be equal, then the angle between P3→P2 and other's P0→P1 must be within
		/// thresh of 180, so both tangents continue along one line. If both curves together measure
		/// under minlength by 5-chord estimates, shortthreshold replaces threshold; write prints
		/// the reason or the angle.
		/// </summary>
		public bool IsG1Continuous(Bezier other, double threshold, double minlength, double shortthreshold, bool write = false)
		{
			if (!getControlPoint(3).Equals(other.getControlPoint(0)))
			{
				if (write) Console.WriteLine("Points don't equal");
				return false;
			}

			double thresh = threshold;
			if (Length(5) + other.Length(5) < minlength) thresh = shortthreshold;

			double anglediff = GeomOperations.VectorAngle(getControlPoint(3), getControlPoint(2), other.getControlPoint(0), other.getControlPoint(1));
			double l1 = Length(5);
			double l2 = other.Length(5);
			double l = l1 + l2;
			if (write)
			{
				Console.WriteLine(anglediff + ": " + (Math.Abs(anglediff - 180) < thresh).ToString() + " length: (" + l1 + " + " + l2 + " = " + l + ")");
			}
			return Math.Abs(anglediff - 180) < thresh;
		}
	}	
}
