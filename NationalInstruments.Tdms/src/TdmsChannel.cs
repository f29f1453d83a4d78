/*
 * Wraps one typed TDMS channel that has two states keyed on m_handle: detached, where name,
 * description and unit string live only in fields, and attached, where they and the data are read
 * through a ChannelHandle. The public constructors build a detached channel that AttachToGroup
 * later creates for real; the internal constructor wraps a channel that already exists. Most
 * members check disposal and attachment, then take the ResourceLocks entry named by
 * ResourceNameToLock and release it in a finally. Reads and appends switch on the stored data
 * type, require a matching generic type and call ChannelApi; appends then save the parent file.
 */
using NationalInstruments.Restricted;
using NationalInstruments.Tdms.Internal;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace NationalInstruments.Tdms
{
	public sealed class TdmsChannel : ITdmsContainerObject, IDisposable
	{
		/// <summary>
		/// Cached name. While no handle exists, Name returns it and ResourceNameToLock uses it as
		/// the lock key. SetProperty keeps it in step with the handle's "name" property.
		/// </summary>
		private string m_internalName;

		private readonly TdmsDataType m_dataType;

		private string m_description;

		private string m_unitString;

		/// <summary>
		/// Null for a detached channel and after Dispose. Nearly every member branches on it, and
		/// once it is set AttachToGroup refuses to run again.
		/// </summary>
		private ChannelHandle m_handle;

		private TdmsChannelGroup m_parentChannelGroup;

		/// <summary>
		/// Answers PropertyExists checks for this channel. Both constructors build it, so it is not
		/// null on a constructed object.
		/// </summary>
		private ChannelGroupPropertyCache m_propertyAccessor;

		/// <summary>
		/// Set by Dispose before the handle is released. Most members throw ChannelDisposed once it
		/// is true.
		/// </summary>
		private bool m_disposed;

		/// <summary>
		/// Holds whatever SetReplacementChannel stores; AttachToGroup resets it to null.
		/// </summary>
		private TdmsChannel m_internalChannelReference;

		private const string k_nameProperty = "name";

		private const string k_descriptionProperty = "description";

		private const string k_unitStringProperty = "unit_string";

		private const string k_defaultName = "";

		private const string k_defaultDescription = "";

		private const string k_defaultUnitString = "";

		/// <summary>
		/// Empty until the channel joins a group. After that it is passed to
		/// TdmsPropertyCollection, TdmsProperty and CreateChannelFullName.
		/// </summary>
		private string m_parentFileInternalName = string.Empty;

		public TdmsChannel(string name, TdmsDataType dataType)
			: this(name, dataType, "")
		{
		}

		public TdmsChannel(string name, TdmsDataType dataType, string description)
			: this(name, dataType, description, "")
		{
		}

		/// <summary>
		/// The name is checked before the lock because the lock is keyed by the name itself; the
		/// other arguments are checked inside it. The data type first goes through
		/// ChannelApi.ConvertToFullType and is rejected if that fails or the converted value is not
		/// a defined TdmsDataType member. The stored m_dataType is therefore the converted value,
		/// not necessarily the argument.
		/// </summary>
		public TdmsChannel(string name, TdmsDataType dataType, string description, string unitString)
		{
			TdmsLicenser tdmsLicenser = new TdmsLicenser();
			if (name == null)
			{
				throw ExceptionBuilderBase.ArgumentNull(k_nameProperty);
			}
			if (name.Length == 0)
			{
				throw ExceptionBuilderBase.EmptyString(k_nameProperty);
			}
			// ResourceLocks.Lock returns the object to synchronise on, and the finally calls
			// Release with the key. The same Lock-then-Release-in-finally pairing wraps every
			// locked member below.
			lock (ResourceLocks.Lock(name))
			{
				try
				{
					TdmsDataType result;
					if (!ChannelApi.ConvertToFullType(dataType, out result) || !Enum.IsDefined(typeof(TdmsDataType), result))
					{
						throw ExceptionBuilderBase.InvalidEnumArgument("dataType", (int)dataType, typeof(TdmsDataType));
					}
					if (description == null)
					{
						throw ExceptionBuilderBase.ArgumentNull(k_descriptionProperty);
					}
					if (unitString == null)
					{
						throw ExceptionBuilderBase.ArgumentNull("unitString");
					}
					m_internalName = name;
					m_dataType = result;
					m_description = description;
					m_unitString = unitString;
					m_propertyAccessor = new ChannelGroupPropertyCache(this);
				}
				finally
				{
					ResourceLocks.Release(name);
				}
			}
		}

		/// <summary>
		/// Wraps a channel that already exists behind the handle. Name, description and unit string
		/// are copied only when the property exists and is stored as a string; otherwise those
		/// fields stay null. Attached reads go through the handle rather than these fields. The
		/// data type always comes from the handle.
		/// </summary>
		internal TdmsChannel(string parentFileInternalName, TdmsChannelGroup parentGroup, ChannelHandle handle)
		{
			m_parentFileInternalName = parentFileInternalName;
			m_parentChannelGroup = parentGroup;
			m_handle = handle;
			m_propertyAccessor = new ChannelGroupPropertyCache(this);
			if (m_propertyAccessor.PropertyExists("name") && ChannelApi.GetChannelPropertyType(m_handle, "name") == TdmsPropertyDataType.String)
			{
				ChannelApi.GetChannelProperty(m_handle, "name", out m_internalName);
			}
			if (m_propertyAccessor.PropertyExists("description") && ChannelApi.GetChannelPropertyType(m_handle, "description") == TdmsPropertyDataType.String)
			{
				ChannelApi.GetChannelProperty(m_handle, "description", out m_description);
			}
			if (m_propertyAccessor.PropertyExists("unit_string") && ChannelApi.GetChannelPropertyType(m_handle, "unit_string") == TdmsPropertyDataType.String)
			{
				ChannelApi.GetChannelProperty(m_handle, "unit_string", out m_unitString);
			}
			m_dataType = ChannelApi.GetDataType(handle);
		}

		/// <summary>
		/// Creates the channel in the group's handle from the cached name, type, description and
		/// unit, then saves the parent file. Because m_handle is set here, ResourceNameToLock
		/// switches from the channel name to the file name from this point on.
		/// </summary>
		internal void AttachToGroup(string parentFileInternalName, TdmsChannelGroup parentGroup)
		{
			if (m_disposed)
			{
				throw ExceptionBuilder.ChannelDisposed();
			}
			if (m_handle != null)
			{
				throw ExceptionBuilder.ChannelAlreadyMemberOfChannelGroup();
			}
			m_parentFileInternalName = parentFileInternalName;
			m_parentChannelGroup = parentGroup;
			m_handle = ChannelOperations.CreateChannel(m_parentChannelGroup.Handle, m_dataType, m_internalName, m_description, m_unitString);
			m_parentChannelGroup.SaveParentFile();
			m_internalChannelReference = null;
		}

		/// <summary>
		/// Requires an attached channel. The collection is built from the file's internal name and
		/// this channel under the file lock.
		/// </summary>
		public TdmsPropertyCollection GetProperties()
		{
			if (m_disposed)
			{
				throw ExceptionBuilder.ChannelDisposed();
			}
			if (m_handle == null)
			{
				throw ExceptionBuilder.ChannelNotInitialized();
			}
			lock (ResourceLocks.Lock(ResourceNameToLock))
			{
				try
				{
					return new TdmsPropertyCollection(m_parentFileInternalName, this);
				}
				finally
				{
					ResourceLocks.Release(ResourceNameToLock);
				}
			}
		}

		/// <summary>
		/// Builds the property from the arguments, writes it to this channel in one step and
		/// returns the new property object. No argument checks are made here beyond disposal and
		/// attachment.
		/// </summary>
		public TdmsProperty AddProperty(string name, TdmsPropertyDataType dataType, object value)
		{
			if (m_disposed)
			{
				throw ExceptionBuilder.ChannelDisposed();
			}
			if (m_handle == null)
			{
				throw ExceptionBuilder.ChannelNotInitialized();
			}
			lock (ResourceLocks.Lock(ResourceNameToLock))
			{
				try
				{
					TdmsProperty tdmsProperty = new TdmsProperty(name, dataType, value);
					tdmsProperty.WriteToChannel(m_parentFileInternalName, this);
					return tdmsProperty;
				}
				finally
				{
					ResourceLocks.Release(ResourceNameToLock);
				}
			}
		}

		/// <summary>
		/// Accepts only a property whose Parent is null, so a property already written to some
		/// object cannot be attached a second time.
		/// </summary>
		public void AddProperty(TdmsProperty property)
		{
			if (m_disposed)
			{
				throw ExceptionBuilder.ChannelDisposed();
			}
			if (m_handle == null)
			{
				throw ExceptionBuilder.ChannelNotInitialized();
			}
			if (property == null)
			{
				throw ExceptionBuilderBase.ArgumentNull("property");
			}
			if (property.Parent != null)
			{
				throw ExceptionBuilder.PropertyAlreadyMember();
			}
			lock (ResourceLocks.Lock(ResourceNameToLock))
			{
				try
				{
					property.WriteToChannel(m_parentFileInternalName, this);
				}
				finally
				{
					ResourceLocks.Release(ResourceNameToLock);
				}
			}
		}

		/// <summary>
		/// Checks the cached accessor first and asks the handle only when the cache says no.
		/// Returns null rather than throwing when neither finds the name.
		/// </summary>
		public TdmsProperty GetProperty(string name)
		{
			if (m_disposed)
			{
				throw ExceptionBuilder.ChannelDisposed();
			}
			if (m_handle == null)
			{
				throw ExceptionBuilder.ChannelNotInitialized();
			}
			if (name == null)
			{
				throw ExceptionBuilderBase.ArgumentNull(k_nameProperty);
			}
			lock (ResourceLocks.Lock(ResourceNameToLock))
			{
				try
				{
					bool exists = m_propertyAccessor.PropertyExists(name);
					if (!exists)
					{
						exists = ChannelApi.ChannelPropertyExists(m_handle, name);
					}
					TdmsProperty result = null;
					if (exists)
					{
						result = new TdmsProperty(m_parentFileInternalName, this, name);
					}
					return result;
				}
				finally
				{
					ResourceLocks.Release(ResourceNameToLock);
				}
			}
		}

		/// <summary>
		/// The lock key is read once into a local because Dispose(true) nulls m_handle, which flips
		/// ResourceNameToLock from the file name to the channel name. Re-reading it in the finally
		/// would release a different key than the one locked. m_disposed is set first, so a
		/// detached channel with no handle to free is still marked disposed. A second call finds
		/// m_handle null and only sets the flag again.
		/// </summary>
		public void Dispose()
		{
			string resourceName = ResourceNameToLock;
			lock (ResourceLocks.Lock(resourceName))
			{
				try
				{
					m_disposed = true;
					Dispose(true);
					GC.SuppressFinalize(this);
				}
				finally
				{
					ResourceLocks.Release(resourceName);
				}
			}
		}

		/// <summary>
		/// Closes the handle in both cases, but disposes it and drops the handle and group
		/// references only when disposing is true. The only caller here passes true.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (m_handle != null)
			{
				m_handle.Close();
				if (disposing)
				{
					m_handle.Dispose();
					m_handle = null;
					m_parentChannelGroup = null;
				}
			}
		}

		/// <summary>
		/// The group name comes from the group's "name" property, or is empty when that property is
		/// absent. It is then joined with the file's internal name and this channel's Name by
		/// CreateChannelFullName.
		/// </summary>
		internal string FullName
		{
			get
			{
				if (m_disposed)
				{
					throw ExceptionBuilder.ChannelDisposed();
				}
				if (m_handle == null)
				{
					throw ExceptionBuilder.ChannelNotInitialized();
				}
				string groupName = string.Empty;
				if (m_parentChannelGroup.HasProperty("name"))
				{
					ChannelOperations.GetGroupProperty(m_parentChannelGroup.Handle, "name", out groupName);
				}
				return TdmsDataConverter.CreateChannelFullName(m_parentFileInternalName, groupName, Name);
			}
		}

		internal string InternalName => m_internalName;

		/// <summary>
		/// Checks disposal only, so a detached channel returns null here.
		/// </summary>
		public TdmsChannelGroup Parent
		{
			get
			{
				if (m_disposed)
				{
					throw ExceptionBuilder.ChannelDisposed();
				}
				return m_parentChannelGroup;
			}
		}

		/// <summary>
		/// Detached, the getter returns the cached field. Attached, it reads the "name" property
		/// from the handle and gives an empty string if that property is missing or not a string.
		/// </summary>
		public string Name
		{
			get
			{
				lock (ResourceLocks.Lock(ResourceNameToLock))
				{
					try
					{
						return GetStringProperty("name");
					}
					finally
					{
						ResourceLocks.Release(ResourceNameToLock);
					}
				}
			}
			set
			{
				// The key is captured once for the same reason as in Dispose. On a detached
				// channel SetProperty changes m_internalName, which is the lock key, so Release
				// must use the name that was actually locked.
				string resourceName = ResourceNameToLock;
				lock (ResourceLocks.Lock(resourceName))
				{
					try
					{
						SetProperty(value, "name");
					}
					finally
					{
						ResourceLocks.Release(resourceName);
					}
				}
			}
		}

		public string Description
		{
			get
			{
				lock (ResourceLocks.Lock(ResourceNameToLock))
				{
					try
					{
						return GetStringProperty("description");
					}
					finally
					{
						ResourceLocks.Release(ResourceNameToLock);
					}
				}
			}
			set
			{
				// Unlike a rename, changing the description never changes the lock key, so the key
				// is read directly both times; the same holds for UnitString.
				lock (ResourceLocks.Lock(ResourceNameToLock))
				{
					try
					{
						SetProperty(value, "description");
					}
					finally
					{
						ResourceLocks.Release(ResourceNameToLock);
					}
				}
			}
		}

		public string UnitString
		{
			get
			{
				lock (ResourceLocks.Lock(ResourceNameToLock))
				{
					try
					{
						return GetStringProperty("unit_string");
					}
					finally
					{
						ResourceLocks.Release(ResourceNameToLock);
					}
				}
			}
			set
			{
				lock (ResourceLocks.Lock(ResourceNameToLock))
				{
					try
					{
						SetProperty(value, "unit_string");
					}
					finally
					{
						ResourceLocks.Release(ResourceNameToLock);
					}
				}
			}
		}

		/// <summary>
		/// Returns the stored type without touching the handle, so it also works on a detached
		/// channel.
		/// </summary>
		public TdmsDataType TdmsDataType
		{
			get
			{
				if (m_disposed)
				{
					throw ExceptionBuilder.ChannelDisposed();
				}
				return m_dataType;
			}
		}

		internal ChannelHandle Handle => m_handle;

		/// <summary>
		/// Forwards to the parent group so it saves its file. The overload with a flag passes that
		/// flag through to SaveParentFile.
		/// </summary>
		internal void NotifyGroupChanged()
		{
			m_parentChannelGroup.SaveParentFile();
		}

		internal void NotifyGroupChanged(bool forceAutoSave)
		{
			m_parentChannelGroup.SaveParentFile(forceAutoSave);
		}

		internal TdmsDataType DataType => m_dataType;

		/// <summary>
		/// Only stores the reference. AttachToGroup resets it to null.
		/// </summary>
		internal void SetReplacementChannel(TdmsChannel internalReference)
		{
			m_internalChannelReference = internalReference;
		}

		internal TdmsChannel GetReplacementChannel()
		{
			return m_internalChannelReference;
		}

		/// <summary>
		/// The count from ChannelApi is unsigned and is cast to long.
		/// </summary>
		public long DataCount
		{
			get
			{
				if (m_disposed)
				{
					throw ExceptionBuilder.ChannelDisposed();
				}
				if (m_handle == null)
				{
					throw ExceptionBuilder.ChannelNotInitialized();
				}
				lock (ResourceLocks.Lock(ResourceNameToLock))
				{
					try
					{
						return (long)ChannelApi.GetNumDataValues(m_handle);
					}
					finally
					{
						ResourceLocks.Release(ResourceNameToLock);
					}
				}
			}
		}

		/// <summary>
		/// Maps the stored type to the element type used by the matching GetData&lt;TData&gt; and
		/// AppendData&lt;TData&gt; calls. DateTime channels report PrecisionDateTime here, though
		/// the generic calls also accept DateTime.
		/// </summary>
		public Type GetDataType()
		{
			if (m_disposed)
			{
				throw ExceptionBuilder.ChannelDisposed();
			}
			if (m_handle == null)
			{
				throw ExceptionBuilder.ChannelNotInitialized();
			}
			switch (m_dataType)
			{
			case TdmsDataType.UInt8:
				return typeof(byte);
			case TdmsDataType.Int8:
				return typeof(sbyte);
			case TdmsDataType.UInt16:
				return typeof(ushort);
			case TdmsDataType.Int16:
				return typeof(short);
			case TdmsDataType.UInt32:
				return typeof(uint);
			case TdmsDataType.Int32:
				return typeof(int);
			case TdmsDataType.UInt64:
				return typeof(ulong);
			case TdmsDataType.Int64:
				return typeof(long);
			case TdmsDataType.Float:
				return typeof(float);
			case TdmsDataType.Double:
				return typeof(double);
			case TdmsDataType.String:
				return typeof(string);
			case TdmsDataType.Boolean:
				return typeof(bool);
			case TdmsDataType.DateTime:
				return typeof(PrecisionDateTime);
			default:
				throw ExceptionBuilder.UnsupportedTdmsDataType();
			}
		}

		/// <summary>
		/// Reads every value as boxed objects. GetDataInternal describes how an empty channel is
		/// handled.
		/// </summary>
		public object[] GetData()
		{
			lock (ResourceLocks.Lock(ResourceNameToLock))
			{
				try
				{
					return GetDataInternal(0uL, 0, getAllData: true);
				}
				finally
				{
					ResourceLocks.Release(ResourceNameToLock);
				}
			}
		}

		/// <summary>
		/// A negative index is rejected here, before the cast to ulong would turn -1 into
		/// 18446744073709551615.
		/// </summary>
		public object[] GetData(int index, int count)
		{
			if (index < 0)
			{
				throw ExceptionBuilder.DataIndexOutOfRange();
			}
			lock (ResourceLocks.Lock(ResourceNameToLock))
			{
				try
				{
					return GetDataInternal((ulong)index, count, getAllData: false);
				}
				finally
				{
					ResourceLocks.Release(ResourceNameToLock);
				}
			}
		}

		public object[] GetData(long index, int count)
		{
			if (index < 0)
			{
				throw ExceptionBuilder.DataIndexOutOfRange();
			}
			lock (ResourceLocks.Lock(ResourceNameToLock))
			{
				try
				{
					return GetDataInternal((ulong)index, count, getAllData: false);
				}
				finally
				{
					ResourceLocks.Release(ResourceNameToLock);
				}
			}
		}

		/// <summary>
		/// The ulong overload needs no sign check; the range checks happen in GetDataInternal.
		/// </summary>
		[CLSCompliant(false)]
		public object[] GetData(ulong index, int count)
		{
			lock (ResourceLocks.Lock(ResourceNameToLock))
			{
				try
				{
					return GetDataInternal(index, count, getAllData: false);
				}
				finally
				{
					ResourceLocks.Release(ResourceNameToLock);
				}
			}
		}

		/// <summary>
		/// Boxed read path. An empty channel returns an empty array before any index check, so any
		/// index is accepted then. With getAllData the count becomes the full value count.
		/// Otherwise the index must be below the count, and index plus count must not exceed it.
		/// With 10 values, index 8 and count 3 gives 11 &gt; 10 and throws DataCountOutOfRange,
		/// while index 8 and count 2 reads the last two. On a non-empty channel a count of 0 still
		/// runs the index check.
		/// </summary>
		private object[] GetDataInternal(ulong index, int count, bool getAllData)
		{
			if (count < 0)
			{
				throw ExceptionBuilder.DataCountOutOfRange();
			}
			if (m_disposed)
			{
				throw ExceptionBuilder.ChannelDisposed();
			}
			if (m_handle == null)
			{
				throw ExceptionBuilder.ChannelNotInitialized();
			}
			ulong valueCount = ChannelApi.GetNumDataValues(m_handle);
			if (valueCount == 0)
			{
				return new object[0];
			}
			if (getAllData)
			{
				count = (int)valueCount;
			}
			if (index >= valueCount)
			{
				throw ExceptionBuilder.DataIndexOutOfRange();
			}
			if (index + (ulong)count > valueCount)
			{
				throw ExceptionBuilder.DataCountOutOfRange();
			}
			// Each case reads through the public GetData<T>(ulong, int) overload, so the resource
			// lock is taken a second time on the same thread. Array.Copy then boxes each element
			// into the object array. DateTime channels come back as PrecisionDateTime values.
			object[] array = new object[count];
			switch (m_dataType)
			{
			case TdmsDataType.UInt8:
			{
				byte[] typedData = GetData<byte>(index, count);
				Array.Copy(typedData, array, count);
				break;
			}
			case TdmsDataType.Int8:
			{
				sbyte[] typedData = GetData<sbyte>(index, count);
				Array.Copy(typedData, array, count);
				break;
			}
			case TdmsDataType.UInt16:
			{
				ushort[] typedData = GetData<ushort>(index, count);
				Array.Copy(typedData, array, count);
				break;
			}
			case TdmsDataType.Int16:
			{
				short[] typedData = GetData<short>(index, count);
				Array.Copy(typedData, array, count);
				break;
			}
			case TdmsDataType.UInt32:
			{
				uint[] typedData = GetData<uint>(index, count);
				Array.Copy(typedData, array, count);
				break;
			}
			case TdmsDataType.Int32:
			{
				int[] typedData = GetData<int>(index, count);
				Array.Copy(typedData, array, count);
				break;
			}
			case TdmsDataType.UInt64:
			{
				ulong[] typedData = GetData<ulong>(index, count);
				Array.Copy(typedData, array, count);
				break;
			}
			case TdmsDataType.Int64:
			{
				long[] typedData = GetData<long>(index, count);
				Array.Copy(typedData, array, count);
				break;
			}
			case TdmsDataType.Float:
			{
				float[] typedData = GetData<float>(index, count);
				Array.Copy(typedData, array, count);
				break;
			}
			case TdmsDataType.Double:
			{
				double[] typedData = GetData<double>(index, count);
				Array.Copy(typedData, array, count);
				break;
			}
			case TdmsDataType.String:
			{
				string[] typedData = GetData<string>(index, count);
				Array.Copy(typedData, array, count);
				break;
			}
			case TdmsDataType.Boolean:
			{
				bool[] typedData = GetData<bool>(index, count);
				Array.Copy(typedData, array, count);
				break;
			}
			case TdmsDataType.DateTime:
			{
				PrecisionDateTime[] typedData = GetData<PrecisionDateTime>(index, count);
				Array.Copy(typedData, array, count);
				break;
			}
			default:
				throw ExceptionBuilder.UnsupportedTdmsDataType();
			}
			return array;
		}

		/// <summary>
		/// Like every other read overload, this one takes the resource lock before reading.
		/// </summary>
		public TData[] GetData<TData>()
		{
			lock (ResourceLocks.Lock(ResourceNameToLock))
			{
				try
				{
					return GetDataInternal<TData>(0uL, 0, getAllData: true);
				}
				finally
				{
					ResourceLocks.Release(ResourceNameToLock);
				}
			}
		}

		/// <summary>
		/// The typed overloads repeat the sign check of the object overloads for the same reason.
		/// </summary>
		public TData[] GetData<TData>(int index, int count)
		{
			if (index < 0)
			{
				throw ExceptionBuilder.DataIndexOutOfRange();
			}
			lock (ResourceLocks.Lock(ResourceNameToLock))
			{
				try
				{
					return GetDataInternal<TData>((ulong)index, count, getAllData: false);
				}
				finally
				{
					ResourceLocks.Release(ResourceNameToLock);
				}
			}
		}

		public TData[] GetData<TData>(long index, int count)
		{
			if (index < 0)
			{
				throw ExceptionBuilder.DataIndexOutOfRange();
			}
			lock (ResourceLocks.Lock(ResourceNameToLock))
			{
				try
				{
					return GetDataInternal<TData>((ulong)index, count, getAllData: false);
				}
				finally
				{
					ResourceLocks.Release(ResourceNameToLock);
				}
			}
		}

		[CLSCompliant(false)]
		public TData[] GetData<TData>(ulong index, int count)
		{
			lock (ResourceLocks.Lock(ResourceNameToLock))
			{
				try
				{
					return GetDataInternal<TData>(index, count, getAllData: false);
				}
				finally
				{
					ResourceLocks.Release(ResourceNameToLock);
				}
			}
		}

		/// <summary>
		/// Typed read path. With getAllData, the read count is the value count clamped to
		/// uint.MaxValue, so a channel of 5,000,000,000 values reads 4,294,967,295. An empty
		/// channel or a zero count returns an empty array before the index checks, so reading index
		/// 100 with count 0 on a 10-value channel returns empty rather than throwing. TData must
		/// match the stored type exactly, except that DateTime channels accept DateTime or
		/// PrecisionDateTime.
		/// </summary>
		private TData[] GetDataInternal<TData>(ulong index, int count, bool getAllData)
		{
			if (count < 0)
			{
				throw ExceptionBuilder.DataCountOutOfRange();
			}
			if (m_disposed)
			{
				throw ExceptionBuilder.ChannelDisposed();
			}
			if (m_handle == null)
			{
				throw ExceptionBuilder.ChannelNotInitialized();
			}
			ulong valueCount = ChannelApi.GetNumDataValues(m_handle);
			uint readCount = (uint)count;
			if (getAllData)
			{
				readCount = ((valueCount <= uint.MaxValue) ? ((uint)valueCount) : uint.MaxValue);
			}
			if (valueCount == 0 || readCount == 0)
			{
				return new TData[0];
			}
			if (index >= valueCount)
			{
				throw ExceptionBuilder.DataIndexOutOfRange();
			}
			if (index + readCount > valueCount)
			{
				throw ExceptionBuilder.DataCountOutOfRange();
			}
			// Each case first checks that TData is exactly the array's element type, which is why
			// the later (object)values as TData[] cast succeeds.
			Type requestedType = typeof(TData);
			switch (m_dataType)
			{
			case TdmsDataType.UInt8:
			{
				if (requestedType != typeof(byte))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				// The result of GetChunkSampleCount is what gets passed as the read count. Its
				// third argument is the element size in bytes in each case: 2 for 16-bit, 4 for
				// 32-bit and float, 8 for 64-bit and double, and pointer size for strings.
				int chunkSampleCount = TdmsDataConverter.GetChunkSampleCount(1, readCount, 1);
				ChannelApi.GetData(m_handle, index, (uint)chunkSampleCount, out byte[] values);
				return (object)values as TData[];
			}
			case TdmsDataType.Int8:
			{
				if (requestedType != typeof(sbyte))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				int chunkSampleCount = TdmsDataConverter.GetChunkSampleCount(1, readCount, 1);
				ChannelApi.GetData(m_handle, index, (uint)chunkSampleCount, out sbyte[] values);
				return (object)values as TData[];
			}
			case TdmsDataType.Int16:
			{
				if (requestedType != typeof(short))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				int chunkSampleCount = TdmsDataConverter.GetChunkSampleCount(1, readCount, 2);
				ChannelApi.GetData(m_handle, index, (uint)chunkSampleCount, out short[] values);
				return (object)values as TData[];
			}
			case TdmsDataType.UInt16:
			{
				if (requestedType != typeof(ushort))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				int chunkSampleCount = TdmsDataConverter.GetChunkSampleCount(1, readCount, 2);
				ChannelApi.GetData(m_handle, index, (uint)chunkSampleCount, out ushort[] values);
				return (object)values as TData[];
			}
			case TdmsDataType.Int32:
			{
				if (requestedType != typeof(int))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				int chunkSampleCount = TdmsDataConverter.GetChunkSampleCount(1, readCount, 4);
				ChannelApi.GetData(m_handle, index, (uint)chunkSampleCount, out int[] values);
				return (object)values as TData[];
			}
			case TdmsDataType.UInt32:
			{
				if (requestedType != typeof(uint))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				int chunkSampleCount = TdmsDataConverter.GetChunkSampleCount(1, readCount, 4);
				ChannelApi.GetData(m_handle, index, (uint)chunkSampleCount, out uint[] values);
				return (object)values as TData[];
			}
			case TdmsDataType.Int64:
			{
				if (requestedType != typeof(long))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				int chunkSampleCount = TdmsDataConverter.GetChunkSampleCount(1, readCount, 8);
				ChannelApi.GetData(m_handle, index, (uint)chunkSampleCount, out long[] values);
				return (object)values as TData[];
			}
			case TdmsDataType.UInt64:
			{
				if (requestedType != typeof(ulong))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				int chunkSampleCount = TdmsDataConverter.GetChunkSampleCount(1, readCount, 8);
				ChannelApi.GetData(m_handle, index, (uint)chunkSampleCount, out ulong[] values);
				return (object)values as TData[];
			}
			case TdmsDataType.Float:
			{
				if (requestedType != typeof(float))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				int chunkSampleCount = TdmsDataConverter.GetChunkSampleCount(1, readCount, 4);
				ChannelApi.GetData(m_handle, index, (uint)chunkSampleCount, out float[] values);
				return (object)values as TData[];
			}
			case TdmsDataType.Double:
			{
				if (requestedType != typeof(double))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				int chunkSampleCount = TdmsDataConverter.GetChunkSampleCount(1, readCount, 8);
				ChannelApi.GetData(m_handle, index, (uint)chunkSampleCount, out double[] values);
				return (object)values as TData[];
			}
			case TdmsDataType.String:
			{
				if (requestedType != typeof(string))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				int chunkSampleCount = TdmsDataConverter.GetChunkSampleCount(1, readCount, IntPtr.Size);
				ChannelApi.GetData(m_handle, index, (uint)chunkSampleCount, out string[] values);
				return (object)values as TData[];
			}
			case TdmsDataType.Boolean:
			{
				if (requestedType != typeof(bool))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				int chunkSampleCount = TdmsDataConverter.GetChunkSampleCount(1, readCount, 1);
				ChannelApi.GetData(m_handle, index, (uint)chunkSampleCount, out bool[] values);
				return (object)values as TData[];
			}
			case TdmsDataType.DateTime:
				// DateTime reads pass the file's DateTimeKind, reached through the group's parent.
				// The DateTime route sizes its read through GetChunkSampleCount with 16, while the
				// PrecisionDateTime route passes readCount unchanged.
				if (requestedType == typeof(DateTime))
				{
					int chunkSampleCount = TdmsDataConverter.GetChunkSampleCount(1, readCount, 16);
					ChannelApi.GetData(m_handle, index, (uint)chunkSampleCount, Parent.Parent.DateTimeKind, out DateTime[] values);
					return (object)values as TData[];
				}
				if (requestedType == typeof(PrecisionDateTime))
				{
					if (m_dataType != TdmsDataType.DateTime)
					{
						throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
					}
					ChannelApi.GetData(m_handle, index, readCount, Parent.Parent.DateTimeKind, out PrecisionDateTime[] values);
					return (object)values as TData[];
				}
				throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
			default:
				throw ExceptionBuilder.UnsupportedTdmsDataType();
			}
		}

		/// <summary>
		/// A single value is wrapped in a one-element array and appended under the file's global
		/// auto-save setting. The null check can only fire for reference types such as string.
		/// </summary>
		public void AppendData<TData>(TData data)
		{
			if (m_disposed)
			{
				throw ExceptionBuilder.ChannelDisposed();
			}
			if (m_handle == null)
			{
				throw ExceptionBuilder.ChannelNotInitialized();
			}
			if (data == null)
			{
				throw ExceptionBuilderBase.ArgumentNull("data");
			}
			lock (ResourceLocks.Lock(ResourceNameToLock))
			{
				try
				{
					AppendDataInternal(TdmsSaveFile.UseGlobalAutoSaveValue, new TData[] { data });
				}
				finally
				{
					ResourceLocks.Release(ResourceNameToLock);
				}
			}
		}

		/// <summary>
		/// The save choice is checked against the defined TdmsSaveFile members before the lock is
		/// taken. An undefined integer cast to the enum therefore fails without touching the file.
		/// </summary>
		public void AppendData<TData>(TData data, TdmsSaveFile saveFile)
		{
			if (m_disposed)
			{
				throw ExceptionBuilder.ChannelDisposed();
			}
			if (m_handle == null)
			{
				throw ExceptionBuilder.ChannelNotInitialized();
			}
			if (data == null)
			{
				throw ExceptionBuilderBase.ArgumentNull("data");
			}
			if (!Enum.IsDefined(typeof(TdmsSaveFile), saveFile))
			{
				throw ExceptionBuilderBase.InvalidEnumArgument("saveFile", (int)saveFile, typeof(TdmsSaveFile));
			}
			lock (ResourceLocks.Lock(ResourceNameToLock))
			{
				try
				{
					AppendDataInternal(saveFile, new TData[] { data });
				}
				finally
				{
					ResourceLocks.Release(ResourceNameToLock);
				}
			}
		}

		/// <summary>
		/// Appends the whole array. Its element type must match the channel's type exactly, as
		/// AppendDataInternal checks.
		/// </summary>
		public void AppendData<TData>(TData[] data)
		{
			if (m_disposed)
			{
				throw ExceptionBuilder.ChannelDisposed();
			}
			if (m_handle == null)
			{
				throw ExceptionBuilder.ChannelNotInitialized();
			}
			if (data == null)
			{
				throw ExceptionBuilderBase.ArgumentNull("data");
			}
			lock (ResourceLocks.Lock(ResourceNameToLock))
			{
				try
				{
					AppendDataInternal(TdmsSaveFile.UseGlobalAutoSaveValue, data);
				}
				finally
				{
					ResourceLocks.Release(ResourceNameToLock);
				}
			}
		}

		public void AppendData<TData>(TData[] data, TdmsSaveFile saveFile)
		{
			if (m_disposed)
			{
				throw ExceptionBuilder.ChannelDisposed();
			}
			if (m_handle == null)
			{
				throw ExceptionBuilder.ChannelNotInitialized();
			}
			if (data == null)
			{
				throw ExceptionBuilderBase.ArgumentNull("data");
			}
			if (!Enum.IsDefined(typeof(TdmsSaveFile), saveFile))
			{
				throw ExceptionBuilderBase.InvalidEnumArgument("saveFile", (int)saveFile, typeof(TdmsSaveFile));
			}
			lock (ResourceLocks.Lock(ResourceNameToLock))
			{
				try
				{
					AppendDataInternal(saveFile, data);
				}
				finally
				{
					ResourceLocks.Release(ResourceNameToLock);
				}
			}
		}

		/// <summary>
		/// A detached channel is formatted from its fields. An attached one goes through Name and
		/// TdmsDataType, so the name shown comes from the handle.
		/// </summary>
		public override string ToString()
		{
			if (m_disposed)
			{
				throw ExceptionBuilder.ChannelDisposed();
			}
			if (m_handle == null)
			{
				return string.Format(CultureInfo.InvariantCulture, "{0}: Name={1}, TdmsDataType={2}", GetType().Name, m_internalName, m_dataType);
			}
			return string.Format(CultureInfo.InvariantCulture, "{0}: Name={1}, TdmsDataType={2}", GetType().Name, Name, TdmsDataType);
		}

		/// <summary>
		/// UseGlobalAutoSaveValue takes the file's AutoSave flag, SaveFile forces true and
		/// DoNotSaveFile forces false. The append then checks TData against the stored type
		/// exactly, with DateTime channels taking DateTime or PrecisionDateTime. A type mismatch
		/// throws before anything is written or saved. After a successful append, the same flag
		/// goes to SaveParentFile.
		/// </summary>
		private void AppendDataInternal<TData>(TdmsSaveFile saveFile, params TData[] data)
		{
			Type requestedType = typeof(TData);
			// This first read covers any TdmsSaveFile value the switch does not list. It goes
			// through the parent group to its file.
			bool forceAutoSave = m_parentChannelGroup.Parent.AutoSave;
			switch (saveFile)
			{
			case TdmsSaveFile.UseGlobalAutoSaveValue:
				forceAutoSave = m_parentChannelGroup.Parent.AutoSave;
				break;
			case TdmsSaveFile.SaveFile:
				forceAutoSave = true;
				break;
			case TdmsSaveFile.DoNotSaveFile:
				forceAutoSave = false;
				break;
			}
			switch (m_dataType)
			{
			case TdmsDataType.UInt8:
			{
				if (requestedType != typeof(byte))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				byte[] typedData = (object)data as byte[];
				ChannelApi.AppendData(m_handle, typedData, forceAutoSave);
				break;
			}
			case TdmsDataType.Int8:
			{
				if (requestedType != typeof(sbyte))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				sbyte[] typedData = (object)data as sbyte[];
				ChannelApi.AppendData(m_handle, typedData, forceAutoSave);
				break;
			}
			case TdmsDataType.UInt16:
			{
				if (requestedType != typeof(ushort))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				ushort[] typedData = (object)data as ushort[];
				ChannelApi.AppendData(m_handle, typedData, forceAutoSave);
				break;
			}
			case TdmsDataType.Int16:
			{
				if (requestedType != typeof(short))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				short[] typedData = (object)data as short[];
				ChannelApi.AppendData(m_handle, typedData, forceAutoSave);
				break;
			}
			case TdmsDataType.UInt32:
			{
				if (requestedType != typeof(uint))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				uint[] typedData = (object)data as uint[];
				ChannelApi.AppendData(m_handle, typedData, forceAutoSave);
				break;
			}
			case TdmsDataType.Int32:
			{
				if (requestedType != typeof(int))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				int[] typedData = (object)data as int[];
				ChannelApi.AppendData(m_handle, typedData, forceAutoSave);
				break;
			}
			case TdmsDataType.UInt64:
			{
				if (requestedType != typeof(ulong))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				ulong[] typedData = (object)data as ulong[];
				ChannelApi.AppendData(m_handle, typedData, forceAutoSave);
				break;
			}
			case TdmsDataType.Int64:
			{
				if (requestedType != typeof(long))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				long[] typedData = (object)data as long[];
				ChannelApi.AppendData(m_handle, typedData, forceAutoSave);
				break;
			}
			case TdmsDataType.Float:
			{
				if (requestedType != typeof(float))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				float[] typedData = (object)data as float[];
				ChannelApi.AppendData(m_handle, typedData, forceAutoSave);
				break;
			}
			case TdmsDataType.Double:
			{
				if (requestedType != typeof(double))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				double[] typedData = (object)data as double[];
				ChannelApi.AppendData(m_handle, typedData, forceAutoSave);
				break;
			}
			case TdmsDataType.String:
			{
				if (requestedType != typeof(string))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				string[] typedData = (object)data as string[];
				ChannelApi.AppendData(m_handle, typedData, forceAutoSave);
				break;
			}
			case TdmsDataType.Boolean:
			{
				if (requestedType != typeof(bool))
				{
					throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
				}
				bool[] typedData = (object)data as bool[];
				ChannelApi.AppendData(m_handle, typedData, forceAutoSave);
				break;
			}
			case TdmsDataType.DateTime:
				if (requestedType == typeof(DateTime))
				{
					DateTime[] typedData = (object)data as DateTime[];
					ChannelApi.AppendData(m_handle, typedData, forceAutoSave);
					break;
				}
				if (requestedType == typeof(PrecisionDateTime))
				{
					PrecisionDateTime[] typedData = (object)data as PrecisionDateTime[];
					ChannelApi.AppendData(m_handle, typedData, forceAutoSave);
					break;
				}
				throw ExceptionBuilder.MethodTypeDoesNotMatchChannelDataType();
			default:
				throw ExceptionBuilder.UnsupportedTdmsDataType();
			}
			m_parentChannelGroup.SaveParentFile(forceAutoSave);
		}

		/// <summary>
		/// Consults only the cached accessor, not the handle, unlike GetProperty.
		/// </summary>
		internal bool HasProperty(string name)
		{
			return m_propertyAccessor.PropertyExists(name);
		}

		/// <summary>
		/// Detached, only the three cached names can be answered; any other name throws
		/// ChannelNotInitialized. Attached, the handle is the source, and a missing or non-string
		/// property yields an empty string rather than null.
		/// </summary>
		private string GetStringProperty(string name)
		{
			if (m_disposed)
			{
				throw ExceptionBuilder.ChannelDisposed();
			}
			if (m_handle == null)
			{
				if (name == "name")
				{
					return m_internalName;
				}
				if (name == "description")
				{
					return m_description;
				}
				if (name == "unit_string")
				{
					return m_unitString;
				}
				throw ExceptionBuilder.ChannelNotInitialized();
			}
			string value = string.Empty;
			if (m_propertyAccessor.PropertyExists(name) && ChannelApi.GetChannelPropertyType(m_handle, name) == TdmsPropertyDataType.String)
			{
				ChannelApi.GetChannelProperty(m_handle, name, out value);
			}
			return value;
		}

		/// <summary>
		/// Rejects null first, then updates the cached field so a detached channel keeps the value
		/// for AttachToGroup. The value is written through the handle and the parent file saved
		/// only on an attached channel. Names other than the three known ones throw
		/// ChannelNotInitialized.
		/// </summary>
		private void SetProperty(string value, string name)
		{
			if (value == null)
			{
				throw ExceptionBuilderBase.ArgumentNull("value");
			}
			if (m_disposed)
			{
				throw ExceptionBuilder.ChannelDisposed();
			}
			if (name == "name")
			{
				m_internalName = value;
			}
			else if (name == "description")
			{
				m_description = value;
			}
			else if (name == "unit_string")
			{
				m_unitString = value;
			}
			else
			{
				throw ExceptionBuilder.ChannelNotInitialized();
			}
			if (m_handle != null)
			{
				ChannelApi.SetChannelProperty(m_handle, name, value);
				m_parentChannelGroup.SaveParentFile();
			}
		}

		/// <summary>
		/// Attached channels lock on the file name from the group's parent file handle, so every
		/// attached channel of one file shares one key. Detached channels lock on their own name,
		/// so two detached channels with the same name share a key.
		/// </summary>
		internal string ResourceNameToLock
		{
			get
			{
				if (m_handle != null)
				{
					return Parent.Parent.Handle.GetFileName();
				}
				return m_internalName;
			}
		}

		string ITdmsContainerObject.Description => Description;

		TdmsPropertyCollection ITdmsContainerObject.GetProperties()
		{
			return GetProperties();
		}

		/// <summary>
		/// A channel has no child objects, so this returns an empty array.
		/// </summary>
		IEnumerable<ITdmsContainerObject> ITdmsContainerObject.GetChildren()
		{
			return new ITdmsContainerObject[0];
		}

		string ITdmsObject.Name => Name;

		ITdmsContainerObject ITdmsObject.Parent => Parent;
	}
}
