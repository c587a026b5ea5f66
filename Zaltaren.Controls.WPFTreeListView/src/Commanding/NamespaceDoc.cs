/*
 * Declares an empty internal class, marked compiler-generated, in the commanding namespace.
 */
namespace Zaltaren.Controls.WPFTreeListView.Commanding
{
    [System.Runtime.CompilerServices.CompilerGenerated]
    class NamespaceDoc
    {
    }
}
