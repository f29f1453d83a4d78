using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using NationalInstruments.Tdms.Internal;

namespace NationalInstruments.Tdms
{
    /// <summary>
    /// Provides access and management to a Tdms file.
    /// </summary>
    public sealed class TdmsFile : ITdmsContainerObject, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TdmsFile"/> class.
        /// </summary>
        /// <param name="path">The name of the Tdms file to create.</param>
        /// <exception cref="ArgumentException"><paramref name="path"/> is an empty string ("") or contains only white space.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="path"/> is a null reference.</exception>
        /// <exception cref="NotSupportedException"><paramref name="path"/> refers to a nondisk device.</exception>
        /// <exception cref="IOException">An I/O error occurred while opening the file.</exception>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("Use TdmsFile(string, TdmsFileOptions) to achieve the same functionality.")]
        public TdmsFile(string path)
            : this(path, TdmsFileAccess.ReadWrite)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TdmsFile"/> class.
        /// </summary>
        /// <param name="path">The name of the Tdms file to create.</param>
        /// <param name="access">One of the <see cref="TdmsFileAccess"/> values that determines how to open or create the file.</param>
        /// <exception cref="ArgumentException"><paramref name="path"/> is an empty string ("") or contains only white space.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="path"/> is a null reference.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="access"/> contains an invalid value.</exception>
        /// <exception cref="NotSupportedException"><paramref name="path"/> refers to a nondisk device.</exception>
        /// <exception cref="IOException">An I/O error occurred while opening the file.</exception>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("Use TdmsFile(string, TdmsFileOptions) to achieve the same functionality.")]
        public TdmsFile(string path, TdmsFileAccess access)
            : this(path, new TdmsFileOptions(TdmsFileFormat.Version10, access))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TdmsFile"/> class.
        /// </summary>
        /// <param name="path">The name of the Tdms file to create.</param>
        /// <param name="fileOptions">The options to use while creating or opening tdms files.</param>
        /// <exception cref="ArgumentException"><paramref name="path"/> is an empty string ("") or contains only white space.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="path"/> is a null reference.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="fileOptions"/> is a null reference.</exception>
        /// <exception cref="NotSupportedException"><paramref name="path"/> refers to a nondisk device.</exception>
        /// <exception cref="IOException">An I/O error occurred while opening or creating the file.</exception>
        public TdmsFile(string path, TdmsFileOptions fileOptions)
        {
            // Constructing the licenser runs license validation, so an unlicensed caller fails
            // here before any argument is checked or any file is touched.
            TdmsLicenser exec = new TdmsLicenser();

            if (path == null)
            {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("path");
            }

            if (path.Length == 0)
            {
                throw Restricted.ExceptionBuilderBase.EmptyString("path");
            }

            if (fileOptions == null)
            {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("fileOptions");
            }

            // Version10 files are accepted only with Native or LittleEndian byte order; other byte
            // orders are rejected with that format.
            if (fileOptions.FileFormat == TdmsFileFormat.Version10 && !(fileOptions.ByteOrder == TdmsByteOrder.Native || fileOptions.ByteOrder == TdmsByteOrder.LittleEndian))
            {
                throw Restricted.ExceptionBuilderBase.NotSupported();
            }

            // The lock key is the canonical path in invariant upper case, so differently cased
            // spellings of one path share a key. ResourceNameToLock keeps returning this stored
            // value because it is non-empty.
            this.resourceName = Utf8Memory.GetCanonicalPath(path).ToUpper(CultureInfo.InvariantCulture);
            // Every ResourceLocks.Lock is paired with ResourceLocks.Unlock in a finally block, so
            // the key is released even when opening throws.
            lock (ResourceLocks.Lock(this.resourceName))
            {
                try
                {
                    this.path = path;
                    // The property cache is created before InternalOpen, because later property
                    // reads go through it first.
                    this.structureFileReader = new ChannelGroupPropertyCache(this);
                    this.InternalOpen(fileOptions);
                    // AutoSave is switched on only after a successful open, so the commit done
                    // while creating a file does not depend on it.
                    this.autoSave = true;
                }
                finally
                {
                    ResourceLocks.Unlock(this.resourceName);
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Releases the resources used by this file.
        /// </summary>
        public void Dispose()
        {
            // The key is read once into a local, so Lock and Unlock use the same string while the
            // handle is closed and cleared in between.
            string resourceNameToLock = this.ResourceNameToLock;
            lock (ResourceLocks.Lock(resourceNameToLock))
            {
                try
                {
                    this.InternalClose(true);
                    // Finalization is suppressed only after the close succeeds. If InternalClose
                    // throws, this call is skipped.
                    GC.SuppressFinalize(this);
                }
                finally
                {
                    ResourceLocks.Unlock(resourceNameToLock);
                }
            }
        }

        #endregion

        /// <summary>
        /// The handle is always closed. Only when dispose is true is it also disposed and set to
        /// null, and the open and modified flags reset. After that, members that check the handle
        /// throw FileNotInitialized until the file is opened again.
        /// </summary>
        private void InternalClose(bool dispose)
        {
            if (this.handle != null)
            {
                this.handle.Close();

                if (dispose)
                {
                    this.handle.Dispose();
                    this.handle = null;
                    this.isOpen = false;
                    this.isModified = false;
                }
            }
        }

        /// <summary>
        /// Gets the file handle.
        /// </summary>
        internal TdmsFileHandle Handle
        {
            get
            {
                return this.handle;
            }
        }

        string ITdmsContainerObject.Description
        {
            get
            {
                return this.Description;
            }
        }

        TdmsPropertyCollection ITdmsContainerObject.GetProperties()
        {
            return this.GetProperties();
        }

        IEnumerable<ITdmsContainerObject> ITdmsContainerObject.GetChildren()
        {
            return this.GetChannelGroups();
        }

        string ITdmsObject.Name
        {
            get
            {
                return this.Name;
            }
        }

        /// <summary>
        /// A file is the root of the object tree, so it has no parent.
        /// </summary>
        ITdmsContainerObject ITdmsObject.Parent
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Tdms file is open.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return this.isOpen;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Tdms file has been modified since the last autosave or commit.
        /// </summary>
        public bool IsModified
        {
            get
            {
                return this.isModified;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the file automatically performs a commit as a result of file actions.
        /// </summary>
        /// <remarks>
        /// If AutoSave is set to false data written which could fail before committing would not be returned on either read or write actions including close.
        /// </remarks>
        public bool AutoSave
        {
            get
            {
                return this.autoSave;
            }

            set
            {
                this.autoSave = value;
            }
        }

        /// <summary>
        /// Gets the Tdms file path.
        /// </summary>
        public string Path
        {
            get
            {
                return this.path;
            }
        }

        /// <summary>
        /// Gets the file access.
        /// </summary>
        public TdmsFileAccess Access
        {
            get
            {
                return this.access;
            }
        }

        /// <summary>
        /// Gets the file format.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// The underlying file has not yet been opened.
        /// </exception>
        public TdmsFileFormat FileFormat
        {
            get
            {
                if (this.handle == null)
                {
                    // The handle is checked before the lock is taken. The format itself is read
                    // from the path on disk, not from the handle.
                    throw ExceptionBuilder.FileNotInitialized();
                }

                lock (ResourceLocks.Lock(this.ResourceNameToLock))
                {
                    try
                    {
                        return FileNativeMethods.GetFileFormat(this.path);
                    }
                    finally
                    {
                        ResourceLocks.Unlock(this.ResourceNameToLock);
                    }
                }
            }
        }

        #region Statics

        /// <summary>
        /// Returns the file format given a tdms file path.
        /// </summary>
        /// <param name="path">Path to the Tdms file to open.</param>
        /// <exception cref="ArgumentNullException"><paramref name="path"/> is a null reference.</exception>
        /// <exception cref="ArgumentException"><paramref name="path"/> is an empty string ("").</exception>
        /// <exception cref="ArgumentException">The path does not exist.</exception>
        /// <returns>The Tdms file format.</returns>
        public static TdmsFileFormat GetFileFormat(string path)
        {
            if (path == null)
            {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("path");
            }

            if (path.Length == 0)
            {
                throw Restricted.ExceptionBuilderBase.EmptyString("path");
            }

            // A missing file is rejected here, so the native call below only ever sees an existing
            // path. Delete relies on the ArgumentException raised here.
            if (!File.Exists(path))
            {
                throw ExceptionBuilder.InvalidFilePath();
            }

            // This key is the canonical path without upper-casing, unlike the key built in the
            // constructor.
            string resourceNameToLock = Utf8Memory.GetCanonicalPath(path);
            lock (ResourceLocks.Lock(resourceNameToLock))
            {
                try
                {
                    return FileNativeMethods.GetFileFormat(path);
                }
                finally
                {
                    ResourceLocks.Unlock(resourceNameToLock);
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the name of the Tdms file.
        /// </summary>
        public string Name
        {
            get
            {
                lock (ResourceLocks.Lock(this.ResourceNameToLock))
                {
                    try
                    {
                        // Returns an empty string when the property is absent or is not a string;
                        // see GetStringProperty.
                        return this.GetStringProperty(PropertyName);
                    }
                    finally
                    {
                        ResourceLocks.Unlock(this.ResourceNameToLock);
                    }
                }
            }

            set
            {
                lock (ResourceLocks.Lock(this.ResourceNameToLock))
                {
                    try
                    {
                        // Setting a null value throws. With AutoSave on, each assignment commits
                        // the file immediately.
                        this.SetStringProperty(value, PropertyName);
                    }
                    finally
                    {
                        ResourceLocks.Unlock(this.ResourceNameToLock);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a description for the Tdms file.
        /// </summary>
        public string Description
        {
            get
            {
                lock (ResourceLocks.Lock(this.ResourceNameToLock))
                {
                    try
                    {
                        return this.GetStringProperty(DescriptionPropertyName);
                    }
                    finally
                    {
                        ResourceLocks.Unlock(this.ResourceNameToLock);
                    }
                }
            }

            set
            {
                lock (ResourceLocks.Lock(this.ResourceNameToLock))
                {
                    try
                    {
                        this.SetStringProperty(value, DescriptionPropertyName);
                    }
                    finally
                    {
                        ResourceLocks.Unlock(this.ResourceNameToLock);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a title for the Tdms file.
        /// </summary>
        public string Title
        {
            get
            {
                lock (ResourceLocks.Lock(this.ResourceNameToLock))
                {
                    try
                    {
                        return this.GetStringProperty(TitlePropertyName);
                    }
                    finally
                    {
                        ResourceLocks.Unlock(this.ResourceNameToLock);
                    }
                }
            }

            set
            {
                lock (ResourceLocks.Lock(this.ResourceNameToLock))
                {
                    try
                    {
                        this.SetStringProperty(value, TitlePropertyName);
                    }
                    finally
                    {
                        ResourceLocks.Unlock(this.ResourceNameToLock);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets an author for the Tdms file.
        /// </summary>
        public string Author
        {
            get
            {
                lock (ResourceLocks.Lock(this.ResourceNameToLock))
                {
                    try
                    {
                        return this.GetStringProperty(AuthorPropertyName);
                    }
                    finally
                    {
                        ResourceLocks.Unlock(this.ResourceNameToLock);
                    }
                }
            }

            set
            {
                lock (ResourceLocks.Lock(this.ResourceNameToLock))
                {
                    try
                    {
                        this.SetStringProperty(value, AuthorPropertyName);
                    }
                    finally
                    {
                        ResourceLocks.Unlock(this.ResourceNameToLock);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all the date and time values are expressed as local time or Coordinated Universal Time (UTC).
        /// </summary>
        public DateTimeKind DateTimeKind
        {
            get
            {
                return this.dateTimeKind;
            }

            set
            {
                // Undefined numeric values are rejected first. Then Unspecified is refused, so
                // only Local and Utc can be stored.
                if (!Enum.IsDefined(typeof(DateTimeKind), value))
                {
                    throw Restricted.ExceptionBuilderBase.InvalidEnumArgument("value", (int) value, typeof(DateTimeKind));
                }

                if (value != DateTimeKind.Local && value != DateTimeKind.Utc)
                {
                    throw Restricted.ExceptionBuilderBase.NotSupported();
                }

                this.dateTimeKind = value;
            }
        }

        /// <summary>
        /// Opens the Tdms file with the default access permissions.
        /// </summary>
        public void Open()
        {
            // This overload uses ReadWrite access.
            this.Open(TdmsFileAccess.ReadWrite);
        }

        /// <summary>
        /// Opens or creates the Tdms file.
        /// </summary>
        /// <param name="access">One of the values that determines how to  open or create the file.</param>
        /// <exception cref="ArgumentException">The value of the access argument is not valid.</exception>
        public void Open(TdmsFileAccess access)
        {
            if (!Enum.IsDefined(typeof(TdmsFileAccess), access))
            {
                throw Restricted.ExceptionBuilderBase.InvalidEnumArgument("access", (int) access, typeof(TdmsFileAccess));
            }

            lock (ResourceLocks.Lock(this.ResourceNameToLock))
            {
                try
                {
                    // The other options are the defaults: Version20 format, Native byte order,
                    // buffering disabled and an index file. They matter only when a new file is
                    // created.
                    TdmsFileOptions options = new TdmsFileOptions();
                    options.Access = access;
                    // If a handle is already held, InternalOpen returns without doing anything, so
                    // a different access value has no effect until Close.
                    this.InternalOpen(options);
                }
                finally
                {
                    ResourceLocks.Unlock(this.ResourceNameToLock);
                }
            }
        }

        private void InternalOpen(TdmsFileOptions fileOptions)
        {
            // An existing handle makes this a no-op, so the flags and the recorded access stay as
            // they were.
            if (this.handle != null)
            {
                return;
            }

            if (File.Exists(path))
            {
                this.handle = FileNativeMethods.LoadFile(path, fileOptions);
            }
            else
            {
                // Read access never creates a file. A missing path opened for reading throws
                // instead.
                if (fileOptions.Access == TdmsFileAccess.Read)
                {
                    throw ExceptionBuilder.OpeningNonExistentFileForReading(path);
                }

                // The file name without its extension becomes the new file's name. For example,
                // "C:\data\run.tdms" gives Name "run.tdms", Extension ".tdms" and trimmed name
                // "run". The Contains test is case-sensitive while IndexOf ignores case, and the
                // cut is made at the first occurrence of the extension text.
                var fileInfo = new FileInfo(this.path);
                var trimmedPath = fileInfo.Name;
                if (trimmedPath.Contains(fileInfo.Extension))
                {
                    trimmedPath = trimmedPath.Substring(0, trimmedPath.IndexOf(fileInfo.Extension, StringComparison.OrdinalIgnoreCase));
                }

                // The remaining three string arguments are passed as empty strings.
                this.handle = FileNativeMethods.CreateFile(path, fileOptions, trimmedPath, "", "", "");
                // The new file is committed at once, so it exists on disk before any edits are
                // made.
                FileNativeMethods.Commit(this.handle);
            }

            this.isOpen = true;
            this.isModified = false;
            // Access is recorded only after the load or create call has returned without throwing.
            this.access = fileOptions.Access;
        }

        #region Channel Groups

        /// <summary>
        /// Returns all the channel groups associated with this Tdms file; or an empty collection if the Tdms file does not contain any channels groups.
        /// </summary>
        /// <returns><see cref="TdmsChannelGroupCollection"/> containing channel groups in this Tdms file.</returns>
        /// <exception cref="InvalidOperationException">
        /// The underlying file has not yet been opened.
        /// </exception>
        public TdmsChannelGroupCollection GetChannelGroups()
        {
            if (this.handle == null)
            {
                throw ExceptionBuilder.FileNotInitialized();
            }

            lock (ResourceLocks.Lock(this.ResourceNameToLock))
            {
                try
                {
                    // Each call builds a new collection over the file. Nothing is cached on this
                    // object.
                    return new TdmsChannelGroupCollection(this.resourceName, this);
                }
                finally
                {
                    ResourceLocks.Unlock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Returns all the properties associated with this Tdms file; or an empty collection if the Tdms file does not contain any properties.
        /// </summary>
        /// <returns><see cref="TdmsPropertyCollection"/> containing properties in this Tdms file.</returns>
        /// <exception cref="InvalidOperationException">
        /// The underlying file has not yet been opened.
        /// </exception>
        public TdmsPropertyCollection GetProperties()
        {
            if (this.handle == null)
            {
                throw ExceptionBuilder.FileNotInitialized();
            }

            lock (ResourceLocks.Lock(this.ResourceNameToLock))
            {
                try
                {
                    return new TdmsPropertyCollection(this.resourceName, this);
                }
                finally
                {
                    ResourceLocks.Unlock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TdmsChannelGroup"/> class within
        /// the file and adds it to the Tdms file collection of channel groups.
        /// </summary>
        /// <param name="name">The channel group name.</param>
        /// <returns>Newly created channel group.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is a null reference.</exception>
        /// <exception cref="InvalidOperationException">The underlying file has not yet been opened.</exception>
        public TdmsChannelGroup AddChannelGroup(string name)
        {
            if (this.handle == null)
            {
                throw ExceptionBuilder.FileNotInitialized();
            }

            lock (ResourceLocks.Lock(this.ResourceNameToLock))
            {
                try
                {
                    // A null name is expected to be rejected by the TdmsChannelGroup constructor,
                    // as the documented exception states.
                    var group = new TdmsChannelGroup(name);
                    group.AttachToFile(this.path, this);
                    return group;
                }
                finally
                {
                    ResourceLocks.Unlock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TdmsChannelGroup"/> class within
        /// the file and adds it to the Tdms file collection of channel groups.
        /// </summary>
        /// <param name="name">The channel group name.</param>
        /// <param name="description">The channel group description.</param>
        /// <returns>Newly created channel group.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is a null reference.</exception>
        /// <exception cref="InvalidOperationException">The underlying file has not yet been opened.</exception>
        public TdmsChannelGroup AddChannelGroup(string name, string description)
        {
            if (this.handle == null)
            {
                throw ExceptionBuilder.FileNotInitialized();
            }

            lock (ResourceLocks.Lock(this.ResourceNameToLock))
            {
                try
                {
                    var group = new TdmsChannelGroup(name, description);
                    group.AttachToFile(this.path, this);
                    return group;
                }
                finally
                {
                    ResourceLocks.Unlock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Adds a <see cref="TdmsChannelGroup"/> to this TDMS file.
        /// </summary>
        /// <param name="channelGroup">TdmsChannelGroup to add to this file.</param>
        /// <exception cref="InvalidOperationException">
        /// The underlying file has not yet been opened.
        /// -OR-
        /// The <paramref name="channelGroup"/> instance already exists as a child of another file.
        /// </exception>
        /// <exception cref="ArgumentNullException"><paramref name="channelGroup"/> is a null reference.</exception>
        public void AddChannelGroup(TdmsChannelGroup channelGroup)
        {
            if (this.handle == null)
            {
                throw ExceptionBuilder.FileNotInitialized();
            }

            if (channelGroup == null)
            {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("channelGroup");
            }

            // A group that already has a parent cannot be attached a second time. This check runs
            // outside the lock.
            if (channelGroup.Parent != null)
            {
                throw ExceptionBuilder.ChannelGroupAlreadyMemberOfFile();
            }

            lock (ResourceLocks.Lock(this.ResourceNameToLock))
            {
                try
                {
                    channelGroup.AttachToFile(this.path, this);
                }
                finally
                {
                    ResourceLocks.Unlock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Returns the channel group if it exists; otherwise a null reference.
        /// </summary>
        /// <param name="name">The channel group name.</param>
        /// <returns><see cref="TdmsChannelGroup"/> corresponding to <paramref name="name"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is a null reference.</exception>
        /// <exception cref="InvalidOperationException">The underlying file has not yet been opened.</exception>
        public TdmsChannelGroup GetChannelGroup(string name)
        {
            if (this.handle == null)
            {
                throw ExceptionBuilder.FileNotInitialized();
            }

            if (name == null)
            {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("name");
            }

            lock (ResourceLocks.Lock(this.ResourceNameToLock))
            {
                try
                {
                    TdmsChannelGroup result = null;
                    // Every group is scanned without stopping early. If several groups share the
                    // name, the last match is returned.
                    foreach (ChannelGroupHandle group in FileNativeMethods.GetChannelGroups(this.handle))
                    {
                        // Groups whose "name" property is missing or is not a string are skipped
                        // and can never be found by name.
                        if (ChannelOperations.GroupPropertyExists(group, "name") && ChannelOperations.GetGroupPropertyType(group, "name") == TdmsPropertyDataType.String)
                        {
                            string groupName;
                            ChannelOperations.GetGroupProperty(group, "name", out groupName);
                            if (groupName == name)
                            {
                                // A new wrapper is built for each match, so repeated calls return
                                // different instances.
                                result = new TdmsChannelGroup(path, this, group);
                            }
                        }
                    }

                    return result;
                }
                finally
                {
                    ResourceLocks.Unlock(this.ResourceNameToLock);
                }
            }
        }
        #endregion

        #region TdmsProperty

        /// <summary>
        /// Initializes a new instance of the <see cref="TdmsProperty"/> class within
        /// the file and adds it to the Tdms file properties.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="dataType">The property data type.</param>
        /// <param name="value">The property value.</param>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is a null reference.</exception>
        /// <exception cref="InvalidCastException"><paramref name="value"/> cannot be cast as dataType.</exception>
        /// <exception cref="InvalidOperationException">The underlying file has not yet been opened.</exception>
        /// <returns>newly created property.</returns>
        public TdmsProperty AddProperty(string name, TdmsPropertyDataType dataType, object value)
        {
            if (this.handle == null)
            {
                throw ExceptionBuilder.FileNotInitialized();
            }

            lock (ResourceLocks.Lock(this.ResourceNameToLock))
            {
                try
                {
                    var property = new TdmsProperty(name, dataType, value);
                    // Writing to the file happens inside the lock. When this returns, the property
                    // is already stored.
                    property.WriteToFile(this.path, this);
                    return property;
                }
                finally
                {
                    ResourceLocks.Unlock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Adds a <see cref="TdmsProperty"/> to this TDMS file.
        /// </summary>
        /// <param name="property">TdmsProperty to add to this file.</param>
        /// <exception cref="InvalidOperationException">
        /// The underlying file has not yet been opened.
        /// -OR-
        /// The <paramref name="property"/> instance already exists as a child of another file.
        /// </exception>
        /// <exception cref="ArgumentNullException"><paramref name="property"/> is a null reference.</exception>
        public void AddProperty(TdmsProperty property)
        {
            if (this.handle == null)
            {
                throw ExceptionBuilder.FileNotInitialized();
            }

            if (property == null)
            {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("property");
            }

            // A property that already belongs to another object is refused rather than moved.
            if (property.Parent != null)
            {
                throw ExceptionBuilder.PropertyAlreadyMember();
            }

            lock (ResourceLocks.Lock(this.ResourceNameToLock))
            {
                try
                {
                    property.WriteToFile(this.path, this);
                }
                finally
                {
                    ResourceLocks.Unlock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Returns the property if it exists; otherwise a null reference.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <returns><see cref="TdmsProperty"/> corresponding to <paramref name="name"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is a null reference.</exception>
        /// <exception cref="InvalidOperationException">The underlying file has not yet been opened.</exception>
        public TdmsProperty GetProperty(string name)
        {
            if (this.handle == null)
            {
                throw ExceptionBuilder.FileNotInitialized();
            }

            if (name == null)
            {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("name");
            }

            lock (ResourceLocks.Lock(this.ResourceNameToLock))
            {
                try
                {
                    // The cache is consulted first. The native lookup runs only when the cache
                    // does not report the property.
                    bool hasProperty = this.structureFileReader.TryGetProperty(name);
                    if (!hasProperty)
                    {
                        hasProperty = FileNativeMethods.HasProperty(this.handle, name);
                    }

                    TdmsProperty result = null;
                    if (hasProperty)
                    {
                        // A new TdmsProperty wrapper is returned each time. The result is null
                        // when neither lookup finds the name.
                        result = new TdmsProperty(path, this, name);
                    }

                    return result;
                }
                finally
                {
                    ResourceLocks.Unlock(this.ResourceNameToLock);
                }
            }
        }
        #endregion

        #region I/O

        /// <summary>
        /// Closes the Tdms file.
        /// </summary>
        /// <exception cref="InvalidOperationException">The underlying file has not yet been opened.</exception>
        public void Close()
        {
            if (this.handle == null)
            {
                throw ExceptionBuilder.FileNotInitialized();
            }

            string resourceNameToLock = this.ResourceNameToLock;
            lock (ResourceLocks.Lock(resourceNameToLock))
            {
                try
                {
                    // Close disposes the handle just as Dispose does. The object can be reopened
                    // afterwards with Open.
                    this.InternalClose(true);
                }
                finally
                {
                    ResourceLocks.Unlock(resourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Saves the current state of the file.
        /// </summary>
        /// <remarks>
        /// If autosave is off, edits are not written to the Tdms file unless the file is closed, disposed or saved.
        /// </remarks>
        /// <exception cref="InvalidOperationException">The underlying file has not yet been opened.</exception>
        public void Save()
        {
            if (this.handle == null)
            {
                throw ExceptionBuilder.FileNotInitialized();
            }

            lock (ResourceLocks.Lock(this.ResourceNameToLock))
            {
                try
                {
                    // Commit runs before the flag is cleared, so a failed commit leaves IsModified
                    // as it was.
                    FileNativeMethods.Commit(this.handle);
                    this.isModified = false;
                }
                finally
                {
                    ResourceLocks.Unlock(this.ResourceNameToLock);
                }
            }
        }
        #endregion

        #region Delete, Defragment, ConvertFileFormat

        /// <summary>
        /// Deletes a Tdms file and file index if present.
        /// </summary>
        /// <param name="path">Path to the Tdms file to delete.</param>
        /// <exception cref="ArgumentNullException"><paramref name="path" /> is a null reference.</exception>
        /// <exception cref="ArgumentException"><paramref name="path" /> is an empty string ("").</exception>
        public static void Delete(string path)
        {
            if (path == null)
            {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("path");
            }

            if (path.Length == 0)
            {
                throw Restricted.ExceptionBuilderBase.EmptyString("path");
            }

            // The key is the canonical path without upper-casing, matching the other static
            // members.
            string resourceNameToLock = Utf8Memory.GetCanonicalPath(path);
            lock (ResourceLocks.Lock(resourceNameToLock))
            {
                try
                {
                    string extension = System.IO.Path.GetExtension(path);

                    // Users need to delete the main file which is the only reason this exception is present
                    if (extension.EndsWith(IndexFileSuffix, StringComparison.OrdinalIgnoreCase))
                    {
                        throw ExceptionBuilder.FilePathNotTdmsFile();
                    }

                    // GetFileFormat throws ArgumentException when the file is missing or its
                    // format cannot be read. In that case the path is accepted only if its
                    // extension is ".tdms", in any case. So a missing "x.tdms" passes, and a
                    // readable file with another extension also passes.
                    try
                    {
                        // This tests to see if this is a tdms file that does not end with .tdms
                        GetFileFormat(path);
                    }
                    catch (ArgumentException)
                    {
                        if (!extension.Equals(TdmsFileExtension, StringComparison.OrdinalIgnoreCase))
                        {
                            throw ExceptionBuilder.FilePathNotTdmsFile();
                        }
                    }

                    if (File.Exists(path))
                    {
                        File.Delete(path);

                        // doing this because the first main file never goes away
                        for (int i = 0; i < RetryCount; i++)
                        {
                            if (File.Exists(path))
                            {
                                Thread.Sleep(RetryWaitTime);
                            }
                        }
                    }

                    // The index file name is the full main path plus the suffix. For example,
                    // "run.tdms" becomes "run.tdms_index".
                    if (File.Exists(path + IndexFileSuffix))
                    {
                        File.Delete(path + IndexFileSuffix);

                        for (int i = 0; i < RetryCount; i++)
                        {
                            if (File.Exists(path + IndexFileSuffix))
                            {
                                Thread.Sleep(RetryWaitTime);
                            }
                        }
                    }
                }
                finally
                {
                    ResourceLocks.Unlock(resourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Defragment file.
        /// </summary>
        /// <param name="path">Path to the Tdms file to defragment.</param>
        /// <exception cref="ArgumentException"><paramref name="path"/> is an empty string (""), contains invalid characters.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="path"/> is a null reference.</exception>
        public static void Defragment(string path)
        {
            if (path == null)
            {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("path");
            }

            if (path.Length == 0)
            {
                throw Restricted.ExceptionBuilderBase.EmptyString("path");
            }

            string resourceNameToLock = Utf8Memory.GetCanonicalPath(path);
            lock (ResourceLocks.Lock(resourceNameToLock))
            {
                try
                {
                    // Only null and empty paths are checked here. Every other path is handed
                    // straight to the native defragmenter.
                    FileNativeMethods.Defragment(path);
                }
                finally
                {
                    ResourceLocks.Unlock(resourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Converts between TDMS file formats without losing edits.
        /// </summary>
        /// <remarks>
        /// Converting to the same format is allowed.
        /// </remarks>
        /// <param name="path">The path of the file to convert.</param>
        /// <param name="fileFormat">The desired file format of the file after conversion.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="fileFormat"/> is not a valid <see cref="TdmsFileFormat"/> value.</exception>
        public static void ConvertFileFormat(string path, TdmsFileFormat fileFormat)
        {
            if (path == null)
            {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("path");
            }

            if (path.Length == 0)
            {
                throw Restricted.ExceptionBuilderBase.EmptyString("path");
            }

            // The file must exist before the format is validated, so a missing path throws before
            // a bad enum value is reported.
            if (!File.Exists(path))
            {
                throw ExceptionBuilder.InvalidFilePath();
            }

            // Converting to the file's current format is allowed and passes this check.
            if (!Enum.IsDefined(typeof(TdmsFileFormat), fileFormat))
            {
                throw Restricted.ExceptionBuilderBase.InvalidEnumArgument("fileFormat", (int) fileFormat, typeof(TdmsFileFormat));
            }

            string resourceNameToLock = Utf8Memory.GetCanonicalPath(path);
            lock (ResourceLocks.Lock(resourceNameToLock))
            {
                try
                {
                    FileNativeMethods.ConvertFileFormat(path, fileFormat);
                }
                finally
                {
                    ResourceLocks.Unlock(resourceNameToLock);
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns a string that represents the Tdms file.
        /// </summary>
        /// <returns>The type name and the file path.</returns>
        public override string ToString()
        {
            // Both branches produce the same text. The path is reported even when no handle is
            // held.
            if (this.handle == null)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}: Path={1}", this.GetType().Name, this.path);
            }

            return string.Format(CultureInfo.InvariantCulture, "{0}: Path={1}", this.GetType().Name, this.Path);
        }

        /// <summary>
        /// Returns a bool indicating if the file has exceeded the threshold for defragmentation.
        /// </summary>
        /// <param name="path">Path to the Tdms file.</param>
        /// <param name="minDataFileSize">Minimum data file size, in bytes, before saying file is fragmented.</param>
        /// <param name="indexToMainFileSizeRatioThreshold">Minimum threshold of data file to index file size ratio before saying file is fragmented.</param>
        /// <param name="segmentCountThreshold">Minimum number of index file segments before saying file is fragmented.</param>
        /// <exception cref="ArgumentException"><paramref name="path"/> is an empty string ("") or contains only white space.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="path"/> is a null reference.</exception>
        /// <exception cref="IOException">An I/O error occurred while checking the file.</exception>
        /// <returns>Boolean result of fragment check.</returns>
        [CLSCompliant(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool CheckIfFragmented(string path, ulong minDataFileSize, double indexToMainFileSizeRatioThreshold, int segmentCountThreshold)
        {
            if (path == null)
            {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("path");
            }

            // Unlike the other members, a path made only of white space is also rejected here.
            if (path.Trim().Length == 0)
            {
                throw Restricted.ExceptionBuilderBase.EmptyString("path");
            }

            string resourceNameToLock = Utf8Memory.GetCanonicalPath(path);
            lock (ResourceLocks.Lock(resourceNameToLock))
            {
                try
                {
                    // The three thresholds are passed through unchecked. Their meaning and range
                    // are decided by the native call.
                    return FileNativeMethods.IsFileFragmented(path, minDataFileSize, indexToMainFileSizeRatioThreshold, segmentCountThreshold);
                }
                finally
                {
                    ResourceLocks.Unlock(resourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Flushes the buffer to the current Tdms file.
        /// </summary>
        /// <exception cref="InvalidOperationException">The underlying file has not yet been opened.</exception>
        public void Flush()
        {
            if (this.handle == null)
            {
                throw ExceptionBuilder.FileNotInitialized();
            }

            lock (ResourceLocks.Lock(this.ResourceNameToLock))
            {
                try
                {
                    FileNativeMethods.Flush(this.handle);
                }
                finally
                {
                    ResourceLocks.Unlock(this.ResourceNameToLock);
                }
            }
        }

        /// <summary>
        /// Only the cache is consulted here. Unlike GetProperty, there is no fallback to the native
        /// lookup.
        /// </summary>
        internal bool HasProperty(string name)
        {
            return this.structureFileReader.TryGetProperty(name);
        }

        private string GetStringProperty(string name)
        {
            if (this.handle == null)
            {
                throw ExceptionBuilder.FileNotInitialized();
            }

            // An empty string is returned when the property is absent or stored with a non-string
            // type, so callers cannot tell "missing" from "empty".
            string result = string.Empty;
            if (this.structureFileReader.TryGetProperty(name))
            {
                if (FileNativeMethods.GetPropertyDataType(this.handle, name) == TdmsPropertyDataType.String)
                {
                    FileNativeMethods.GetProperty(this.handle, name, out result);
                }
            }

            return result;
        }

        private void SetStringProperty(string value, string name)
        {
            if (this.handle == null)
            {
                throw ExceptionBuilder.FileNotInitialized();
            }

            if (value == null)
            {
                throw Restricted.ExceptionBuilderBase.ArgumentNull("value");
            }

            // The value is written to the file before the object is marked modified. If the write
            // throws, neither the save nor the flag change happens.
            FileNativeMethods.SetProperty(this.handle, name, value);
            this.MarkModified();
        }

        internal void MarkModified()
        {
            this.MarkModified(this.autoSave);
        }

        /// <summary>
        /// With performSave true, Save commits and clears the flag. Save takes the resource lock
        /// again while the caller still holds it. With performSave false, only the flag is set and
        /// the edit stays uncommitted until Save, Close or Dispose.
        /// </summary>
        internal void MarkModified(bool performSave)
        {
            if (performSave)
            {
                this.Save();
            }
            else
            {
                this.isModified = true;
            }
        }

        internal string ResourceNameToLock
        {
            get
            {
                // A fallback is used when no key has been stored yet. It computes the canonical
                // path without upper-casing, unlike the constructor.
                if (string.IsNullOrEmpty(this.resourceName))
                {
                    this.resourceName =  Utf8Memory.GetCanonicalPath(this.path);
                }

                return resourceName;
            }
        }

        private const string PropertyName = "name";
        private const string DescriptionPropertyName = "description";
        private const string TitlePropertyName = "title";
        private const string AuthorPropertyName = "author";
        private const string DefaultFilename = "";
        private const string DefaultAuthor = "";
        private const string DefaultTitle = "";
        private const TdmsFileAccess DefaultFileAccess = TdmsFileAccess.ReadWrite;
        /// <summary>
        /// The index file's name is the main file path with this suffix appended.
        /// </summary>
        private const string IndexFileSuffix = "_index";
        private const string TdmsFileExtension = ".tdms";
        /// <summary>
        /// RetryCount and RetryWaitTime are in milliseconds and bound Delete's wait for the file
        /// system to 10 × 100 ms.
        /// </summary>
        private const int RetryCount = 10;
        private const int RetryWaitTime = 100;
        /// <summary>
        /// The path is readonly and set only in the constructor, so the lock key derived from it
        /// never changes for one instance.
        /// </summary>
        private readonly string path = string.Empty;
        private string resourceName = string.Empty;
        private TdmsFileHandle handle;
        private bool isOpen;
        private bool isModified;
        private bool autoSave = true;
        private TdmsFileAccess access;
        private DateTimeKind dateTimeKind = DateTimeKind.Local;
        private ChannelGroupPropertyCache structureFileReader;
    }
}
