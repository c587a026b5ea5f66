namespace Zaltaren.Controls.WPFTreeListView
{
    /// <summary>
    /// NamespaceDoc class to to XML documentation only
    /// </summary>
    class NamespaceDoc
    {

    }
}
