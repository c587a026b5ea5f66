/*
 * Carries a selection change to event handlers as a change type plus the items added and removed.
 * Both sets are copied into private lists and exposed only through read-only views.
 */
using System;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.Utility;

public class SelectionChangedEventArgs<ItemType> : EventArgs
{
	readonly List<ItemType> addedItems = [];
	readonly List<ItemType> removedItems = [];

	public SelectionChangedEventArgs(SelectionChangeType changeType, ItemType addedItem)
	{
		ChangeType = changeType;
		// This form records a single added item, so RemovedItems stays empty.
		addedItems.Add(addedItem);
	}

	public SelectionChangedEventArgs(SelectionChangeType changeType, IEnumerable<ItemType> addedItems, IEnumerable<ItemType> removedItems)
	{
		ChangeType = changeType;
		this.addedItems.AddRange(addedItems);
		this.removedItems.AddRange(removedItems);
	}

	public SelectionChangeType ChangeType { get; }

	public IList<ItemType> AddedItems
	{
		// AsReadOnly wraps the list, so handlers cannot add or remove items through it.
		get { return addedItems.AsReadOnly(); }
	}

	public IList<ItemType> RemovedItems
	{
		get { return removedItems.AsReadOnly(); }
	}
}
