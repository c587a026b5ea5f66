/*
 * Enumerates the common UI widgets for presenting values, with None set to zero.
 */
namespace Selmevex.Core.Framework.DynamicObjectModel
{
	public enum CommonUiWidget
	{
        None = 0,

		DataTableView = 1,
        DateEditor = 2,
        XmlViewer = 3,
		SimpleTreeView = 4        // (tagged,combined trees - see DwgAttributeDataConnector)
    }
}
