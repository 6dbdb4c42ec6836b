/*
 * Contract for a named, weighted scorer of an arrangement that also exposes its markers.
 */
namespace CurvedNonogramsGenerator
{
    public interface IScorer
    {
        double Score(BezierArrangement arrangement);
        Markers GetMarkers();
        string Name { get; }
        double Weight { get; }
    }
}
