using System;
using System.Linq;
using Xunit;

namespace CurvedNonogramsGenerator.Tests
{
    public class ConnectorTests
    {
        [Theory]
        [InlineData("r")]
        [InlineData("g")]
        [InlineData("s")]
        public void TheConnectorJoinsARatioOfTheEcesIntoChains(string strategy)
        {
            // two loose arcs: four ECEs, of which a ratio of 0.5 makes one pair
            BezierArrangement arrangement = Fixtures.RunAndLoad("twoarcs.svg", "-me", "-dre", "temp=0", "seed=5");
            ComboScorer scorer = ComboScorer.FromStrings(Program.HandleThresholdString(Program.THRESHOLDSTRING, arrangement.dcel.boundingrect), "1,1,1,1,1,1");
            CurveConnector connector = strategy == "r" ? new RandomCurveConnector() : strategy == "g" ? new GreedyCurveConnector(scorer) : new SemiGreedyCurveConnector(scorer);

            BezierArrangement connected = connector.MakeConnectedArrangement(arrangement, 0.5);

            Bezier connection = Assert.Single(connected.optimcurves);
            Assert.Equal(2, connected.unresolvedECEs.Count);
            Assert.DoesNotContain(connected.unresolvedECEs, ece => ece.Item2.Equals(connection.getControlPoint(0)) || ece.Item2.Equals(connection.getControlPoint(3)));
            // the connection runs from the curve before it to the curve after it in one chain (closing it if it is one arc)
            PolyBezier chain = connection.PolyBezier;
            int n = chain.Number_of_Curves;
            int index = chain.getCurveIndex(connection);
            Assert.Equal(chain.getCurve((index + n - 1) % n).getControlPoint(3), connection.getControlPoint(0));
            Assert.Equal(connection.getControlPoint(3), chain.getCurve((index + 1) % n).getControlPoint(0));
            Assert.True(IntegrityChecker.CheckEverything(connected, false));
        }

        [Fact]
        public void ConnectBeziersGivesNullWhenNoAttemptIsValid()
        {
            // without handles the connection of a straight line's two ends lies on the line itself
            BezierArrangement arrangement = Fixtures.Load(5, "line.svg");
            Bezier line = arrangement.curves[0];
            Tuple<Bezier, Point> start = new Tuple<Bezier, Point>(line, line.getControlPoint(0));
            Tuple<Bezier, Point> end = new Tuple<Bezier, Point>(line, line.getControlPoint(3));

            Assert.Null(CurveConnector.ConnectBeziers(arrangement, start, end, 0, 2));
            Assert.Single(arrangement.curves);
        }

        [Fact]
        public void AnnealingWithReconnectionsRunsToItsEnd()
        {
            // the two extensions of the one loose curve are removed and its ends reconnected, closing it
            string dir = Fixtures.NewDir("dangling.svg");
            string output = Fixtures.Run(dir, "file=dangling.svg", "-me", "-rc", "weights=1,1,1,1,1,1", "temp=4", "coolrate=0.5", "seed=5");
            Assert.Contains("Connecting bez", output);
            Assert.True(output.Contains("Best arrangement found") || output.Contains("Original arrangement was best"));
            Fixtures.ResetIn(5, dir);
            Assert.True(IntegrityChecker.CheckEverything(XMLHandler.LoadFullArrangement(dir + "saved.xml"), false));
        }
    }
}
