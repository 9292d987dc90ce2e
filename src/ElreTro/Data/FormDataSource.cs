using System.Collections.ObjectModel;
using System;
using System.Collections.Generic;
using System.Linq;


namespace ElreTro.Data
{



	// FormPageGroup representa un grupo de secciones de diferente tipos con elementos de formulario múltiple
	// FormDataSource prepara y gestiona la navegación de la estructura que representa el formulario completo

	/// <summary>
	/// Models a grouped list of <see cref="FormPageItem"/> instances.
	/// </summary>
	public class FormPageGroup : FormPageItem
	{
		/// <summary>
		/// Keeps TopItems in step with Items from construction on, so items must be added through
		/// Items and never to TopItems directly.
		/// </summary>
		public FormPageGroup(string uniqueId, string title)
			: base(uniqueId, title)
		{
			this.Items.CollectionChanged += ItemsCollectionChanged;
		}

		/// <summary>
		/// Mirrors each change to Items onto TopItems so TopItems always equals the first 12
		/// entries of Items, in order.
		/// </summary>
		private void ItemsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Provides a subset of the full items collection to bind to from a GroupedItemsPage
			// for two reasons: GridView will not virtualize large items collections, and it
			// improves the user experience when browsing through groups with large numbers of
			// items.
			//
			// A maximum of 12 items are displayed because it results in filled grid columns
			// whether there are 1, 2, 3, 4, or 6 rows displayed

			switch (e.Action)
			{
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
					// When an item is added, update the TopItems collection
					if (e.NewStartingIndex < 12)
					{
						// Inserting at the same index keeps the order; if TopItems was already
						// full, the pushed-out item sits at index 12 and is dropped next.
						TopItems.Insert(e.NewStartingIndex, Items[e.NewStartingIndex]);
						if (TopItems.Count > 12)
						{
							TopItems.RemoveAt(12);
						}
					}
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
					if (e.OldStartingIndex < 12 && e.NewStartingIndex < 12)
					{
						// Move inside the top items
						this.TopItems.Move(e.OldStartingIndex, e.NewStartingIndex);
					}
					else if (e.OldStartingIndex < 12)
					{
						// Move from the top items to outside the top items: remove from top,
						// add the new last item
						TopItems.RemoveAt(e.OldStartingIndex);
						// After the move Items[11] is the item that slid up into the last preview
						// slot; this assumes Items still has at least 12 entries.
						TopItems.Add(Items[11]);
					}
					else if (e.NewStartingIndex < 12)
					{
						// Move from outside the top items to the top items: add to top, remove
						// the old last item
						TopItems.Insert(e.NewStartingIndex, Items[e.NewStartingIndex]);
						// The insert left 13 entries, so the old 12th one is dropped to restore
						// the limit.
						TopItems.RemoveAt(12);
					}
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
					if (e.OldStartingIndex < 12)
					{
						// Remove from inside the top items: remove from top, add new last item
						// (which could be nothing if there are no items left)
						TopItems.RemoveAt(e.OldStartingIndex);
						// A 13th item existed before the removal only if 12 or more remain, and it
						// now sits at Items[11]; with fewer, the preview just shrinks.
						if (Items.Count >= 12)
						{
							TopItems.Add(Items[11]);
						}
					}
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
					if (e.OldStartingIndex < 12)
					{
						// Replace keeps the count, so only the slot at the same index changes.
						TopItems[e.OldStartingIndex] = Items[e.OldStartingIndex];
					}
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
					TopItems.Clear();
					// Rebuilds from scratch, taking min(Items.Count, 12) entries; an empty Items
					// leaves TopItems empty.
					while (TopItems.Count < Items.Count && TopItems.Count < 12)
					{
						TopItems.Add(Items[TopItems.Count]);
					}
					break;
			}
		}

		private ObservableCollection<FormPageItem> _items = new ObservableCollection<FormPageItem>();
		public ObservableCollection<FormPageItem> Items
		{
			get { return this._items; }
		}

		private ObservableCollection<FormPageItem> _topItem = new ObservableCollection<FormPageItem>();
		public ObservableCollection<FormPageItem> TopItems
		{
			get { return this._topItem; }
		}
	}

	/// <summary>
	/// Provides access to the business logic of a form
	/// </summary>
	public class FormDataSource 
	{
		#region Grupo de información
		// Creando un grupo de secciones de diferente tipos con elementos de formulario múltiple
		private ObservableCollection<FormPageGroup> _allGroups = new ObservableCollection<FormPageGroup>();
		public ObservableCollection<FormPageGroup> AllGroups
		{
			get
			{
				ObservableCollection<FormPageGroup> temp;
				// The lock only guards the read of the reference; callers that enumerate the
				// returned collection do so outside it.
				lock (GetLockObject())
				{
					temp = this._allGroups;
				};
				return temp;
			}
		}
		public IEnumerable<FormPageGroup> GetGroups(string uniqueId)
		{
			lock (GetLockObject())
			{
				// Throws on any other id, and throws on a null id because Equals is called on it.
				if (!uniqueId.Equals("AllGroups")) throw new ArgumentException("Only 'AllGroups' is supported as a collection of groups");

				return this.AllGroups;
			};
		}

		public FormPageGroup GetGroup(string uniqueId)
		{
			lock (GetLockObject())
			{
				// Both lookups return null when no group or item matches and also when more than
				// one does, so a duplicate id behaves like a missing one.
				var matches = this.AllGroups.Where((group) => group.UniqueId.Equals(uniqueId));
				if (matches.Count() == 1) return matches.First();
				return null;
			};
		}
		#endregion

		#region Gestionar imformación
		public IEnumerable<FormPageGroup> GetGroups()
		{
			lock (GetLockObject())
			{
				return this.AllGroups;
			}
		}
		
		public FormPageItem GetItem(string uniqueId)
		{
			lock (GetLockObject())
			{
				// Simple linear search is acceptable for small data sets
				var matches = this.AllGroups.SelectMany(group => group.Items).Where((item) => item.UniqueId.Equals(uniqueId));
				if (matches.Count() == 1) return matches.First();
				return null;
			};
		}
		#endregion

		/// <summary>
		/// Static, so one lock is shared by every FormDataSource instance.
		/// </summary>
		private static object LockObject = new Object();

		public static object GetLockObject()
		{
			return LockObject;
		}
	}
}
