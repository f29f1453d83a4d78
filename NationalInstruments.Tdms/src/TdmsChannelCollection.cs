using NationalInstruments.Collections;
using NationalInstruments.Restricted;
using NationalInstruments.Tdms.Internal;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace NationalInstruments.Tdms
{
    /// <summary>
    /// Represents the channels of a <see cref="TdmsChannelGroup"/> in a TDMS file.
    /// </summary>
    [DebuggerDisplay("Count={Count}")]
    public sealed class TdmsChannelCollection : IList, IList<ITdmsContainerObject>
    {
        private string m_filePath = string.Empty;
        private TdmsChannelGroup m_channelGroup;
        private List<TdmsChannel> m_channels = new List<TdmsChannel>();


        // This will enumerate the channels inside the file to fill the built-in cache.
        internal TdmsChannelCollection(string filePath, TdmsChannelGroup channelGroup)
        {
            m_filePath = filePath;
            m_channelGroup = channelGroup;

            // The cache is filled once, from the handles the group reports at construction.
            // Channels added later go only through Add.
            Internal.ChannelHandle[] info = Internal.ChannelOperations.GetChannels(m_channelGroup.Handle);

            TdmsChannel lastChannel = null;
            for (int i = 0; i < info.Length; i++)
            {
                // Each channel is built with this collection's file path and group, so it belongs
                // to the same file as the collection.
                TdmsChannel channel = new TdmsChannel(m_filePath, m_channelGroup, info[i]);
                // The channel is added to the list before it is linked, so the list order matches
                // the order of the handles.
                AddInternal(channel);
                // The first channel gets no replacement. Every later channel is given the one
                // directly before it. With handles A, B, C, B is linked to A and C to B.
                if (lastChannel != null)
                {
                    channel.SetReplacementChannel(lastChannel);
                }
                lastChannel = channel;
            }
        }

        /// <summary>
        /// Gets the <see cref="TdmsChannel"/> object at the specified index.
        /// </summary>
        /// <param name="index">
        /// The zero-based index of the <see cref="TdmsChannel"/> object to get.
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <i>index</i> is less than zero.
        /// <para>- or -</para>
        /// <i>index</i> is equal to or greater than <see cref="Count"/>.
        /// </exception>
        public TdmsChannel this[int index]
        {
            get
            {
                if (index < 0) throw ExceptionBuilder.ArgumentLessThanZero("index");
                if (index >= Count) throw ExceptionBuilder.ArgumentGreaterThanCount("index");
                // Bounds are checked through Count before this lock is taken; the list is then
                // read under the per-file lock.
                lock (ResourceLocks.Acquire(ResourceNameToLock))
                {
                    try
                    {
                        return m_channels[index];
                    }
                    finally
                    {
                        ResourceLocks.Release(ResourceNameToLock);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="TdmsChannel"/> object with the specified name.
        /// </summary>
        /// <param name="name">
        /// The name of the <see cref="TdmsChannel"/> object to get.
        /// </param>
        /// <returns>
        /// The <see cref="TdmsChannel"/> with the specified name, or a null reference if no
        /// <see cref="TdmsChannel"/> with the specified name is in the collection.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <i>name</i> is a null reference.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <i>name</i> is an empty string.
        /// </exception>
        public TdmsChannel this[string name]
        {
            get
            {
                if (name == null) throw ExceptionBuilder.ArgumentNull("name");
                if (name.Length == 0) throw ExceptionBuilder.EmptyString("name");
                // Names are compared with string ==, which is ordinal and case-sensitive. The
                // first channel with a matching InternalName wins.
                lock (ResourceLocks.Acquire(ResourceNameToLock))
                {
                    try
                    {
                        foreach (TdmsChannel channel in m_channels)
                        {
                            if (channel.InternalName == name)
                                return channel;
                        }
                        // An unknown name gives null rather than an exception, unlike an
                        // out-of-range index.
                        return null;
                    }
                    finally
                    {
                        ResourceLocks.Release(ResourceNameToLock);
                    }
                }
            }
        }


        /// <summary>
        /// Adds a channel to the collection.
        /// </summary>
        /// <param name="value">
        /// The <see cref="TdmsChannel"/> to add to the collection.
        /// </param>
        /// <returns>
        /// The position into which <i>value</i> was inserted.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <i>value</i> is a null reference.
        /// </exception>
        public int Add(TdmsChannel value)
        {
            if (value == null) throw ExceptionBuilder.ArgumentNull("value");

            lock (ResourceLocks.Acquire(ResourceNameToLock))
            {
                try
                {
                    // The channel is attached to this group before it enters the list, so an
                    // exception from AttachToGroup leaves the list unchanged.
                    value.AttachToGroup(m_filePath, m_channelGroup);
                    m_channels.Add(value);
                    // The position comes from List.IndexOf, which finds the first element equal to
                    // value. If an equal channel is already in the list, that earlier position is
                    // returned, not the one just appended.
                    return m_channels.IndexOf(value);
                }
                finally
                {
                    ResourceLocks.Release(ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Used only while the constructor fills the cache. It skips the lock and AttachToGroup,
        /// because those channels were built for this group from its own handles.
        /// </summary>
        private void AddInternal(TdmsChannel value)
        {
            m_channels.Add(value);
        }

        /// <summary>
        /// Determines whether the collection contains the specified channel.
        /// </summary>
        /// <param name="item">
        /// The channel to locate in the collection.
        /// </param>
        /// <returns>
        /// True if the specified channel is found in the collection, otherwise false.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <i>item</i> is a null reference.
        /// </exception>
        public bool Contains(TdmsChannel item)
        {
            if (item == null) throw ExceptionBuilder.ArgumentNull("item");

            lock (ResourceLocks.Acquire(ResourceNameToLock))
            {
                try
                {
                    // Membership is decided by FullName, not by reference. A different TdmsChannel
                    // object with the same full name counts as contained.
                    string fullName = item.FullName;
                    foreach (TdmsChannel channel in m_channels)
                    {
                        if (fullName == channel.FullName)
                            return true;
                    }
                    return false;
                }
                finally
                {
                    ResourceLocks.Release(ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Determines whether the collection contains a channel with the specified name.
        /// </summary>
        /// <param name="name">
        /// The name of the channel to locate in the collection.
        /// </param>
        /// <returns>
        /// True if a channel with the specified name is found in the collection, otherwise false.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <i>name</i> is a null reference.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <i>name</i> is an empty string.
        /// </exception>
        public bool Contains(string name)
        {
            if (name == null) throw ExceptionBuilder.ArgumentNull("name");
            if (name.Length == 0) throw ExceptionBuilder.EmptyString("name");
            lock (ResourceLocks.Acquire(ResourceNameToLock))
            {
                try
                {
                    // Unlike Contains(TdmsChannel), this overload matches on InternalName, with
                    // the same ordinal, case-sensitive comparison as the name indexer.
                    foreach (TdmsChannel channel in m_channels)
                    {
                        if (channel.InternalName == name)
                            return true;
                    }
                    return false;
                }
                finally
                {
                    ResourceLocks.Release(ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Searches an entire collection for a specified channel and returns the zero-based
        /// index of the first occurrence within the collection.
        /// </summary>
        /// <param name="value">
        /// The channel to locate in the collection.
        /// </param>
        /// <returns>
        /// The zero-based index of the first occurrence of <i>value</i> within the entire collection,
        /// if found; otherwise, –1.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <i>value</i> is null.
        /// </exception>
        public int IndexOf(TdmsChannel value)
        {
            if (value == null) throw ExceptionBuilder.ArgumentNull("value");

            lock (ResourceLocks.Acquire(ResourceNameToLock))
            {
                try
                {
                    // The index is found by FullName, so a distinct object with an equal full name
                    // still yields the stored channel's position. The first match is returned.
                    string fullName = value.FullName;
                    for (int i = 0; i < m_channels.Count; i++)
                    {
                        if (fullName == m_channels[i].FullName)
                            return i;
                    }
                    // -1 is returned when no channel matches, as IList.IndexOf expects.
                    return -1;
                }
                finally
                {
                    ResourceLocks.Release(ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Gets the number of channels contained in the collection.
        /// </summary>
        public int Count
        {
            get
            {
                lock (ResourceLocks.Acquire(ResourceNameToLock))
                {
                    try
                    {
                        return m_channels.Count;
                    }
                    finally
                    {
                        ResourceLocks.Release(ResourceNameToLock);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the entire collection to a compatible one-dimensional array,
        /// starting at the specified destination array index.
        /// </summary>
        /// <param name="array">
        /// Specifies the destination array for the collection’s contents.
        /// </param>
        /// <param name="arrayIndex">
        /// The index of the location within <i>array</i> where this collection should start
        /// writing its contents.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <i>array</i> is a null reference. 
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <i>arrayIndex</i> is less than zero.
        /// <para>- or -</para>
        /// <i>arrayIndex</i> is greater than or equal to the length of <i>array</i>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// The number of elements in the source collection is greater than the available
        /// space from <i>arrayIndex</i> to the end of the destination <i>array</i>.
        /// </exception>
        public void CopyTo(TdmsChannel[] array, int arrayIndex)
        {
            if (array == null) throw ExceptionBuilder.ArgumentNull("array");
            if (arrayIndex < 0) throw ExceptionBuilder.ArgumentLessThanZero("arrayIndex");
            // An empty array with index 0 is let through so that an empty collection can be copied
            // into it; any other index at or past the end is rejected. With Count 3, an array of
            // length 5 and index 2, the next check passes because 3 is not greater than 5 - 2.
            if (arrayIndex >= array.Length && (arrayIndex != 0 || array.Length != 0)) throw ExceptionBuilder.ArgumentGreaterThanLength("arrayIndex");
            // Count is read under its own lock here, before the copy below takes the lock again.
            if (Count > array.Length - arrayIndex) throw ExceptionBuilder.NotEnoughCapacity();

            lock (ResourceLocks.Acquire(ResourceNameToLock))
            {
                try
                {
                    // Count and the indexer are evaluated on each pass, and the destination index
                    // advances together with the source index.
                    for (int i = 0; i < Count; i++, arrayIndex++)
                    {
                        array[arrayIndex] = this[i];
                    }
                }
                finally
                {
                    ResourceLocks.Release(ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Provides a string describing the object.
        /// </summary>
        /// <returns>
        /// A string describing the object.
        /// </returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                "{0}: Count={1}", this.GetType().Name, this.Count);
        }

        /// <summary>
        /// The lock name comes from the group's parent handle, so every collection in the same file
        /// shares one lock name. Access from different groups of one file is therefore serialized.
        /// </summary>
        string ResourceNameToLock
        {
            get
            {
                // This needs m_channelGroup and its Parent to be non-null, so every locked member
                // depends on the constructor having received a group.
                return m_channelGroup.Parent.Handle.GetFileName();
            }
        }

        #region IList Members

        object IList.this[int index]
        {
            get
            {
                lock (ResourceLocks.Acquire(ResourceNameToLock))
                {
                    try
                    {
                        // The int indexer does its own bounds checks, so an out-of-range index
                        // throws ArgumentOutOfRangeException here too.
                        return this[index];
                    }
                    finally
                    {
                        ResourceLocks.Release(ResourceNameToLock);
                    }
                }
            }
            set
            {
                // Will not implement because we cannot allow removing elements.
                throw ExceptionBuilder.MethodNotSupported();
            }
        }

        int IList.Add(object value)
        {
            if (value == null) throw ExceptionBuilder.ArgumentNull("value");

            lock (ResourceLocks.Acquire(ResourceNameToLock))
            {
                try
                {
                    // Objects that are not TdmsChannel are refused with an exception rather than
                    // ignored.
                    TdmsChannel channel = value as TdmsChannel;
                    if (channel == null) throw ExceptionBuilder.TypedCollectionDoesNotSupportType(typeof(TdmsChannel), value);
                    // The position returned is the one reported by the typed Add, including its
                    // first-equal-match behaviour.
                    return Add(channel);
                }
                finally
                {
                    ResourceLocks.Release(ResourceNameToLock);
                }
            }
        }

        void IList.Clear()
        {
            // Will not implement because we cannot allow removing elements.
            throw ExceptionBuilder.MethodNotSupported();
        }

        bool IList.Contains(object value)
        {
            if (value == null) throw ExceptionBuilder.ArgumentNull("value");

            lock (ResourceLocks.Acquire(ResourceNameToLock))
            {
                try
                {
                    TdmsChannel channel = value as TdmsChannel;
                    // The non-generic and generic Contains overloads throw for a foreign type
                    // instead of returning false.
                    if (channel == null) throw ExceptionBuilder.TypedCollectionDoesNotSupportType(typeof(TdmsChannel), value);
                    return Contains(channel);
                }
                finally
                {
                    ResourceLocks.Release(ResourceNameToLock);
                }
            }
        }

        int IList.IndexOf(object value)
        {
            if (value == null) throw ExceptionBuilder.ArgumentNull("value");

            lock (ResourceLocks.Acquire(ResourceNameToLock))
            {
                try
                {
                    TdmsChannel channel = value as TdmsChannel;
                    if (channel == null) throw ExceptionBuilder.TypedCollectionDoesNotSupportType(typeof(TdmsChannel), value);
                    return IndexOf(channel);
                }
                finally
                {
                    ResourceLocks.Release(ResourceNameToLock);
                }
            }
        }

        void IList.Insert(int index, object value)
        {
            // Will not implement because we cannot allow inserting elements at specific spots.
            throw ExceptionBuilder.MethodNotSupported();
        }

        /// <summary>
        /// The list reports a variable size because Add is supported, even though removal and
        /// insertion throw.
        /// </summary>
        bool IList.IsFixedSize
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Reported as writable because channels can be added; only removal, insertion and
        /// replacement are refused.
        /// </summary>
        bool IList.IsReadOnly
        {
            get
            {
                return false;
            }
        }

        void IList.Remove(object value)
        {
            // Will not implement because we cannot allow removing elements.
            throw ExceptionBuilder.MethodNotSupported();
        }

        void IList.RemoveAt(int index)
        {
            // Will not implement because we cannot allow removing elements.
            throw ExceptionBuilder.MethodNotSupported();
        }

        #endregion


        #region IList<ITdmsContainerObject> Members

        ITdmsContainerObject IList<ITdmsContainerObject>.this[int index]
        {
            get
            {
                lock (ResourceLocks.Acquire(ResourceNameToLock))
                {
                    try
                    {
                        return this[index];
                    }
                    finally
                    {
                        ResourceLocks.Release(ResourceNameToLock);
                    }
                }
            }
            set
            {
                // Will not implement because we cannot allow removing elements.
                throw ExceptionBuilder.MethodNotSupported();
            }
        }

        int IList<ITdmsContainerObject>.IndexOf(ITdmsContainerObject value)
        {
            if (value == null) throw ExceptionBuilder.ArgumentNull("value");

            lock (ResourceLocks.Acquire(ResourceNameToLock))
            {
                try
                {
                    TdmsChannel channel = value as TdmsChannel;
                    if (channel == null) throw ExceptionBuilder.TypedCollectionDoesNotSupportType(typeof(TdmsChannel), value);
                    return IndexOf(channel);
                }
                finally
                {
                    ResourceLocks.Release(ResourceNameToLock);
                }
            }
        }

        void IList<ITdmsContainerObject>.Insert(int index, ITdmsContainerObject value)
        {
            // Will not implement because we cannot allow inserting elements at specific spots.
            throw ExceptionBuilder.MethodNotSupported();
        }

        void IList<ITdmsContainerObject>.RemoveAt(int index)
        {
            // Will not implement because we cannot allow removing elements.
            throw ExceptionBuilder.MethodNotSupported();
        }

        #endregion


        #region ICollection Members

        void ICollection.CopyTo(Array array, int index)
        {
            if (array == null) throw ExceptionBuilder.ArgumentNull("array");
            if (index < 0) throw ExceptionBuilder.ArgumentLessThanZero("index");
            // Same rule as the typed CopyTo: index 0 on an empty array is allowed so that an empty
            // collection can be copied.
            if (index >= array.Length && (index != 0 || array.Length != 0)) throw ExceptionBuilder.ArgumentGreaterThanLength("index");
            if (Count > array.Length - index) throw ExceptionBuilder.NotEnoughCapacity();

            lock (ResourceLocks.Acquire(ResourceNameToLock))
            {
                try
                {
                    for (int i = 0; i < Count; i++, index++)
                    {
                        // SetValue relies on the array's element type; an array that cannot hold a
                        // TdmsChannel throws from SetValue.
                        array.SetValue(this[i], index);
                    }
                }
                finally
                {
                    ResourceLocks.Release(ResourceNameToLock);
                }
            }
        }

        int ICollection.Count
        {
            get
            {
                lock (ResourceLocks.Acquire(ResourceNameToLock))
                {
                    try
                    {
                        return Count;
                    }
                    finally
                    {
                        ResourceLocks.Release(ResourceNameToLock);
                    }
                }
            }
        }

        bool ICollection.IsSynchronized
        {
            get
            {
                // Reported as not synchronized because callers cannot rely on SyncRoot; the real
                // guarding is the per-file resource lock.
                return false;
            }
        }

        /// <summary>
        /// This object is static, so every instance of the collection hands out the same SyncRoot
        /// object. Locking it has no effect on the per-file lock.
        /// </summary>
        private static readonly object m_syncRoot = new object();

        object ICollection.SyncRoot
        {
            get
            {
                return m_syncRoot;
            }
        }

        #endregion


        #region ICollection<ITdmsContainerObject> Members

        void ICollection<ITdmsContainerObject>.Add(ITdmsContainerObject value)
        {
            if (value == null) throw ExceptionBuilder.ArgumentNull("value");

            lock (ResourceLocks.Acquire(ResourceNameToLock))
            {
                try
                {
                    TdmsChannel channel = value as TdmsChannel;
                    if (channel == null) throw ExceptionBuilder.TypedCollectionDoesNotSupportType(typeof(TdmsChannel), value);
                    // The position from Add is discarded because ICollection<T>.Add returns void.
                    Add(channel);
                }
                finally
                {
                    ResourceLocks.Release(ResourceNameToLock);
                }
            }
        }

        bool ICollection<ITdmsContainerObject>.Remove(ITdmsContainerObject value)
        {
            // Will not implement because we cannot allow removing elements.
            throw ExceptionBuilder.MethodNotSupported();
        }

        /// <summary>
        /// Matches IList.IsReadOnly: adding is allowed, removing is not.
        /// </summary>
        bool ICollection<ITdmsContainerObject>.IsReadOnly
        {
            get
            {
                return false;
            }
        }

        void ICollection<ITdmsContainerObject>.Clear()
        {
            // Will not implement because we cannot allow removing elements.
            throw ExceptionBuilder.MethodNotSupported();
        }

        void ICollection<ITdmsContainerObject>.CopyTo(ITdmsContainerObject[] array, int arrayIndex)
        {
            if (array == null) throw ExceptionBuilder.ArgumentNull("array");
            if (arrayIndex < 0) throw ExceptionBuilder.ArgumentLessThanZero("arrayIndex");
            if (arrayIndex >= array.Length && (arrayIndex != 0 || array.Length != 0)) throw ExceptionBuilder.ArgumentGreaterThanLength("arrayIndex");
            if (Count > array.Length - arrayIndex) throw ExceptionBuilder.NotEnoughCapacity();

            lock (ResourceLocks.Acquire(ResourceNameToLock))
            {
                try
                {
                    // Each channel is stored through the interface-typed array, so an array
                    // created as ITdmsContainerObject[] or as TdmsChannel[] is accepted.
                    for (int i = 0; i < Count; i++, arrayIndex++)
                    {
                        array[arrayIndex] = this[i];
                    }
                }
                finally
                {
                    ResourceLocks.Release(ResourceNameToLock);
                }
            }
        }

        bool ICollection<ITdmsContainerObject>.Contains(ITdmsContainerObject item)
        {
            if (item == null) throw ExceptionBuilder.ArgumentNull("item");

            lock (ResourceLocks.Acquire(ResourceNameToLock))
            {
                try
                {
                    // Matching is by FullName through the typed Contains, so any equal-named
                    // TdmsChannel counts.
                    TdmsChannel channel = item as TdmsChannel;
                    if (channel == null) throw ExceptionBuilder.TypedCollectionDoesNotSupportType(typeof(TdmsChannel), item);
                    return Contains(channel);
                }
                finally
                {
                    ResourceLocks.Release(ResourceNameToLock);
                }
            }
        }

        #endregion


        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            // This is an iterator block, so the lock is taken on the first MoveNext, not when
            // GetEnumerator is called. It stays held between yields and is released only when
            // enumeration ends or the enumerator is disposed.
            lock (ResourceLocks.Acquire(ResourceNameToLock))
            {
                try
                {
                    // Count and the indexer are read again on each step, so the loop follows the
                    // list as it stands at that moment.
                    for (int i = 0; i < Count; i++)
                    {
                        yield return this[i];
                    }
                }
                finally
                {
                    ResourceLocks.Release(ResourceNameToLock);
                }
            }
        }

        #endregion


        #region IEnumerable<ITdmsContainerObject> Members

        IEnumerator<ITdmsContainerObject> IEnumerable<ITdmsContainerObject>.GetEnumerator()
        {
            // Like the non-generic enumerator: the lock is taken on the first MoveNext and held
            // until the loop ends or the enumerator is disposed.
            lock (ResourceLocks.Acquire(ResourceNameToLock))
            {
                try
                {
                    for (int i = 0; i < Count; i++)
                    {
                        yield return this[i];
                    }
                }
                finally
                {
                    ResourceLocks.Release(ResourceNameToLock);
                }
            }
        }

        #endregion
    }
}
