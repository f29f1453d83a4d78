using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Special List that allows removal of items while iterating over the collection. Items are removed in a separate step.
    /// </summary>
    [Serializable]
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "MSDN specifically states that it is okay to ignore the warning to use a 'Collection' suffix.")]
    public partial class ListDelayRemove<T> : IList<T>
    {
        /// <summary>
        /// Pairs each item with a deletion flag. Marking an item then changes neither the list's
        /// length nor any index while it is being iterated.
        /// </summary>
        [Serializable]
        private class Pair<U>
        {
            public Pair(U item)
            {
                this.Item = item;
                this.Deleted = false;
            }

            public bool Deleted { get; set; }

            public U Item { get; set; }
        }

        /// <summary>
        /// Marked entries stay in this list until PerformRemove. Until then they still count in
        /// Count, indexes, Contains, IndexOf and Find.
        /// </summary>
        List<Pair<T>> list;

        /// <summary>
        /// Constructor
        /// </summary>
        ///
        public ListDelayRemove()
        {
            list = new List<Pair<T>>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        ///
        public ListDelayRemove(int capacity)
        {
            list = new List<Pair<T>>(capacity);
        }

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        ///
        public void Add(T item)
        {
            list.Add(new Pair<T>(item));
        }

        /// <summary>
        /// Clears the list.
        /// </summary>
        ///
        public void Clear()
        {
            list.Clear();
        }

        /// <summary>
        /// Determines whether this instance contains the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// 	<c>true</c> if the specified item is in the list; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(T item)
        {
            foreach (var p in list)
            {
                if (p.Item.Equals(item))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified item is scheduled to be removed.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// 	<c>true</c> if the specified item is scheduled to be removed; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        /// True will be returned if the item is in the list and scheduled for deletion.
        /// False will be returned for all other cases, including if the item is not in the list.
        /// </remarks>
        public bool IsScheduledToBeRemoved(T item)
        {
            // Only the first equal entry is checked. A marked duplicate further on does not make
            // this true.
            foreach (var p in list)
            {
                if (p.Item.Equals(item))
                {
                    return p.Deleted;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">The item to be removed.</param>
        /// <returns>
        /// True when the item is successfully removed.
        /// </returns>
        ///
        public bool Remove(T item)
        {
            // Removal here is immediate, unlike DelayRemove. Returning right after it keeps the
            // foreach from continuing over the changed list, which would throw.
            foreach (var p in list)
            {
                if (p.Item.Equals(item))
                {
                    list.Remove(p);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the count of items in the list.
        /// </summary>
        /// <value>The count of items in the list.</value>
        ///
        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is read only; otherwise, <c>false</c>.
        /// </value>
        ///
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the index of an item that already exists in the list.
        /// </summary>
        /// <param name="item">The item for which to get the index.</param>
        /// <returns>Index for the specified item.</returns>
        ///
        public int IndexOf(T item)
        {
            foreach (Pair<T> p in list)
            {
                if (p.Item.Equals(item))
                {
                    // Pair does not override Equals, so this lookup matches this exact entry by
                    // reference.
                    return list.IndexOf(p);
                }
            }
            return -1;
        }

        /// <summary>
        /// Inserts the specified item at the specified index. 
        /// </summary>
        /// <param name="index">The index at which the new item should be inserted.</param>
        /// <param name="item">The item to insert into the list.</param>
        ///
        public void Insert(int index, T item)
        {
            list.Insert(index, new Pair<T>(item));
        }

        /// <summary>
        /// Removes the item at the specified index.
        /// </summary>
        /// <param name="index">The index from which the item should be removed.</param>
        ///
        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        /// <summary>
        /// Indexer into the list.
        /// </summary>
        /// <param name="index">The index for which the get or set should be performed.</param>
        /// <value>The value of the item at the specified index.</value>
        ///
        public T this[int index]
        {
            get
            {
                return list[index].Item;
            }
            set
            {
                // Assigning a new pair clears any pending deletion mark at this index.
                list[index] = new Pair<T>(value);
            }
        }

        /// <summary>
        /// Gets the IEnumerator for the items in this collection.
        /// </summary>
        /// <returns>The IEnumerator for the items in this collection.</returns>
        ///
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            // Marked items are skipped, but the underlying list is still walked. Add, Insert or
            // Remove during enumeration throw. DelayRemove only sets a flag, so it can be used
            // while iterating.
            foreach (Pair<T> p in list)
            {
                if (!p.Deleted)
                {
                    yield return (p.Item);
                }
            }
        }

        /// <summary>
        /// Gets the IEnumerator for the items in this collection.
        /// </summary>
        /// <returns>The IEnumerator for the items in this collection.</returns>
        ///
        public IEnumerator GetEnumerator()
        {
            foreach (Pair<T> p in list)
            {
                if (!p.Deleted)
                {
                    yield return (p.Item);
                }
            }
        }

        /// <summary>
        /// Delays the remove of the specified item.
        /// </summary>
        /// <param name="item">The item to be removed at a later time.</param>
        /// <remarks>
        /// Applications must call PerformRemove to actually remove this item from the list.
        /// </remarks>
        public void DelayRemove(T item)
        {
            // An absent item gives index -1, which the list indexer rejects with
            // ArgumentOutOfRangeException.
            DelayRemoveAt(this.IndexOf(item));
        }

        /// <summary>
        /// Delays the remove of the specified item.
        /// </summary>
        /// <param name="index">The index of the item to be remove at a later time.</param>
        /// <remarks>
        /// Applications must call PerformRemove to actually remove this item from the list.
        /// </remarks>
        public void DelayRemoveAt(int index)
        {
            list[index].Deleted = true;
        }

        /// <summary>
        /// Formalizes the removal of all items scheduled to be deleted.
        /// </summary>
        ///
        public void PerformRemove()
        {
            // Stepping back after RemoveAt re-examines the element that shifted into this slot.
            // Example: with marks at 2 and 3, removing 2 moves the old 3 to 2; without the step
            // back it would be skipped.
            for (int index = 0; index < list.Count; index++)
            {
                if (list[index].Deleted)
                {
                    list.RemoveAt(index);
                    index -= 1;
                }
            }
        }

        /// <summary>
        /// Sorts the list using the specified comparison method.
        /// </summary>
        /// <param name="comparison">The comparison method to use to sort the list.</param>
        ///
        public void Sort(Comparison<T> comparison)
        {
            // List.Sort is not stable, so equal items may change order. Deletion marks move with
            // their items.
            list.Sort((x, y) => comparison.Invoke(x.Item, y.Item));
        }

        /// <summary>
        /// Performs a search to the find an item that matches the specified criteria.
        /// </summary>
        /// <param name="match">The criteria for a successful match.</param>
        /// <returns>The item that matches the specified criteria.</returns>
        public T Find(Predicate<T> match)
        {
            // When nothing matches, default(T) is returned. For value types a miss cannot be told
            // from a match on the default value.
            Pair<T> p = list.Find(x => match(x.Item));
            if (p == null)
            {
                p = new Pair<T>(default(T));
            }

            return p.Item;
        }
    }
}
