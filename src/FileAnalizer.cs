/*
 * Defines an empty class that has only a parameterless constructor.
 */
using Microsoft.Office.Interop.Excel;

namespace CurvedNonogramsGenerator
{
    public class FileAnalizer
    {
        public FileAnalizer()
        {

        }
    }
}
