using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Threading;
using CefSharp;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Animation;
using Selmevex.Core.Framework.Utility;
using IScriptDocument = Selmevex.Core.Framework.Documents.IScriptDocument;

namespace Selmevex.Core.Workstation.Controllers
{
    /// <summary>
    /// The Workstation's shortcut keys, in the tree, the 3D view and the window: each runs a
    /// command of the state table on the window's thread. Ctrl+A selects every occurrence of the
    /// document and Escape clears the selection.
    /// </summary>
    public class KeyHandlerWpf : IKeyHandler
    {
        private static readonly Dictionary<Keys, string> Commands = new Dictionary<Keys, string>
        {
            { Keys.Delete, "Trans_Context_ApplyDeleteAction" },
            { Keys.Control | Keys.S, "Trans_SaveProject" },
            { Keys.Control | Keys.N, "Trans_NewProject" },
            { Keys.Control | Keys.O, "Trans_OpenProject" },
            { Keys.Home, "Trans_ZoomToExtents" }
        };

        private readonly IScriptDocument stateTable;
        private readonly Dispatcher dispatcher;

        public KeyHandlerWpf(IScriptDocument stateTable, Dispatcher dispatcher)
        {
            this.stateTable = stateTable;
            this.dispatcher = dispatcher;
        }

        public bool IsKeyHandled(Keys keys) =>
            keys == (Keys.Control | Keys.A) || keys == Keys.Escape || (Commands.TryGetValue(keys, out var name) && stateTable.GetCommandInstance(name) != null);

        public bool HandleKeys(Keys keys)
        {
            if (!IsKeyHandled(keys))
                return false;
            if (dispatcher != null && !dispatcher.CheckAccess())
                return (bool)dispatcher.Invoke(new Func<bool>(() => HandleKeys(keys)));

            var selection = stateTable.GetVariable(VariableNames.CoreSelectionList) as IBasicSelection;
            switch (keys)
            {
                case Keys.Control | Keys.A:
                    var product = (stateTable.GetVariable(VariableNames.ProjectDoc) as ICadDocument)?.GetProduct();
                    if (selection == null || product == null)
                        return false;
                    selection.MakeCurrentSelectionAndEliminateDuplicates(product.OccurrencesNotDeleted.Where(o => o.Parent != null).Select(RichSelection.MakeSelectedItemFromOccurrence));
                    return true;
                case Keys.Escape:
                    if (selection == null || selection.Count == 0)
                        return false;
                    selection.Clear();
                    return true;
            }

            var command = stateTable.GetCommandInstance(Commands[keys]);
            if (!command.CanExecute)
                return false;
            return stateTable.ExecuteCommand(command).Success;
        }
    }

    /// <summary>
    /// Takes the files dragged onto the 3D view's browser, which the window opens when they are
    /// dropped (the view's FileDropEvent); other drags, which would make the page navigate, are
    /// cancelled.
    /// </summary>
    public class AcwDragHandler : IDragHandler
    {
        /// <summary>
        /// The files of the last drag onto the view.
        /// </summary>
        public IList<string> FileNames { get; private set; } = new List<string>();

        public bool OnDragEnter(IWebBrowser chromiumWebBrowser, IBrowser browser, IDragData dragData, DragOperationsMask mask)
        {
            FileNames = dragData.IsFile ? dragData.FileNames.ToList() : new List<string>();
            return !dragData.IsFile;
        }
    }

    /// <summary>
    /// A timer ticking on the window's thread every given number of milliseconds, which drives
    /// the animation engine.
    /// </summary>
    public class UiTimer : IUiTimer
    {
        private readonly DispatcherTimer timer;

        public UiTimer(int intervalMilliseconds)
        {
            timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(intervalMilliseconds) };
            timer.Tick += (sender, e) => Tick?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> Tick;

        public bool Enabled => timer.IsEnabled;

        public void Start() => timer.Start();

        public void Stop() => timer.Stop();
    }
}
