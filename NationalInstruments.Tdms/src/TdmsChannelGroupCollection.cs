using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace NationalInstruments.Tdms {
    /// <summary>
    /// Represents a collection of <see cref="TdmsChannelGroup"/>s in a <see cref="TdmsFile"/>.
    /// </summary>
    [DebuggerDisplay("Count={Count}")]
    public sealed class TdmsChannelGroupCollection : IList, IList<ITdmsContainerObject> {

        #region Variables

        /// <summary>
        /// The tdms file.
        /// </summary>
        private TdmsFile tdmsFile;

        /// <summary>
        /// The parent path.
        /// </summary>
        private readonly string parentPath = string.Empty;

        /// <summary>
        /// The collection.
        /// </summary>
        private List<TdmsChannelGroup> collection = new List<TdmsChannelGroup>();

        /// <summary>
        /// The syncRoot.
        /// </summary>
        private static readonly object syncRoot = new object();

        #endregion

        #region TdmsChannelGroupCollection()

        /// <summary>
        /// <para>Initializes a new instance of the <see cref="TdmsChannelGroupCollection"/> class.</para>
        /// </summary>
        internal TdmsChannelGroupCollection(string parentPath, TdmsFile tdmsFile) {
            // The prefix is stored before any group is built, because each group, including the
            // ones loaded here, is created under this same path.
            this.parentPath = parentPath;
            this.tdmsFile = tdmsFile;

            // The groups already in the file are read through the native handle once, at
            // construction; later changes to the file are seen only through Add on this instance.
            Internal.ChannelGroupHandle[] channelGroups = Internal.FileNativeMethods.GetChannelGroups(tdmsFile.Handle);

            for (int i = 0; i < channelGroups.Length; i++) {
                TdmsChannelGroup tdmsChannelGroup = new TdmsChannelGroup(this.parentPath, tdmsFile, channelGroups[i]);
                // Uses the unlocked AddInternal and skips AttachToFile, because these groups
                // already belong to the file; running Add here would attach them a second time.
                AddInternal(tdmsChannelGroup);
            }
        }
        #endregion

        #region this[int]

        /// <summary>
        /// Gets the channel group at the specified index.
        /// </summary>
        /// <value>The channel group at the specified index.</value>
        public TdmsChannelGroup this[int index] {
            get {
                // Both bounds checks run before the lock is taken, and Count takes and releases
                // the lock itself. Another thread can add a group between the checks and the read,
                // but the list only grows, so an index that passed stays valid.
                if (index < 0) {
                    throw Internal.ExceptionBuilder.ArgumentLessThanZero("index");
                }
                if (index >= Count) {
                    throw Internal.ExceptionBuilder.ArgumentGreaterThanCount("index");
                }
                // The lock object comes from a per-file-name registry, so every collection on the
                // same file serializes on it. Each AcquireLock is paired with a ReleaseLock in the
                // finally block, and that pairing must stay intact if this block is changed.
                lock(Internal.ResourceLocks.AcquireLock(ResourceNameToLock)) {
                    try {
                        return collection[index];
                    } finally {
                        Internal.ResourceLocks.ReleaseLock(ResourceNameToLock);
                    }
                }
            }
        }
        #endregion

        #region this[string]

        /// <summary>
        /// Gets the group with the specified name.
        /// </summary>
        /// <param name="name">The name of the group to get.</param>
        public TdmsChannelGroup this[string name] {
            get {
                // Null and empty names are rejected rather than returning null, so a null result
                // always means that no group with a non-empty name matched.
                if (name == null) {
                    throw Restricted.ExceptionBuilderBase.ArgumentNull("name");
                }
                if (name.Length == 0) {
                    throw Restricted.ExceptionBuilderBase.EmptyString("name");
                }
                lock(Internal.ResourceLocks.AcquireLock(ResourceNameToLock)) {
                    try {
                        foreach (TdmsChannelGroup group in collection) {
                            // Matches on InternalName with ordinal, case-sensitive string equality
                            // and returns the first match. Contains(string) uses the same rule, so
                            // both agree on which name counts as present.
                            if (group.InternalName == name) {
                                return group;
                            }
                        }
                        return null;
                    } finally {
                        Internal.ResourceLocks.ReleaseLock(ResourceNameToLock);
                    }
                }
            }
        }
        #endregion

        #region Add

        /// <summary>
        /// Adds the items to the collection.
        /// </summary>
        /// <param name="value">The item to be added.</param>
        /// <returns>The index of the added item in the collection or -1 if it is not contained in the collection at the end of the method.</returns>
        public int Add(TdmsChannelGroup value) {
            if (value == null) {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("value");
            }
            lock(Internal.ResourceLocks.AcquireLock(ResourceNameToLock)) {
                try {
                    // The group is attached to this file before it enters the list, so a failure
                    // in AttachToFile leaves the list unchanged.
                    value.AttachToFile(parentPath, tdmsFile);
                    // Duplicates are not rejected. A second group with the same name is appended
                    // as a new entry.
                    collection.Add(value);
                    // IndexOf uses reference equality on List, so this returns the new position
                    // only while the same instance is not already in the list. For an instance
                    // added twice it returns the earlier index.
                    return collection.IndexOf(value);
                } finally {
                    Internal.ResourceLocks.ReleaseLock(ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Adds the internal.
        /// </summary>
        /// <param name="value">The value.</param>
        private void AddInternal(TdmsChannelGroup value) {
            // Only the constructor calls this. It takes no lock, because no other thread can see
            // the instance until the constructor returns.
            collection.Add(value);
        }
        #endregion

        #region Contains

        /// <summary>
        /// Determines whether the collection contains the specified item.
        /// </summary>
        /// <param name="item">The item to locate in the collection.</param>
        public bool Contains(TdmsChannelGroup item) {
            if (item == null) {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("item");
            }
            lock(Internal.ResourceLocks.AcquireLock(ResourceNameToLock)) {
                try {
                    string fullName = item.FullName;
                    foreach (TdmsChannelGroup group in collection) {
                        // Identity here is FullName, not reference or InternalName, so a different
                        // instance with the same full path counts as present. IndexOf uses the
                        // same rule.
                        if (fullName == group.FullName) {
                            return true;
                        }
                    }
                    return false;
                } finally {
                    Internal.ResourceLocks.ReleaseLock(ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Determines whether the collection contains the specified group.
        /// </summary>
        /// <param name="name">The name of the group to locate in the collection.</param>
        public bool Contains(string name) {
            if (name == null) {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("name");
            }
            if (name.Length == 0) {
                throw Restricted.ExceptionBuilderBase.EmptyString("name");
            }
            lock(Internal.ResourceLocks.AcquireLock(ResourceNameToLock)) {
                try {
                    foreach (TdmsChannelGroup group in collection) {
                        if (group.InternalName == name) {
                            return true;
                        }
                    }
                    return false;
                } finally {
                    Internal.ResourceLocks.ReleaseLock(ResourceNameToLock);
                }
            }
        }
        #endregion

        #region IndexOf

        /// <summary>
        /// Determines the index of a specific item in the collection.
        /// </summary>
        /// <param name="value">The item to locate in the collection.</param>
        /// <returns>The index of the item or -1 if it is not in the collection.</returns>
        public int IndexOf(TdmsChannelGroup value) {
            if (value == null) {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("value");
            }
            lock(Internal.ResourceLocks.AcquireLock(ResourceNameToLock)) {
                try {
                    string fullName = value.FullName;
                    // Returns the first index whose FullName matches. If two entries share a
                    // FullName, the later one is never reported.
                    for (int i = 0; i < collection.Count; i++) {
                        if (fullName == collection[i].FullName) {
                            return i;
                        }
                    }
                    return -1;
                } finally {
                    Internal.ResourceLocks.ReleaseLock(ResourceNameToLock);
                }
            }
        }
        #endregion

        #region Count

        /// <summary>
        /// Gets the number of elements in the collection.
        /// </summary>
        /// <value>The number of elements in the collection.</value>
        public int Count {
            get {
                lock(Internal.ResourceLocks.AcquireLock(ResourceNameToLock)) {
                    try {
                        return collection.Count;
                    } finally {
                        Internal.ResourceLocks.ReleaseLock(ResourceNameToLock);
                    }
                }
            }
        }
        #endregion

        #region CopyTo

        /// <summary>
        /// Copies the elements of the collection to an array, starting at a particular array index. 
        /// </summary>
        /// <param name="array">The one-dimensional System.Array that is the destination of the elements copied from collection. The System.Array must have zero-based indexing.</param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        public void CopyTo(TdmsChannelGroup[] array, int arrayIndex) {
            if (array == null) {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("array");
            }
            if (arrayIndex < 0) {
                throw Internal.ExceptionBuilder.ArgumentLessThanZero("arrayIndex");
            }
            // An empty array with index 0 is accepted so that an empty collection can be copied
            // into it. Any other index equal to or past the end is rejected. For example, length 0
            // with index 0 passes, but length 3 with index 3 throws.
            if (arrayIndex >= array.Length && (arrayIndex != 0 || array.Length != 0)) {
                throw Internal.ExceptionBuilder.ArgumentGreaterThanLength("arrayIndex");
            }
            // The capacity check reads Count before the lock is taken, so groups added in between
            // could make the loop below run past the end of the array.
            if (Count > (array.Length - arrayIndex)) {
                throw Internal.ExceptionBuilder.NotEnoughCapacity();
            }
            lock(Internal.ResourceLocks.AcquireLock(ResourceNameToLock)) {
                try {
                    // Count and this[i] each take the same lock again inside this block. That
                    // relies on the lock being re-entrant on one thread, which Monitor is, and on
                    // the registry tolerating nested acquire and release calls for the same file
                    // name.
                    for (int i = 0; i < Count; i++, arrayIndex++) {
                        array[arrayIndex] = this[i];
                    }
                } finally {
                    Internal.ResourceLocks.ReleaseLock(ResourceNameToLock);
                }
            }
        }
        #endregion

        #region ToString

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.</returns>
        public override string ToString() {
            // The invariant culture keeps the output the same on every machine, for example
            // "TdmsChannelGroupCollection: Count=2".
            return string.Format(CultureInfo.InvariantCulture, "{0}: Count={1}", GetType().Name, Count);
        }
        #endregion

        /// <summary>
        /// Gets the resource name to lock.
        /// </summary>
        /// <value>The resource name to lock.</value>
        private string ResourceNameToLock {
            get {
                // The lock key is the file name, not this instance. Every collection and group on
                // that file therefore contends for one lock, whichever object is used.
                return tdmsFile.Handle.GetFileName();
            }
        }

        #region IList Members

        #region this[int]

        /// <summary>
        /// Gets or sets the ITdmsContainerObject at the specified index.
        /// </summary>
        /// <value>The item at the specified index.</value>
        object IList.this[int index] {
            get {
                lock(Internal.ResourceLocks.AcquireLock(ResourceNameToLock)) {
                    try {
                        return this[index];
                    } finally {
                        Internal.ResourceLocks.ReleaseLock(ResourceNameToLock);
                    }
                }
            }
            set {
                // The list may only grow through Add; it is never changed in place. The other
                // mutators below throw for the same reason, even though IsReadOnly and IsFixedSize
                // report false.
                throw Internal.ExceptionBuilder.MethodNotSupported();
            }
        }
        #endregion

        #region Add

        /// <summary>
        /// Adds the items to the collection.
        /// </summary>
        /// <param name="value">The item to be added.</param>
        int IList.Add(object value) {
            if (value == null) {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("value");
            }
            lock(Internal.ResourceLocks.AcquireLock(ResourceNameToLock)) {
                try {
                    // Any object that is not a TdmsChannelGroup is rejected with a type error
                    // instead of being ignored, and the same rule holds for every non-generic
                    // entry point.
                    TdmsChannelGroup item = value as TdmsChannelGroup;
                    if (item == null) {
                        throw Restricted.ExceptionBuilderBase.TypedCollectionDoesNotSupportType(typeof(TdmsChannelGroup), value);
                    }
                    return Add(item);
                } finally {
                    Internal.ResourceLocks.ReleaseLock(ResourceNameToLock);
                }
            }
        }
        #endregion

        #region Clear

        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        void IList.Clear() {
            throw Internal.ExceptionBuilder.MethodNotSupported();
        }
        #endregion

        #region Contains

        /// <summary>
        /// Determines whether the collection contains the specified item.
        /// </summary>
        /// <param name="value">The item to locate in the collection.</param>
        bool IList.Contains(object value) {
            if (value == null) {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("value");
            }
            lock(Internal.ResourceLocks.AcquireLock(ResourceNameToLock)) {
                try {
                    TdmsChannelGroup item = value as TdmsChannelGroup;
                    if (item == null) {
                        throw Restricted.ExceptionBuilderBase.TypedCollectionDoesNotSupportType(typeof(TdmsChannelGroup), value);
                    }
                    return Contains(item);
                } finally {
                    Internal.ResourceLocks.ReleaseLock(ResourceNameToLock);
                }
            }
        }
        #endregion

        #region IndexOf

        /// <summary>
        /// Determines the index of a specific item in the collection.
        /// </summary>
        /// <param name="value">The item to locate in the collection.</param>
        int IList.IndexOf(object value) {
            if (value == null) {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("value");
            }
            lock(Internal.ResourceLocks.AcquireLock(ResourceNameToLock)) {
                try {
                    TdmsChannelGroup item = value as TdmsChannelGroup;
                    if (item == null) {
                        throw Restricted.ExceptionBuilderBase.TypedCollectionDoesNotSupportType(typeof(TdmsChannelGroup), value);
                    }
                    return IndexOf(item);
                } finally {
                    Internal.ResourceLocks.ReleaseLock(ResourceNameToLock);
                }
            }
        }
        #endregion

        #region Insert

        /// <summary>
        /// Inserts an item at a specified index in the collection.
        /// </summary>
        /// <param name="index">The index where the item will be inserted.</param>
        /// <param name="value">The item to insert in the collection.</param>
        void IList.Insert(int index, object value) {
            throw Internal.ExceptionBuilder.MethodNotSupported();
        }
        #endregion

        #region IsFixedSize

        /// <summary>
        /// Gets a value indicating whether the IList has a fixed size.
        /// </summary>
        /// <value>Always returns false because the list is not fixed sized.</value>
        bool IList.IsFixedSize {
            get {
                // Returns false because Add is supported, even though removal and insertion throw.
                return false;
            }
        }
        #endregion

        #region IsReadOnly

        /// <summary>
        /// Gets a value indicating whether the IList is read-only.
        /// </summary>
        /// <value>Always returns false because the object isn't read-only.</value>
        bool IList.IsReadOnly {
            get {
                return false;
            }
        }
        #endregion

        #region Remove

        /// <summary>
        /// Removes the item from the collection.
        /// </summary>
        /// <param name="value">The item to remove from the container.</param>
        void IList.Remove(object value) {
            throw Internal.ExceptionBuilder.MethodNotSupported();
        }
        #endregion

        #region RemoveAt

        /// <summary>
        /// Removes the item at a specified index in the collection.
        /// </summary>
        /// <param name="index">The index where the item is located.</param>
        void IList.RemoveAt(int index) {
            throw Internal.ExceptionBuilder.MethodNotSupported();
        }
        #endregion
        #endregion

        #region IList<ITdmsContainerObject> Members

        #region this[int]

        /// <summary>
        /// Gets or sets the object at the given index.
        /// </summary>
        /// <value>The item at the given index.</value>
        ITdmsContainerObject IList<ITdmsContainerObject>.this[int index] {
            get {
                lock(Internal.ResourceLocks.AcquireLock(ResourceNameToLock)) {
                    try {
                        return this[index];
                    } finally {
                        Internal.ResourceLocks.ReleaseLock(ResourceNameToLock);
                    }
                }
            }
            set {
                throw Internal.ExceptionBuilder.MethodNotSupported();
            }
        }
        #endregion

        #region IndexOf

        /// <summary>
        /// Determines the index of a specific item in the System.Collections.Generic.ICollection`1.
        /// </summary>
        /// <param name="value">The item to locate in the collection.</param>
        int IList<ITdmsContainerObject>.IndexOf(ITdmsContainerObject value) {
            if (value == null) {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("value");
            }
            lock(Internal.ResourceLocks.AcquireLock(ResourceNameToLock)) {
                try {
                    TdmsChannelGroup item = value as TdmsChannelGroup;
                    if (item == null) {
                        throw Restricted.ExceptionBuilderBase.TypedCollectionDoesNotSupportType(typeof(TdmsChannelGroup), value);
                    }
                    return IndexOf(item);
                } finally {
                    Internal.ResourceLocks.ReleaseLock(ResourceNameToLock);
                }
            }
        }
        #endregion

        #region Insert

        /// <summary>
        /// Inserts an item at a specified index in the collection.
        /// </summary>
        /// <param name="index">The index where the item will be inserted.</param>
        /// <param name="value">The item to insert in the collection.</param>
        void IList<ITdmsContainerObject>.Insert(int index, ITdmsContainerObject value) {
            throw Internal.ExceptionBuilder.MethodNotSupported();
        }
        #endregion

        #region RemoveAt

        /// <summary>
        /// Removes the item at a specified index in the collection.
        /// </summary>
        /// <param name="index">The index where the item is located.</param>
        void IList<ITdmsContainerObject>.RemoveAt(int index) {
            throw Internal.ExceptionBuilder.MethodNotSupported();
        }
        #endregion

        #endregion

        #region ICollection Members

        #region CopyTo

        /// <summary>
        /// Copies the collection to an array.
        /// </summary>
        /// <param name="array">The destination array.</param>
        /// <param name="index">The zero-based index in the source array at which copying begins.</param>
        void ICollection.CopyTo(Array array, int index) {
            if (array == null) {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("array");
            }
            if (index < 0) {
                throw Internal.ExceptionBuilder.ArgumentLessThanZero("index");
            }
            // This applies the same empty-array rule as the typed CopyTo. SetValue can still throw
            // if the array's element type cannot hold a TdmsChannelGroup.
            if (index >= array.Length && (index != 0 || array.Length != 0)) {
                throw Internal.ExceptionBuilder.ArgumentGreaterThanLength("index");
            }
            if (Count > (array.Length - index)) {
                throw Internal.ExceptionBuilder.NotEnoughCapacity();
            }
            lock(Internal.ResourceLocks.AcquireLock(ResourceNameToLock)) {
                try {
                    for (int i = 0; i < Count; i++, index++) {
                        array.SetValue(this[i], index);
                    }
                } finally {
                    Internal.ResourceLocks.ReleaseLock(ResourceNameToLock);
                }
            }
        }
        #endregion

        #region Count

        /// <summary>
        /// Gets the number of elements in the collection.
        /// </summary>
        /// <value>The number of elements in the collection.</value>
        int ICollection.Count {
            get {
                return Count;
            }
        }
        #endregion

        #region IsSynchronized

        /// <summary>
        /// Gets a value indicating whether access to the collection is synchronized (thread safe).
        /// </summary>
        /// <value>Always returns false because the list is not synchronized (thread-unsafe).</value>
        bool ICollection.IsSynchronized {
            get {
                // Returns false even though each member locks internally. Callers that need a
                // consistent view across several calls must lock themselves.
                return false;
            }
        }
        #endregion

        #region SyncRoot

        /// <summary>
        /// Gets an object which can be used to synchronize access to the collection.
        /// </summary>
        /// <value>An object which can be used to synchronize access to the collection.</value>
        object ICollection.SyncRoot {
            get {
                // This is a static object shared by every instance. It is not the per-file lock
                // taken by the members, so locking on it gives no exclusion against them.
                return syncRoot;
            }
        }
        #endregion
        #endregion

        #region ICollection<ITdmsContainerObject> Members

        #region Add

        /// <summary>
        /// Adds an item to the System.Collections.Generic.ICollection`1.
        /// </summary>
        /// <param name="value">The item to add to the System.Collections.Generic.ICollection`1.</param>
        void ICollection<ITdmsContainerObject>.Add(ITdmsContainerObject value) {
            if (value == null) {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("value");
            }
            lock(Internal.ResourceLocks.AcquireLock(ResourceNameToLock)) {
                try {
                    TdmsChannelGroup item = value as TdmsChannelGroup;
                    if (item == null) {
                        throw Restricted.ExceptionBuilderBase.TypedCollectionDoesNotSupportType(typeof(TdmsChannelGroup), value);
                    }
                    Add(item);
                } finally {
                    Internal.ResourceLocks.ReleaseLock(ResourceNameToLock);
                }
            }
        }
        #endregion

        #region Remove

        /// <summary>
        /// Removes the item from the collection.
        /// </summary>
        /// <param name="value">The item to remove from the container.</param>
        bool ICollection<ITdmsContainerObject>.Remove(ITdmsContainerObject value) {
            throw Internal.ExceptionBuilder.MethodNotSupported();
        }
        #endregion

        #region IsReadOnly

        /// <summary>
        /// Gets a value indicating whether the collection is read-only. 
        /// </summary>
        /// <value>Always returns false because the object isn't read-only.</value>
        bool ICollection<ITdmsContainerObject>.IsReadOnly {
            get {
                return false;
            }
        }
        #endregion

        #region Clear

        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        void ICollection<ITdmsContainerObject>.Clear() {
            throw Internal.ExceptionBuilder.MethodNotSupported();
        }
        #endregion

        #region CopyTo

        /// <summary>
        /// Copies the collection to an array.
        /// </summary>
        /// <param name="array">The destination array.</param>
        /// <param name="arrayIndex">The zero-based index in the source array at which copying begins.</param>
        void ICollection<ITdmsContainerObject>.CopyTo(ITdmsContainerObject[] array, int arrayIndex) {
            if (array == null) {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("array");
            }
            if (arrayIndex < 0) {
                throw Internal.ExceptionBuilder.ArgumentLessThanZero("arrayIndex");
            }
            if (arrayIndex >= array.Length && (arrayIndex != 0 || array.Length != 0)) {
                throw Internal.ExceptionBuilder.ArgumentGreaterThanLength("arrayIndex");
            }
            if (Count > (array.Length - arrayIndex)) {
                throw Internal.ExceptionBuilder.NotEnoughCapacity();
            }
            lock(Internal.ResourceLocks.AcquireLock(ResourceNameToLock)) {
                try {
                    // An array whose runtime type is TdmsChannelGroup[] goes through the typed
                    // CopyTo. A plain ITdmsContainerObject[] is filled element by element.
                    TdmsChannelGroup[] sources = array as TdmsChannelGroup[];
                    if (sources == null) {
                        for (int i = 0; i < Count; i++, arrayIndex++) {
                            array[arrayIndex] = this[i];
                        }
                        return;
                    }
                    CopyTo(sources, arrayIndex);
                } finally {
                    Internal.ResourceLocks.ReleaseLock(ResourceNameToLock);
                }
            }
        }
        #endregion

        #region Contains

        /// <summary>
        /// Determines whether the collection contains the specified item.
        /// </summary>
        /// <param name="item">The item to locate in the collection.</param>
        bool ICollection<ITdmsContainerObject>.Contains(ITdmsContainerObject item) {
            if (item == null) {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("item");
            }
            lock(Internal.ResourceLocks.AcquireLock(ResourceNameToLock)) {
                try {
                    TdmsChannelGroup group = item as TdmsChannelGroup;
                    if (group == null) {
                        throw Restricted.ExceptionBuilderBase.TypedCollectionDoesNotSupportType(typeof(TdmsChannelGroup), item);
                    }
                    return Contains(group);
                } finally {
                    Internal.ResourceLocks.ReleaseLock(ResourceNameToLock);
                }
            }
        }
        #endregion

        #endregion

        #region IEnumerable Members

        #region GetEnumerator

        /// <summary>
        /// Returns an enumerator that iterates through the elements in the collection.
        /// </summary>
        /// <returns>An enumerator that iterates through the elements in the collection.</returns>
        IEnumerator IEnumerable.GetEnumerator() {
            // Because this is an iterator, the lock is taken on the first MoveNext and held until
            // the enumeration ends or is disposed. A caller that stops early without disposing
            // keeps the file's lock.
            lock(Internal.ResourceLocks.AcquireLock(ResourceNameToLock)) {
                try {
                    // Count is evaluated again on each pass, so groups added on the same thread
                    // during the enumeration are included.
                    for (int i = 0; i < Count; i++) {
                        yield return this[i];
                    }
                } finally {
                    Internal.ResourceLocks.ReleaseLock(ResourceNameToLock);
                }
            }
        }
        #endregion
        #endregion

        #region IEnumerable<ITdmsContainerObject> Members

        #region GetEnumerator

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>A System.Collections.Generic.IEnumerator`1 that can be used to iterate through the collection.</returns>
        IEnumerator<ITdmsContainerObject> IEnumerable<ITdmsContainerObject>.GetEnumerator() {
            lock(Internal.ResourceLocks.AcquireLock(ResourceNameToLock)) {
                try {
                    for (int i = 0; i < Count; i++) {
                        yield return this[i];
                    }
                } finally {
                    Internal.ResourceLocks.ReleaseLock(ResourceNameToLock);
                }
            }
        }
        #endregion
        #endregion
    }
}
