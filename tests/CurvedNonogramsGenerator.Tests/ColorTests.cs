/*
 * Checks colour mode end to end on a lens drawing. Also checks the clue strings built from face
 * colours, and LineSolver.Settle, which fills a line of unknown cells from its clue and from the
 * list of positions that are one face.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using G = CurvedNonogramsGenerator.LineSolver.GAMMA;

namespace CurvedNonogramsGenerator.Tests
{
    public class ColorTests
    {
        /// <summary>
        /// Builds a clue from one face per given colour, in order; every face has id 0.
        /// </summary>
        private static Description Clue(params HalfEdgeAttributes.ColorInfo[] colors)
        {
            return Description.FromFaceList(colors.Select(color => new Face(0) { ColorInfo = color }).ToList());
        }

        private const HalfEdgeAttributes.ColorInfo W = HalfEdgeAttributes.ColorInfo.White;
        private const HalfEdgeAttributes.ColorInfo B = HalfEdgeAttributes.ColorInfo.Black;

        [Fact]
        public void TheLensBecomesASimpleNonogramWhoseCluesGiveBackItsColours()
        {
            string dir = Fixtures.NewDir("lens.svg");
            string output = Fixtures.Run(dir, "file=lens.svg", "-me", "-col", "temp=0", "seed=5");
            Assert.Contains("Nonogram is supersimple", output);
            Fixtures.ResetIn(5, dir);
            BezierArrangement arrangement = XMLHandler.LoadFullArrangement(dir + "saved.xml");

            // the faces as the line solver coloured them from the clues alone
            XNamespace svg = "http://www.w3.org/2000/svg";
            // Maps each face path of the solved SVG to its colour. An id such as "pathf3" gives
            // the key "f3", which is matched against Face.Name below. The value is the value of
            // the style's first declaration, such as gray.
            Dictionary<string, string> solved = XDocument.Load(dir + "solvedoutput.svg").Descendants(svg + "path")
                .Where(path => path.Attribute("id").Value.StartsWith("pathf"))
                .ToDictionary(path => path.Attribute("id").Value.Substring(4), path => path.Attribute("style").Value.Split(';')[0].Split(':')[1].Trim());
            List<Face> faces = arrangement.dcel.FaceList.Where(f => f.OuterComponent != null).ToList();
            // There is one coloured path for each bounded face; the face without an outer
            // component is left out on both sides.
            Assert.Equal(faces.Count, solved.Count);
            Assert.Contains("gray", solved.Values);
            Assert.DoesNotContain("yellow", solved.Values);
            foreach (Face face in faces)
            {
                // Each face is checked along every half-edge of its outer boundary against the
                // face on the other side.
                foreach (HalfEdge he in face.OuterComponent.Attributes.Boundary)
                {
                    Bezier curve = he.Attributes.CorrespondingBezier;
                    if (curve == null)
                    {
                        // outside the lens, along the frame
                        Assert.Equal("white", solved[face.Name]);
                    }
                    else if (he.Twin.IncedentFace.OuterComponent != null)
                    {
                        // the colour changes across the drawing's curves and not across the added ones
                        Assert.Equal(arrangement.optimcurves.Contains(curve), solved[face.Name] == solved[he.Twin.IncedentFace.Name]);
                    }
                }
            }
            // a clue at each end of each chain
            Assert.Equal(2 * arrangement.polybeziers.Count, XDocument.Load(dir + "descriptionsoutput.svg").Descendants(svg + "text").Count());
        }

        [Fact]
        public void ACluesStringListsTheBlackRuns()
        {
            // The string lists the lengths of the black runs in order, so W,B,B,W,B,W has runs of
            // 2 and 1. A line without black gives 0.
            Assert.Equal("2,1", Clue(W, B, B, W, B, W).StringRepresentation);
            Assert.Equal("0", Clue(W, W).StringRepresentation);
        }

        [Fact]
        public void TheLineSolverSettlesWhatTheClueFixes()
        {
            List<G> unknown = new List<G>() { G.Unknown, G.Unknown, G.Unknown, G.Unknown };
            // Runs of 2,1 over four cells fit in one way only, B B W B, so every cell is settled.
            Assert.Equal(new[] { G.Black, G.Black, G.White, G.Black }, LineSolver.Settle(unknown, Clue(B, B, W, B), new List<(int, int)>()));
        }

        [Fact]
        public void TheLineSolverUsesTheFacesThatALineMeetsTwice()
        {
            // one black face among three: only when the first and the last are one face must it be the middle one
            List<G> unknown = new List<G>() { G.Unknown, G.Unknown, G.Unknown };
            Description one = Clue(W, B, W);
            // With a single run of 1 over three cells and no shared faces, any cell may be the
            // black one, so nothing is settled.
            Assert.Equal(new[] { G.Unknown, G.Unknown, G.Unknown }, LineSolver.Settle(unknown, one, new List<(int, int)>()));
            // With (0,2) as one face, positions 0 and 2 share a colour, and both black would make
            // two runs, so both are white. In the same way, (1,2) as one face rules out black at 1
            // or 2.
            Assert.Equal(new[] { G.White, G.Black, G.White }, LineSolver.Settle(unknown, one, new List<(int, int)>() { (0, 2) }));
            // when the last two are one face, the black one is the first
            Assert.Equal(new[] { G.Black, G.White, G.White }, LineSolver.Settle(unknown, Clue(B, W, W), new List<(int, int)>() { (1, 2) }));
        }

        [Fact]
        public void TheLineSolverRefusesALineThatContradictsItsClue()
        {
            List<G> line = new List<G>() { G.White, G.Unknown, G.Unknown, G.Unknown };
            // A white first cell rules out B B W B, the only fit for 2,1, so Settle gives null.
            Assert.Null(LineSolver.Settle(line, Clue(B, B, W, B), new List<(int, int)>()));
        }
    }
}
