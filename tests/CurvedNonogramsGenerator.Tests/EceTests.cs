/*
 * Checks how loose ends and corners of drawn curves become ECEs, and how the arrangement and its
 * DCEL are built around them. It uses full runs that extend or only list the ECEs, direct AddCurve
 * calls, face construction from raw edges, straight-edge intersection, and the loading and removal
 * of chained pieces.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace CurvedNonogramsGenerator.Tests
{
    public class EceTests
    {
        [Fact]
        public void EcesAtLooseEndsAreExtendedToTheFrame()
        {
            // Run to the end, each of the two ECE points of dangling.svg gets one added curve,
            // which also appears in curves, and no ECE stays unresolved.
            BezierArrangement resolved = Fixtures.RunAndLoad("dangling.svg", "-me", "temp=0", "seed=5");
            Assert.Empty(resolved.unresolvedECEs);
            Assert.Equal(2, resolved.ECEpoints.Count);
            Assert.Equal(2, resolved.optimcurves.Count);
            // The two curves besides the added ones come from the drawing.
            Assert.Equal(2 + resolved.optimcurves.Count, resolved.curves.Count);
            Assert.All(resolved.optimcurves, added => Assert.Contains(added, resolved.curves));
            // After extension, each chain starts and ends on the frame.
            Assert.All(resolved.polybeziers, chain =>
            {
                Assert.True(Fixtures.OnFrame(resolved, chain.getCurve(0).getControlPoint(0)));
                Assert.True(Fixtures.OnFrame(resolved, chain.getCurve(chain.Number_of_Curves - 1).getControlPoint(3)));
            });
            Assert.True(IntegrityChecker.CheckEverything(resolved, false));

            // With -dre the same input keeps both ECEs in unresolvedECEs and adds no curve. This
            // is the state the CurveConnector strategies start from.
            BezierArrangement listed = Fixtures.RunAndLoad("dangling.svg", "-me", "-dre", "temp=0", "seed=5");
            Assert.Equal(2, listed.unresolvedECEs.Count);
            Assert.Empty(listed.optimcurves);
        }

        [Fact]
        public void ASharpBendSplitsTheDrawnCurveIntoEces()
        {
            // a frame-to-frame curve with a sharp bend at its lowest point (500, ...)
            BezierArrangement split = Fixtures.RunAndLoad("bend.svg", "-me", "-sic", "-dre", "temp=0", "seed=5");
            // With -sic the chain is cut at the bend into two chains. Their ECEs share the bend
            // point near x = 500, away from the frame, and each ECE names the end segment of its
            // chain.
            Assert.Equal(2, split.polybeziers.Count);
            Assert.Equal(2, split.unresolvedECEs.Count);
            Point bend = split.unresolvedECEs[0].Item2;
            Assert.Equal(bend, split.unresolvedECEs[1].Item2);
            Assert.InRange(bend.x, 490, 510);
            Assert.False(Fixtures.OnFrame(split, bend));
            Assert.All(split.unresolvedECEs, ece => Assert.True(split.findBezier(ece.Item1).IsEndSegment));
            Assert.True(IntegrityChecker.CheckEverything(split, false));

            // run to the end, each of the four ECEs of a bent curve with two loose ends gets its curve
            BezierArrangement vee = Fixtures.RunAndLoad("vee.svg", "-me", "-sic", "temp=0", "seed=1");
            // The two loose ends plus both sides of the bend give four ECEs, and each gets its own
            // added curve.
            Assert.Empty(vee.unresolvedECEs);
            Assert.Equal(4, vee.optimcurves.Count);
            Assert.True(IntegrityChecker.CheckEverything(vee, false));
        }

        [Fact]
        public void SharpenedCornersMeetInShortStraightPieces()
        {
            BezierArrangement sharpened = Fixtures.RunAndLoad("fourcorners.svg", "-me", "-sharp", "-dre", "temp=0", "seed=5");
            // both sides of each of the four corners
            Assert.Equal(8, sharpened.unresolvedECEs.Count);
            foreach ((string name, Point corner) in sharpened.unresolvedECEs)
            {
                Bezier piece = sharpened.findBezier(name);
                // This is the end of the piece that is not at the corner.
                Point other = piece.getControlPoint(0).Equals(corner) ? piece.getControlPoint(3) : piece.getControlPoint(0);
                Assert.True(piece.getControlPoint(3).Equals(corner) || piece.getControlPoint(0).Equals(corner));
                // Each piece is straight: it is between SHARPDIST and SHARPDIST + 5 long, and both
                // inner control points lie within 1e-6 of the segment joining its ends.
                Assert.InRange(GeomOperations.PointDistance(corner, other), BezierArrangement.SHARPDIST, BezierArrangement.SHARPDIST + 5);
                Assert.InRange(GeomOperations.PointLineSegmentDistance(piece.getControlPoint(1), corner, other), 0, 1e-6);
                Assert.InRange(GeomOperations.PointLineSegmentDistance(piece.getControlPoint(2), corner, other), 0, 1e-6);
            }
            Assert.True(IntegrityChecker.CheckEverything(sharpened, false));
        }

        [Fact]
        public void WithoutPolyIntersectsACurveMayNotCrossItsOwnChain()
        {
            // a horizontal line from (300,500) to (700,500)
            BezierArrangement arrangement = Fixtures.Load(5, "line.svg");
            // With ALLOWPOLYINTERSECTS off, a vertical curve crossing the line at (500, 500) is
            // refused when it belongs to the line's own chain. The same curve is accepted when it
            // belongs to a new chain.
            Program.ALLOWPOLYINTERSECTS = false;
            Bezier line = arrangement.curves[0];
            List<Point> across = new List<Point>() { new Point(500, 300), new Point(500, 700) };
            // This point is passed as both direction arguments of the test curves.
            Point none = new Point(0, 0, true);

            Assert.False(arrangement.AddCurve(new Bezier(across, line.PolyBezier, Program.nextId++, none, none), true));
            Assert.True(arrangement.AddCurve(new Bezier(across, new PolyBezier(Program.nextId++), Program.nextId++, none, none), true));
        }

        [Fact]
        public void AClosedShapeWithBulgingSidesIsOneHoleInTheFrameFace()
        {
            // The closed four-sided shape gives two bounded faces. One is the frame face, whose
            // outer boundary has no Bezier and whose single hole is the shape; the other is the
            // face inside the shape.
            BezierArrangement arrangement = Fixtures.Load(5, "fourcorners.svg");
            List<Face> bounded = arrangement.dcel.FaceList.Where(f => f.OuterComponent != null).ToList();
            Face frameFace = Assert.Single(bounded, f => f.OuterComponent.Attributes.CorrespondingBezier == null);
            Assert.NotNull(Assert.Single(frameFace.InnerComponents).Attributes.CorrespondingBezier);
            Assert.Single(bounded, f => f.OuterComponent.Attributes.CorrespondingBezier != null);
            Assert.True(IntegrityChecker.CheckEverything(arrangement, false));
        }

        [Fact]
        public void LoosePiecesBecomeHolesOfTheFaceAroundThem()
        {
            // two loose segments inside the frame, the right one first: it waits for the face of the left one
            Fixtures.Reset(5);
            // The DCEL of an empty arrangement receives the raw half-edges of two segments on y =
            // 500 and of the four frame sides.
            DCEL dcel = new BezierArrangement().dcel;
            Point[] corners = { new Point(0, 0), new Point(1000, 0), new Point(1000, 1000), new Point(0, 1000) };
            List<Edge> edges = new List<Edge>() { new Edge(new Point(500, 500), new Point(700, 500)), new Edge(new Point(100, 500), new Point(300, 500)) };
            edges.AddRange(corners.Select((corner, i) => new Edge(corner, corners[(i + 1) % 4])));
            DCEL.makeHalfEdges(edges, out _, out List<HalfEdge> halfedges, true);
            halfedges.ForEach(dcel.AddHeToList);

            // MakeFaces must give one bounded face with both segments as holes, even though the
            // right segment is listed first.
            dcel.MakeFaces();

            Face inside = Assert.Single(dcel.FaceList, f => f.OuterComponent != null);
            Assert.Equal(2, inside.InnerComponents.Count);
            Assert.All(halfedges.Take(4), he => Assert.Same(inside, he.IncedentFace));
        }

        [Fact]
        public void CollinearStraightEdgesMeetAtTheirSharedEnd()
        {
            // The segments lie on one line and touch only at (10, 0), so the result is that point
            // and not a null point.
            Point end = GeomOperations.intersectStraightEdges(new Point(0, 0), new Point(10, 0), new Point(10, 0), new Point(20, 0));
            Assert.False(end.nullpoint);
            Assert.Equal(new Point(10, 0), end);
        }

        [Fact]
        public void PiecesMeetingEndToEndOrStartToStartLoadAsOneChain()
        {
            // three pieces joined smoothly (the second starts where the first starts, the third ends where the first ends)
            // and a closed circle of four pieces
            BezierArrangement arrangement = Fixtures.Load(5, "joined.svg");
            // joined.svg loads as two chains even though its pieces meet start to start and end to
            // end: an open chain of three pieces and a closed chain of four, all continuous.
            Assert.Equal(2, arrangement.polybeziers.Count);
            Assert.Equal(3, Assert.Single(arrangement.polybeziers, pb => !pb.isCircular()).Number_of_Curves);
            Assert.Equal(4, Assert.Single(arrangement.polybeziers, pb => pb.isCircular()).Number_of_Curves);
            Assert.True(IntegrityChecker.PolyBezierContinuityCheck(arrangement));
        }

        [Fact]
        public void RemovingACurveFromAClosedChainLeavesOneOpenChainInOrder()
        {
            BezierArrangement arrangement = Fixtures.Load(5, "joined.svg");
            PolyBezier circle = Assert.Single(arrangement.polybeziers, pb => pb.isCircular());
            List<Bezier> curves = circle.getCurves();
            // Removing c1 from the circle c0 c1 c2 c3 leaves c2 c3 c0, the same order as
            // turnCircle(c1) followed by removing c1, and the chain is no longer closed.
            arrangement.RemoveBezier(curves[1], 0);
            Assert.Equal(new[] { curves[2], curves[3], curves[0] }, circle.getCurves());
            Assert.False(circle.isCircular());
            Assert.True(IntegrityChecker.PolyBezierContinuityCheck(arrangement));
        }
    }
}
