/*
 * Holds the state of the PDF settings dialog: file paths, attach/embed flags, the list of external
 * files, validation flags and help text. Each of these raises PropertyChanged for binding. The
 * owner of the view model assigns the button behaviour as Action delegates, and the control's
 * click handlers just call them. The control listens to the view model's changes and shows or
 * hides the external-content controls according to IsExpanded.
 */
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Selmevex.Core.Solidworks.Addin
{
    public class PdfSettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// ShortName is derived from the stored path with Path.GetFileName. For example,
        /// "docs\part.step" gives "part.step".
        /// </summary>
        public class FileItem
        {
            public FileItem(string fileName)
            {
                FileName = fileName;
            }
            public string FileName { get; }
            public string ShortName
            {
                get
                {
                    return System.IO.Path.GetFileName(FileName);
                }
            }
        }
        FileItem selectedItem;
        bool attach;
        bool embed;
        public event PropertyChangedEventHandler PropertyChanged;
        public BindingList<FileItem> Items { get; } = new BindingList<FileItem>();

        string outputFile;
        /// <summary>
        /// Unlike IsExpanded, this setter and most others here raise PropertyChanged even when the
        /// value is unchanged.
        /// </summary>
        public string OutputFile
        {
            get { return outputFile; }
            set
            {
                outputFile = value;
                OnPropertyChanged("OutputFile");
            }
        }

        string templateFile;
        public string TemplateFile
        {
            get { return templateFile; }
            set
            {
                templateFile = value;
                OnPropertyChanged("TemplateFile");
            }
        }

        bool rememberOutputLocation;
        public bool RememberOutputLocation
        {
            get { return rememberOutputLocation; }
            set
            {
                rememberOutputLocation = value;
                OnPropertyChanged("RememberOutputLocation");
            }
        }

        public bool Attach
        {
            get { return attach; }
            set
            {
                attach = value;
                OnPropertyChanged("Attach");
            }
        }
        public bool Embed
        {
            get { return embed; }
            set
            {
                embed = value;
                OnPropertyChanged("Embed");
            }
        }

        public FileItem SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        bool isExpanded;
        /// <summary>
        /// The equality guard means setting IsExpanded to its current value raises no event, and
        /// the control's visibility handler is not run for it.
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (value == isExpanded)
                    return;
                isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Collection.Remove returns false rather than throwing when selectedItem is null or not in
        /// the list. SelectedItem is not cleared after the removal.
        /// </summary>
        public void RemoveSelectedItem()
        {
            Items.Remove(selectedItem);
        }

        /// <summary>
        /// The dialog's owner must assign these delegates before the matching button is clicked;
        /// the click handlers invoke them directly, so a null delegate throws
        /// NullReferenceException.
        /// </summary>
        public System.Action HandleOutputFileButton { get; set; }
        public System.Action HandleTemplateFileButton { get; set; }
        public System.Action HandleExternalFileButton { get; set; }
        public System.Action HandleOkButton { get; set; }


        /// <summary>
        /// These flags and help labels are only stored and announced here; whatever sets them lies
        /// outside this class.
        /// </summary>
        bool isOutputFileBad;
        public bool IsOutputFileBad
        {
            get { return isOutputFileBad; }
            set
            {
                isOutputFileBad = value;
                OnPropertyChanged("IsOutputFileBad");
            }
        }
        bool isTemplateFileBad;
        public bool IsTemplateFileBad
        {
            get { return isTemplateFileBad; }
            set
            {
                isTemplateFileBad = value;
                OnPropertyChanged("IsTemplateFileBad");
            }
        }

        bool isExternalContentBad;
        public bool IsExternalContentBad
        {
            get { return isExternalContentBad; }
            set
            {
                isExternalContentBad = value;
                OnPropertyChanged("IsExternalContentBad");
            }
        }

        bool isOk;
        public bool IsOk
        {
            get { return isOk; }
            set
            {
                isOk = value;
                OnPropertyChanged("IsOk");
            }
        }

        string outputFileHelpLabel;
        public string OutputFileHelpLabel
        {
            get { return outputFileHelpLabel; }
            set
            {
                outputFileHelpLabel = value;
                OnPropertyChanged("OutputFileHelpLabel");
            }
        }
        string templateFileHelpLabel;
        public string TemplateFileHelpLabel
        {
            get { return templateFileHelpLabel; }
            set
            {
                templateFileHelpLabel = value;
                OnPropertyChanged("TemplateFileHelpLabel");
            }
        }
        string externalContentHelpLabel;
        public string ExternalContentHelpLabel
        {
            get { return externalContentHelpLabel; }
            set
            {
                externalContentHelpLabel = value;
                OnPropertyChanged("ExternalContentHelpLabel");
            }
        }

    }

    /// <summary>
    /// Interaction logic for PdfSettingsControl.xaml
    /// </summary>
    public partial class PdfSettingsControl : UserControl
    {
        public PdfSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The setter subscribes to the view model's changes each time it is called; a model
        /// assigned earlier stays subscribed. Visibility is first synced only at the next
        /// PropertyChanged, not when the model is assigned. Assigning null sets DataContext and
        /// then throws when subscribing.
        /// </summary>
        public PdfSettingsViewModel ViewModel
        {
            get { return (PdfSettingsViewModel) DataContext; }
            set
            {
                DataContext = value;
                value.PropertyChanged += value_PropertyChanged;
            }
        }

        /// <summary>
        /// Runs on every property change, whatever the property name, and recomputes visibility
        /// from IsExpanded. Hidden keeps each element's layout space, unlike Collapsed.
        /// </summary>
        void value_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (ViewModel.IsExpanded)
            {
                showMoreButton.Visibility = Visibility.Hidden;
                externalContent.Visibility = Visibility.Visible;
                externalContentButton.Visibility = Visibility.Visible;
                externalContentLabel.Visibility = Visibility.Visible;
                externalContentHelpLabel.Visibility = Visibility.Visible;
            }
            else
            {
                showMoreButton.Visibility = Visibility.Visible;
                externalContent.Visibility = Visibility.Hidden;
                externalContentButton.Visibility = Visibility.Hidden;
                externalContentLabel.Visibility = Visibility.Hidden;
                externalContentHelpLabel.Visibility = Visibility.Hidden;
            }
        }

        void HandleExternalFileButton(object sender, RoutedEventArgs routedEventArgs)
        {
            ViewModel.HandleExternalFileButton();
        }

        /// <summary>
        /// Delete and Backspace both remove the selected file. Marking the event handled stops the
        /// key from being processed further.
        /// </summary>
        void HandleListKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                ViewModel.RemoveSelectedItem();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only expands the section; nothing in this control sets IsExpanded back to false.
        /// </summary>
        void HandleShowMoreButton(object sender, RoutedEventArgs e)
        {
            ViewModel.IsExpanded = true;
        }

        void HandleOutputFileButton(object sender, RoutedEventArgs e)
        {
            ViewModel.HandleOutputFileButton();
        }

        void HandleTemplateFileButton(object sender, RoutedEventArgs e)
        {
            ViewModel.HandleTemplateFileButton();
        }

        void HandleOkButton(object sender, RoutedEventArgs e)
        {
            ViewModel.HandleOkButton();
        }
    }
}
