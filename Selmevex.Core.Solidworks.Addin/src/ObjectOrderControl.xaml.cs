/*
 * Lets the user reorder the PDF sections and set their attach/embed flags, and converts that order
 * to and from the ObjectOrder preference string. InitFromString fills ObjectOrder with the shared
 * SectionDetails instances from sectionMap, first in the string's order and then any sections it
 * left out. ToString writes the list back in its current order. The control's up/down buttons move
 * the selected section one place in the bound list, and BindingList reports each change to the UI.
 */
using System.Globalization;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

using Selmevex.Core.Framework.Formats;

namespace Selmevex.Core.Solidworks.Addin
{
    public class ObjectOrderViewModel : INotifyPropertyChanged
    {
        SectionDetails selectedSection;
        public SectionDetails SelectedSection
        {
            get { return selectedSection; }
            set
            {
                if (selectedSection == value)
                    return;
                selectedSection = value;
                FirePropertyChanged("SelectedSection");
            }
        }

        /// <summary>
        /// Writes each section as "Id,Attach,Embed;". For example, a TitleBlock section with Attach
        /// false and Embed true gives "TitleBlock,False,True;". bool.Parse ignores case, so this
        /// output reads back through InitFromString, as does the lowercase default stored in
        /// preferences.
        /// </summary>
        public override string ToString()
        {
            string serializedText = "";
            foreach (var section in ObjectOrder)
            {
                serializedText += string.Format(CultureInfo.InvariantCulture, "{0},{1},{2};",
                    section.SectionId, section.Attach, section.Embed);
            }
            return serializedText;
        }

        /// <summary>
        /// The list is not cleared first, and the first loop does no Contains check, so an id that
        /// appears twice in the string is added twice. An empty string adds all sections in the
        /// map's enumeration order. An unknown id makes Enum.Parse throw. An entry with fewer than
        /// three fields throws IndexOutOfRangeException, and a flag that is not a bool makes
        /// bool.Parse throw.
        /// </summary>
        public void InitFromString(string serializedText)
        {
            foreach (var encodedSection in serializedText.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries))
            {
                var sectionData = encodedSection.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var sectionId = (PdfSectionId)Enum.Parse(typeof(PdfSectionId), sectionData[0]);
                var attach = bool.Parse(sectionData[1]);
                var embed = bool.Parse(sectionData[2]);
                // The map's instance is reused rather than copied, so the flags written here
                // change the map entry. The later Contains check relies on this, because
                // SectionDetails does not override Equals and is compared by reference.
                var section = sectionMap[sectionId];
                section.Attach = attach;
                section.Embed = embed;
                ObjectOrder.Add(section);
            }
            foreach (var keyAndValue in sectionMap)
            {
                if (!ObjectOrder.Contains(keyAndValue.Value))
                    ObjectOrder.Add(keyAndValue.Value);
            }
        }

        /// <summary>
        /// Template uses the two-argument constructor and so is the only section marked IsSpecial.
        /// Every entry starts with attach false and embed true.
        /// </summary>
        readonly Dictionary<PdfSectionId, SectionDetails> sectionMap = new Dictionary<PdfSectionId, SectionDetails>
            {
                {PdfSectionId.TitleBlock      , new SectionDetails(PdfSectionId.TitleBlock      , "Title Block Table", false, true)},
                {PdfSectionId.Template        , new SectionDetails(PdfSectionId.Template        , "3D & Template"        )},
                {PdfSectionId.BomTables       , new SectionDetails(PdfSectionId.BomTables       , "BOM Tables",       false, true)},
                {PdfSectionId.Objects         , new SectionDetails(PdfSectionId.Objects         , "Objects",          false, true)},
                {PdfSectionId.ExternalContent , new SectionDetails(PdfSectionId.ExternalContent , "External Content",  false, true)}
            };

        public BindingList<SectionDetails> ObjectOrder { get; } = new BindingList<SectionDetails>();

        public event PropertyChangedEventHandler PropertyChanged;
        public void FirePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class SectionDetails : INotifyPropertyChanged
    {
        /// <summary>
        /// The chained constructor runs first and sets IsSpecial to false; this body then overrides
        /// it to true.
        /// </summary>
        public SectionDetails(PdfSectionId sectionId, string name) : this(sectionId, name, false, true)
        {
            IsSpecial = true;
        }

        public SectionDetails(PdfSectionId sectionId, string name, bool attach, bool embed)
        {
            SectionId = sectionId;
            Name = name;
            this.attach = attach;
            this.embed = embed;
            IsSpecial = false;
        }

        public PdfSectionId SectionId { get; }

        public bool IsSpecial { get; }

        bool embed;
        /// <summary>
        /// The setters raise change notifications only when the value actually changes.
        /// </summary>
        public bool Embed
        {
            get { return embed; }
            set
            {
                if (embed == value)
                    return;
                embed = value;
                FirePropertyChanged("Embed");
            }
        }

        bool attach;
        public bool Attach
        {
            get { return attach; }
            set
            {
                if (attach == value)
                    return;
                attach = value;
                FirePropertyChanged("Attach");
            }
        }

        public string Name { get; }

        public List<string> FileNames { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        public void FirePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Interaction logic for ObjectOrderControl.xaml
    /// </summary>
    public partial class ObjectOrderControl : UserControl
    {
        public ObjectOrderControl()
        {
            InitializeComponent();
        }

        public ObjectOrderViewModel ViewModel
        {
            get { return (ObjectOrderViewModel) DataContext; }
            set { DataContext = value; }
        }

        void HandleMoveUp(object sender, RoutedEventArgs e)
        {
            MoveSelection(-1);
        }

        void HandleMoveDown(object sender, RoutedEventArgs e)
        {
            MoveSelection(+1);
        }

        /// <summary>
        /// Clamps the target index to the list's bounds, so a move past either end leaves the item
        /// in place. For example, with five sections and the last one selected, index 4 plus 1
        /// gives 5, which is clamped to 4. The item is removed and then inserted at that index. If
        /// SelectedSection still holds this section, the final assignment does nothing, because the
        /// setter ignores an unchanged value.
        /// </summary>
        void MoveSelection(int delta)
        {
            var section = ViewModel.SelectedSection;
            if (section == null)
                return;
            // IndexOf returns -1 when the section is not in the list, and RemoveAt(-1) then
            // throws.
            var index = ViewModel.ObjectOrder.IndexOf(section);
            var newIndex = index + delta;
            if (newIndex < 0)
                newIndex = 0;
            if (newIndex >= ViewModel.ObjectOrder.Count)
                newIndex = ViewModel.ObjectOrder.Count - 1;
            ViewModel.ObjectOrder.RemoveAt(index);
            ViewModel.ObjectOrder.Insert(newIndex, section);
            ViewModel.SelectedSection = section;
        }
    }
}
