/*
 * Exercises the program's input and output paths: loading SVG drawings with smooth, quadratic and
 * arc commands into a BezierArrangement, writing it back as SVG and XML, parsing command-line
 * arguments, and running the built program as a child process to check crash logging and resuming
 * from a saved file. Each test first calls a Fixtures method that copies its drawings into a fresh
 * temporary folder and resets the program's static settings with a seed, so what a test loads does
 * not depend on the tests run before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace CurvedNonogramsGenerator.Tests
{
    public class LoadAndCommandLineTests
    {
        [Fact]
        public void LoadBuildsTheArrangementAndOutputWritesIt()
        {
            // Load resets the statics with seed 5 and a fresh folder, so the OUTPUTDIR read next
            // is the folder holding cross.svg, and the files written below land beside it.
            BezierArrangement arrangement = Fixtures.Load(5, "cross.svg");
            string dir = Program.OUTPUTDIR;

            // the frame's longer side is scaled to 1000; two crossing frame-to-frame curves cut it into four faces
            Assert.Equal(1000, arrangement.dcel.boundingrect.width);
            Assert.Equal(2, arrangement.curves.Count);
            // a curve starting at (0,250) checks the drawn coordinates after scaling, not just the
            // counts.
            Assert.Contains(arrangement.curves, b => b.getControlPoint(0).Equals(new Point(0, 250)));
            // the filter drops faces with no outer component, leaving the four the curves cut out
            // of the frame.
            Assert.Equal(4, arrangement.dcel.FaceList.Count(f => f.OuterComponent != null));
            Assert.True(IntegrityChecker.CheckEverything(arrangement, false));

            SVGhandler.Output(dir + "output.svg", arrangement, new Markers(), true, null, -1, 7.0);
            XMLHandler.SaveFullArrangement(dir + "saved.xml", arrangement);
            XNamespace svg = "http://www.w3.org/2000/svg";
            // output.svg's paths are counted by their SVG-namespaced name and saved.xml's curves
            // by a plain name; both must give one element per curve.
            Assert.Equal(2, XDocument.Load(dir + "output.svg").Descendants(svg + "path").Count());
            Assert.Equal(2, XDocument.Load(dir + "saved.xml").Descendants("curve").Count());
        }

        [Fact]
        public void TheSmoothCurveCommandMirrorsThePreviousHandle()
        {
            // M 0,100 C 30,60 70,60 100,100 S 170,140 200,100, scaled by 5
            BezierArrangement arrangement = Fixtures.Load(5, "smooth.svg");
            PolyBezier chain = Assert.Single(arrangement.polybeziers);
            // S takes its first handle as the previous second handle (70,60) mirrored about
            // (100,100), giving (130,140); times 5 that is (650,700), after the start (500,500)
            // and before (850,700) and (1000,500) from the S arguments.
            Assert.Equal(new[] { new Point(500, 500), new Point(650, 700), new Point(850, 700), new Point(1000, 500) }, chain.getCurve(1).copyControlPoints());
        }

        [Fact]
        public void QuadraticsAndOneArgumentTransformsLoadAsDrawn()
        {
            // M 0,50 Q 50,0 100,50 under scale(2) and translate(0 0), scaled by 5: the cubic's handles lie 2/3 of the way to the control point
            Bezier curve = Assert.Single(Fixtures.Load(5, "quad.svg").curves);
            // the drawing is scaled by 10 in all, so (0,50), (50,0), (100,50) become (0,500),
            // (500,0), (1000,500); the first handle is (0,500) + 2/3·(500,-500) = (333.3,166.7)
            // and the second is (1000,500) + 2/3·(-500,-500) = (666.7,166.7).
            Point[] expected = { new Point(0, 500), new Point(1000.0 / 3, 500.0 / 3), new Point(2000.0 / 3, 500.0 / 3), new Point(1000, 500) };
            // points are paired in order and compared within 1e-6, since thirds are not held
            // exactly in doubles.
            Assert.All(expected.Zip(curve.copyControlPoints()), pair => Assert.InRange(GeomOperations.PointDistance(pair.First, pair.Second), 0, 1e-6));
        }

        [Fact]
        public void ArcsFollowTheirFlagsAndRadii()
        {
            Fixtures.Reset(5);
            Point none = new Point(0, 0, true);
            // middle builds a bare Bezier from the returned control points and reads its indexer
            // at 0.5; the expected points below are the arcs' midpoints, met within a tolerance of
            // 1.
            Func<List<Point>, Point> middle = cpts => new Bezier(cpts, null, 0, none, none, null, false)[0.5];
            // the large arc about (100,100) from (100,0) to (0,100)
            Point large = middle(GeomOperations.GetControlPointsFromArc(new Point(100, 0), 100, 100, 0, true, true, new Point(0, 100)));
            // the midpoint of the long way round lies 45 degrees from the centre on the far side:
            // (100 + 100·cos 45°, 100 + 100·sin 45°), about (170.7, 170.7).
            Assert.InRange(GeomOperations.PointDistance(large, new Point(100 + 50 * Math.Sqrt(2), 100 + 50 * Math.Sqrt(2))), 0, 1);
            // radii of 10 are scaled up to the half circle over (0,0)-(100,0)
            Point scaled = middle(GeomOperations.GetControlPointsFromArc(new Point(0, 0), 10, 10, 0, false, true, new Point(100, 0)));
            // a chord of 100 needs a radius of at least 50, so the radii grow to 50 and the
            // midpoint sits at y = -50, 50 from the chord's centre (50,0).
            Assert.InRange(GeomOperations.PointDistance(scaled, new Point(50, -50)), 0, 1);
            // the ellipse 200 by 100 from -45 to 45 degrees of its parameter passes through its end (200,0)
            Point a = new Point(100 * Math.Sqrt(2), -50 * Math.Sqrt(2)), b = new Point(100 * Math.Sqrt(2), 50 * Math.Sqrt(2));
            Assert.InRange(GeomOperations.PointDistance(middle(GeomOperations.GetControlPointsFromArc(a, 200, 100, 0, false, true, b)), new Point(200, 0)), 0, 1);
        }

        [Fact]
        public void CommandLineRefusesBadArgumentsAndHelpStopsTheRun()
        {
            // Reset with no drawings gives an empty folder that serves as indir for the refused
            // argument lists.
            string dir = Fixtures.Reset(5);
            Assert.Equal("invalid argument", Assert.ThrowsAny<Exception>(() => Program.ParseCommandLineArguments(new[] { "indir=" + dir, "file=lens.svg", "-nosuchflag" })).Message);
            Assert.Equal("missing argument", Assert.ThrowsAny<Exception>(() => Program.ParseCommandLineArguments(new[] { "indir=" + dir })).Message);
            // outdir= given before indir= is refused even though each argument on its own is
            // valid.
            Assert.Equal("Invalid ordering of arguments", Assert.ThrowsAny<Exception>(() => Program.ParseCommandLineArguments(new[] { "outdir=" + dir, "indir=" + dir, "file=lens.svg" })).Message);
            Assert.Equal("displayed help", Assert.ThrowsAny<Exception>(() => Program.ParseCommandLineArguments(new[] { "-help" })).Message);
            // -help was given alone, yet the exception is logged to exceptions.xml in the folder
            // Reset made OUTPUTDIR.
            Assert.Contains("displayed help", File.ReadAllText(dir + "exceptions.xml"));

            // -af splits a file's path into the folder and the file; seed= makes the randomness repeatable
            Program.ParseCommandLineArguments(new[] { "file=" + dir + "lens.svg", "-af", "seed=7" });
            Assert.Equal(dir, Program.INPUTDIR);
            Assert.Equal(dir, Program.OUTPUTDIR);
            Assert.Equal("lens.svg", Program.INFILE);
            // seed=7 replaces Program.rand, so its first draw equals that of a fresh Random(7).
            Assert.Equal(new Random(7).Next(), Program.rand.Next());
        }

        [Fact]
        public void ACrashIsLoggedAndEndsTheRun()
        {
            // annealing (temp > 1) without -me has no added curve to move
            string dir = Fixtures.NewDir("cross.svg");
            // Run starts the built program as a separate process in dir, kills it after two
            // minutes, and returns its standard output.
            string output = Fixtures.Run(dir, "file=cross.svg", "temp=2", "seed=5");
            Assert.Contains("Program crashed", output);
            Assert.Contains("no curves to optimize", File.ReadAllText(dir + "exceptions.xml"));
            // Single also asserts that exactly one crash log was written for the run.
            Assert.Contains("Program crashed with Exception: no curves to optimize", File.ReadAllText(Directory.GetFiles(dir, "crashlog*.xml").Single()));
        }

        [Fact]
        public void ASavedArrangementLoadsBackAndTheRunGoesOnFromIt()
        {
            BezierArrangement arrangement = Fixtures.Load(5, "lens.svg");
            string dir = Program.OUTPUTDIR;
            // makeUniformECEs fills the ECEs so that the save holds something for mode=1 to
            // resume; four are expected back.
            arrangement.unresolvedECEs = BezierArrangement.makeUniformECEs(arrangement);
            XMLHandler.SaveFullArrangement(dir + "saved.xml", arrangement);
            BezierArrangement loaded = XMLHandler.LoadFullArrangement(dir + "saved.xml");

            // curves are compared by name, owning polybezier and control point text, so the reload
            // must keep each curve's identity, membership and position, not just the counts.
            Assert.Equal(arrangement.curves.Select(b => (b.Name, b.PolyBezier.Name, string.Join(" ", b.copyControlPoints()))),
                loaded.curves.Select(b => (b.Name, b.PolyBezier.Name, string.Join(" ", b.copyControlPoints()))));
            Assert.Equal(arrangement.polybeziers.Select(pb => string.Join(" ", pb.getCurves().Select(b => b.Name))),
                loaded.polybeziers.Select(pb => string.Join(" ", pb.getCurves().Select(b => b.Name))));
            Assert.Equal(arrangement.dcel.FaceList.Select(f => (f.Name, f.OuterComponent?.Name, f.InnerComponents.Count)),
                loaded.dcel.FaceList.Select(f => (f.Name, f.OuterComponent?.Name, f.InnerComponents.Count)));
            // vertices come from a dictionary's Values, so both sides are sorted by name first,
            // making the check independent of enumeration order.
            Assert.Equal(arrangement.dcel.vertices.Values.Select(v => (v.Name, v.Pos, v.IncedentEdge.Name)).OrderBy(v => v.Item1),
                loaded.dcel.vertices.Values.Select(v => (v.Name, v.Pos, v.IncedentEdge.Name)).OrderBy(v => v.Item1));
            Assert.Equal(arrangement.ECEpoints, loaded.ECEpoints);
            Assert.Equal(4, loaded.unresolvedECEs.Count);
            Assert.Equal(arrangement.unresolvedECEs, loaded.unresolvedECEs);
            Assert.True(IntegrityChecker.CheckEverything(loaded, false));

            // mode=1 goes on with the saved arrangement: its listed ECEs are extended to the frame
            Fixtures.Run(dir, "mode=1", "file=saved.xml", "savefile=saved2.xml", "temp=0", "seed=5");
            BezierArrangement resumed = XMLHandler.LoadFullArrangement(dir + "saved2.xml");
            Assert.Empty(resumed.unresolvedECEs);
            // the count of added curves equals the four ECEs saved above.
            Assert.Equal(4, resumed.optimcurves.Count);
            Assert.True(IntegrityChecker.CheckEverything(resumed, false));
        }
    }
}
