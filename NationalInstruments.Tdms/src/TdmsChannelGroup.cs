namespace NationalInstruments.Tdms
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using NationalInstruments.Restricted;
    using NationalInstruments.Tdms.Internal;

    /// <summary>
    /// Represents an associated collection of TdmsChannel objects and an optional group of properties.
    /// </summary>
    public sealed class TdmsChannelGroup : ITdmsContainerObject, IDisposable
    {
        /// <summary>
        /// Each group is either detached (m_handle is null, and name and description live only in
        /// m_groupName and m_description) or attached to a file through AttachToFile or the
        /// internal constructor. Most members throw while the group is detached. The name and
        /// description accessors and ToString still work, because they fall back to the fields.
        /// </summary>
        private string m_groupName;
        private string m_description;
        private ChannelGroupHandle m_handle;
        private TdmsFile m_parent;
        /// <summary>
        /// Records which group properties are known to exist, so lookups can skip a native query.
        /// It is created in both constructors, so it is never null on a live instance.
        /// </summary>
        private ChannelGroupPropertyCache m_generalPropertyCacheInfo;
        /// <summary>
        /// This stays false until an analog or digital append finishes. Until then every layout
        /// read goes back to the file's wf_xvalues property. The WaveformLayout setter does not set
        /// it.
        /// </summary>
        private bool m_cachedWaveformLayoutValid;
        /// <summary>
        /// Before anything is read or written, this holds the enum's default value.
        /// GetWaveformLayout(true) writes that value to the file when the group has no wf_xvalues
        /// property.
        /// </summary>
        private TdmsWaveformLayout m_cachedWaveformLayout;
        private bool m_disposed = false;

        #region Standard property names
        private const string NameProperty = "name";
        private const string DescriptionProperty = "description";
        private const string WaveformXAxisValuesProperty = "wf_xvalues";
        private const string WaveformStartTimeProperty = "wf_start_time";
        private const string WaveformStartOffsetProperty = "wf_start_offset";
        private const string WaveformIncrementProperty = "wf_increment";
        private const string WaveformSampleCountProperty = "wf_samples";
        private const string WaveformXAxisNameProperty = "wf_xname";
        private const string WaveformXAxisUnitStringProperty = "wf_xunit_string";
        private const string WaveformTimingTypeProperty = "wf_time_pref";
        private const string DigitalLineNumberProperty = "NI_DigitalLine";
        private const string DigitalLineCompressionProperty = "NI_DigitalCompression";
        private const string ChannelNameProperty = "NI_ChannelName";
        private const string TimebaseUnit = "s";
        #endregion

        #region Standard property defaults
        private const string DefaultName = "";
        private const string DefaultDescription = "";
        private const string DefaultWaveformXAxisValues = "";
        private const TdmsWaveformLayout DefaultWaveformLayout = TdmsWaveformLayout.NoTimeChannel;
        #endregion

        /// <summary>
        /// Initializes an instance of the NationalInstruments.Tdms.TdmsChannelGroup class with the specified name.
        /// </summary>
        /// <param name="name">The custom name for the channel group.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Name cannot be null.
        /// </exception>
        public TdmsChannelGroup(string name)
            : this(name, DefaultDescription)
        {
        }

        /// <summary>
        /// Stays empty for a detached group. Channels and properties take it when they attach, and
        /// it forms the first part of FullName.
        /// </summary>
        private string m_virtualPath = string.Empty;

        /// <summary>
        /// Initializes an instance of the NationalInstruments.Tdms.TdmsChannelGroup class with the specified 
        /// name and description.
        /// </summary>
        /// <param name="name">The custom name for the channel group.</param>
        /// <param name="description">A description for the channel group.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Name cannot be null.
        /// Description cannot be null.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// Name cannot be empty.
        /// </exception>
        public TdmsChannelGroup(string name, string description)
        {
            // The licensing object is created before any argument check, so a null or empty name
            // still goes through licensing first.
            var licenseToken = new TdmsLicenser();
            if (name == null)
            {
                throw ExceptionBuilderBase.ArgumentNull(NameProperty);
            }

            // An empty name is rejected. A detached group uses its name as its lock key, and
            // FullName is built from it.
            if (0 == name.Length)
            {
                throw ExceptionBuilderBase.EmptyString(NameProperty);
            }

            if (description == null)
            {
                throw ExceptionBuilderBase.ArgumentNull(DescriptionProperty);
            }

            // A detached group has no file yet, so it locks on its own name. Two detached groups
            // with the same name share one lock. Every GetLock must be paired with ReleaseLock in
            // a finally block, or the named lock entry stays held.
            lock (ResourceLocks.GetLock(name))
            {
                try
                {
                    this.m_groupName = name;
                    this.m_description = description;
                    this.m_generalPropertyCacheInfo = new ChannelGroupPropertyCache(this);
                }
                finally
                {
                    ResourceLocks.ReleaseLock(name);
                }
            }
        }

        /// <summary>
        /// Wraps a group that already exists in an open file. Name and description are read back
        /// from the file, and only when they are stored as strings. Otherwise m_groupName and
        /// m_description stay null, and GetGeneralStringProperty later returns "" for them.
        /// </summary>
        internal TdmsChannelGroup(string virtualPath, TdmsFile parent, ChannelGroupHandle containerHandle)
        {
            this.m_virtualPath = virtualPath;
            this.m_parent = parent;
            this.m_handle = containerHandle;
            this.m_generalPropertyCacheInfo = new ChannelGroupPropertyCache(this);
            // The cache is checked before the native type query, so a missing property never
            // reaches GetGroupPropertyType.
            if (this.m_generalPropertyCacheInfo.IsPropertyPresent(NameProperty))
            {
                if (ChannelOperations.GetGroupPropertyType(this.m_handle, NameProperty) == TdmsPropertyDataType.String)
                {
                    string name;
                    ChannelOperations.GetGroupProperty(this.m_handle, NameProperty, out name);
                    this.m_groupName = name;
                }
            }
            if (this.m_generalPropertyCacheInfo.IsPropertyPresent(DescriptionProperty))
            {
                if (ChannelOperations.GetGroupPropertyType(this.m_handle, DescriptionProperty) == TdmsPropertyDataType.String)
                {
                    string description;
                    ChannelOperations.GetGroupProperty(this.m_handle, DescriptionProperty, out description);
                    this.m_description = description;
                }
            }
        }

        /// <summary>
        /// Creates the native group in the parent file. After this call the group is attached, and
        /// ResourceNameToLock switches from the group name to the file's resource name.
        /// </summary>
        internal void AttachToFile(string virtualPath, TdmsFile parent)
        {
            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            // A group can be attached only once. The handle being non-null is the only marker of
            // membership.
            if (this.m_handle != null)
            {
                throw ExceptionBuilder.ChannelGroupAlreadyMemberOfFile();
            }

            this.m_virtualPath = virtualPath;
            this.m_parent = parent;

            // The native group must exist before MarkModified and the cache updates. If
            // CreateChannelGroup throws, m_virtualPath and m_parent are already set but the handle
            // is still null, so the group still counts as detached.
            this.m_handle = FileNativeMethods.CreateChannelGroup(this.m_parent.Handle, this.m_groupName, this.m_description);
            this.m_parent.MarkModified();
            // CreateChannelGroup stores name and description, so both are recorded as present.
            // Later reads can then skip GroupPropertyExists.
            this.m_generalPropertyCacheInfo.Add(NameProperty);
            this.m_generalPropertyCacheInfo.Add(DescriptionProperty);
        }

        /// <summary>
        /// Retrieves the collection of properties for the current channel group.
        /// </summary>
        /// <exception cref="System.ObjectDisposedException">
        /// Channel groups cannot be used once they are disposed.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// Channel groups cannot be used without being initialized.
        /// </exception>
        public TdmsPropertyCollection GetProperties()
        {
            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }
            
            // Once attached, this lock is shared by every group of the same file. Monitor locks
            // are re-entrant, so these public methods can call each other while already holding
            // it.
            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    // A new collection object is built on every call. Callers should not compare
                    // collections by reference.
                    return new TdmsPropertyCollection(this.m_virtualPath, this); 
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Retrieves the collection of channels for the current channel group.
        /// </summary>
        /// <exception cref="System.ObjectDisposedException">
        /// Channel groups cannot be used once they are disposed.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// Channel groups cannot be used without being initialized.
        /// </exception>
        public TdmsChannelCollection GetChannels()
        {
            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }
            
            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    // A new collection is built on each call. Write paths that need channel order
                    // call this again, so they always see the file's current order.
                    return new TdmsChannelCollection(this.m_virtualPath, this);
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Adds a new TdmsChannel from the specified channel name and data type.
        /// </summary>
        /// <param name="name">The custom name for the channel.</param>
        /// <param name="dataType">An enumeration value that represents data type for the channel.</param>
        /// <returns>A TdmsChannel object.</returns>
        /// <exception cref="System.ObjectDisposedException">
        /// Channel groups cannot be used once they are disposed.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// Channel groups cannot be used without being initialized.
        /// </exception>
        public TdmsChannel AddChannel(string name, TdmsDataType dataType)
        {
            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }
            
            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    TdmsChannel channel = new TdmsChannel(name, dataType);
                    channel.AttachToGroup(this.m_virtualPath, this);

                    return channel;
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Adds a new TdmsChannel with the specified channel name, data type, and description.
        /// </summary>
        /// <param name="name">The custom name for the channel.</param>
        /// <param name="dataType">An enumeration value that represents data type for the channel.</param>
        /// <param name="description">A description for the channel.</param>
        /// <returns>A TdmsChannel object.</returns>
        /// <exception cref="System.ObjectDisposedException">
        /// Channel groups cannot be used once they are disposed.
        /// </exception>        
        /// <exception cref="System.InvalidOperationException">
        /// Channel groups cannot be used without being initialized.
        /// </exception>
        public TdmsChannel AddChannel(string name, TdmsDataType dataType, string description)
        {
            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }
            
            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    TdmsChannel channel = new TdmsChannel(name, dataType, description);
                    channel.AttachToGroup(this.m_virtualPath, this);

                    return channel;
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Adds a new TdmsChannel with the specified channel name, data type, description, and unit string.
        /// </summary>
        /// <param name="name">The custom name for the channel.</param>
        /// <param name="dataType">An enumeration value that represents data type for the channel.</param>
        /// <param name="description">A description for the channel.</param>
        /// <param name="unitString">The unit string used to describe the unit of measurement for the channel data.</param>
        /// <returns>A TdmsChannel object.</returns>
        /// <exception cref="System.ObjectDisposedException">
        /// Channel groups cannot be used once they are disposed.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// Channel groups cannot be used without being initialized.
        /// </exception>
        public TdmsChannel AddChannel(string name, TdmsDataType dataType, string description, string unitString)
        {
            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }
            
            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    TdmsChannel channel = new TdmsChannel(name, dataType, description, unitString);
                    channel.AttachToGroup(this.m_virtualPath, this);

                    return channel;
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Adds the specified TdmsChannel object to the current channel group.
        /// </summary>
        /// <param name="channel">The TdmsChannel object to add to the channel group.</param>
        /// <exception cref="System.ObjectDisposedException">
        /// Channel groups cannot be used once they are disposed.
        /// </exception>
        ///<exception cref="System.InvalidOperationException">
        /// Channel groups cannot be used without being initialized.
        /// Channel is already a member of a different channel group.
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// Channel cannot be null.        
        /// </exception>
        public void AddChannel(TdmsChannel channel)
        {
            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }

            if (channel == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("channel");
            }

            // A channel that already has a parent, including one belonging to this group, is
            // rejected. A channel object can be attached only once.
            if (channel.Parent != null)
            {
                throw ExceptionBuilder.ChannelAlreadyMemberOfChannelGroup();
            }
            
            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    channel.AttachToGroup(this.m_virtualPath, this);
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Retrieves a TdmsChannel by channel name.
        /// </summary>
        /// <param name="name">The custom name for the channel.</param>
        /// <returns>A TdmsChannel object if a match is found; null otherwise.</returns>
        /// <exception cref="System.ObjectDisposedException">
        /// Channel groups cannot be used once they are disposed.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// Channel groups cannot be used without being initialized.
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// Channel name cannot be null.
        /// </exception>
        public TdmsChannel GetChannel(string name)
        {
            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }

            if (name == null)
            {
                throw ExceptionBuilderBase.ArgumentNull(NameProperty);
            }
            
            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    TdmsChannel channel = null;

                    // The loop does not stop at the first hit. If several channels carry the same
                    // name, the last one in file order is returned.
                    foreach (ChannelHandle objectHandle in ChannelOperations.GetChannels(this.m_handle))
                    {
                        if (ChannelApi.ChannelPropertyExists(objectHandle, NameProperty) && ChannelApi.GetChannelPropertyType(objectHandle, NameProperty) == TdmsPropertyDataType.String)
                        {
                            string nameProperty;

                            ChannelApi.GetChannelProperty(objectHandle, NameProperty, out nameProperty);

                            if (nameProperty == name)
                            {
                                // Each successful lookup wraps the native handle in a new
                                // TdmsChannel. Two calls for the same name therefore give two
                                // distinct objects for one channel. SameHandle accounts for this.
                                channel = new TdmsChannel(this.m_virtualPath, this, objectHandle);
                            }
                        }
                    }

                    return channel;
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Adds a new TdmsProperty with the specified name, data type, and value.
        /// </summary>
        /// <param name="name">The custom name for the property.</param>
        /// <param name="dataType">An enumeration value that represents data type for the property.</param>
        /// <param name="value">A System.Object value used to set the property value.</param>
        /// <returns>A TdmsProperty object.</returns>
        /// <exception cref="System.ObjectDisposedException">
        /// Channel groups cannot be used once they are disposed.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// Channel groups cannot be used without being initialized.
        /// </exception>
        public TdmsProperty AddProperty(string name, TdmsPropertyDataType dataType, object value)
        {
            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }
            
            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    TdmsProperty property = new TdmsProperty(name, dataType, value);
                    property.WriteToGroup(this.m_virtualPath, this);

                    return property;
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Adds the specified TdmsProperty object to the current channel group.
        /// </summary>
        /// <param name="property">
        /// The TdmsProperty object to add to the channel group.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// Parameter cannot be null.
        /// </exception>
        /// <exception cref="System.ObjectDisposedException">
        /// Channel groups cannot be used once they are disposed.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// Channel groups cannot be used without being initialized.
        /// Property is already a member of a different channel group.
        /// </exception>
        public void AddProperty(TdmsProperty property)
        {
            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }

            if (property == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("property");
            }

            // A property already attached elsewhere, or to this group, cannot be attached again.
            if (property.Parent != null)
            {
                throw ExceptionBuilder.PropertyAlreadyMember();
            }
            
            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    property.WriteToGroup(this.m_virtualPath, this);
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Retrieves a TdmsProperty by property name.
        /// </summary>
        /// <param name="name">The custom name for the property.</param>
        /// <returns>A TdmsProperty object if a match is found; null otherwise.</returns>
        /// <exception cref="System.ObjectDisposedException">
        /// Channel groups cannot be used once they are disposed.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// Channel groups cannot be used without being initialized.
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// Property name cannot be null.
        /// </exception>
        public TdmsProperty GetProperty(string name)
        {
            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }

            if (name == null)
            {
                throw ExceptionBuilderBase.ArgumentNull(NameProperty);
            }
            
            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    // The cache answers quickly for properties this object has written or seen.
                    // Properties already in the file but never touched here are caught by the
                    // native GroupPropertyExists fallback.
                    bool found = m_generalPropertyCacheInfo.IsPropertyPresent(name);
                    if (!found)
                    {
                        found = ChannelOperations.GroupPropertyExists(this.m_handle, name);
                    }

                    TdmsProperty property = null;
                    if (found)
                    {
                        property = new TdmsProperty(this.m_virtualPath, this, name);
                    }

                    return property;
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }
        
        /// <summary>
        /// Provides release of all resources held by the channel group.
        /// </summary>
        public void Dispose()
        {
            // The lock key is captured before disposing. Dispose(true) nulls m_handle, which would
            // make ResourceNameToLock return the group name, so the ReleaseLock in finally would
            // target a different entry than the one taken.
            string resourceName = this.ResourceNameToLock;
            lock (ResourceLocks.GetLock(resourceName))
            {
                try
                {
                    // The flag is set before the handle is released. A failure in Close therefore
                    // still leaves the object marked disposed.
                    this.m_disposed = true;
                    this.Dispose(true);
                    GC.SuppressFinalize(this);
                }
                finally
                {
                    ResourceLocks.ReleaseLock(resourceName);
                }
            }
        }

        /// <summary>
        /// The native handle is always closed. It is disposed and dropped, along with the parent
        /// link, only on the explicit Dispose path.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (this.m_handle != null)
            {
                this.m_handle.Close();
                if (disposing)
                {
                    this.m_handle.Dispose();
                    this.m_handle = null;
                    this.m_parent = null;
                }
            }
        }

        #region ITdmsContainerObject Members

        /// <summary>
        /// Gets the TdmsFile that contains this channel group.
        /// </summary>
        public TdmsFile Parent
        {
            get 
            {
                // Parent is null both before AttachToFile and after Dispose(true). Only the
                // disposed state throws here.
                if (this.m_disposed)
                {
                    throw ExceptionBuilder.ChannelGroupDisposed();
                }

                return this.m_parent;
            }
        }

        /// <summary>
        /// Gets or sets the name of the channel group.
        /// </summary>
        /// <exception cref="System.ObjectDisposedException">
        /// Channel groups cannot be used once they are disposed.
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// Name cannot be null.
        /// </exception>
        public string Name
        {
            get
            {
                lock (ResourceLocks.GetLock(this.ResourceNameToLock))
                {
                    try
                    {
                        // When detached, this returns the constructor's name. When attached, it
                        // reads the stored property, and returns "" if that property is missing or
                        // not a string.
                        return this.GetGeneralStringProperty(NameProperty);
                    }
                    finally
                    {
                        ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                    }
                }
            }
            set
            {
                // The lock key is captured first. While detached, the key is m_groupName, and
                // SetGeneralStringProperty changes that field. Reading ResourceNameToLock again in
                // finally would release a lock under the new name.
                string resourceName = this.ResourceNameToLock;
                lock (ResourceLocks.GetLock(resourceName))
                {
                    try
                    {
                        this.SetGeneralStringProperty(value, NameProperty);
                    }
                    finally
                    {
                        ResourceLocks.ReleaseLock(resourceName);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the description for the channel group.
        /// </summary>
        /// <exception cref="System.ObjectDisposedException">
        /// Channel groups cannot be used once they are disposed.
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// Description cannot be null.
        /// </exception>
        public string Description
        {
            get
            {
                lock (ResourceLocks.GetLock(this.ResourceNameToLock))
                {
                    try
                    {
                        return this.GetGeneralStringProperty(DescriptionProperty);
                    }
                    finally
                    {
                        ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                    }
                }
            }
            set
            {
                // Unlike Name, this setter can read ResourceNameToLock twice, because a
                // description change never alters the lock key.
                lock (ResourceLocks.GetLock(this.ResourceNameToLock))
                {
                    try
                    {
                        this.SetGeneralStringProperty(value, DescriptionProperty);
                    }
                    finally
                    {
                        ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the waveform layout for the channel group. 
        /// </summary>
        /// <exception cref="System.ObjectDisposedException">
        /// Channel groups cannot be used once they are disposed.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// Channel groups cannot be used without being initialized.
        /// </exception>
        /// <exception cref="System.ComponentModel.InvalidEnumArgumentException">
        /// Argument must be a valid waveform layout.
        /// </exception>
        public TdmsWaveformLayout WaveformLayout
        {
            get
            {
                lock (ResourceLocks.GetLock(this.ResourceNameToLock))
                {
                    try
                    {
                        return this.GetWaveformLayout(false);
                    }
                    finally
                    {
                        ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                    }
                }
            }
            set
            {
                if (this.m_disposed)
                {
                    throw ExceptionBuilder.ChannelGroupDisposed();
                }

                if (this.m_handle == null)
                {
                    throw ExceptionBuilder.ChannelGroupNotInitialized();
                }

                // Values outside the enum are rejected before the lock, so nothing reaches the
                // file.
                if (!Enum.IsDefined(typeof(TdmsWaveformLayout), value))
                {
                    throw ExceptionBuilderBase.InvalidEnumArgument("value", (int)value, typeof(TdmsWaveformLayout));
                }

                lock (ResourceLocks.GetLock(this.ResourceNameToLock))
                {
                    try
                    {
                        // The value goes to text and back so the cache holds exactly what a later
                        // read of wf_xvalues would decode. m_cachedWaveformLayoutValid stays
                        // false, so reads still go to the file until the next append.
                        string waveformLayoutString = TdmsDataConverter.TdmsWaveformLayoutToString(value);
                        ChannelOperations.SetGroupProperty(this.m_handle, WaveformXAxisValuesProperty, waveformLayoutString);
                        m_cachedWaveformLayout = TdmsDataConverter.StringToTdmsWaveformLayout(waveformLayoutString);
                        this.m_parent.MarkModified();
                        this.m_generalPropertyCacheInfo.Add(WaveformXAxisValuesProperty);
                    }
                    finally
                    {
                        ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                    }
                }
            }
        }

        /// <summary>
        /// With writeIfMissing false, a group with no wf_xvalues property reports the cached value
        /// without touching the file. With true, that value is also written, so readers of the file
        /// see the layout that was used. The append paths pass true.
        /// </summary>
        private TdmsWaveformLayout GetWaveformLayout(bool writeIfMissing)
        {
            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }

            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    // Once an append has set the valid flag, the file is no longer read. Later
                    // external changes to wf_xvalues through other objects are then not seen by
                    // this instance.
                    if (!this.m_cachedWaveformLayoutValid)
                    {
                        if (this.m_generalPropertyCacheInfo.IsPropertyPresent(WaveformXAxisValuesProperty))
                        {
                            string waveformLayoutString;
                            ChannelOperations.GetGroupProperty(this.m_handle, WaveformXAxisValuesProperty, out waveformLayoutString);
                            this.m_cachedWaveformLayout = TdmsDataConverter.StringToTdmsWaveformLayout(waveformLayoutString);
                        }
                        else if (writeIfMissing)
                        {
                            string waveformLayoutString = TdmsDataConverter.TdmsWaveformLayoutToString(this.m_cachedWaveformLayout);
                            ChannelOperations.SetGroupProperty(this.m_handle, WaveformXAxisValuesProperty, waveformLayoutString);
                            this.m_parent.MarkModified();
                        }
                    }

                    return this.m_cachedWaveformLayout;
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        #region Data mobility methods

        /// <summary>
        /// Appends the specified array of data to the specified array of channels.
        /// <para>
        /// No scaling or unit conversion is done - the raw data is written unchanged. 
        /// </para>
        /// <para>
        /// It is assumed that all channels in the array have the methods type as their native type.
        /// </para>
        /// </summary>
        /// <param name="channels">The specified TdmsChannel objects to append data to.</param>
        /// <param name="data">An array of data.</param>
        /// <param name="dataLayout">A value that indicates whether the data layout is 
        /// <see cref="TdmsDataLayout.NonInterleaved"/> or <see cref="TdmsDataLayout.Interleaved"/>
        /// (the default is <see cref="TdmsDataLayout.NonInterleaved"/>).
        /// </param>
        public void AppendData<TData>(TdmsChannel[] channels, TData[] data, TdmsDataLayout dataLayout)
        {
            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    this.AppendData(channels, data, dataLayout, TdmsSaveFile.UseGlobalAutoSaveValue);
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Appends the specified array of data to the specified array of channels.
        /// <para>
        /// No scaling or unit conversion is done - the raw data is written unchanged. 
        /// </para>
        /// <para>
        /// It is assumed that all channels in the array have the methods type as their native type. The saveFile
        /// setting will determine whether the buffered data is saved to disk.
        /// </para>
        /// </summary>
        /// <param name="channels">The specified TdmsChannel objects to append data to.</param>
        /// <param name="data">An array of data.</param>
        /// <param name="dataLayout">A value that indicates whether the data layout is 
        /// <see cref="TdmsDataLayout.NonInterleaved"/> or <see cref="TdmsDataLayout.Interleaved"/>
        /// (the default is <see cref="TdmsDataLayout.NonInterleaved"/>).
        /// </param>
        /// <param name="saveFile"> A value that indicates whether the TDMS file should be
        /// saved after writing the data (The default is <see cref="TdmsSaveFile.UseGlobalAutoSaveValue"/>).</param>
        public void AppendData<TData>(TdmsChannel[] channels, TData[] data, TdmsDataLayout dataLayout, TdmsSaveFile saveFile)
        {
            Type type = typeof(TData);
            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }

            if (channels == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("channels");
            }

            if (data == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("data");
            }

            if (!Enum.IsDefined(typeof(TdmsDataLayout), dataLayout))
            {
                throw ExceptionBuilderBase.InvalidEnumArgument("dataLayout", (int)dataLayout, typeof(TdmsDataLayout));
            }

            if (!Enum.IsDefined(typeof(TdmsSaveFile), saveFile))
            {
                throw ExceptionBuilderBase.InvalidEnumArgument("saveFile", (int)saveFile, typeof(TdmsSaveFile));
            }

            // Interleaved writes are refused for version 1.0 files and for string data. Both
            // checks run before any channel is inspected.
            if (dataLayout == TdmsDataLayout.Interleaved && this.m_parent.FileFormat == TdmsFileFormat.Version10)
            {
                throw ExceptionBuilder.WriteDataInterleaved10();
            }

            if (typeof(TData) == typeof(string) && dataLayout == TdmsDataLayout.Interleaved)
            {
                throw ExceptionBuilder.WriteStringDataInterleaved();
            }

            // Interleaved data is accepted only when this call will also save. An explicit
            // DoNotSaveFile, or UseGlobalAutoSaveValue with AutoSave off, throws before anything
            // is written.
            if (dataLayout == TdmsDataLayout.Interleaved)
            {
                if (saveFile == TdmsSaveFile.DoNotSaveFile || (saveFile == TdmsSaveFile.UseGlobalAutoSaveValue && !this.m_parent.AutoSave))
                {
                    throw ExceptionBuilder.WriteDataInterleavedNoAutoSave();
                }
            }
            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    // Every channel is validated before any data is written. One bad channel
                    // therefore aborts the call with nothing appended.
                    ChannelHandle[] operations = new ChannelHandle[channels.Length];
                    for (int i = 0; i < channels.Length; ++i)
                    {
                        if (channels[i].Handle == null || channels[i].Handle.IsInvalid)
                        {
                            throw ExceptionBuilder.ChannelNotInitialized();
                        }
                        // Membership is checked by reference against this group object. A channel
                        // obtained through another TdmsChannelGroup instance for the same file
                        // group fails here. The waveform paths use SameHandle instead.
                        if (!ReferenceEquals(channels[i].Parent, this))
                        {
                            throw ExceptionBuilder.ChannelNotMemberOfChannelGroup();
                        }
                        if (type != channels[i].GetDataType())
                        {
                            // Allow DateTime data to be written to PrecisionDateTime channels
                            if (!(channels[i].GetDataType() == typeof(PrecisionDateTime) && type == typeof(DateTime)))
                            {
                                throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
                            }
                        }
                        operations[i] = channels[i].Handle;
                    }

                    // The initial value already matches UseGlobalAutoSaveValue. The switch only
                    // overrides it for the two explicit choices, and any other value was rejected
                    // above.
                    bool useAutoSave = this.m_parent.AutoSave;
                    switch (saveFile)
                    {
                        case TdmsSaveFile.UseGlobalAutoSaveValue:
                            useAutoSave = this.m_parent.AutoSave;
                            break;
                        case TdmsSaveFile.SaveFile:
                            useAutoSave = true;
                            break;
                        case TdmsSaveFile.DoNotSaveFile:
                            useAutoSave = false;
                            break;
                    }

                    // The "as" casts cannot yield null here, because TData[] is exactly the array
                    // type tested. Each branch returns, so reaching the end means TData is
                    // unsupported.
                    if (type == typeof(sbyte))
                    {
                        sbyte[] typedData = data as sbyte[];
                        ChannelOperations.AppendDataValues(operations, typedData, dataLayout, useAutoSave);
                        return;
                    }
                    if (type == typeof(byte))
                    {
                        byte[] typedData = data as byte[];
                        ChannelOperations.AppendDataValues(operations, typedData, dataLayout, useAutoSave);
                        return;
                    } 
                    if (type == typeof(short))
                    {
                        short[] typedData = data as short[];
                        ChannelOperations.AppendDataValues(operations, typedData, dataLayout, useAutoSave);
                        return;
                    }
                    if (type == typeof(ushort))
                    {
                        ushort[] typedData = data as ushort[];
                        ChannelOperations.AppendDataValues(operations, typedData, dataLayout, useAutoSave);
                        return;
                    }
                    if (type == typeof(int))
                    {
                        int[] typedData = data as int[];
                        ChannelOperations.AppendDataValues(operations, typedData, dataLayout, useAutoSave);
                        return;
                    }
                    if (type == typeof(uint))
                    {
                        uint[] typedData = data as uint[];
                        ChannelOperations.AppendDataValues(operations, typedData, dataLayout, useAutoSave);
                        return;
                    } 
                    if (type == typeof(long))
                    {
                        long[] typedData = data as long[];
                        ChannelOperations.AppendDataValues(operations, typedData, dataLayout, useAutoSave);
                        return;
                    }
                    if (type == typeof(ulong))
                    {
                        ulong[] typedData = data as ulong[];
                        ChannelOperations.AppendDataValues(operations, typedData, dataLayout, useAutoSave);
                        return;
                    }
                    if (type == typeof(float))
                    {
                        float[] typedData = data as float[];
                        ChannelOperations.AppendDataValues(operations, typedData, dataLayout, useAutoSave);
                        return;
                    }
                    if (type == typeof(double))
                    {
                        double[] typedData = data as double[];
                        ChannelOperations.AppendDataValues(operations, typedData, dataLayout, useAutoSave);
                        return;
                    }
                    if (type == typeof(string))
                    {
                        string[] typedData = data as string[];
                        ChannelOperations.AppendDataValues(operations, typedData, dataLayout, useAutoSave);
                        return;
                    }
                    if (type == typeof(Boolean))
                    {
                        Boolean[] typedData = data as Boolean[];
                        ChannelOperations.AppendDataValues(operations, typedData, dataLayout, useAutoSave);
                        return;
                    }
                    // When TData is DateTime, this branch serves both DateTime channels and
                    // PrecisionDateTime channels. The native call does the conversion.
                    if (type == typeof(DateTime))
                    {
                        DateTime[] typedData = data as DateTime[];
                        ChannelOperations.AppendDataValues(operations, typedData, dataLayout, useAutoSave);
                        return;
                    }
                    if (type == typeof(PrecisionDateTime))
                    {
                        PrecisionDateTime[] typedData = data as PrecisionDateTime[];
                        ChannelOperations.AppendDataValues(operations, typedData, dataLayout, useAutoSave);
                        return;
                    }
                    // Unsupported element types are detected only after all channel checks pass.
                    // Their data type test already failed unless a channel of that type exists.
                    throw ExceptionBuilder.TypedMethodDoesNotSupportDataType(type);
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Appends the data for the specified analog waveform to the specified channel.
        /// The channel data type and the generic parameter are not required to match, but
        /// if the generic parameter is double is you are writing scaled data.  When writing 
        /// a scaled waveform, the waveform samples must be floating-point numbers or else an
        /// ArgumentException is thrown.
        /// </summary>
        /// <param name="channel">The channel in which the waveform data will be written.</param>
        /// <param name="waveform">The scaled analog waveform to be written.</param>
        /// <exception cref="NationalInstruments.UnitConversionException">
        /// An error occurred while converting one of the waveform scales.</exception>
        public void AppendAnalogWaveform<TData>(TdmsChannel channel, AnalogWaveform<TData> waveform)
        {
            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    // Default options are used, so the save choice and the choice between scaled
                    // and raw data follow TdmsAnalogWaveformWriteOptions' defaults.
                    TdmsAnalogWaveformWriteOptions options = new TdmsAnalogWaveformWriteOptions();
                    this.AppendAnalogWaveform(channel, waveform, options);
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Appends the data for the specified analog waveform to the specified channel, writing
        /// the scaled data to a channel of data type double and/or the raw data to channel of
        /// the data types of the generic parameter. The channel must be one of data type double or
        /// the same data type as the generic parameter.  If the data type is double, the waveform
        /// samples must be floating-point numbers else an ArgumentException is thrown.
        /// </summary>
        /// <param name="channel">The channel in which the waveform data will be written.</param>
        /// <param name="waveform">The scaled analog waveform to be written.</param>
        /// <param name="waveformWriteOptions">Specifies the write options for writing data.</param>
        /// <exception cref="NationalInstruments.UnitConversionException">
        /// An error occurred while converting one of the waveform scales.</exception>
        public void AppendAnalogWaveform<TData>(TdmsChannel channel, AnalogWaveform<TData> waveform, TdmsAnalogWaveformWriteOptions waveformWriteOptions)
        {
            if (channel == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("channel");
            }

            if (waveform == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("waveform");
            }

            if (waveformWriteOptions == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("waveformWriteOptions");
            }

            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }
            
            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    // A single waveform goes through the multi-channel path as one-element arrays.
                    // Layout selection and validation stay in one place.
                    this.AppendMultipleScaledWaveform<TData>(new TdmsChannel[] { channel }, new AnalogWaveform<TData>[] { waveform }, waveformWriteOptions);
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Appends the data for the specified digital waveform to the specified channel.
        /// This channel and the signal channels that immediately follow this one must all 
        /// be of byte data type in order to have a corresponding channel for each line of 
        /// the digital waveform.  See the overload that takes a <see cref="TdmsSaveFile"/> 
        /// parameter for more details.
        /// </summary>
        /// <param name="channel">The channel in which the waveform data will be written.</param>
        /// <param name="waveform">
        /// The digital waveform to be written. Channels will be created if a channel does
        /// not exist or have a corresponding signal for each line in the digital waveform.
        /// </param>
        public void AppendDigitalWaveform(TdmsChannel channel, DigitalWaveform waveform)
        {
            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    // Falls through to the full overload, which validates arguments and enters the
                    // same lock again. Taking the lock twice is fine because monitors are
                    // re-entrant.
                    AppendDigitalWaveform(channel, waveform, TdmsSaveFile.UseGlobalAutoSaveValue);
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Appends the data for the specified digital waveform to the specified channel.
        /// This channel and the signal channels that immediately follow this one must all 
        /// be of byte data type in order to have a corresponding channel for each line of 
        /// the digital waveform.  The <paramref name="saveFile"/> parameter can be used to
        /// control if the data is saved to disk during this call.
        /// </summary>
        /// <param name="channel">The channel in which the waveform data will be written.</param>
        /// <param name="waveform">
        /// The digital waveform to be written. Channels will be created if a channel does
        /// not exist or have a corresponding signal for each line in the digital waveform.
        /// </param>
        /// <param name="saveFile">
        /// A value that indicates whether the TDMS file should be
        /// saved after writing the data (The default is <see cref="TdmsSaveFile.UseGlobalAutoSaveValue" />).
        /// </param>
        public void AppendDigitalWaveform(TdmsChannel channel, DigitalWaveform waveform, TdmsSaveFile saveFile)
        {
            if (channel == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("channel");
            }

            if (waveform == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("waveform");
            }

            if (!Enum.IsDefined(typeof(TdmsSaveFile), saveFile))
            {
                throw ExceptionBuilderBase.InvalidEnumArgument("saveFile", (int)saveFile, typeof(TdmsSaveFile));
            }

            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }
            
            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    // The write starts at this channel and also uses the channels after it in
                    // group order, one per digital line.
                    this.AppendDigitalWaveformCore(channel, waveform, saveFile);
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Appends the data for the specified analog waveforms to the specified channels.  The number of
        /// waveforms and channels must match.  The channels must all have the generic parameter as their data type
        /// or else <see cref="System.ArgumentException"/> is thrown.
        /// </summary>
        /// <param name="channels">Array of channels each corresponding to the waveform of the same index.</param>
        /// <param name="waveforms">Waveforms that will be written.</param>
        /// <exception cref="System.ArgumentNullException"><c>channels</c> or <c>waveforms</c> is null.</exception>
        public void AppendAnalogWaveforms<TData>(TdmsChannel[] channels, AnalogWaveform<TData>[] waveforms)
        {
            if (channels == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("channels");
            }

            if (waveforms == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("waveforms");
            }

            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }
            
            if (channels.Length != waveforms.Length)
            {
                throw ExceptionBuilder.MismatchedArrays();
            }

            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    // The options are shared by all channels, so the consistency check only has to
                    // compare sample counts.
                    TdmsAnalogWaveformWriteOptions options = new TdmsAnalogWaveformWriteOptions();

                    // Equal sample counts allow one chunked multi-channel write. Otherwise each
                    // channel is written separately with its own sample count.
                    if (HasConsistentSizesAndOptions(waveforms, null))
                    {
                        this.AppendMultipleScaledWaveform<TData>(channels, waveforms, options);
                    }
                    else
                    {
                        for (int i = 0; i < channels.Length; ++i)
                        {
                            this.AppendAnalogWaveform<TData>(channels[i], waveforms[i], options);
                        }
                    }
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Appends the data for the specified analog waveforms to the specified channels.  The number of
        /// waveforms, channels, and write options parameters must match.  The channels must all have the 
        /// generic parameter as their data type or else <see cref="System.ArgumentException"/> is thrown.
        /// </summary>
        /// <param name="channels">Array of channels each corresponding to the waveform of the same index.</param>
        /// <param name="waveforms">Waveforms that will be written.</param>
        /// <param name="waveformWriteOptions">Write options corresponding to the waveforms.</param>
        /// <exception cref="System.ArgumentNullException">
        /// <c>channels</c>, <c>waveforms</c> or <c>waveformWriteOptions</c> is null.
        /// </exception>
        public void AppendAnalogWaveforms<TData>(
            TdmsChannel[] channels, 
            AnalogWaveform<TData>[] waveforms, 
            TdmsAnalogWaveformWriteOptions[] waveformWriteOptions)
        {
            if (channels == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("channels");
            }

            if (waveforms == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("waveforms");
            }

            if (waveformWriteOptions == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("waveformWriteOptions");
            }

            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }

            // All three arrays must have the same length, so index i in each refers to the same
            // channel.
            if (channels.Length != waveforms.Length || waveforms.Length != waveformWriteOptions.Length)
            {
                throw ExceptionBuilder.MismatchedArrays();
            }

            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    // The batched path applies waveformWriteOptions[0] to every channel. That is
                    // correct only because HasConsistentSizesAndOptions confirmed that sample
                    // count, SaveFile and WriteScaledData match across all entries. The length
                    // guard skips waveforms[0] for empty input.
                    if (0 < waveformWriteOptions.Length && HasConsistentSizesAndOptions(waveforms, waveformWriteOptions))
                    {
                        this.AppendMultipleScaledWaveform<TData>(channels, waveforms, waveformWriteOptions[0]);
                    }
                    else
                    {
                        for (int i = 0; i < channels.Length; ++i)
                        {
                            this.AppendAnalogWaveform<TData>(channels[i], waveforms[i], waveformWriteOptions[i]);
                        }
                    }
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Appends the data for the specified digital waveforms to the specified channels.
        /// The number of waveforms and channels must match.
        /// </summary>
        /// <param name="channels">Array of channels each corresponding to the waveform of the same index.</param>
        /// <param name="waveforms">
        /// Waveforms that will be written. Channels will be created if a channel does
        /// not exist or have a corresponding signal for each line in the digital waveform.
        /// </param>
        /// <exception cref="System.ArgumentNullException"><c>channels</c> or <c>waveforms</c> is null.</exception>        
        public void AppendDigitalWaveforms(TdmsChannel[] channels, DigitalWaveform[] waveforms)
        {
            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    AppendDigitalWaveforms(channels, waveforms, TdmsSaveFile.UseGlobalAutoSaveValue);
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Appends the data for the specified digital waveforms to the specified channels.
        /// The number of waveforms and channels must match where each of the given channels
        /// are of byte data type. 
        /// </summary>
        /// <param name="channels">Array of channels each corresponding to the waveform of the same index.</param>
        /// <param name="waveforms">
        /// Waveforms that will be written. Channels will be created if a channel does
        /// not exist or have a corresponding signal for each line in the digital waveform.
        /// </param>
        /// <param name="saveFile">
        /// A value that indicates whether the TDMS file should be
        /// saved after writing the data (The default is <see cref="TdmsSaveFile.UseGlobalAutoSaveValue" />).
        /// </param>
        /// <exception cref="System.ArgumentNullException"><c>channels</c> or <c>waveforms</c> is null.</exception>
        public void AppendDigitalWaveforms(TdmsChannel[] channels, DigitalWaveform[] waveforms, TdmsSaveFile saveFile)
        {
            if (channels == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("channels");
            }

            if (waveforms == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("waveforms");
            }

            if (!Enum.IsDefined(typeof(TdmsSaveFile), saveFile))
            {
                throw ExceptionBuilderBase.InvalidEnumArgument("saveFile", (int)saveFile, typeof(TdmsSaveFile));
            }

            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }
            
            if (channels.Length != waveforms.Length)
            {
                throw ExceptionBuilder.MismatchedArrays();
            }

            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    // Each waveform is written separately, so an exception part way through leaves
                    // the earlier waveforms already appended.
                    for (int index = 0; index < channels.Length; index++)
                    {
                        this.AppendDigitalWaveform(channels[index], waveforms[index], saveFile);
                    }
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Returns true when every waveform has the same sample count as waveforms[0] and, when
        /// options are given, the same SaveFile and WriteScaledData as options[0]. Other option
        /// fields are not compared. waveforms must hold at least one element. A single waveform
        /// always returns true.
        /// </summary>
        private static bool HasConsistentSizesAndOptions<TData>(
            AnalogWaveform<TData>[] waveforms, 
            TdmsAnalogWaveformWriteOptions[] waveformWriteOptions)
        {
            bool hasBstrString = true;
            if (waveformWriteOptions != null && waveformWriteOptions.Length > 0)
            {
                int sampleCount = waveforms[0].SampleCount;
                TdmsSaveFile saveType = waveformWriteOptions[0].SaveFile;
                bool writeScaled = waveformWriteOptions[0].WriteScaledData;

                for (int index = 1; index < waveforms.Length; index++)
                {
                    if (waveforms[index].SampleCount != sampleCount
                         || waveformWriteOptions[index].SaveFile != saveType
                         || waveformWriteOptions[index].WriteScaledData != writeScaled)
                    {
                        hasBstrString = false;
                        break;
                    }
                }
            }
            else
            {
                int sampleCount = waveforms[0].SampleCount;
                for (int index = 1; index < waveforms.Length; index++)
                {
                    if (waveforms[index].SampleCount != sampleCount)
                    {
                        hasBstrString = false;
                        break;
                    }
                }
            }

            return hasBstrString;
        }

        /// <summary>
        /// Shared write path for analog waveforms. Steps in order: resolve the save choice, flush,
        /// validate every channel, fix the layout, stamp NI_ChannelName, write by layout, then mark
        /// the file modified. All waveforms must have the same sample count as waveforms[0].
        /// </summary>
        private void AppendMultipleScaledWaveform<TData>(
            TdmsChannel[] channels,
            AnalogWaveform<TData>[] waveforms,
            TdmsAnalogWaveformWriteOptions options)
        {
            bool useAutoSave = this.m_parent.AutoSave;
            switch (options.SaveFile)
            {
                case TdmsSaveFile.UseGlobalAutoSaveValue:
                    useAutoSave = this.m_parent.AutoSave;
                    break;
                case TdmsSaveFile.SaveFile:
                    useAutoSave = true;
                    break;
                case TdmsSaveFile.DoNotSaveFile:
                    useAutoSave = false;
                    break;
            }

            // Buffered data is flushed before the new writes, so with AutoSave on the file is
            // brought current before this batch is appended.
            if (useAutoSave)
            {
                FileNativeMethods.Flush(this.m_parent.Handle);
            }

            for (int i = 0; i < channels.Length; ++i)
            {
                // Raw writes need channel type equal to TData. Scaled writes always produce
                // double, so they need double channels whatever TData is.
                if (!options.WriteScaledData && channels[i].GetDataType() != typeof(TData))
                {
                    throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
                }
                if (options.WriteScaledData && channels[i].GetDataType() != typeof(double))
                {
                    throw ExceptionBuilder.ChannelDataTypeMustBeDoubleForScaledData();
                }
                // Membership uses SameHandle, which also accepts channels reached through a
                // different group object for the same file group.
                if (!this.SameHandle(channels[i]))
                {
                    throw ExceptionBuilder.ChannelNotMemberOfChannelGroup();
                }
            }

            // Writing the layout if it is missing makes the file record which layout these
            // channels were written in.
            TdmsWaveformLayout layout = this.GetWaveformLayout(true);
            TdmsChannelCollection channelCollection = null;
            int firstIndex = 0;
            // Only the paired layout needs the channel's position, because its timing channel is
            // the one just before it in group order. IndexOf runs here, before anything is
            // written.
            if (TdmsWaveformLayout.PairedTimeAndSampleChannels == layout)
            {
                channelCollection = this.GetChannels();
                firstIndex = channelCollection.IndexOf(channels[0]);
            }

            for (int index = 0; index < channels.Length; ++index)
            {
                // An empty waveform channel name leaves any NI_ChannelName already on the channel
                // unchanged.
                if (waveforms[index].ChannelName.Length != 0)
                {
                    ChannelApi.SetChannelProperty(channels[index].Handle, ChannelNameProperty, waveforms[index].ChannelName);
                }
            }

            switch (layout)
            {
                case TdmsWaveformLayout.NoTimeChannel:
                    if (channels.Length == 1)
                    {
                        WriteNoTimingWaveform(channels[0], waveforms[0], options);
                    }
                    else
                    {
                        this.WriteMultipleNoTimingWaveform(channels, waveforms, options);
                    }
                    break;
                case TdmsWaveformLayout.SingleTimeChannel:
                    // Channels sharing one time channel cannot be written here. This throws after
                    // NI_ChannelName may already have been set.
                    throw ExceptionBuilder.WritingSingleWaveformNotSupported();
                case TdmsWaveformLayout.PairedTimeAndSampleChannels:
                    if (channels.Length == 1)
                    {
                        this.WritePairedWaveform(channelCollection, firstIndex, waveforms[0], options);
                    }
                    else
                    {
                        this.WriteMultiplePairedWaveform(channels, waveforms, options);
                    }
                    break;
                default:
                    break;
            }

            // The cache is trusted only after a successful write. An exception above leaves later
            // reads going back to the file.
            this.m_cachedWaveformLayoutValid = true;
            // The resolved useAutoSave is passed on, so an explicit DoNotSaveFile also suppresses
            // the save that MarkModified would otherwise trigger.
            this.m_parent.MarkModified(useAutoSave);
        }

        /// <summary>
        /// Digital waveforms are written only in the NoTimeChannel layout. Both time-channel
        /// layouts throw. The first channel must be byte-typed and belong to this group.
        /// </summary>
        private void AppendDigitalWaveformCore(TdmsChannel channel, DigitalWaveform waveform, TdmsSaveFile saveFile)
        {
            bool useAutoSave = this.m_parent.AutoSave;
            switch (saveFile)
            {
                case TdmsSaveFile.UseGlobalAutoSaveValue:
                    useAutoSave = this.m_parent.AutoSave;
                    break;
                case TdmsSaveFile.SaveFile:
                    useAutoSave = true;
                    break;
                case TdmsSaveFile.DoNotSaveFile:
                    useAutoSave = false;
                    break;
            }

            if (useAutoSave)
            {
                FileNativeMethods.Flush(this.m_parent.Handle);
            }
            if (channel.GetDataType() != typeof(byte))
            {
                throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
            }
            if (!this.SameHandle(channel))
            {
                throw ExceptionBuilder.ChannelNotMemberOfChannelGroup();
            }

            TdmsWaveformLayout layout = this.GetWaveformLayout(true);

            switch (layout)
            {
                case TdmsWaveformLayout.NoTimeChannel:
                    WriteSingleDigitalWaveform(channel, waveform, saveFile);
                    break;
                case TdmsWaveformLayout.SingleTimeChannel:
                    throw ExceptionBuilder.WritingSingleWaveformNotSupported();
                case TdmsWaveformLayout.PairedTimeAndSampleChannels:
                    throw ExceptionBuilder.WritingMultipleDigitalWaveformNotSupported();
                default:
                    break;
            }

            this.m_cachedWaveformLayoutValid = true;
            this.m_parent.MarkModified(useAutoSave);
        }

        /// <summary>
        /// With no time channel, only regular or no-interval timing can be described, through
        /// wf_start_time, wf_start_offset and wf_increment. Irregular timing is therefore rejected
        /// before any data is written.
        /// </summary>
        private static void WriteNoTimingWaveform<TData>(
            TdmsChannel channel, 
            AnalogWaveform<TData> waveform, 
            TdmsAnalogWaveformWriteOptions options)
        {
            // Precision timing, when set, takes priority over ordinary timing. The same priority
            // is used when the properties are written.
            if (waveform.IsPrecisionTimingInitialized && waveform.PrecisionTiming.SampleIntervalMode == WaveformSampleIntervalMode.Irregular ||
                !waveform.IsPrecisionTimingInitialized && waveform.Timing.SampleIntervalMode == WaveformSampleIntervalMode.Irregular)
            {
                throw ExceptionBuilder.WaveformDoesNotMatchWaveformLayout(channel.Name);
            }

            // Scaled data is written only to double channels. With any other channel type, raw
            // TData samples are written even if scaled data was asked for.
            if (options.WriteScaledData && channel.GetDataType() == typeof(double))
            {
                double[] data = waveform.GetScaledData();
                channel.AppendData(data, options.SaveFile);
            }
            else
            {
                TData[] data = waveform.GetRawData();
                channel.AppendData(data, options.SaveFile);
            }
            // Properties are written after the data, so a failed append leaves the old timing
            // properties in place.
            WriteSingleChannelWaveformProperties(channel, waveform);
        }

        /// <summary>
        /// Writes several equally long waveforms in chunks, each chunk filling one non-interleaved
        /// buffer for all channels. Channel i's samples occupy [i*sampleCount, (i+1)*sampleCount)
        /// in the buffer.
        /// </summary>
        private void WriteMultipleNoTimingWaveform<TData>(
            TdmsChannel[] channels,
            AnalogWaveform<TData>[] waveforms,
            TdmsAnalogWaveformWriteOptions options)
        {
            for (int index = 0; index < channels.Length; ++index)
            {
                AnalogWaveform<TData> waveform = waveforms[index];
                // All waveforms are checked before the first chunk, so irregular timing in any one
                // of them means nothing is written.
                if (waveform.IsPrecisionTimingInitialized && waveform.PrecisionTiming.SampleIntervalMode == WaveformSampleIntervalMode.Irregular ||
                    !waveform.IsPrecisionTimingInitialized && waveform.Timing.SampleIntervalMode == WaveformSampleIntervalMode.Irregular)
                {
                    throw ExceptionBuilder.WaveformDoesNotMatchWaveformLayout(channels[index].Name);
                }
            }

            // Samples per channel per chunk, based on the channel count and
            // waveforms[0].SampleCount. The cast to uint assumes a non-negative count. A zero
            // count skips the loop and writes only properties.
            int chunkSampleCount = TdmsDataConverter.GetChunkSampleCount(channels.Length, (uint)waveforms[0].SampleCount, 8);

            TData[] rawData = null;
            double[] scaledData = null;

            int numChunks = 0;
            int samplesLeft = waveforms[0].SampleCount;
            if (options.WriteScaledData)
            {
                scaledData = new double[chunkSampleCount * channels.Length];
            }
            else
            {
                rawData = new TData[chunkSampleCount * channels.Length];
            }
            // For example, with 3 channels, chunkSampleCount 1000 and 2500 samples, the loop
            // writes 1000, 1000, then 500 samples per channel. Buffers hold 3000, 3000, then 1500
            // elements.
            while (samplesLeft > 0)
            {
                // The offset into each source waveform grows by a full chunk each pass. Only the
                // final pass can be shorter.
                int sampleOffset = numChunks * chunkSampleCount;
                int sampleCount = chunkSampleCount;
                // The last, shorter chunk gets a new buffer of exactly sampleCount * channels. The
                // block for each channel then lines up with the offset i * sampleCount and no
                // stale slots are left over.
                if (sampleCount > samplesLeft)
                {
                    sampleCount = samplesLeft;
                    if (options.WriteScaledData)
                    {
                        scaledData = new double[sampleCount * channels.Length];
                    }
                    else
                    {
                        rawData = new TData[sampleCount * channels.Length];
                    }
                }
                for (int i = 0; i < channels.Length; ++i)
                {
                    if (options.WriteScaledData)
                    {
                        waveforms[i].GetScaledData(sampleOffset, sampleCount, scaledData, i * sampleCount);
                    }
                    else
                    {
                        waveforms[i].GetRawData(sampleOffset, sampleCount, rawData, i * sampleCount);
                    }
                }
                if (options.WriteScaledData)
                {
                    // This goes back through the public AppendData, so type, membership and save
                    // rules apply to every chunk. The save choice applies per chunk.
                    this.AppendData(channels, scaledData, TdmsDataLayout.NonInterleaved, options.SaveFile);
                }
                else
                {
                    this.AppendData(channels, rawData, TdmsDataLayout.NonInterleaved, options.SaveFile);
                }
                ++numChunks;
                samplesLeft -= sampleCount;
            }

            // Write properties
            for (int index = 0; index < channels.Length; ++index)
            {
                WriteSingleChannelWaveformProperties(channels[index], waveforms[index]);
            }
        }

        /// <summary>
        /// Start time is written only when a timestamp exists, and increment only for regular
        /// sampling. Offset and sample count are always written. Values already stored on the
        /// channel are overwritten, not added to.
        /// </summary>
        private static void WriteSingleChannelWaveformProperties<TData>(TdmsChannel channel, AnalogWaveform<TData> waveform)
        {
            if (waveform.IsPrecisionTimingInitialized)
            {
                if (waveform.PrecisionTiming.HasTimeStamp)
                {
                    ChannelApi.SetChannelProperty(channel.Handle, WaveformStartTimeProperty, waveform.PrecisionTiming.StartTime);
                }
                ChannelApi.SetChannelProperty(channel.Handle, WaveformStartOffsetProperty, waveform.PrecisionTiming.TimeOffset.TotalSeconds);
                if (waveform.PrecisionTiming.SampleIntervalMode == WaveformSampleIntervalMode.Regular)
                {
                    ChannelApi.SetChannelProperty(channel.Handle, WaveformIncrementProperty, waveform.PrecisionTiming.SampleInterval.TotalSeconds);
                }
            }
            else
            {
                if (waveform.Timing.HasTimeStamp)
                {
                    ChannelApi.SetChannelProperty(channel.Handle, WaveformStartTimeProperty, waveform.Timing.StartTime);
                }
                ChannelApi.SetChannelProperty(channel.Handle, WaveformStartOffsetProperty, waveform.Timing.TimeOffset.TotalSeconds);
                if (waveform.Timing.SampleIntervalMode == WaveformSampleIntervalMode.Regular)
                {
                    ChannelApi.SetChannelProperty(channel.Handle, WaveformIncrementProperty, waveform.Timing.SampleInterval.TotalSeconds);
                }
            }

            // wf_samples records the sample count of this call only, not the channel's running
            // total.
            ChannelApi.SetChannelProperty(channel.Handle, WaveformSampleCountProperty, waveform.Samples.Count);
        }

        /// <summary>
        /// One byte channel is used per digital line: the given channel and the channels that
        /// directly follow it in group order. Their number must be at least waveform.Signals.Count.
        /// </summary>
        private void WriteSingleDigitalWaveform(
            TdmsChannel channel,
            DigitalWaveform waveform,
            TdmsSaveFile saveFile)
        {
            TdmsChannelCollection collection = this.GetChannels();
            int firstIndex = collection.IndexOf(channel);

            // For example, a channel at index 4 in a group of 6 channels has room for at most 2
            // lines.
            if (firstIndex + waveform.Signals.Count > collection.Count)
            {
                throw ExceptionBuilder.NotEnoughDigitalWaveformChannels();
            }

            TdmsChannel[] channels = new TdmsChannel[waveform.Signals.Count];
            channels[0] = channel;
            // Only the following channels are type-checked here. The first one was already checked
            // by AppendDigitalWaveformCore.
            for (int index = 1; index < channels.Length; ++index)
            {
                if (collection[firstIndex + index].GetDataType() != typeof(byte))
                {
                    throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
                }
                channels[index] = collection[firstIndex + index];
            }

            // Write data and properties
            for (int index = 0; index < channels.Length; ++index)
            {
                TdmsChannel tc = channels[index];
                // Lines are stored in reverse. Channel index k takes signal Count-1-k and line
                // number k. With 3 signals, the first channel holds signal 2 with NI_DigitalLine
                // 0. GetDigitalWaveform relies on these increasing line numbers to find the run of
                // channels.
                int reverseIndex = waveform.Signals.Count - index - 1;

                byte[] tempByte = new byte[waveform.Signals[reverseIndex].States.Count];
                for (int stateIndex = 0; stateIndex < tempByte.Length; ++stateIndex)
                {
                    // Each DigitalState is stored as its byte value. On reading back, values that
                    // are not defined DigitalState members are rejected.
                    tempByte[stateIndex] = (byte)waveform.Signals[reverseIndex].States[stateIndex];
                }
                tc.AppendData(tempByte, saveFile);
                // Write line number property
                ChannelApi.SetChannelProperty(tc.Handle, DigitalLineNumberProperty, index);

                if (waveform.IsPrecisionTimingInitialized)
                {
                    if (waveform.PrecisionTiming.HasTimeStamp)
                    {
                        ChannelApi.SetChannelProperty(tc.Handle, WaveformStartTimeProperty, waveform.PrecisionTiming.StartTime);
                    }
                    ChannelApi.SetChannelProperty(tc.Handle, WaveformStartOffsetProperty, waveform.PrecisionTiming.TimeOffset.TotalSeconds);
                    if (waveform.PrecisionTiming.SampleIntervalMode == WaveformSampleIntervalMode.Regular)
                    {
                        ChannelApi.SetChannelProperty(tc.Handle, WaveformIncrementProperty, waveform.PrecisionTiming.SampleInterval.TotalSeconds);
                    }
                }
                else
                {
                    if (waveform.Timing.HasTimeStamp)
                    {
                        ChannelApi.SetChannelProperty(tc.Handle, WaveformStartTimeProperty, waveform.Timing.StartTime);
                    }
                    ChannelApi.SetChannelProperty(tc.Handle, WaveformStartOffsetProperty, waveform.Timing.TimeOffset.TotalSeconds);
                    if (waveform.Timing.SampleIntervalMode == WaveformSampleIntervalMode.Regular)
                    {
                        ChannelApi.SetChannelProperty(tc.Handle, WaveformIncrementProperty, waveform.Timing.SampleInterval.TotalSeconds);
                    }
                }

                ChannelApi.SetChannelProperty(tc.Handle, WaveformSampleCountProperty, tempByte.Length);
            }
        }

        /// <summary>
        /// Paired layout for a single waveform. The sample channel is channels[channelIndex], and
        /// its timing channel is the one just before it, so timestamps are stored explicitly for
        /// every sample.
        /// </summary>
        private void WritePairedWaveform<TData>(
            TdmsChannelCollection channels,
            int channelIndex,
            AnalogWaveform<TData> waveform,
            TdmsAnalogWaveformWriteOptions options)
        {
            TdmsChannel channel = channels[channelIndex];

            // Only irregular timing fits this layout, because every sample needs its own stored
            // timestamp. Regular or missing-interval timing is rejected.
            if (waveform.IsPrecisionTimingInitialized && waveform.PrecisionTiming.SampleIntervalMode != WaveformSampleIntervalMode.Irregular ||
                !waveform.IsPrecisionTimingInitialized && waveform.Timing.SampleIntervalMode != WaveformSampleIntervalMode.Irregular)
            {
                throw ExceptionBuilder.WaveformDoesNotMatchWaveformLayout(channel.Name);
            }

            // The timing channel is found once and remembered on the sample channel. Later appends
            // reuse it even if the group's channel order changes.
            TdmsChannel timingChannel = channel.GetReplacementChannel();
            if (timingChannel == null)
            {
                int timingIndex = channelIndex - 1;
                // A sample channel at index 0 has no preceding channel to pair with.
                if (timingIndex < 0)
                {
                    throw ExceptionBuilder.NoCorrespondingTimingChannel();
                }
                timingChannel = channels[timingIndex];
                channel.SetReplacementChannel(timingChannel);
            }

            Type timingDataType = timingChannel.GetDataType();
            // Timing channels must be double or PrecisionDateTime. That decides whether timestamps
            // are stored as seconds or as full timestamps.
            if (timingDataType != typeof(double) && timingDataType != typeof(PrecisionDateTime))
            {
                throw ExceptionBuilder.TimingChannelNotValid();
            }

            // Write data
            if (options.WriteScaledData && channel.GetDataType() == typeof(double))
            {
                double[] data = waveform.GetScaledData();
                channel.AppendData(data, options.SaveFile);
            }
            else
            {
                TData[] data = waveform.GetRawData();
                channel.AppendData(data, options.SaveFile);
            }

            // Properties are written before the timestamps here, while the multi-channel path
            // writes data, then properties, then timestamps. A failure while appending timestamps
            // can leave samples and properties without matching times.
            WritePairedChannelProperties(channel, timingChannel, waveform, options);
            if (waveform.IsPrecisionTimingInitialized)
            {
                PrecisionDateTime[] timeStamps = waveform.GetPrecisionTimeStamps();
                if (timingDataType == typeof(double))
                {
                    double[] tempTimeStamps = new double[timeStamps.Length];
                    for (int index = 0; index < timeStamps.Length; ++index)
                    {
                        // Only the WholeSeconds part of each PrecisionDateTime goes into a double
                        // timing channel. Fractional seconds are not carried into this value.
                        tempTimeStamps[index] = timeStamps[index].WholeSeconds;
                    }
                    timingChannel.AppendData(tempTimeStamps, options.SaveFile);
                }
                else
                {
                    timingChannel.AppendData(timeStamps, options.SaveFile);
                }
            }
            else
            {
                DateTime[] timeStamps = waveform.GetTimeStamps();
                if (timingDataType == typeof(double))
                {
                    double[] tempTimeStamps = new double[timeStamps.Length];
                    for (int index = 0; index < timeStamps.Length; ++index)
                    {
                        // DateTime ticks are 100 ns units, so multiplying by the seconds-per-tick
                        // constant gives seconds since DateTime's epoch. For example, 10,000,000
                        // ticks becomes 1.0.
                        tempTimeStamps[index] = timeStamps[index].Ticks * TdmsDataConverter.SecondsPerDateTimeTick;
                    }
                    timingChannel.AppendData(tempTimeStamps, options.SaveFile);
                }
                else
                {
                    timingChannel.AppendData(timeStamps, options.SaveFile);
                }
            }
        }

        /// <summary>
        /// Paired layout for several waveforms: sample data in chunks, then timing-channel
        /// resolution, then properties, then timestamps. All waveforms must share
        /// waveforms[0].SampleCount.
        /// </summary>
        private void WriteMultiplePairedWaveform<TData>(
            TdmsChannel[] channels,
            AnalogWaveform<TData>[] waveforms,
            TdmsAnalogWaveformWriteOptions options)
        {
            Type[] timingDataType = new Type[channels.Length];

            for (int index = 0; index < channels.Length; ++index)
            {
                AnalogWaveform<TData> waveform = waveforms[index];
                if (waveform.IsPrecisionTimingInitialized && waveform.PrecisionTiming.SampleIntervalMode != WaveformSampleIntervalMode.Irregular ||
                    !waveform.IsPrecisionTimingInitialized && waveform.Timing.SampleIntervalMode != WaveformSampleIntervalMode.Irregular)
                {
                    throw ExceptionBuilder.WaveformDoesNotMatchWaveformLayout(channels[index].Name);
                }
            }

            TdmsChannelCollection channelCollection = null;
            TdmsChannel[] timingChannel = new TdmsChannel[channels.Length];

            // The factor 8 is passed here for sample data. The timestamp loop below passes 80.
            // Each call computes its own chunk size.
            int chunkSampleCount = TdmsDataConverter.GetChunkSampleCount(channels.Length, (uint)waveforms[0].SampleCount, 8);

            TData[] rawData = null;
            double[] scaledData = null;

            int numChunks = 0;
            int samplesLeft = waveforms[0].SampleCount;
            if (options.WriteScaledData)
            {
                scaledData = new double[chunkSampleCount * channels.Length];
            }
            else
            {
                rawData = new TData[chunkSampleCount * channels.Length];
            }
            while (samplesLeft > 0)
            {
                int sampleOffset = numChunks * chunkSampleCount;
                int sampleCount = chunkSampleCount;
                if (sampleCount > samplesLeft)
                {
                    sampleCount = samplesLeft;
                    if (options.WriteScaledData)
                    {
                        scaledData = new double[sampleCount * channels.Length];
                    }
                    else
                    {
                        rawData = new TData[sampleCount * channels.Length];
                    }
                }
                for (int i = 0; i < channels.Length; ++i)
                {
                    if (options.WriteScaledData)
                    {
                        waveforms[i].GetScaledData(sampleOffset, sampleCount, scaledData, i * sampleCount);
                    }
                    else
                    {
                        waveforms[i].GetRawData(sampleOffset, sampleCount, rawData, i * sampleCount);
                    }
                }
                if (options.WriteScaledData)
                {
                    this.AppendData(channels, scaledData, TdmsDataLayout.NonInterleaved, options.SaveFile);
                }
                else
                {
                    this.AppendData(channels, rawData, TdmsDataLayout.NonInterleaved, options.SaveFile);
                }
                ++numChunks;
                samplesLeft -= sampleCount;
            }

            // When every timing channel has the same type, the timestamps of all channels can be
            // written together through AppendData. Otherwise each timing channel is written on its
            // own.
            bool bHasFileTiming = true;
            for (int index = 0; index < channels.Length; ++index)
            {
                // A sample channel with no remembered timing channel is paired with the channel
                // before it in the group's current order. The pairing is then stored for later
                // appends.
                if (channels[index].GetReplacementChannel() == null)
                {
                    if (channelCollection == null)
                    {
                        // The collection is fetched lazily, only if some channel still needs its
                        // timing channel resolved.
                        channelCollection = this.GetChannels();
                    }
                    int channelIndex = channelCollection.IndexOf(channels[index]);
                    int timingIndex = channelIndex - 1;
                    if (timingIndex < 0)
                    {
                        throw ExceptionBuilder.NoCorrespondingTimingChannel();
                    }
                    timingChannel[index] = channelCollection[timingIndex];
                    channels[index].SetReplacementChannel(timingChannel[index]);
                }
                else
                {
                    timingChannel[index] = channels[index].GetReplacementChannel();
                }
                timingDataType[index] = timingChannel[index].GetDataType();
                if (timingDataType[index] != typeof(double) && timingDataType[index] != typeof(PrecisionDateTime))
                {
                    throw ExceptionBuilder.TimingChannelNotValid();
                }

                // Only neighbouring types are compared. Because any difference clears the flag,
                // this is enough to prove all types match.
                if (bHasFileTiming && index > 0 && timingDataType[index - 1] != timingDataType[index])
                {
                    // Set to false if we find offending types
                    bHasFileTiming = false;
                }
            }

            // Write Channel Properties
            for (int index = 0; index < channels.Length; ++index)
            {
                WritePairedChannelProperties(channels[index], timingChannel[index], waveforms[index], options);
            }

            // Write timing
            if (bHasFileTiming)
            {
                chunkSampleCount = TdmsDataConverter.GetChunkSampleCount(timingChannel.Length, (uint)waveforms[0].SampleCount, 80);

                double[] tempTimeStamps = null;
                // The batched path asks every waveform for PrecisionDateTime stamps, whether or
                // not its precision timing was set. Ordinary timing is therefore also written at
                // full precision when the timing channels are PrecisionDateTime.
                PrecisionDateTime[] pdt = new PrecisionDateTime[chunkSampleCount * timingChannel.Length];
                
                numChunks = 0;
                samplesLeft = waveforms[0].SampleCount;
                while (samplesLeft > 0)
                {
                    int sampleOffset = numChunks * chunkSampleCount;
                    int sampleCount = chunkSampleCount;
                    if (sampleCount > samplesLeft)
                    {
                        sampleCount = samplesLeft;
                        // As with sample data, the last chunk gets an exactly sized buffer, so
                        // channel i's stamps sit at i * sampleCount.
                        pdt = new PrecisionDateTime[sampleCount * timingChannel.Length];
                    }
                    for (int i = 0; i < channels.Length; ++i)
                    {
                        waveforms[i].GetPrecisionTimeStamps(sampleOffset, sampleCount, pdt, i * sampleCount);
                    }
                    // All types are known to match, so timingDataType[0] decides for every
                    // channel.
                    if (timingDataType[0] == typeof(double))
                    {
                        tempTimeStamps = new double[pdt.Length];
                        for (int index = 0; index < pdt.Length; ++index)
                        {
                            tempTimeStamps[index] = pdt[index].WholeSeconds;
                        }
                        this.AppendData(timingChannel, tempTimeStamps, TdmsDataLayout.NonInterleaved, options.SaveFile);
                    }
                    else
                    {
                        this.AppendData(timingChannel, pdt, TdmsDataLayout.NonInterleaved, options.SaveFile);
                    }
                    ++numChunks;
                    samplesLeft -= sampleCount;
                }
            }
            else
            {
                for (int index = 0; index < waveforms.Length; ++index)
                {
                    AnalogWaveform<TData> waveform = waveforms[index];
                    if (waveform.IsPrecisionTimingInitialized)
                    {
                        PrecisionDateTime[] timeStamps = waveform.GetPrecisionTimeStamps();
                        if (timingDataType[index] == typeof(double))
                        {
                            double[] tempTimeStamps = new double[timeStamps.Length];
                            for (int i = 0; i < timeStamps.Length; ++i)
                            {
                                tempTimeStamps[i] = timeStamps[i].WholeSeconds;
                            }
                            timingChannel[index].AppendData(tempTimeStamps, options.SaveFile);
                        }
                        else
                        {
                            timingChannel[index].AppendData(timeStamps, options.SaveFile);
                        }
                    }
                    else
                    {
                        DateTime[] timeStamps = waveform.GetTimeStamps();
                        if (timingDataType[index] == typeof(double))
                        {
                            double[] tempTimeStamps = new double[timeStamps.Length];
                            for (int i = 0; i < timeStamps.Length; ++i)
                            {
                                tempTimeStamps[i] = timeStamps[i].Ticks * TdmsDataConverter.SecondsPerDateTimeTick;
                            }
                            timingChannel[index].AppendData(tempTimeStamps, options.SaveFile);
                        }
                        else
                        {
                            timingChannel[index].AppendData(timeStamps, options.SaveFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// wf_samples goes on the sample channel. wf_xunit_string is always "s" on the timing
        /// channel. The axis name and timing type are written only when the options provide timing
        /// properties.
        /// </summary>
        private static void WritePairedChannelProperties<TData>(
            TdmsChannel channel, 
            TdmsChannel timingChannel, 
            AnalogWaveform<TData> waveform, 
            TdmsAnalogWaveformWriteOptions options)
        {
            ChannelApi.SetChannelProperty(channel.Handle, WaveformSampleCountProperty, waveform.Samples.Count);

            // Timing properties
            ChannelApi.SetChannelProperty(timingChannel.Handle, WaveformXAxisUnitStringProperty, TimebaseUnit);
            if (options.ContainsTimingProperties)
            {
                ChannelApi.SetChannelProperty(timingChannel.Handle, WaveformXAxisNameProperty, options.TimingAxisName);
                ChannelApi.SetChannelProperty(timingChannel.Handle, WaveformTimingTypeProperty, options.WaveformTimingTypeString);
            }
        }

        /// <summary>
        /// Gets the analog waveform for the given channel with regular timing data.
        /// </summary>
        /// <typeparam name="TData">The data type of the channel being read from the file.</typeparam>
        /// <param name="channel">The channel from which to read the waveform.</param>
        public AnalogWaveform<TData> GetAnalogWaveform<TData>(TdmsChannel channel)
        {
            if (channel == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("channel");
            }

            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }
            
            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    TdmsChannelCollection channels = this.GetChannels();
                    if (!channels.Contains(channel))
                    {
                        throw ExceptionBuilder.ChannelNotMemberOfChannelGroup();
                    }

                    // Passing false means timing comes from ResolveWaveformTiming, which yields
                    // DateTime-based timing instead of PrecisionDateTime.
                    return this.ResolveSingleWaveform<TData>(channel, channels, false);
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Gets the analog waveform for the given channel using high resolution timing data if the
        /// file contains high resolution timing.
        /// </summary>
        /// <typeparam name="TData">The data type of the channel being read from the file.</typeparam>
        /// <param name="channel">The channel from which to read the waveform.</param>
        /// <param name="precisionTiming">
        /// Set to true if high resolution timing data (PrecisionDateTime) should be read and included
        /// in the analog waveform.  A false value is equivalent to calling the <c>GetAnalogWaveform</c>
        /// overload that takes only one parameter.
        /// </param>
        public AnalogWaveform<TData> GetAnalogWaveform<TData>(TdmsChannel channel, bool precisionTiming)
        {
            if (channel == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("channel");
            }

            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }
            
            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    TdmsChannelCollection channels = this.GetChannels();
                    if (!channels.Contains(channel))
                    {
                        throw ExceptionBuilder.ChannelNotMemberOfChannelGroup();
                    }

                    return this.ResolveSingleWaveform<TData>(channel, channels, precisionTiming);
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Builds one waveform from a channel, following the group's layout. Channels holding
        /// DateTime or PrecisionDateTime data are timing channels, so they are refused as sample
        /// data.
        /// </summary>
        private AnalogWaveform<TData> ResolveSingleWaveform<TData>(
            TdmsChannel channel,
            TdmsChannelCollection channels,
            bool preciseTimes)
        {
            Type channelType = channel.GetDataType();
            if (channelType != typeof(TData))
            {
                throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
            }

            if (channelType == typeof(PrecisionDateTime) || channelType == typeof(DateTime))
            {
                throw ExceptionBuilder.ChannelDataNotWaveform(channel.Name);
            }

            AnalogWaveform<TData> waveform = new AnalogWaveform<TData>(0);
            TData[] channelData;

            // The public WaveformLayout getter takes the group lock again. This is safe because
            // callers already hold it and monitors are re-entrant.
            switch (this.WaveformLayout)
            {
                case TdmsWaveformLayout.NoTimeChannel:
                    channelData = channel.GetData<TData>();
                    waveform = AnalogWaveform<TData>.FromArray1D(channelData);
                    // In this layout timing comes only from the channel's wf_* properties.
                    // preciseTimes has no effect here, and precision timing is always set.
                    waveform.PrecisionTiming = ResolvePrecisionWaveformTimingNoTiming(channel);
                    break;
                case TdmsWaveformLayout.SingleTimeChannel:
                    // In this layout the group's first channel holds the timestamps for every
                    // sample channel.
                    TdmsChannel timingChannel = channels[0];
                    #region compare sample counts
                    ulong sampleCount = ChannelApi.GetNumDataValues(channel.Handle);
                    ulong timeSampleCount = ChannelApi.GetNumDataValues(timingChannel.Handle);

                    // Sample and timestamp counts must match exactly, because irregular timing
                    // pairs each sample with one timestamp.
                    if (sampleCount != timeSampleCount)
                    {
                        throw ExceptionBuilder.SampleAndTimeStampCountNotEqual(channel.Name);
                    }
                    #endregion
                    channelData = channel.GetData<TData>();
                    waveform = AnalogWaveform<TData>.FromArray1D(channelData);
                    if (preciseTimes)
                    {
                        waveform.PrecisionTiming = ResolvePrecisionWaveformTiming(timingChannel);
                    }
                    else
                    {
                        waveform.Timing = ResolveWaveformTiming(timingChannel);
                    }
                    break;
                case TdmsWaveformLayout.PairedTimeAndSampleChannels:
                    //find the index of the channel in the channel list
                    int waveformChannelIndex = channels.IndexOf(channel);

                    if (waveformChannelIndex < 0)
                    {
                        throw ExceptionBuilder.ChannelDataNotWaveform(channel.Name);
                    }

                    // Sample channels sit at odd indices and each one's timing channel at the even
                    // index before it. For example, the channel at index 3 is timed by the one at
                    // index 2. An even index means the caller passed a timing channel.
                    if (waveformChannelIndex % 2 != 1)
                    {
                        throw ExceptionBuilder.ChannelDoesNotMatchWaveformLayout(channel.Name);
                    }

                    timingChannel = channels[waveformChannelIndex - 1];

                    #region compare sample counts
                    sampleCount = ChannelApi.GetNumDataValues(channel.Handle);
                    timeSampleCount = ChannelApi.GetNumDataValues(timingChannel.Handle);

                    if (sampleCount != timeSampleCount)
                    {
                        throw ExceptionBuilder.SampleAndTimeStampCountNotEqual(channel.Name);
                    }
                    #endregion
                    channelData = channel.GetData<TData>();
                    waveform = AnalogWaveform<TData>.FromArray1D(channelData);
                    if (preciseTimes)
                    {
                        waveform.PrecisionTiming = ResolvePrecisionWaveformTiming(timingChannel);
                    }
                    else
                    {
                        waveform.Timing = ResolveWaveformTiming(timingChannel);
                    }
                    break;
                default:
                    throw ExceptionBuilder.UnknownWaveformLayout();
            }

            // NI_ChannelName, when present, overrides the waveform's channel name. It is read as a
            // string whatever type it is stored as.
            TdmsProperty channelNameProperty = channel.GetProperty(ChannelNameProperty);
            if (channelNameProperty != null)
            {
                string channelNameValue = channelNameProperty.GetValue<String>();
                waveform.ChannelName = channelNameValue;
            }

            return waveform;
        }

        /// <summary>
        /// Returns an array of analog waveforms based on the channels present in the channel group. Contrary to 
        /// <c>GetDigitalWaveforms()</c> which reconstitutes potentially many channels into one waveform, this 
        /// is a one-to-one mapping between channels and waveforms.
        /// </summary>
        public AnalogWaveform<TData>[] GetAnalogWaveforms<TData>()
        {
            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    return this.GetAnalogWaveforms<TData>(false);
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Returns an array of analog waveforms based on the channels present in the channel group. Contrary to 
        /// the <c>GetDigitalWaveforms()</c> method which reconstitutes potentially many channels into one 
        /// waveform, this is a one-to-one mapping between channels and waveforms.
        /// </summary>
        /// <param name="precisionTiming">
        /// Set to true if high resolution timing data (PrecisionDateTime) should be read and included
        /// in the analog waveform.  A false value is equivalent to calling the <c>GetAnalogWaveform</c>
        /// overload that takes only one parameter.
        /// </param>
        public AnalogWaveform<TData>[] GetAnalogWaveforms<TData>(bool precisionTiming)
        {
            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }
            
            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    TdmsChannelCollection channels = this.GetChannels();
                    // Starts empty, so the SingleTimeChannel layout with one channel or none
                    // returns an empty array instead of null.
                    AnalogWaveform<TData>[] waveforms = { };

                    switch (this.WaveformLayout)
                    {
                        case TdmsWaveformLayout.NoTimeChannel:
                            waveforms = new AnalogWaveform<TData>[channels.Count];
                            for (int index = 0; index < channels.Count; ++index)
                            {
                                waveforms[index] = this.ResolveSingleWaveform<TData>(channels[index], channels, precisionTiming);
                            }
                            break;
                        case TdmsWaveformLayout.SingleTimeChannel:
                            if (channels.Count > 1)
                            {
                                // Channel 0 is the shared time channel, so n channels give n-1
                                // waveforms. Their order follows channels 1 to n-1.
                                waveforms = new AnalogWaveform<TData>[channels.Count - 1];
                                for (int index = 1; index < channels.Count; ++index)
                                {
                                    waveforms[index - 1] = this.ResolveSingleWaveform<TData>(channels[index], channels, precisionTiming);
                                }
                            }
                            break;
                        case TdmsWaveformLayout.PairedTimeAndSampleChannels:
                            // The paired layout needs a whole number of pairs. For example, 6
                            // channels give 3 waveforms from indices 1, 3 and 5. An odd count, or
                            // fewer than 2 channels, throws.
                            if (channels.Count > 1 && channels.Count % 2 == 0)
                            {
                                waveforms = new AnalogWaveform<TData>[channels.Count / 2];
                                int sampleIndex = 1;
                                int waveformIndex = 0;
                                while (sampleIndex < channels.Count)
                                {
                                    waveforms[waveformIndex] = this.ResolveSingleWaveform<TData>(channels[sampleIndex], channels, precisionTiming);
                                    sampleIndex += 2;
                                    waveformIndex++;
                                }
                            }
                            else
                            {
                                throw ExceptionBuilder.ChannelsDoNotMatchWaveformLayout();
                            }
                            break;
                        default:
                            throw ExceptionBuilder.UnknownWaveformLayout();
                    }

                    return waveforms;
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Rebuilds timing from wf_start_time, wf_start_offset and wf_increment. A missing property
        /// counts as the default PrecisionDateTime or 0. A zero increment means there is no regular
        /// interval.
        /// </summary>
        private static PrecisionWaveformTiming ResolvePrecisionWaveformTimingNoTiming(TdmsChannel channel)
        {
            PrecisionWaveformTiming pwt = PrecisionWaveformTiming.Empty;

            PrecisionDateTime start = new PrecisionDateTime();
            TdmsProperty tp = channel.GetProperty(WaveformStartTimeProperty);
            if (tp != null)
            {
                start = tp.GetValue<PrecisionDateTime>();
            }

            double offsetSeconds = 0d;
            tp = channel.GetProperty(WaveformStartOffsetProperty);
            if (tp != null)
            {
                // Only InvalidCastException is caught, so a value that cannot be converted to
                // double leaves the offset at 0. Other conversion errors, such as a badly
                // formatted string, still propagate.
                object offsetValue = tp.GetValue();
                try
                {
                    offsetSeconds = Convert.ToDouble(offsetValue, CultureInfo.InvariantCulture);
                }
                catch (InvalidCastException)
                {
                }
            }

            double incrementSeconds = 0d;
            tp = channel.GetProperty(WaveformIncrementProperty);
            if (tp != null)
            {
                object incrementValue = tp.GetValue();
                try
                {
                    incrementSeconds = Convert.ToDouble(incrementValue, CultureInfo.InvariantCulture);
                }
                catch (InvalidCastException)
                {
                }
            }

            PrecisionTimeSpan offset = PrecisionTimeSpan.FromSeconds(offsetSeconds);
            PrecisionTimeSpan increment = PrecisionTimeSpan.FromSeconds(incrementSeconds);

            if (incrementSeconds != 0d)
            {
                // The offset is subtracted from the start before the timing is created, and the
                // offset is also passed separately. For example, a stored start T with offset 0.5
                // s produces T − 0.5 s together with a 0.5 s offset.
                pwt = PrecisionWaveformTiming.CreateWithRegularInterval(increment, start - offset, offset);
            }
            else
            {
                pwt = PrecisionWaveformTiming.CreateWithNoInterval(start - offset, offset);
            }

            return pwt;
        }

        /// <summary>
        /// Requires a PrecisionDateTime timing channel and reads it as DateTime. Double timing
        /// channels, which the write path accepts, are refused here.
        /// </summary>
        private static WaveformTiming ResolveWaveformTiming(TdmsChannel timingChannel)
        {
            Type timingChannelType = timingChannel.GetDataType();
            if (timingChannelType != typeof(PrecisionDateTime))
            {
                throw ExceptionBuilder.TimingChannelNotValid();
            }

            WaveformTiming timing = WaveformTiming.Empty;

            DateTime[] timeChannelData = timingChannel.GetData<DateTime>();
            timing = WaveformTiming.CreateWithIrregularInterval(timeChannelData);

            return timing;
        }

        /// <summary>
        /// Every timestamp comes from the timing channel, so the timing is always irregular, with
        /// one entry per stored value.
        /// </summary>
        private static PrecisionWaveformTiming ResolvePrecisionWaveformTiming(TdmsChannel timingChannel)
        {
            Type timingChannelType = timingChannel.GetDataType();
            if (timingChannelType != typeof(PrecisionDateTime))
            {
                throw ExceptionBuilder.TimingChannelNotValid();
            }

            PrecisionWaveformTiming timing = PrecisionWaveformTiming.Empty;

            PrecisionDateTime[] timeChannelData = timingChannel.GetData<PrecisionDateTime>();
            timing = PrecisionWaveformTiming.CreateWithIrregularInterval(timeChannelData);

            return timing;
        }

        /// <summary>
        /// Gets a digital waveform for the given channel in this group.  If the channel group contains a
        /// compressed digital waveform layout this method will get the compressed waveform and break it into
        /// uncompressed digital waveform.
        /// <para>
        /// In an non-compressed digital waveform the channel and the signal channels that
        /// immediately follow this one must all be of byte data type in order to construct the waveform.
        /// In a compressed layout the channel holds unsigned integer compression data and the channels
        /// immediately following it hold the byte signal data.  
        /// </para>
        /// </summary>
        public DigitalWaveform GetDigitalWaveform(TdmsChannel channel)
        {
            if (channel == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("channel");
            }

            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }

            // Digital waveforms exist only in the NoTimeChannel layout. This check runs before the
            // lock and before the membership check.
            if (this.WaveformLayout == TdmsWaveformLayout.SingleTimeChannel || this.WaveformLayout == TdmsWaveformLayout.PairedTimeAndSampleChannels)
            {
                throw ExceptionBuilder.DigitalWaveformLayoutNotSupported();
            }

            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    TdmsChannelCollection channels = this.GetChannels();
                    if (!channels.Contains(channel))
                    {
                        throw ExceptionBuilder.ChannelNotMemberOfChannelGroup();
                    }

                    int signalCount;
                    DigitalWaveform digitalWaveform = GetDigitalWaveform(channels, channel, out signalCount);
                    // The waveform is named after the group, not after the channel. The line names
                    // come from the channel names.
                    digitalWaveform.ChannelName = this.Name;
                    return digitalWaveform;
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Gets a set of waveforms from this channel group where each digital channel in the group will be
        /// used to help construct a digital waveform.  
        /// </summary>
        public DigitalWaveform[] GetDigitalWaveforms()
        {
            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }

            if (this.WaveformLayout == TdmsWaveformLayout.SingleTimeChannel || this.WaveformLayout == TdmsWaveformLayout.PairedTimeAndSampleChannels)
            {
                throw ExceptionBuilder.DigitalWaveformLayoutNotSupported();
            }

            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    TdmsChannelCollection channels = this.GetChannels();

                    List<DigitalWaveform> waveforms = new List<DigitalWaveform>();

                    // The step size comes from GetDigitalWaveform: the signal channels read plus
                    // one if a compression channel led the run. It is at least 1 for any channel
                    // that reads successfully, so the loop always moves forward. Any channel that
                    // cannot start a waveform throws and aborts the whole read.
                    for (int i = 0; i < channels.Count; )
                    {
                        int addition;
                        DigitalWaveform waveform = GetDigitalWaveform(channels, channels[i], out addition);
                        waveform.ChannelName = this.Name;
                        waveforms.Add(waveform);
                        i += addition;
                    }

                    DigitalWaveform[] returnArray = waveforms.ToArray();
                    return returnArray;
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Returns a string that describes the channel group.
        /// </summary>
        public override string ToString()
        {
            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (this.m_handle == null)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}: Name={1}", this.GetType().Name, this.m_groupName);
            }

            lock (ResourceLocks.GetLock(this.ResourceNameToLock))
            {
                try
                {
                    return string.Format(CultureInfo.InvariantCulture, "{0}: Name={1}", this.GetType().Name, this.Name);
                }
                finally
                {
                    ResourceLocks.ReleaseLock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Rebuilds one digital waveform starting at channel. In the plain form, the channel must
        /// carry NI_DigitalLine 0. In the compressed form, the channel carries a non-zero
        /// NI_DigitalCompression and a uint array of run starts, and the byte line channels follow
        /// it. signalCount returns how many channels were used.
        /// </summary>
        private static DigitalWaveform GetDigitalWaveform(TdmsChannelCollection channels, TdmsChannel channel, out int signalCount)
        {
            bool compressed = false;
            TdmsChannel compressionFlagChannel = null;

            TdmsProperty tp = channel.GetProperty(DigitalLineCompressionProperty);
            if (tp != null)
            {
                int compressionFlags = 0;
                object flagValue = tp.GetValue();
                try
                {
                    // A flag value that cannot be cast is treated as 0, meaning uncompressed.
                    compressionFlags = Convert.ToInt32(flagValue, CultureInfo.InvariantCulture);
                }
                catch (InvalidCastException)
                {
                }
                // Compression flags should be non-zero (0 indicates no compression)
                if (compressionFlags != 0)
                {
                    compressed = true;
                    compressionFlagChannel = channel;
                }
            }

            int firstIndex = channels.IndexOf(channel);
            if (firstIndex < 0)
            {
                throw ExceptionBuilder.ChannelDataNotWaveform(channel.Name);
            }

            int signalChannelOffset = 0;
            uint[] compressionFlagsData = null;
            if (compressed)
            {
                Type flagDataType = compressionFlagChannel.GetDataType();
                // Run-start indexes must be stored as uint. Any other type throws instead of being
                // converted.
                if (flagDataType != typeof(uint))
                {
                    throw ExceptionBuilder.DigitalCompressionNotUInt();
                }
                compressionFlagsData = compressionFlagChannel.GetData<uint>();

                if (firstIndex + 1 >= channels.Count)
                {
                    throw ExceptionBuilder.CompressedDigitalWaveformNoData();
                }
                // From here on, channel and firstIndex refer to the first signal channel. Timing
                // is also read from that channel at the end.
                channel = channels[firstIndex + 1];
                firstIndex++;
            }
            else
            {
                tp = channel.GetProperty(DigitalLineNumberProperty);
                // compressed is always false in this branch, so the test depends only on whether
                // the line-number property exists.
                if (!compressed && tp == null)
                {
                    throw ExceptionBuilder.ChannelDataNotWaveform(channel.Name);
                }
                object signalValue = tp.GetValue();
                try
                {
                    signalChannelOffset = Convert.ToInt32(signalValue, CultureInfo.InvariantCulture);
                }
                catch (InvalidCastException)
                {
                    throw ExceptionBuilder.ChannelDataNotWaveform(channel.Name);
                }
                // Only the channel with line 0 can start a waveform. This matches the numbering
                // written by WriteSingleDigitalWaveform.
                if (signalChannelOffset != 0)
                {
                    throw ExceptionBuilder.ChannelNotFirstDigitalSignal(channel.Name);
                }
            }
            Type dataType = channel.GetDataType();
            if (dataType != typeof(byte))
            {
                throw ExceptionBuilder.DigitalDataNotBytes();
            }

            // Counts the run of following channels whose NI_DigitalLine values keep strictly
            // increasing. It stops at the first missing, unconvertible or non-increasing number.
            // For example, lines 0, 1, 2, 0 give 3 signals, and the fourth channel starts the next
            // waveform.
            int numSignals = 0;
            int lastNumber = -1;
            for (int index = firstIndex; index < channels.Count; ++index)
            {
                TdmsChannel tc = channels[index];
                tp = tc.GetProperty(DigitalLineNumberProperty);
                if (tp == null)
                {
                    break;
                }
                object signalValue = tp.GetValue();
                try
                {
                    signalChannelOffset = Convert.ToInt32(signalValue, CultureInfo.InvariantCulture);
                }
                catch (InvalidCastException)
                {
                    break;
                }

                if (signalChannelOffset <= lastNumber)
                {
                    break;
                }
                lastNumber = signalChannelOffset;

                numSignals++;
            }


            object[][] data = new object[numSignals][];
            string[] names = new string[numSignals];

            // In plain mode the waveform is as long as the longest line channel. Shorter lines are
            // padded with default(DigitalState).
            int maxSampleCount = 0;
            for (int index = firstIndex, index2 = 0; index < firstIndex + numSignals; ++index, ++index2)
            {
                TdmsChannel channel2 = channels[index];
                data[index2] = channel2.GetData();
                names[index2] = channel2.Name;
                if (data[index2].Length > maxSampleCount)
                {
                    maxSampleCount = data[index2].Length;
                }
            }

            DigitalWaveform digitalWaveformImpl = new DigitalWaveform(0, 0);

            IServiceProvider temp = digitalWaveformImpl;
            IDigitalWaveformService service = temp.GetService(typeof(IDigitalWaveformService)) as IDigitalWaveformService;

            if (compressed)
            {
                if (compressionFlagsData == null || compressionFlagsData.Length == 0)
                {
                    throw ExceptionBuilder.CompressedDigitalWaveformNoData();
                }
                uint lastCompressedIndex = compressionFlagsData[compressionFlagsData.Length - 1];
                // The guard stops lastCompressedIndex + 1 from overflowing int.
                if (lastCompressedIndex >= int.MaxValue)
                {
                    throw ExceptionBuilder.CompressedDigitalWaveformNoData();
                }
                // The last run starts at the final flag value and covers one sample. For example,
                // flags [0, 4, 9] give 10 samples.
                maxSampleCount = (int)lastCompressedIndex + 1;
            }
            DigitalState[,] finalData = new DigitalState[maxSampleCount, numSignals];
            for (int dataIndex = 0; dataIndex < numSignals; dataIndex++)
            {
                uint uncompressedIndex = 0;
                uint compressedIndex = 0;
                while (uncompressedIndex < maxSampleCount)
                {
                    if (compressed)
                    {
                        // compressionFlagsData holds the sample index where each run starts. With
                        // flags [0, 4, 9] and values [a, b, c], samples 0 to 3 get a, 4 to 8 get
                        // b, and 9 gets c. The flags must be ascending for the runs to advance in
                        // order.
                        if (compressedIndex + 1 < compressionFlagsData.Length && uncompressedIndex >= compressionFlagsData[compressedIndex + 1])
                        {
                            compressedIndex++;
                        }
                        // If a line has fewer values than there are runs, the remaining samples
                        // keep default(DigitalState).
                        if (data[dataIndex].Length > compressedIndex)
                        {
                            object flagValue = data[dataIndex][compressedIndex];
                            DigitalState digitalValue = (DigitalState)flagValue;
                            // The cast does not check the value range, so undefined byte values
                            // are caught explicitly here.
                            if (!Enum.IsDefined(typeof(DigitalState), digitalValue))
                            {
                                throw ExceptionBuilder.DigitalDataNotDigitalState();
                            }
                            finalData[uncompressedIndex, dataIndex] = digitalValue;
                        }
                    }
                    else
                    {
                        if (data[dataIndex].Length > uncompressedIndex)
                        {
                            object flagValue = data[dataIndex][uncompressedIndex];
                            DigitalState digitalValue = (DigitalState)flagValue;
                            if (!Enum.IsDefined(typeof(DigitalState), digitalValue))
                            {
                                throw ExceptionBuilder.DigitalDataNotDigitalState();
                            }
                            finalData[uncompressedIndex, dataIndex] = digitalValue;
                        }
                    }
                    ++uncompressedIndex;
                }
            }
            service.LoadData(finalData);

            for (int index = 0; index < numSignals; ++index)
            {
                digitalWaveformImpl.Signals[index].Name = names[index];
            }

            signalCount = numSignals;
            // The compression channel is counted too, so GetDigitalWaveforms steps past it as well
            // as the line channels.
            if (compressed)
            {
                signalCount++;
            }
            digitalWaveformImpl.PrecisionTiming = ResolvePrecisionWaveformTimingNoTiming(channel);
            
            return digitalWaveformImpl;
        }

        #endregion

        /// <summary>
        /// Reports only what this object's cache knows. Properties that exist in the file but were
        /// never seen here are not reported.
        /// </summary>
        internal bool HasProperty(String name)
        {
            return m_generalPropertyCacheInfo.IsPropertyPresent(name);
        }

        private string GetGeneralStringProperty(string name)
        {
            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            // A detached group can only report its name and description. Any other property throws
            // as not initialized.
            if (this.m_handle == null)
            {
                if (name == NameProperty) { return this.m_groupName; }
                if (name == DescriptionProperty) { return this.m_description; }
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }

            // DefaultName is "", so a missing or non-string property reads as an empty string, not
            // null.
            string value = DefaultName;
            if (this.m_generalPropertyCacheInfo.IsPropertyPresent(name) && ChannelOperations.GetGroupPropertyType(this.m_handle, name) == TdmsPropertyDataType.String)
            {
                ChannelOperations.GetGroupProperty(this.m_handle, name, out value);
            }

            return value;
        }

        /// <summary>
        /// Only "name" and "description" are accepted. The field is updated first, so a detached
        /// group keeps the value and AttachToFile later writes it. An attached group also writes it
        /// to the file at once.
        /// </summary>
        private void SetGeneralStringProperty(string value, string propertyName)
        {
            if (value == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("value");
            }

            if (this.m_disposed)
            {
                throw ExceptionBuilder.ChannelGroupDisposed();
            }

            if (propertyName == NameProperty)
            {
                this.m_groupName = value;
            }
            else if (propertyName == DescriptionProperty)
            {
                this.m_description = value;
            }
            else
            {
                throw ExceptionBuilder.ChannelGroupNotInitialized();
            }

            if (this.m_handle != null)
            {
                ChannelOperations.SetGroupProperty(this.m_handle, propertyName, value);
                this.m_parent.MarkModified();
            }
        }

        /// <summary>
        /// Membership test for the waveform paths. Channels reached through another group object
        /// for the same file group have a different handle object, so they are matched by comparing
        /// full names instead.
        /// </summary>
        private bool SameHandle(TdmsChannel channel)
        {
            bool toReturn = object.ReferenceEquals(channel.Parent.m_handle, this.m_handle);
            if (!toReturn)
            {
                string channelGroupName = TdmsDataConverter.GetChannelGroupFullNameFromChannel(channel.FullName);
                toReturn = channelGroupName == this.FullName;
            }
            return toReturn;
        }

        /// <summary>
        /// Once attached, every group of one file locks on the file's resource name, so writes to
        /// any group of that file are serialized. Before attaching, the group's name is the key.
        /// Callers that can change the key inside the lock must capture it before locking.
        /// </summary>
        internal string ResourceNameToLock
        {
            get
            {
                if (this.m_handle != null)
                {
                    return this.m_parent.Handle.GetFileName();
                }
                return m_groupName;
            }
        }

        /// <summary>
        /// Built from the virtual path and the name stored in the file, so renaming the group
        /// changes it.
        /// </summary>
        internal string FullName
        {
            get
            {
                if (this.m_disposed)
                {
                    throw ExceptionBuilder.ChannelGroupDisposed();
                }

                if (this.m_handle == null)
                {
                    throw ExceptionBuilder.ChannelGroupNotInitialized();
                }
                
                return TdmsDataConverter.CreateChannelGroupFullName(this.m_virtualPath, this.Name);
            }
        }

        /// <summary>
        /// The field copy of the name. It can differ from Name when the stored name is missing or
        /// not a string.
        /// </summary>
        internal string InternalName
        {
            get
            {
                return this.m_groupName;
            }
        }

        internal void SaveParentFile()
        {
            this.m_parent.MarkModified();
        }

        internal void SaveParentFile(bool autoSave)
        {
            this.m_parent.MarkModified(autoSave);
        }

        internal ChannelGroupHandle Handle
        {
            get
            {
                return this.m_handle;
            }
        }

        #region ITdmsContainerObject Members

        string ITdmsContainerObject.Description
        {
            get { return Description; }
        }

        TdmsPropertyCollection ITdmsContainerObject.GetProperties()
        {
            return GetProperties();
        }

        IEnumerable<ITdmsContainerObject> ITdmsContainerObject.GetChildren()
        {
            return GetChannels();
        }

        string ITdmsObject.Name
        {
            get { return Name; }
        }

        ITdmsContainerObject ITdmsObject.Parent
        {
            get { return Parent; }
        }

        #endregion
    }
}
