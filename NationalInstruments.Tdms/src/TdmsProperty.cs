using System;

using NationalInstruments.Restricted;
using NationalInstruments.Tdms.Internal;

namespace NationalInstruments.Tdms
{
    /// <summary>
    /// Represents a single TDMS property.
    /// </summary>
    public sealed class TdmsProperty : ITdmsObject
    {
        // Consts
        private const string CodeDocumentationKeywordName = "name";

        // Fields
        private ITdmsContainerObject tdmsContainerObject;
        private ObjectKind tdmsContainerObjectType;
        private TdmsPropertyDataType tdmsDataType;        

        private readonly object initialValue;       // Only used if not opening from the file

        private string parentName = String.Empty;
        private string name = String.Empty;
        private bool isInitialized;

        /// <overloads>Initializes a new instance of the <see cref="TdmsProperty"/> class.</overloads>
        /// <summary>
        /// Initializes a new instance of the <see cref="TdmsProperty"/> class with the specified property name, property data type and property value.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="dataType">The property data type.</param>
        /// <param name="value">The property value.</param>
        /// <exception cref="ArgumentNullException"><para><paramref name="name"/> is <see langword="null"/>.</para>
        /// <para>-or-</para>
        /// <para><paramref name="value"/> is <see langword="null"/>.</para></exception>
        /// <exception cref="ArgumentException"><paramref name="name"/> is <see cref="F:String.Empty"/>.</exception>
        /// <exception cref="System.ComponentModel.InvalidEnumArgumentException"><paramref name="dataType"/> is not one of the <see cref="TdmsPropertyDataType"/> values.</exception>
        public TdmsProperty(string name, TdmsPropertyDataType dataType, object value)
        {
            TdmsLicenser tdmsLicenser = new TdmsLicenser();

            // Argument validation
            if (name == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("name");
            }
            if (name.Length == 0)
            {
                throw ExceptionBuilderBase.EmptyString("name");
            }
            TdmsPropertyDataType passedInDataType;
            // The enum value is first converted to its full form, and only the converted value is
            // checked with Enum.IsDefined. The exception reports the original integer the caller
            // passed, so a value can pass this check even though the raw form is not a defined
            // member.
            if (!ChannelApi.ConvertToFullType(dataType, out passedInDataType) || !Enum.IsDefined(typeof(TdmsPropertyDataType), passedInDataType))
            {
                throw ExceptionBuilderBase.InvalidEnumArgument("dataType", (int) dataType, typeof(TdmsPropertyDataType));
            }
            if (value == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("value");
            }
            // Validate the input data type matches the TDMS type and value as well
            ValidateMatchingTypes(value.GetType(), passedInDataType);

            this.name = name;
            this.tdmsDataType = passedInDataType;
            this.initialValue = value;

            // Valid state - don't initialize other data
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TdmsProperty"/> class with the specified property name and <see cref="TdmsFile"/> object from which it came.
        /// </summary>
        /// <param name="parentName">The parent file name.</param>
        /// <param name="file">The TDMS file object.</param>
        /// <param name="name">The property name.</param>
        internal TdmsProperty(string parentName, TdmsFile file, string name)
        {
            this.Initialize(parentName, file, name);
            this.tdmsContainerObjectType = ObjectKind.File;
            // The type is read from the file through the native handle. This relies on a property
            // with this name already existing on the file.
            this.tdmsDataType = FileNativeMethods.GetPropertyType(file.Handle, this.name);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TdmsProperty"/> class with the specified property name, <see cref="TdmsFile"/> object from which it came and specified property type.
        /// </summary>
        /// <param name="parentName">The parent file name.</param>
        /// <param name="file">The TDMS file object.</param>
        /// <param name="name">The property name.</param>
        /// <param name="dataType">The property data type.</param>
        internal TdmsProperty(string parentName, TdmsFile file, string name, TdmsPropertyDataType dataType)
        {
            this.Initialize(parentName, file, name);
            this.tdmsContainerObjectType = ObjectKind.File;
            this.tdmsDataType = dataType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TdmsProperty"/> class with the specified property name and <see cref="TdmsChannelGroup"/> object from which it came.
        /// </summary>
        /// <param name="parentName">The parent group name.</param>
        /// <param name="group">The TDMS group object.</param>
        /// <param name="name">The property name.</param>
        internal TdmsProperty(string parentName, TdmsChannelGroup group, string name)
        {
            this.Initialize(parentName, group, name);
            tdmsContainerObjectType = ObjectKind.ChannelGroup;
            // The type comes from the group's existing property rather than from a caller.
            tdmsDataType = ChannelOperations.GetGroupPropertyType(group.Handle, this.name);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TdmsProperty"/> class with the specified property name, <see cref="TdmsChannelGroup"/> object from which it came and specified property type.
        /// </summary>
        /// <param name="parentName">The parent group name.</param>
        /// <param name="group">The TDMS group object.</param>
        /// <param name="name">The property name.</param>
        /// <param name="dataType">The property data type.</param>
        internal TdmsProperty(string parentName, TdmsChannelGroup group, string name, TdmsPropertyDataType dataType)
        {
            this.Initialize(parentName, group, name);
            tdmsContainerObjectType = ObjectKind.ChannelGroup;
            tdmsDataType = dataType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TdmsProperty"/> class with the specified property name and <see cref="TdmsChannel"/> object from which it came.
        /// </summary>
        /// <param name="parentName">The parent channel name.</param>
        /// <param name="channel">The TDMS channel object.</param>
        /// <param name="name">The property name.</param>
        internal TdmsProperty(string parentName, TdmsChannel channel, string name)
        {
            this.Initialize(parentName, channel, name);
            tdmsContainerObjectType = ObjectKind.Channel;
            // The type comes from the channel's existing property rather than from a caller.
            tdmsDataType = ChannelApi.GetChannelPropertyType(channel.Handle, this.name);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TdmsProperty"/> class with the specified property name and <see cref="TdmsChannel"/> object from which it came and specified property type.
        /// </summary>
        /// <param name="parentName">The parent channel name.</param>
        /// <param name="channel">The TDMS channel object.</param>
        /// <param name="name">The property name.</param>
        /// <param name="dataType">The property data type.</param>
        internal TdmsProperty(string parentName, TdmsChannel channel, string name, TdmsPropertyDataType dataType)
        {
            this.Initialize(parentName, channel, name);
            tdmsContainerObjectType = ObjectKind.Channel;
            tdmsDataType = dataType;
        }

        /// <summary>
        /// Initializes values in this object using the <paramref name="parentF"/>, <paramref name="containerObject"/> and <paramref name="propertyName"/> parameters.
        /// </summary>
        private void Initialize(string parentF, ITdmsContainerObject containerObject, string propertyName)
        {
            this.parentName = parentF;
            this.tdmsContainerObject = containerObject;
            this.name = propertyName;
            this.isInitialized = true;
        }

        /// <summary>
        /// Initializes values in this object using the <paramref name="parentF"/>, <paramref name="containerObject"/>, <paramref name="propertyName"/> and <paramref name="dataTypeIn"/> parameters.
        /// </summary>
        private void Initialize(string parentF, ITdmsContainerObject containerObject, string propertyName, TdmsPropertyDataType dataTypeIn)
        {
            this.parentName = parentF;
            this.tdmsContainerObject = containerObject;
            this.name = propertyName;
            this.tdmsDataType = dataTypeIn;
            this.isInitialized = true;
        }

        /// <summary>
        /// Sets the value of the property in the tdms file.
        /// </summary>
        internal void WriteToFile(string parentF, TdmsFile file)
        {
            // The container must be recorded before GetDataType runs, because GetDataType throws
            // while isInitialized is false. This Initialize overload is the one that sets the
            // flag.
            this.Initialize(parentF, file);
            this.tdmsContainerObjectType = ObjectKind.File;

            // Write this property to a file
            Type dataType = GetDataType();
            // This writes the value that the public constructor stored. That value was already
            // checked against tdmsDataType, so the CLR type passed here agrees with it.
            FileNativeMethods.SetProperty(file.Handle, this.name, dataType, initialValue);
            file.MarkModified();		// Mark that some properties are dirty
        }

        /// <summary>
        /// Sets the value of the property in the tdms group.
        /// </summary>
        internal void WriteToGroup(string parentF, TdmsChannelGroup group)
        {
            this.Initialize(parentF, group);
            this.tdmsContainerObjectType = ObjectKind.ChannelGroup;

            // Write this property to a Group
            Type dataType = GetDataType();
            ChannelOperations.SetGroupProperty(group.Handle, this.name, dataType, initialValue);
            group.SaveParentFile();
        }

        /// <summary>
        /// Sets the value of the property in the tdms channel.
        /// </summary>
        internal void WriteToChannel(string parentF, TdmsChannel channel)
        {
            this.Initialize(parentF, channel);
            this.tdmsContainerObjectType = ObjectKind.Channel;

            // Write this property to the channel
            Type dataType = GetDataType();
            ChannelApi.SetChannelProperty(channel.Handle, this.name, dataType, initialValue);
            channel.NotifyGroupChanged();

        }

        /// <summary>
        /// Attaches a property that was built detached to a file, group or channel. It sets the
        /// parent and container but keeps the name and data type that the public constructor
        /// validated. A property can join only one container: a second write throws before any
        /// state changes, so the first owner stays in place.
        /// </summary>
        private void Initialize(string parentF, ITdmsContainerObject containerObject)
        {
            if (this.isInitialized)
            {
                throw ExceptionBuilder.PropertyAlreadyMember();
            }
            this.parentName = parentF;
            this.tdmsContainerObject = containerObject;
            this.isInitialized = true;
        }

        /// <summary>
        /// Builds the path from the parent name plus the "name" property of each enclosing group
        /// and channel. When that property is missing or is not a String, that level falls back to
        /// an empty string instead of throwing.
        /// </summary>
        internal string FullName
        {
            get
            {
                if (!this.isInitialized)
                {
                    throw ExceptionBuilder.PropertyNotInitialized();
                }
                // Take this objects full name if it can or get the full name given
                //  objects parent name, grand parents name, etc.
                string propertyOutputName = this.Name;

                string channelName = String.Empty;
                string parentGroupName = String.Empty;
                switch (tdmsContainerObjectType)
                {
                    case ObjectKind.File:
                        // Make full name
                        propertyOutputName = TdmsDataConverter.CreatePropertyFullName(parentName, propertyOutputName);
                        break;
                    case ObjectKind.ChannelGroup:
                        // Get the parent container info for this object
                        TdmsChannelGroup group = (TdmsChannelGroup)tdmsContainerObject;

                        // Try to get the group's name property
                        if (group.HasProperty(CodeDocumentationKeywordName))
                        {
                            TdmsPropertyDataType groupNameType = ChannelOperations.GetGroupPropertyType(group.Handle, CodeDocumentationKeywordName);
                            // A "name" property of any other type is ignored, so the full name
                            // still gets built, just with an empty group segment.
                            if (groupNameType == TdmsPropertyDataType.String)
                            {
                                ChannelOperations.GetGroupProperty(group.Handle, CodeDocumentationKeywordName, out parentGroupName);
                            }
                        }

                        // Make full name with the parents group name with the property name only
                        propertyOutputName = TdmsDataConverter.CreatePropertyFullName(parentName, parentGroupName, propertyOutputName);
                        break;
                    // A channel path needs both the parent group's name and the channel's own
                    // name. Each is looked up separately, and each defaults to empty on its own.
                    case ObjectKind.Channel:
                        // Get the parent container info for this object
                        TdmsChannel channel = (TdmsChannel)tdmsContainerObject;

                        // Try to get the parent group's name property
                        if (channel.Parent.HasProperty(CodeDocumentationKeywordName))
                        {
                            TdmsPropertyDataType groupNameType = ChannelOperations.GetGroupPropertyType(channel.Parent.Handle, CodeDocumentationKeywordName);
                            if (groupNameType == TdmsPropertyDataType.String)
                            {
                                ChannelOperations.GetGroupProperty(channel.Parent.Handle, CodeDocumentationKeywordName, out parentGroupName);
                            }
                        }

                        // Try to get the channel's name property
                        if (channel.HasProperty(CodeDocumentationKeywordName))
                        {
                            TdmsPropertyDataType channelNameType = ChannelApi.GetChannelPropertyType(channel.Handle, CodeDocumentationKeywordName);
                            if (channelNameType == TdmsPropertyDataType.String)
                            {
                                ChannelApi.GetChannelProperty(channel.Handle, CodeDocumentationKeywordName, out channelName);
                            }
                        }

                        // Make full name with the parents channel name with the property name only
                        propertyOutputName = TdmsDataConverter.CreatePropertyFullName(parentName, parentGroupName, channelName, propertyOutputName);
                        break;
                }
                // If tdmsContainerObjectType holds a value that no case handles, the plain
                // property name comes back with no path.
                return propertyOutputName;
            }
        }

        /// <summary>
        /// Gets the parent object of this <see cref="TdmsProperty"/> object. The parent object is always <see cref="TdmsFile"/>, <see cref="TdmsChannelGroup"/> or <see cref="TdmsChannel"/>.
        /// </summary>
        /// <value>A <see cref="TdmsFile"/>, <see cref="TdmsChannelGroup"/> or <see cref="TdmsChannel"/> object that is the parent object of this <see cref="TdmsProperty"/>.</value>
        /// <remarks>If this property has not been added to a file, group or channel, this object has no parent, so this property returns <see langword="null"/>.</remarks>
        public ITdmsContainerObject Parent
        {
            get
            {
                return this.tdmsContainerObject;
            }
        }

        /// <summary>
        /// Gets the name of this <see cref="TdmsProperty"/> object.
        /// </summary>
        /// <value>The name of this <see cref="TdmsProperty"/>.</value>
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Gets the Tdms data type of this property.
        /// </summary>
        /// <value>The Tdms data type of this property.</value>
        public TdmsPropertyDataType TdmsDataType
        {
            get
            {
                return tdmsDataType;
            }
        }

        /// <summary>
        /// Returns a <see cref="T:Type"/> that represents the CLR data type of
        /// objects returned by <see cref="GetValue()" /> and <see cref="GetValue{TValue}()" />.
        /// </summary>
        /// <returns>A <see cref="Type"/> that represents the CLR data
        /// type of objects returned by <see cref="GetValue()" />.</returns>
        public Type GetDataType()
        {
            // Validate state for object
            if (!isInitialized)
            {
                throw ExceptionBuilder.PropertyNotInitialized();
            }

            return TdmsDataConverter.TdmsPropertyDataTypeToType(this.tdmsDataType);
        }

        #region Get/SetValue Methods

        /// <summary>
        /// Gets the property value.
        /// </summary>
        /// <returns>Property value.</returns>
        public object GetValue()
        {
            // Validate state for object
            if (!isInitialized)
            {
                throw ExceptionBuilder.PropertyNotInitialized();
            }

            Type ClrDataType = GetDataType();
            return GetPropertyCorrectly(ClrDataType);
        }

        /// <summary>
        /// Gets the property value.
        /// </summary>
        /// <typeparam name="TValue">The type of the value in the property.</typeparam>
        /// <returns>Property value.</returns>
        public TValue GetValue<TValue>()
        {
            // Validate state for object
            if (!isInitialized)
            {
                throw ExceptionBuilder.PropertyNotInitialized();
            }

            // The caller's TValue must match the declared type exactly. GetValue<long> on an Int32
            // property throws and does not widen. For DateTime properties, either DateTime or
            // PrecisionDateTime is accepted.
            ValidateMatchingTypes(typeof(TValue), this.tdmsDataType);
            Type ClrDataType = typeof(TValue);

            return (TValue)GetPropertyCorrectly(ClrDataType);
        }

        /// <summary>
        /// Sets the property value.
        /// </summary>
        /// <typeparam name="TValue">The type of the value in the property.</typeparam>
        /// <param name="value">Value to set.</param>
        public void SetValue<TValue>(TValue value)
        {
            // Validate state for object
            if (!isInitialized)
            {
                throw ExceptionBuilder.PropertyNotInitialized();
            }

            if (value == null)
            {
                throw ExceptionBuilderBase.ArgumentNull("value");
            }

            // The check runs before the lock is taken. A TValue that does not match the declared
            // type then fails without touching the container. For example, SetValue<int> on a
            // Double property throws instead of writing.
            ValidateMatchingTypes(typeof(TValue), this.tdmsDataType);
            Type ClrDataType = typeof(TValue);

            // Exception handling
            lock (ResourceLocks.GetLockingObject(this.ResourceNameToLock))
            {
                try
                {
                    switch (tdmsContainerObjectType)
                    {
                        case ObjectKind.File:
                            {
                                TdmsFile tdmsFile = (TdmsFile)tdmsContainerObject;
                                FileNativeMethods.SetProperty(tdmsFile.Handle, this.name, ClrDataType, value);
                                tdmsFile.MarkModified();	// Mark that some properties are dirty
                                break;
                            }

                        case ObjectKind.ChannelGroup:
                            {
                                TdmsChannelGroup group = (TdmsChannelGroup)tdmsContainerObject;
                                ChannelOperations.SetGroupProperty(group.Handle, this.name, ClrDataType, value);
                                group.SaveParentFile();
                                break;
                            }

                        case ObjectKind.Channel:
                            {
                                TdmsChannel channel = (TdmsChannel)tdmsContainerObject;
                                ChannelApi.SetChannelProperty(channel.Handle, this.name, ClrDataType, value);
                                channel.NotifyGroupChanged();
                                break;
                            }
                    }
                }
                finally
                {
                    // This release pairs with the GetLockingObject call in the lock statement. It
                    // runs in finally so a throwing native call still balances the acquire.
                    // Without it, the entry for this resource name would stay held.
                    ResourceLocks.ReleaseLockingObject(this.ResourceNameToLock);
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns a string containing the name of the property.
        /// </summary>
        /// <returns>String containing the name of the property.</returns>
        public override string ToString()
        {
            if (!this.isInitialized)
            {
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: Name=" + "{1}, Value={2}", this.GetType().Name, this.name, this.initialValue);
            }
            else
            {
                // Once attached, this reads the live value through GetValue, which takes the
                // resource lock and calls into the container. Before that, it prints the value
                // held from the constructor.
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: Name=" + "{1}, Value={2}", this.GetType().Name, this.Name, this.GetValue());
            }
        }

        /// <summary>
        /// Returns the property value as an the CLR representation of the TdmsDataType that was passed in.
        /// </summary>
        /// <returns>An the CLR representation of the TdmsDataType.</returns>
        private object GetPropertyCorrectly(Type dataType)
        {
            object result = null;

            // Exception handling
            lock (ResourceLocks.GetLockingObject(this.ResourceNameToLock))
            {
                try
                {
                    switch (tdmsContainerObjectType)
                    {
                        case ObjectKind.File:
                            TdmsFile tdmsFile = (TdmsFile)tdmsContainerObject;
                            // Each level passes the file's DateTimeKind. A group reaches it
                            // through Parent, and a channel through Parent.Parent, so DateTime
                            // values come back with the same kind at every level.
                            FileNativeMethods.GetProperty(tdmsFile.Handle, name, dataType, tdmsFile.DateTimeKind, out result);
                            break;

                        case ObjectKind.ChannelGroup:
                            TdmsChannelGroup group = (TdmsChannelGroup)tdmsContainerObject;
                            ChannelOperations.GetGroupProperty(group.Handle, name, dataType, group.Parent.DateTimeKind, out result);
                            break;

                        case ObjectKind.Channel:
                            TdmsChannel channel = (TdmsChannel)tdmsContainerObject;
                            ChannelApi.GetChannelProperty(channel.Handle, name, dataType, channel.Parent.Parent.DateTimeKind, out result);
                            break;
                    }
                    // When the container kind matches no case, this returns null, because result
                    // starts at null.
                    return result;
                }
                finally
                {
                    ResourceLocks.ReleaseLockingObject(this.ResourceNameToLock);
                }
            }
        }

        private static void ValidateMatchingTypes(Type clrDataType, TdmsPropertyDataType tdmsDataType)
        {
            switch (tdmsDataType)
            {
                case TdmsPropertyDataType.Int8:
                    if (clrDataType != typeof(SByte))
                    {
                        throw ExceptionBuilder.MethodTypeDoesNotMatchPropertyDataType();
                    }
                    break;

                case TdmsPropertyDataType.UInt8:
                    if (clrDataType != typeof(Byte))
                    {
                        throw ExceptionBuilder.MethodTypeDoesNotMatchPropertyDataType();
                    }
                    break;

                case TdmsPropertyDataType.Int16:
                    if (clrDataType != typeof(Int16))
                    {
                        throw ExceptionBuilder.MethodTypeDoesNotMatchPropertyDataType();
                    }
                    break;

                case TdmsPropertyDataType.UInt16:
                    if (clrDataType != typeof(UInt16))
                    {
                        throw ExceptionBuilder.MethodTypeDoesNotMatchPropertyDataType();
                    }
                    break;

                case TdmsPropertyDataType.Int32:
                    if (clrDataType != typeof(Int32))
                    {
                        throw ExceptionBuilder.MethodTypeDoesNotMatchPropertyDataType();
                    }
                    break;

                case TdmsPropertyDataType.UInt32:
                    if (clrDataType != typeof(UInt32))
                    {
                        throw ExceptionBuilder.MethodTypeDoesNotMatchPropertyDataType();
                    }
                    break;

                case TdmsPropertyDataType.Int64:
                    if (clrDataType != typeof(Int64))
                    {
                        throw ExceptionBuilder.MethodTypeDoesNotMatchPropertyDataType();
                    }
                    break;

                case TdmsPropertyDataType.UInt64:
                    if (clrDataType != typeof(UInt64))
                    {
                        throw ExceptionBuilder.MethodTypeDoesNotMatchPropertyDataType();
                    }
                    break;

                case TdmsPropertyDataType.Float:
                    if (clrDataType != typeof(Single))
                    {
                        throw ExceptionBuilder.MethodTypeDoesNotMatchPropertyDataType();
                    }
                    break;

                case TdmsPropertyDataType.Double:
                    if (clrDataType != typeof(Double))
                    {
                        throw ExceptionBuilder.MethodTypeDoesNotMatchPropertyDataType();
                    }
                    break;

                case TdmsPropertyDataType.String:
                    if (clrDataType != typeof(String))
                    {
                        throw ExceptionBuilder.MethodTypeDoesNotMatchPropertyDataType();
                    }
                    break;

                case TdmsPropertyDataType.Boolean:
                    if (clrDataType != typeof(Boolean))
                    {
                        throw ExceptionBuilder.MethodTypeDoesNotMatchPropertyDataType();
                    }
                    break;

                case TdmsPropertyDataType.DateTime:
                    // DateTime is the only TDMS type that accepts two CLR types.
                    if ((clrDataType != typeof(DateTime)) && (clrDataType != typeof(PrecisionDateTime)))
                    {
                        throw ExceptionBuilder.MethodTypeDoesNotMatchPropertyDataType();
                    }
                    break;

                default:
                    // Any declared type not listed above is rejected here, both when constructing
                    // a property and on every typed get and set.
                    throw ExceptionBuilder.UnsupportedTdmsDataType();
            }
        }

        /// <summary>
        /// Gets the resource name to be used for "locking" on a multi thread synchronization object.
        /// </summary>
        internal string ResourceNameToLock
        {
            get
            {
                // Stays empty unless the container kind is known
                string retVal = String.Empty;

                //	 We want to "lock" on the most derived object.
                switch (tdmsContainerObjectType)
                {
                    case ObjectKind.File:
                        retVal = ((TdmsFile)tdmsContainerObject).ResourceNameToLock;
                        break;

                    case ObjectKind.Channel:
                        retVal = ((TdmsChannel)tdmsContainerObject).ResourceNameToLock;
                        break;

                    case ObjectKind.ChannelGroup:
                        retVal = ((TdmsChannelGroup)tdmsContainerObject).ResourceNameToLock;
                        break;
                }

                return retVal;
            }
        }

        #region ITdmsObject Members
#pragma warning disable 1591
        string ITdmsObject.Name
        {
            get
            {
                return Name;
            }
        }

        ITdmsContainerObject ITdmsObject.Parent
        {
            get
            {
                return Parent;
            }
        }
#pragma warning restore 1591

        #endregion ITdmsObject Members
    }
}
