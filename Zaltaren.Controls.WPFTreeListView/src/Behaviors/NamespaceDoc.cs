namespace Zaltaren.Controls.WPFTreeListView.Behaviors
{
     /// <summary>
    ///  NamespaceDoc is necessary to have agrouping for this namespace
    /// </summary>
    internal class NamespaceDoc{};
}
