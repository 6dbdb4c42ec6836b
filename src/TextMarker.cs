/*
 * One text label for Markers.text: a position, the string, a color name defaulting to black and a
 * size defaulting to 5.
 */
namespace CurvedNonogramsGenerator
{
    public class TextMarker
    {
        public Point pos;
        public string text;
        public int size;
        public string color;

        public TextMarker(Point pos, string text, string color = "black", int size = 5)
        {
            this.pos = pos;
            this.text = text;
            this.color = color;
            this.size = size;
        }

    }
}
