// Stand-in for Microsoft Office's Excel interop assembly (Microsoft.Office.Interop.Excel), which NuGet does
// not serve here. FileAnalizer names the namespace and uses nothing from it, so the namespace has no members.
namespace Microsoft.Office.Interop.Excel
{
}
