/*
 * Holds one displayed document's action id, its id and the list of image infos shown for it, all
 * fixed at construction. Only the list reference is read-only; anyone holding the BindingList can
 * still change its contents.
 */
using System.ComponentModel;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Workstation
{
    public class DisplayedDocumentInfo
    {
        private readonly int _actionId;
        private readonly BindingList<DisplayedDocumentImageInfo> _displayedDocumentImages;
        private readonly int _id;

        /// <summary>
        /// No argument is checked, so a null list is stored and later returned as null.
        /// </summary>
        public DisplayedDocumentInfo(int actionId, BindingList<DisplayedDocumentImageInfo> displayedDocumentImages, int id)
        {
            _actionId = actionId;
            _displayedDocumentImages = displayedDocumentImages;
            _id = id;
        }

        public int ActionId
        {
            get { return _actionId; }
        }
        public BindingList<DisplayedDocumentImageInfo> DisplayedDocumentImages
        {
            get { return _displayedDocumentImages; }
        }

        public int Id
        {
            get { return _id; }
        }
    }
}
