/*
 * Keeps the list of user-defined views, and the view queries attached to each, in the view model
 * in step with the CAD product and script document, and turns edits on that list into changes on
 * the script document. The constructor connects view-model callbacks, script commands, and
 * renderer, selection and broker events. Broker events for new documents, loads, undo and redo
 * call Update, which adds, removes, refreshes and reorders ViewItem entries to match the product's
 * views. Renderer change events mark the current view dirty through the ViewSelection object
 * stored in the command container, and changes to that object copy the flag onto the selected
 * item. Delete, capture, rename and query edits change the script document, regenerate it and set
 * the IsProjectSaved variable to false.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Applications;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Workstation.Commands;
using Selmevex.Core.Workstation.Interfaces;
using Selmevex.Core.Workstation.LegacyCommands;
using DevExpress.Data.Extensions;

namespace Selmevex.Core.Workstation.Controllers
{
  public class ViewsController
  {
    private readonly ICadBaseController _appController;
    private readonly ICoreRenderer _renderer;
    private readonly IBasicSelection _selection;
    private readonly ViewFactory _viewFactory = new ViewFactory();
    /// <summary>
    /// True only while the parameterless UpdateQueryList runs; ViewQuery_PropertyChanged returns
    /// early while it is set, so query item changes raised during the rebuild are not written back
    /// to the script.
    /// </summary>
    private bool _ignoreQuerySelection;
    private readonly IUserInputService _userInputService;
    /// <summary>
    /// Injected selection used by Delete, Capture and RemovedQueryFromView; the other methods go
    /// through the ViewSelection property, which reads the object stored in the command container.
    /// </summary>
    private readonly ViewSelection _viewSelection;
    private readonly ITreeObjectProvider _treeObjectProvider;
    private readonly ICoreWindowManager _windowManager;

    private readonly ViewsViewModel _viewModel = new ViewsViewModel();

    public ViewsController(IViewsView viewsView, ICadBaseController appController, ICoreRenderer renderer,
      IBasicSelection selection, ICommand resetViewCommand, IUserInputService userInputService,
      ViewSelection viewSelection, ITreeObjectProvider treeObjectProvider, ICoreWindowManager windowManager)
    {
      // The view model calls back into this controller for clicks, drag reorders and update
      // requests through these delegates.
      ViewModel.PropertyChanged += Model_PropertyChanged;
      ViewModel.ClickedSelected = item => SetActiveTreeView(item);
      ViewModel.Reorder = (oldView, newView) => ItemsReordered(oldView, newView);
      ViewModel.Update = () => Update(false);
      appController.BrokeredEvent += AppController_BrokeredEvent;
      this._renderer = renderer;
      _selection = selection;
      _appController = appController;
      _userInputService = userInputService;
      _viewSelection = viewSelection;
      _treeObjectProvider = treeObjectProvider;
      _windowManager = windowManager;

      // Commands registered in the script's command container are wrapped with the view's
      // dispatcher, while add, delete, rename and the query add and remove commands are local
      // delegates that call this class directly.
      var script = appController.CommandContainer;
      System.Windows.Input.ICommand deleteAction = new DumbCommandWithParameter(obj => Delete(obj));

      ICommand toggleDefaultAction = script.AddCommand("Trans_ToggleViewAsDefault", new ToggleViewAsDefaultCommand());
      ICommand captureAction = script.AddCommand("Trans_UpdateView", new UpdateViewCommand());
      ICommand goToAction = script.AddCommand("Trans_GoToCameraPosition", new GoToCameraPositionCommand());
      ICommand selectPlacedAction =
        script.AddCommand("Trans_SelectAllPlacedOccurrencesInView", new SelectAllPlacedOccurrencesInViewCommand());
      ICommand selectHiddenAction =
        script.AddCommand("Trans_SelectAllHiddenEntitiesInView", new SelectAllHiddenEntitiesInViewCommand());
      ICommand showNumericCameraEditorAction = script.AddCommand("Trans_ShowNumericCameraEditorCommand",
        new ShowNumericCameraEditorCommand(ViewModel));

      ViewModel.AddCommand = new DumbCommand(Capture);
      ViewModel.CaptureCommand = new CoreCommandWrapper(script, captureAction, viewsView.Dispatcher);
      ViewModel.DeleteCommand = deleteAction;
      ViewModel.SetAsDefaultCommand = new CoreCommandWrapper(script, toggleDefaultAction, viewsView.Dispatcher);
      ViewModel.RenameCommand = new DumbCommandWithParameter(Rename);
      ViewModel.GoToCameraPositionCommand = new CoreCommandWrapper(script, goToAction, viewsView.Dispatcher);
      ViewModel.SelectPlacedOccurrencesCommand = new CoreCommandWrapper(script, selectPlacedAction, viewsView.Dispatcher);
      ViewModel.SelectHiddenOccurrencesCommand =
        new CoreCommandWrapper(script, selectHiddenAction, viewsView.Dispatcher);
      ViewModel.ResetViewCommand = new CoreCommandWrapper(script, resetViewCommand, viewsView.Dispatcher);
      ViewModel.ShowNumericCameraEditorCommand =
        new CoreCommandWrapper(script, showNumericCameraEditorAction, viewsView.Dispatcher);
      ViewModel.Edit3DViewCommand = new Update3DViewCommand(_renderer);
      ViewModel.AddQueryToViewCommand = new DumbCommandWithParameter(AddQueryToView);
      ViewModel.RemoveQueryFromViewCommand = new DumbCommandWithParameter(RemovedQueryFromView);
      ViewModel.CleanupContextItemsAction += CleanupContextItems;
      ViewModel.RenderView = renderer;
      viewsView.ViewModel = ViewModel;
      // Starts with no context view by storing InvalidId in the ContextView variable.
      SetLatestHoveredView(ViewId.InvalidId);
      // The command container must already hold a ViewSelection under that name here, because a
      // missing variable yields null and the subscription then throws.
      ViewSelection.PropertyChanged += ViewSelection_PropertyChanged;
      selection.SelectionChanged += Selection_SelectionUpdated;
      renderer.PropertyChanged += Renderer_PropertyChanged;

      renderer.EntityVisibilityChanged += Renderer_EntityVisibilityChanged;
      renderer.PlacementDirty += Renderer_PlacementDirty;
      renderer.BoxCrossSectionDirty += Renderer_BoxCrossSectionDirty;
      renderer.AddedAnnotation += Renderer_AddedAnnotation;
      renderer.AddedOverlayTextBox += Renderer_AddedOverlayTextBox;
      renderer.ViewColorDirty += Renderer_ViewColorDirty;
    }

    /// <summary>
    /// A new document gets an incremental update. Model and project loads reset the view model and
    /// rebuild the available query list before Update(true), so view query items can resolve their
    /// SelectedQuery against the new list. Event types not listed are ignored.
    /// </summary>
    private void AppController_BrokeredEvent(object? sender, BrokeredEventArgs e)
    {
      switch (e.EventType)
      {
        case BrokeredEventType.NewDocument:
          Update(false);
          break;
        case BrokeredEventType.QueriesChanged:
          UpdateQueryList();
          break;
        case BrokeredEventType.ModelLoad:
        case BrokeredEventType.ProjectLoad:
          _viewModel.OnDocumentReplaced(this, null);
          UpdateQueryList();
          Update(true);
          break;
        case BrokeredEventType.Undo:
        case BrokeredEventType.Redo:
          Update(true);
          break;
      }
    }

    /// <summary>
    /// Syncs AvailableViewQueries with the product's View-category queries. Existing item objects
    /// are kept and renamed in place instead of being replaced, which keeps SelectedQuery
    /// references held by ViewQueryItem entries pointing at items still in the list.
    /// </summary>
    private void UpdateQueryList()
    {
      _ignoreQuerySelection = true;
      var cadDocument = _appController.CadDocument;
      if (cadDocument is null)
      {
        ViewModel.AvailableViewQueries.Clear();
        _ignoreQuerySelection = false;
        return;
      }
      var queries = cadDocument.GetProduct().Queries
        .Where(query => query.Category == QueryCategory.View)
        .Select(q => new AvailableViewQueryItem(q.Id, q.Name)).ToArray();

      var queryData = new HashSet<AvailableViewQueryItem>(queries);

      // Remove any available queries not present anymore
      foreach (var existingQuery in ViewModel.AvailableViewQueries.ToArray())
      {
        if (!queryData.Contains(existingQuery))
          ViewModel.AvailableViewQueries.Remove(existingQuery);
      }

      // Ids in the list must be unique, since ToDictionary throws on a duplicate key.
      var lookup = ViewModel.AvailableViewQueries.ToDictionary(q => q.Id, q => q);
      // A HashSet gives no ordering, so new queries are appended in arbitrary order; the loop
      // below restores the product's order.
      foreach (var query in queryData)
      {
        if (lookup.TryGetValue(query.Id, out var existingQueryItem))
        {
          existingQueryItem.Name = query.Name;
          continue;
        }

        ViewModel.AvailableViewQueries.Add(query);
      }

      // Moves each query to the position it has in the product. Example: list [B, A] and queries
      // [A, B]; at i = 0, B is not A, so A is found at index 1 and moved to 0, giving [A, B], and
      // i = 1 then matches.
      for (int i = 0; i < queries.Length; i++)
      {
        if (ViewModel.AvailableViewQueries[i].Id != queries[i].Id)
        {
          // Move
          int existingItemIndex =
            ViewModel.AvailableViewQueries.FindIndex((AvailableViewQueryItem q) => q.Id == queries[i].Id);
          var itemToMove = ViewModel.AvailableViewQueries[existingItemIndex];
          ViewModel.AvailableViewQueries.RemoveAt(existingItemIndex);
          ViewModel.AvailableViewQueries.Insert(i, itemToMove);
        }
      }

      _ignoreQuerySelection = false;
    }

    /// <summary>
    /// Does nothing while a command is running. Clears the flag only on the first item marked as
    /// the context item, so ViewItem_PropertyChanged can reset the ContextView variable.
    /// </summary>
    private void CleanupContextItems()
    {
      if (ViewModel.CommandExecuting)
        return;

      foreach (ViewItem viewItem in ViewModel.ViewItems)
        if (viewItem.IsContextItem)
        {
          viewItem.IsContextItem = false;
          return;
        }
    }

    /// <summary>
    /// The script document holds the authoritative order; Update(false) then moves the UI items to
    /// match it.
    /// </summary>
    private void ItemsReordered(ViewItem? oldView, ViewItem? newView)
    {
      if (oldView is null || newView is null)
        return;

      _appController.CadScriptDocument.ReorderViews(oldView.ViewId, newView.ViewId);

      Update(false);
    }

    /// <summary>
    /// Reacts only to SelectedItem changes: it applies the selection, then clears every item's
    /// dirty flag.
    /// </summary>
    private void Model_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(ViewsViewModel.SelectedItem))
      {
        OnItemClickedSelected(ViewModel.SelectedItem);
        ResetViewDirtyItems();
      }
    }


    /// <summary>
    ///   Clear all the IsDirty bools
    /// </summary>
    private void ResetViewDirtyItems()
    {
      foreach (ViewItem item in ViewModel.ViewItems)
        item.IsDirty = false;
    }

    /// <summary>
    /// Only a single selected child occurrence is handled. Its view occurrence tells ViewSelection
    /// which view and which parent tree node it belongs to. The code assumes the occurrence has a
    /// parent.
    /// </summary>
    private void Selection_SelectionUpdated(object? sender,
      SelectionChangedEventArgs<ISelectedItem> selectionChangedEventArgs)
    {
      if (_selection.Count == 1)
      {
        var selectedItems = _selection.GetFilteredItems(EntityType.ChildOccurrence).ToArray();
	      if (selectedItems.Length == 1 && selectedItems[0] is SelectedChildOccurrenceItem occItem)
	      {
		      var cadOccurrence = _appController.CadProduct.GetViewOccurrenceById(occItem.EntityId);
		      if (cadOccurrence is not null)
		      {
			      ViewSelection.SetTreeViewId(cadOccurrence.View.ViewId, cadOccurrence.Parent!.Id);
		      }
	      }
      }
    }

    /// <summary>
    /// Only the selected item receives the dirty flag; other items keep theirs.
    /// </summary>
    private void ViewSelection_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "IsViewDirty")
      {
        if (ViewModel.SelectedItem is not null)
          ViewModel.SelectedItem.IsDirty = ViewSelection.IsViewDirty;
      }
    }

    private void Renderer_ViewColorDirty(object? sender, EventArgs e)
    {
      SetViewDirty(true);
    }

    private void Renderer_AddedOverlayTextBox(object? sender, EventArgs e)
    {
      SetViewDirty();
    }

    private void Renderer_AddedAnnotation(object? sender, EventArgs e)
    {
      SetViewDirty();
    }

    private void Renderer_BoxCrossSectionDirty(object? sender, EventArgs e)
    {
      SetViewDirty();
    }

    private void Renderer_PlacementDirty(object? sender, EventArgs e)
    {
      SetViewDirty();
    }

    /// <summary>
    /// Camera changes count only when the renderer is not switching views, so applying a saved view
    /// does not mark it as changed.
    /// </summary>
    private void Renderer_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (!_renderer.ChangingView && e.PropertyName == "CameraSettings")
        SetViewDirty();
    }

    /// <summary>
    /// Visibility changes made while switching views are ignored, for the same reason as camera
    /// changes.
    /// </summary>
    private void Renderer_EntityVisibilityChanged(object? sender, EntityVisibilityChangedEventArgs e)
    {
      if (!e.ChangingView)
        SetViewDirty();
    }

    private void SetViewDirty(bool isDirty = true)
    {
      ViewSelection.IsViewDirty = isDirty;
    }

    /// <summary>
    /// Re-read from the command container on every access. The cast throws if a different type is
    /// stored under this name.
    /// </summary>
    private ViewSelection ViewSelection
      => (ViewSelection)_appController.CommandContainer.GetVariable("ViewSelection")!;

    public ViewsViewModel ViewModel => _viewModel;

    /// <summary>
    /// The ContextView variable holds the view the user is acting on through its context item.
    /// InvalidId clears it.
    /// </summary>
    private void SetLatestHoveredView(ViewId viewId)
    {
      _appController.CommandContainer.SetVariable("ContextView", viewId);
    }

    /// <summary>
    /// Returns without changes when there is no product. The initializing flag keeps Updating set
    /// for the pass, which makes OnItemClickedSelected ignore selection changes caused by the list
    /// edits. The pass updates existing items, adds new ones, removes vanished ones, then reorders.
    /// </summary>
    public void Update(bool initializing)
    {
      var product = _appController.CadProduct;
      if (product is null)
        return;
      ViewModel.Updating = initializing;
      ViewItem? currentView = null;

      // ViewIds must be unique in the list, since ToDictionary throws on a duplicate key.
      var lookup = ViewModel.ViewItems.ToDictionary(v => v.ViewId, v => v);

      var existingViews = product.UserDefinedViews.ToArray();

      var existingViewIds = new HashSet<ViewId>(existingViews.Select(v => v.ViewId));

      foreach (var existingView in existingViews)
      {
        if (!lookup.TryGetValue(existingView.ViewId, out var item))
        {
          AddViewItem(existingView, ref currentView);
          continue;
        }

        item.IsDefault = existingView.IsDefault;
        item.ViewName = existingView.PublishedName;
        bool isCurrentView = ViewSelection.ViewId == existingView.ViewId;
        // Only the view currently held by ViewSelection can show as dirty.
        item.IsDirty = isCurrentView && ViewSelection.IsViewDirty;
        UpdateQueryList(existingView, item);
      }

      // Iterates over a copy because RemoveViewItem changes the collection.
      foreach (var item in ViewModel.ViewItems.ToArray())
      {
        if (existingViewIds.Contains(item.ViewId))
          continue;
        item.PropertyChanged -= ViewItem_PropertyChanged;
        RemoveViewItem(item);
      }

      // Ensure that the ordering of the UI follows the ordering of the entity
      for (int i = 0; i < existingViews.Length; i++)
      {
        if (ViewModel.ViewItems[i].ViewId != existingViews[i].ViewId)
        {
          ViewModel.Updating = true;
          int existingItemIndex =
            ViewModel.ViewItems.FindIndex(v => v.ViewId == existingViews[i].ViewId);
          var itemToMove = ViewModel.ViewItems[existingItemIndex];
          ViewModel.ViewItems.RemoveAt(existingItemIndex);
          ViewModel.ViewItems.Insert(i, itemToMove);
          ViewModel.Updating = false;
        }
      }

      ViewModel.Updating = false;
    }

    /// <summary>
    /// A new item is dirty only when it is the selected view and ViewSelection is dirty. The
    /// subscription lets context-item changes reach SetLatestHoveredView.
    /// </summary>
    private void AddViewItem(INamedView view, ref ViewItem? currentView)
    {
      var isSelectedView = ViewSelection.ViewId == view.ViewId;
      var isDirty = isSelectedView && ViewSelection.IsViewDirty;
      var item = new ViewItem(view.ViewId, view.PublishedName, view.IsDefault, isDirty, ViewModel);
      UpdateQueryList(view, item);
      item.PropertyChanged += ViewItem_PropertyChanged;
      if (isSelectedView)
        currentView = item;
      ViewModel.ViewItems.Add(item);
    }

    /// <summary>
    /// Matches entries by the pair (query id, opacity), and a missing SelectedQuery counts as id
    /// -1. Example: the view has (5, 100) and the list has (5, 50); (5, 100) is added and (5, 50)
    /// removed, so an opacity change replaces the entry instead of editing it. A repeated pair in
    /// the view matches the same list entry and is added only once.
    /// </summary>
    private void UpdateQueryList(INamedView @namedView, ViewItem item)
    {
      var queries = (namedView.Queries).ToArray();
      foreach (var query in queries)
      {
        if (item.QueryList.FirstOrDefault(existingQuery =>
              (existingQuery.SelectedQuery?.Id ?? -1) == query.QueryActionId && existingQuery.OpacityPercent == query.OpacityPercent) is null)
        {
          // SelectedQuery stays null when the id is not among the available queries, such as -1.
          // It is then written back as -1 by ViewQuery_PropertyChanged.
          ViewQueryItem toSave = new ViewQueryItem(ViewModel, item)
          {
            SelectedQuery = ViewModel.AvailableViewQueries.FirstOrDefault(q => q.Id == query.QueryActionId),
            OpacityPercent = query.OpacityPercent
          };
          toSave.PropertyChanged += ViewQuery_PropertyChanged;
          item.QueryList.Add(toSave);
        }
      }

      // Now the reverse, remove any missing queries
      var queryListToCheck = item.QueryList.ToArray();
      for (int i = 0; i < queryListToCheck.Length; i++)
      {
        if (queries.FirstOrDefault(q =>
              (queryListToCheck[i].SelectedQuery?.Id ?? -1) == q.QueryActionId && queryListToCheck[i].OpacityPercent == q.OpacityPercent) is null)
        {
          queryListToCheck[i].PropertyChanged -= ViewQuery_PropertyChanged;
          item.QueryList.Remove(queryListToCheck[i]);
        }
      }
    }

    /// <summary>
    /// Any property change on any query item rewrites the parent view's whole query set from the UI
    /// list. It then regenerates the script, marks the project unsaved and refreshes the selected
    /// view's override colors.
    /// </summary>
    private void ViewQuery_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (_ignoreQuerySelection)
        return;
      var parentView = ((ViewQueryItem)sender!).Parent;
      var script = _appController.CadScriptDocument;
      var view = script.GetViewById(parentView.ViewId);
      view.ClearQueries();
      foreach (var queryItem in parentView.QueryList)
      {
        view.AddQuery(new ViewQueryInfo(queryItem.SelectedQuery?.Id ?? -1, queryItem.OpacityPercent));
      }

      script.RegenerateScriptWithoutFullRefreshErrorCheck(ECadCommandType.Save, ECadCommandType.Save, new ProgressTracker());
      _appController.SetVariableInCommandContainer("IsProjectSaved", false);
      _renderer.RefreshSelectedViewOverrideColors();
    }

    /// <summary>
    /// Unsubscribes first so the removed item can no longer change the ContextView variable.
    /// </summary>
    private void RemoveViewItem(ViewItem item)
    {
      item.PropertyChanged -= ViewItem_PropertyChanged;
      ViewModel.ViewItems.Remove(item);
    }

    /// <summary>
    /// Removal runs only after the user confirms and goes through ExecuteInBackgroundThread. A
    /// deleted view that was selected is deselected, and Update(false) then drops its item.
    /// </summary>
    private void Delete(object? parameter)
    {
      var view = (ViewItem)parameter!;
      if (_userInputService.AskYesNoQuestion($"Are you sure you want to delete view '{view.ViewName}'?", "Delete View?",
            true))
      {
        CoreCommand.ExecuteInBackgroundThread(progress =>
        {
          _appController.CadScriptDocument.RemoveView(view.ViewId, _appController.CadProduct, progress);
        }, _userInputService, out _);

        if (_viewSelection.ViewId == view.ViewId)
          _viewSelection.ViewId = ViewId.InvalidId;
        _appController.SetVariableInCommandContainer("IsProjectSaved", false);
        Update(false);
      }
    }

    /// <summary>
    /// Refuses to capture when the current view targets entities under collapsed assemblies.
    /// Otherwise it creates a view with the next generated name, refreshes plug-in actions and
    /// selects the new view. It then takes the last list item as the new view and starts renaming
    /// it.
    /// </summary>
    private void Capture()
    {
      if (_appController.CadProduct is null)
        return;
      var canUseCurrentView = _viewFactory.CheckIfCurrentViewCanBeCaptured(_renderer, _treeObjectProvider,
        _appController.CadDocument, _appController.CadScriptDocument);

      if (canUseCurrentView == ViewFactory.Error.CannotTargetEntitiesUnderCollapsedAssembly)
      {
        _userInputService.ShowErrorMessage(
          "Entities under collapsed assemblies cannot be used in views or animations. If you un-collapse the assembly, you will be able to target those entities individually.",
          "Cannot use entities under collapsed assemblies");
        return;
      }

      var newView = _viewFactory.CreateNewViewAndAddToRecipe(_appController.CadProduct.GenerateNextViewName(),
        _appController.CadScriptDocument, _appController.CadDocument, _renderer, _treeObjectProvider,
        new ProgressTracker(), _selection);
      IScriptOutputArgs? refreshResult = null;
      CoreCommand.ExecuteInBackgroundThread(progress =>
      {
        refreshResult = _appController.CadScriptDocument.RefreshPlugInActions(progress);
      }, _userInputService, out _);
      _viewSelection.ViewId = newView.ViewId;
      if (refreshResult is not null && !refreshResult.Success)
        _userInputService.ShowErrorMessage(refreshResult.ErrorMessage);

      Update(false);
      var latest = ViewModel.ViewItems.LastOrDefault();
      if (latest is not null)
      {
        ViewModel.SelectedItem = latest;
        ViewModel.InvokeRenameViewCommand.Execute(latest);
      }

      _appController.SetVariableInCommandContainer("IsProjectSaved", false);
    }


    /// <summary>
    /// The item's ViewName already holds the name typed in the UI. A name used by any other item is
    /// rejected, and the item gets the script's name back. Otherwise the script name is updated,
    /// PublishedName is cleared and the script is regenerated. The context item is cleared at the
    /// end either way.
    /// </summary>
    private void Rename(object? parameter)
    {
      var view = (ViewItem)parameter!;

      var namedView = _appController.CadScriptDocument.GetViewById(view.ViewId);
      if (_viewModel.ViewItems.Any(v => v != view && v.ViewName == view.ViewName))
      {
        _userInputService.ShowErrorMessage(
          $"Unable to change the name of '{namedView.Name}' to '{view.ViewName}' because there is another view with that name.",
          "Duplicate View Name");
        view.ViewName = namedView.Name;
      }
      else
      {
        namedView.Name = view.ViewName;
        namedView.PublishedName = null;
        CoreCommand.ExecuteInBackgroundThread(progress =>
        {
          _appController.CadScriptDocument.RegenerateScriptWithoutFullRefreshErrorCheck(ECadCommandType.Save,
            ECadCommandType.Save, progress.CreateSubtracker());
        }, _userInputService, out _);
        _appController.SetVariableInCommandContainer("IsProjectSaved", false);
      }

      _appController.SetVariableInCommandContainer("IsProjectSaved", false);
      ViewModel.CleanupContextItemsAction();
    }

    /// <summary>
    /// Adds a placeholder query with id -1 at 100 percent opacity. If the ViewQueries window is
    /// hidden and no View-category query exists yet, it opens that window so one can be created.
    /// </summary>
    private void AddQueryToView(object? parameter)
    {
      var view = (ViewItem)parameter!;
      var script = _appController.CadScriptDocument;
      script.GetViewById(view.ViewId).AddQuery(new ViewQueryInfo(-1, 100));
      script.RegenerateScriptWithoutFullRefreshErrorCheck(ECadCommandType.Save, ECadCommandType.Save, new ProgressTracker());
      _appController.SetVariableInCommandContainer("IsProjectSaved", false);

      if (_windowManager.IsWindowHidden("ViewQueries") &&
          script.Queries.All(query => query.Category != QueryCategory.View))
        _windowManager.ShowWindow("ViewQueries");
    }

    /// <summary>
    /// Removes by query id only, using -1 when none is selected, whatever the opacity. Override
    /// colors are refreshed only when the edited view is the selected one.
    /// </summary>
    private void RemovedQueryFromView(object? parameter)
    {
      var queryItem = (ViewQueryItem)parameter!;
      var script = _appController.CadScriptDocument;
      var view = script.GetViewById(queryItem.Parent.ViewId);
      view.RemoveQuery(queryItem.SelectedQuery?.Id ?? -1);
      script.RegenerateScriptWithoutFullRefreshErrorCheck(ECadCommandType.Save, ECadCommandType.Save, new ProgressTracker());
      _appController.SetVariableInCommandContainer("IsProjectSaved", false);

      if (_viewSelection.ViewId == view.ViewId)
        _renderer.RefreshSelectedViewOverrideColors();
    }

    /// <summary>
    /// Keeps the ContextView variable in step with the item flagged as the context item, and clears
    /// it when the flag drops.
    /// </summary>
    private void ViewItem_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "IsContextItem")
      {
        var item = (ViewItem)sender!;
        SetLatestHoveredView(item.IsContextItem ? item.ViewId : ViewId.InvalidId);
      }
    }

    /// <summary>
    /// Ignored while the list is updating, and a null item selects InvalidId. Resetting to
    /// InvalidId first makes the following assignment change the value even when the same view is
    /// chosen again.
    /// </summary>
    private void OnItemClickedSelected(ViewItem? viewItem)
    {
      if (ViewModel.Updating)
        return;
      var id = viewItem?.ViewId ?? ViewId.InvalidId;
      if (ViewSelection.ViewId == id)
        ViewSelection.ViewId = ViewId.InvalidId; // Clear out the other one already select view is deseleced
      ViewSelection.ViewId = id;
    }

    /// <summary>
    /// Acts only when the clicked item is the selected view and the selected item is dirty. It
    /// reapplies the view by selecting it again when the last selection was a view, or otherwise
    /// restores the camera from the saved view.
    /// </summary>
    private void SetActiveTreeView(ViewItem? item)
    {
      if (ViewSelection.ViewId != item!.ViewId || !ViewModel.SelectedItem!.IsDirty)
        return;
      if (ViewSelection.LatestSelectionType == ViewSelection.SelectionType.View)
      {
        OnItemClickedSelected(item);
      }
      else
      {
        var namedView = _appController.CadProduct.GetViewById(item.ViewId);
        _renderer.SetCameraSettings(namedView, true);
      }
    }
  }
}
