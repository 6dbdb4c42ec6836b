/*
 * An empty class: VertexAttributes holds no fields, methods or state.
 */
namespace CurvedNonogramsGenerator
{
    public class VertexAttributes
    {
    }
}
