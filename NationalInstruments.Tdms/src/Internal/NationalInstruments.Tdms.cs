using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using NationalInstruments;
using NationalInstruments.Common;
using NationalInstruments.Restricted;
namespace NationalInstruments.Tdms.Internal
{
/// <summary>
/// The numeric values select how the parent object is cast and which native calls the property
/// collection makes.
/// </summary>
internal enum ObjectKind
{
File = 0,
ChannelGroup = 1,
Channel = 2,
};
}
namespace NationalInstruments.Tdms
{
#region enum TdmsFileFormat
/// <summary><para>Specifies the file format of a TDMS file.</para></summary>
///  <remarks><para>The TDMS file format has changed between version 1.0 and version 2.0. To accommodate reading the TDMS file format, <see cref="TdmsFile.FileFormat"/> enables you to check the TDMS version (1.0 or 2.0) when opening a TDMS file.</para></remarks>
public enum TdmsFileFormat
{
	/// <summary><para>Specifies TDMS 1.0 file format. The TDMS 1.0 file format contains 32-bit pointers.</para></summary>
	Version10 = 1, 
	/// <summary><para>Specifies TDMS 2.0 file format. The TDMS 2.0 file format contains 64-bit pointers.</para></summary>
	Version20 = 2, 
}
#endregion
#region enum TdmsFileAccess
/// <summary><para>Defines constants that specify the file access setting for TDMS files.</para></summary>
///  <remarks><para>Use members of this enumeration in the constructor of <see cref="TdmsFile"/> or when you need to set the <see cref="TdmsFileOptions.FileAccess"/> property. If a file is open for <see cref="TdmsFileAccess.Read"/> access, you cannot write data to or modify the file. If a file is open for <see cref="TdmsFileAccess.ReadWrite"/> access, you cannot open the file in any other mode.</para>
/// <para>Avoid writing to the same file from multiple instances of <b>TdmsFile</b>. Writing to a file from multiple instances can result in data corruption.</para>
/// <para>Avoid reading from a file from one instance while simultaneously reading from it or writing to it from another instance. While reading or writing, the entire file is locked by the first process to access it. Any other process attempting to read or write the same file receives an exception when accessing the file.</para>
/// <para>Refer to the <b>FileOptions.FileAccess</b> from the .NET Framework Class Library for more information.</para></remarks>
public enum TdmsFileAccess
{
	/// <summary><para>Open the file for read access.</para></summary>
	Read = 0, 
	/// <summary><para>Open the file for read and write access.</para></summary>
	ReadWrite = 1, 
}
#endregion
#region enum TdmsSaveFile
/// <summary><para>Specifies whether the file should be saved or discarded.</para></summary>
///  <remarks><para>Use the members of this enumeration in the constructor of <see cref="TdmsWriter"/> when you want to allow the file to be saved only when the write operation completes successfully, discarded unless you call <see cref="TdmsWriter.Save()"/>, or discarded unless you call <see cref="TdmsWriter.SaveAs(string)"/>.</para>
/// <para>Use the members of this enumeration in the constructor of <see cref="TdmsFileWriter"/> when you want to specify whether to allow the file to be saved only when the write operation completes successfully or always save. These options control the save behavior for a <see cref="TdmsFileWriter"/> class if the <see cref="TdmsFileWriter.NormalClose"/> method is not called.</para>
/// <para>When you specify that the file is saved only when the write operation completes successfully, the file is saved at the point where the newly written data is up to date with respect to the existing data, whether from the existing file or data written during the <see cref="TdmsFileWriter"/> constructor.</para>
/// <para>A TDMS file consists of properties, channels, and data. For example, if you use the constructor of <b>TdmsFileWriter</b> to write to a nonexistent file, select to save the file if you never call NormalClose and write channel data with <see cref="TdmsFileWriter.Channels.Item.SetDataValues"/> without setting any channel properties, the file is saved automatically if you return to the <b>Main</b> method without calling <see cref="TdmsFileWriter.NormalClose"/>. However, if you write channel data with <see cref="TdmsFileWriter.Channels.Item.SetDataValues"/> but set the channel description in the constructor of <b>TdmsFileWriter</b>, the file is not saved if you do not call <b>NormalClose</b>. You can choose to discard or save the file because although the file is up to date with respect to the channel properties, it is not up to date with respect to the channel data.</para>
/// <para>One use of this enumeration value is to call <see cref="TdmsFileWriter.SaveAsAndContinue"/>, then close and reopen your file and continue writing data without ever discarding any data. If you prefer to call <see cref="TdmsWriter.SaveAs(string)"/> and do not need to reopen your file after calling <b>SaveAs(String)</b>, discarding unless you call <b>SaveAs(String)</b> is probably a safer choice because it allows your program to stop generating data without the final file being left in an arbitrary state.</para></remarks>
public enum TdmsSaveFile
{
	/// <summary><para>Use Global setting.</para></summary>
	UseGlobalAutoSaveValue = 0, 
	/// <summary><para>Save the file if the write operation completes successfully.</para></summary>
	SaveFile = 1, 
	/// <summary><para>Discard the file if the write operation is not successfully completed.</para></summary>
	DoNotSaveFile = 2, 
}
#endregion
#region enum TdmsDataLayout
/// <summary><para>Defines constants that specify the channel data layout.</para></summary>
///  <remarks><para><b>TdmsDataLayout</b> is used by the <see cref="TdmsWriter"/>, <see cref="TdmsFileWriter"/> methods and the <see cref="TdmsFile"/> class.</para></remarks>
public enum TdmsDataLayout
{
	/// <summary><para>Specifies data layout in which all samples for each channel are written to the file sequentially.</para></summary>
	NonInterleaved = 0, 
	/// <summary><para>Specifies data layout in which channel samples are written to the file interleaved. For example, one sample for each channel in ascending index order, followed by one sample for each channel in ascending index order, and so on.</para></summary>
	Interleaved = 1, 
}
#endregion
#region enum TdmsByteOrder
/// <summary><para>This enumeration specifies the byte order for a TDMS file. The <see cref="TdmsFile"/> constructor uses this enumeration to set the data byte order when you create a TDMS file.</para></summary>
///  <remarks><para>The TDMS file format stores data in Little-endian byte order by default. In Little-endian byte order, data is stored so that the least significant byte is first. Byte order is applicable to integer and floating point data types. You can set the byte order to Native in TDMS version 2.0 or later. When the TDMS access engine opens a TDMS file with native byte order set, it stores the data in either big- or little-endian byte order based on the byte order of the platform on which the access engine is running. For example, if you create the file using a TDMS editor on a 32-bit Windows operating system, the TDMS access engine stores the data in little-endian byte order because the Intel x86 platform uses this byte order.</para>
/// <para>Applications using the DataPlugin interface to read or write data must be aware of the data byte order. For example, if your platform uses little-endian byte order but the TDMS file stores the data in big-endian file order, the application must convert the data from big-endian to little-endian byte order when reading and convert back to big-endian byte order when writing. Failure to convert the data results in errors while reading or writing.</para></remarks>
public enum TdmsByteOrder
{
	/// <summary><para>Specifies the byte order in which the most significant byte is first.</para></summary>
	BigEndian = 0, 
	/// <summary><para>Specifies the byte order in which the data is written in native byte order. Use this property to determine the byte order of the current operating system.</para></summary>
	Native = 1, 
	/// <summary><para>Specifies the byte order in which the least significant byte is first.</para></summary>
	LittleEndian = 2, 
}
#endregion
#region enum TdmsDataType
/// <summary><para>This enumeration specifies actual types that TDMS supports.</para></summary>
///  <remarks><para><b>TdmsDataType</b> is for internal use only.</para></remarks>
public enum TdmsDataType
{
	/// <summary><para>Specifies a 8-bit signed integer type.</para></summary>
	Int8 = 1, 
	/// <summary><para>Specifies a 8-bit unsigned integer type.</para></summary>
	UInt8 = 5, 
	/// <summary><para>Specifies a 16-bit signed integer type.</para></summary>
	Int16 = 2, 
	/// <summary><para>Specifies a 16-bit unsigned integer type.</para></summary>
	UInt16 = 6, 
	/// <summary><para>Specifies a 32-bit signed integer type.</para></summary>
	Int32 = 3, 
	/// <summary><para>Specifies a 32-bit unsigned integer type.</para></summary>
	UInt32 = 7, 
	/// <summary><para>Specifies a 64-bit signed integer type.</para></summary>
	Int64 = 4, 
	/// <summary><para>Specifies a 64-bit unsigned integer type.</para></summary>
	UInt64 = 8, 
	/// <summary><para>Specifies a single-precision IEEE 754 floating point type.</para></summary>
	Float = 9, 
	/// <summary><para>Specifies a double-precision IEEE 754 floating point type.</para></summary>
	Double = 10, 
	/// <summary><para>Specifies a string type.</para></summary>
	String = 32, 
	/// <summary><para>Specifies a boolean type.</para></summary>
	Boolean = 33, 
	/// <summary><para>Specifies a timestamp type.</para></summary>
	DateTime = 68, 
}
#endregion
/// <summary><para>This enumeration specifies the TdmsPropertyDataType that TDMS supports.</para></summary>
public enum TdmsPropertyDataType
{
	/// <summary><para>Specifies a 8-bit signed integer type.</para></summary>
	Int8 = 1, 
	/// <summary><para>Specifies a 8-bit unsigned integer type.</para></summary>
	UInt8 = 5, 
	/// <summary><para>Specifies a 16-bit signed integer type.</para></summary>
	Int16 = 2, 
	/// <summary><para>Specifies a 16-bit unsigned integer type.</para></summary>
	UInt16 = 6, 
	/// <summary><para>Specifies a 32-bit signed integer type.</para></summary>
	Int32 = 3, 
	/// <summary><para>Specifies a 32-bit unsigned integer type.</para></summary>
	UInt32 = 7, 
	/// <summary><para>Specifies a 64-bit signed integer type.</para></summary>
	Int64 = 4, 
	/// <summary><para>Specifies a 64-bit unsigned integer type.</para></summary>
	UInt64 = 8, 
	/// <summary><para>Specifies a single-precision IEEE 754 floating point type.</para></summary>
	Float = 9, 
	/// <summary><para>Specifies a double-precision IEEE 754 floating point type.</para></summary>
	Double = 10, 
	/// <summary><para>Specifies a string type.</para></summary>
	String = 32, 
	/// <summary><para>Specifies a boolean type.</para></summary>
	Boolean = 33, 
	/// <summary><para>Specifies a timestamp type.</para></summary>
	DateTime = 68, 
}
#region enum TdmsWaveformLayout
/// <summary><para>Specifies how waveform timing is laid out in channels.</para></summary>
public enum TdmsWaveformLayout
{
	/// <summary><para>No time channel is written.</para></summary>
	NoTimeChannel = 0, 
	/// <summary><para>A single time channel is written.</para></summary>
	SingleTimeChannel = 1, 
	/// <summary><para>Time and sample channels are written in pairs.</para></summary>
	PairedTimeAndSampleChannels = 2, 
}
#endregion
#region enum TdmsWaveformTimingType
/// <summary><para>Specifies the timing type of a waveform.</para></summary>
public enum TdmsWaveformTimingType
{
	/// <summary><para>Relative timing.</para></summary>
	Relative = 0, 
	/// <summary><para>Absolute timing.</para></summary>
	Absolute = 1, 
}
#endregion
#region TdmsPropertyCollection
/// <summary>
/// Represents a collection of <see cref="TdmsProperty"/> objects.
/// </summary>
[System.Diagnostics.DebuggerDisplay("Count={Count}")]
public sealed class TdmsPropertyCollection : System.Collections.IList, System.Collections.Generic.IList<TdmsProperty>
{
	#region Resources and locking

	/// <summary>
	/// Every public member locks on this name, so this collection shares its lock with its owning
	/// file, group or channel. If resourceType matched no case, the name would be the empty string.
	/// </summary>
	private string ResourceNameToLock
	{
		get
		{
			string TdmsPropertyCollection_resourceNameToLock = string.Empty;
			// resourceType is fixed by the constructor and decides how propertyParent is cast.
			// Each case must match the type of the parent passed to that constructor.
			switch(resourceType)
			{
				case Internal.ObjectKind.File:
					TdmsPropertyCollection_resourceNameToLock = ((TdmsFile)propertyParent).ResourceNameToLock;
					break;
				case Internal.ObjectKind.Channel:
					TdmsPropertyCollection_resourceNameToLock = ((TdmsChannel)propertyParent).ResourceNameToLock;
					break;
				case Internal.ObjectKind.ChannelGroup:
					TdmsPropertyCollection_resourceNameToLock = ((TdmsChannelGroup)propertyParent).ResourceNameToLock;
					break;
			}
			return TdmsPropertyCollection_resourceNameToLock;
		}
	}
	#endregion

	#region Variables
	private ITdmsContainerObject propertyParent;
	private readonly Internal.ObjectKind resourceType;
	private readonly string propertyPath = string.Empty;	
	private List<TdmsProperty> properties = new List<TdmsProperty>();
	private Dictionary<string, TdmsProperty> propertiesByName = new Dictionary<string, TdmsProperty>();
	#endregion

	#region Constructors
	internal TdmsPropertyCollection(string path, TdmsFile parent)
	{
		propertyPath = path;
		propertyParent = parent;
		resourceType = Internal.ObjectKind.File;
		
		// Load properties 
		string[] names;
		TdmsPropertyDataType[] types;
		NationalInstruments.Tdms.Internal.FileNativeMethods.GetFileProperties(parent.Handle, out names, out types);
		// names and types are parallel arrays, and types[i] describes names[i]. The loop assumes
		// types is at least as long as names.
		for(int i = 0; i < names.Length; i++)
		{
			//only at file level can properties names be duplicated
			if(!propertiesByName.ContainsKey(names[i]))
			{				
				TdmsProperty property = new TdmsProperty(propertyPath, parent, names[i], types[i]);
				AddLoadedProperty(property);
			}
		}
	}
	
	internal TdmsPropertyCollection(string path, TdmsChannelGroup parent)
	{
		propertyPath = path;
		propertyParent = parent;
		resourceType = Internal.ObjectKind.ChannelGroup;

		// Load properties 
		string[] names;
		TdmsPropertyDataType[] types;
		NationalInstruments.Tdms.Internal.ChannelOperations.GetAllGroupPropertyNames(parent.Handle, out names, out types);
		// names and types are parallel arrays filled by the group query. The index i addresses
		// both arrays.
		for(int i = 0; i < names.Length; i++)
		{
			//only at file level can properties names be duplicated
			if(!propertiesByName.ContainsKey(names[i]))
			{				
				TdmsProperty property = new TdmsProperty(propertyPath, parent, names[i], types[i]);
				AddLoadedProperty(property);
			}
		}
	}

	internal TdmsPropertyCollection(string path, TdmsChannel parent)
	{
		propertyPath = path;
		propertyParent = parent;
		resourceType = Internal.ObjectKind.Channel;

		// Load properties 
		string[] names;
		TdmsPropertyDataType[] types;
		NationalInstruments.Tdms.Internal.ChannelApi.GetAllChannelProperties(parent.Handle, out names, out types);
		// names and types are parallel arrays filled by the channel query. The index i addresses
		// both arrays.
		for(int i = 0; i < names.Length; i++)
		{
			//only at file level can properties names be duplicated
			if(!propertiesByName.ContainsKey(names[i]))
			{				
				TdmsProperty property = new TdmsProperty(propertyPath, parent, names[i], types[i]);
				AddLoadedProperty(property);
			}
		}
	}
	#endregion
	
	#region Methods
	
	/// <summary>
	/// Returns an array of names of properties in this collection.
	/// </summary>
	/// <returns>An array of names of all properties in this collection.</returns>
	public string[] GetNames()
	{
		// Each GetLockObjectFor is paired with exactly one UnlockOnObject in the finally block.
		// Every member in this class follows that pattern, and it should stay balanced.
		lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
		{
			try
			{
				// The order of the returned names follows the dictionary's key enumeration, not
				// the list. Methods that read the list use insertion order.
				string[] names = new string[propertiesByName.Keys.Count];
				propertiesByName.Keys.CopyTo(names, 0);
				return names;
			}
			finally
			{
				Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
			}
		}
	}

	/// <summary>
	/// Returns all the property values in this collection.
	/// </summary>
	/// <returns>An array of all the property values in this collection.</returns>
	public object[] GetValues()
	{
		// This array is only a placeholder. The native call replaces it through its out parameter,
		// so its length and order come from that call, not from this collection.
		object[] returnValues = new object[propertiesByName.Keys.Count];
		TdmsFile parentFile = null;

		lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
		{
			try
			{
				// Values are read from the native object every time rather than from cached
				// TdmsProperty instances. The owning file's DateTimeKind decides how timestamp
				// values are returned.
				switch(resourceType)
				{
					case Internal.ObjectKind.Channel:
						// A channel's parent is a group, and the group's parent is the file. The
						// file is needed here for its DateTimeKind.
						parentFile = (TdmsFile)propertyParent.Parent.Parent;
						Internal.ChannelApi.GetAllChannelProperties(
							((TdmsChannel)propertyParent).Handle,  
							parentFile.DateTimeKind,
							out returnValues); 
						break;
					case Internal.ObjectKind.ChannelGroup:
						// A group's direct parent is the file.
						parentFile = (TdmsFile)propertyParent.Parent;
						Internal.ChannelOperations.GetAllGroupProperties(
							((TdmsChannelGroup)propertyParent).Handle,  
							parentFile.DateTimeKind,
							out returnValues); 
						break;
					case Internal.ObjectKind.File:
						parentFile = (TdmsFile)propertyParent; 
						Internal.FileNativeMethods.GetFileProperties(
							parentFile.Handle, 
							parentFile.DateTimeKind,
							out returnValues); 
						break;
				}
				return returnValues;
			}
			finally
			{
				Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
			}
		}
	}
	/// <overloads>
	/// <summary>
	/// Returns properties values in this collection.
	/// </summary>
	/// </overloads>
	/// <summary>
	/// Returns property values for the properties specified in the array <paramref name="propertyNames"/> if that property is contained in this collection.
	/// </summary>
	/// <param name="propertyNames">The property names for which the values are to be returned.</param>
	/// <returns>Array of property values for the properties specified in the array <paramref name="propertyNames"/>.
	/// </returns>
	/// <exception cref="TdmsException">The property does not exist in this collection.</exception>
	/// <exception cref="TdmsException">The specified value array has less capacity than the number of properties in this collection. There is not enough capacity in the target array.</exception>
	public object[] GetValues(string[] propertyNames)
	{
		if (propertyNames == null)
		    throw ExceptionBuilderBase.ArgumentNull("propertyNames");

		if(propertyNames.Length == 0)
			throw NationalInstruments.Tdms.Internal.ExceptionBuilder.ArgumentCountZero("propertyNames");

		// Every name is checked before any native read. Either all requested values are returned,
		// or a PropertyNotMemberOfCollection exception is thrown and nothing is read. These checks
		// run outside the lock below.
		foreach(string name in propertyNames)
		{
			if(!Contains(name))
				throw NationalInstruments.Tdms.Internal.ExceptionBuilder.PropertyNotMemberOfCollection();
		}
		// This array is replaced by the out argument of the native call. The result follows the
		// order of propertyNames.
		object[] returnValues = new object[propertyNames.Length];
		TdmsFile parentFile = null;
		lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
		{
			try
			{
				switch(resourceType)
				{
					case Internal.ObjectKind.Channel:
						parentFile = (TdmsFile)propertyParent.Parent.Parent;
						Internal.ChannelApi.GetChannelProperties(
							((TdmsChannel)propertyParent).Handle,  
							propertyNames, 
							parentFile.DateTimeKind,
							out returnValues); 
						break;
					case Internal.ObjectKind.ChannelGroup:
						parentFile = (TdmsFile)propertyParent.Parent;
						Internal.ChannelOperations.GetGroupPropertiesByName(
							((TdmsChannelGroup)propertyParent).Handle,  
							propertyNames, 
							parentFile.DateTimeKind,
							out returnValues); 
						break;
					case Internal.ObjectKind.File:
						parentFile = (TdmsFile)propertyParent;
						Internal.FileNativeMethods.GetFileProperties(
							parentFile.Handle, 
							propertyNames, 
							parentFile.DateTimeKind,
							out returnValues); 
						break;
				}
				
				return returnValues;
			}
			finally
			{
				Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
			}
		}
	}

	/// <summary>
	/// Returns all data types for properties in this collection.
	/// </summary>
	/// <returns>the array of all data types for properties in this collection.</returns>
	public System.Type[] GetDataTypes()
	{
		lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
		{
			try
			{
				// This follows list order, which is the order properties were loaded and then
				// added. It matches this[int] and the enumerators.
				Type[] returnValues = new Type[properties.Count];
				for(int i = 0; i < properties.Count; i++)
				{
					returnValues[i] = properties[i].GetDataType();
				}
				return returnValues;
			}
			finally
			{
				Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
			}
		}
	}

	/// <summary>
	/// Returns all data types for properties in this collection.
	/// </summary>
	/// <param name="propertyNames">The property names for which the data types 
	/// is to be returned.</param>
	/// <returns>the array of data types for the property names specified in the array <paramref name="propertyNames"/>.</returns>
	/// <exception cref="TdmsException">The property does not exist in this collection.</exception>
	/// <exception cref="TdmsException">The specified value array has less capacity than the number of properties in this collection. There is not enough capacity in the target array.</exception>
	public Type[] GetDataTypes(string[] propertyNames)
	{
		if (propertyNames == null)
		    throw ExceptionBuilderBase.ArgumentNull("propertyNames");

		if(propertyNames.Length == 0)
			throw NationalInstruments.Tdms.Internal.ExceptionBuilder.ArgumentCountZero("propertyNames");

		// Unlike the GetValues overload, these membership checks run inside the lock, so the names
		// cannot change between the check and the dictionary lookup.
		lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
		{
			try
			{
				foreach(string name in propertyNames)
				{
					if(!Contains(name))
						throw NationalInstruments.Tdms.Internal.ExceptionBuilder.PropertyNotMemberOfCollection();
				}

				Type[] returnValues = new Type[propertyNames.Length];
				for(int i = 0; i < propertyNames.Length; i++)
				{
					// The indexer cannot throw KeyNotFoundException here, because every name was
					// verified just above.
					returnValues[i] = propertiesByName[propertyNames[i]].GetDataType();
				}
				return returnValues;
			}
			finally
			{
				Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
			}
		}
	}

	/// <summary>
	/// Gets all the TDMS data types for the properties in this collection.
	/// </summary>
	/// <returns>The array that contains all TDMS data types for the properties in this collection.</returns>
	public TdmsPropertyDataType[] GetTdmsDataTypes()
	{
		lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
		{
			try
			{
				TdmsPropertyDataType[] returnValues = new TdmsPropertyDataType[properties.Count];
				for(int i = 0; i < properties.Count; i++)
				{
					returnValues[i] = properties[i].TdmsDataType;
				}
				return returnValues;
			}
			finally
			{
				Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
			}
		}
	}
	
	/// <summary>
	/// Gets the TdmsDataTypes for properties specified in the array <paramref name="propertyNames"/>.
	/// </summary>
	/// <param name="propertyNames">The property names for which the data types 
	/// is to be returned.</param>
	/// <returns>the array of TdmsDataTypes for the property names specified in the array <paramref name="propertyNames"/>.</returns>
	/// <exception cref="TdmsException">The property does not exist in this collection.</exception>
	/// <exception cref="TdmsException">The specified value array has less capacity than the number of properties in this collection. There is not enough capacity in the target array.</exception>
	public TdmsPropertyDataType[] GetTdmsDataTypes(string[] propertyNames)
	{
		if (propertyNames == null)
		    throw ExceptionBuilderBase.ArgumentNull("propertyNames");

		if(propertyNames.Length == 0)
			throw NationalInstruments.Tdms.Internal.ExceptionBuilder.ArgumentCountZero("propertyNames");

		lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
		{
			try
			{
				// An unknown name throws before any result is built, so the caller never gets a
				// partial array.
				foreach(string name in propertyNames)
				{
					if(!Contains(name))
						throw NationalInstruments.Tdms.Internal.ExceptionBuilder.PropertyNotMemberOfCollection();
				}
			
				TdmsPropertyDataType[] returnValues = new TdmsPropertyDataType[propertyNames.Length];
				for(int i = 0; i < propertyNames.Length; i++)
				{

					returnValues[i] = propertiesByName[propertyNames[i]].TdmsDataType;
				}
				return returnValues;
			}
			finally
			{
				Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
			}
		}
	}
	

	/// <summary>
	/// Determines whether the property is defined in this collection.
	/// </summary>
	/// <param name="name">The name of the property to locate in this collection.</param>
	/// <returns>Returns <b>true</b> if <see cref="TdmsProperty.Name">Name</see> is found in this collection; otherwise, <b>false</b>.</returns>
	public bool Contains(string name)
	{		
		// Null and empty names are rejected with exceptions instead of returning false. The name
		// indexer follows the same rule.
		if(name == null)
		    throw ExceptionBuilderBase.ArgumentNull("name");
		if(name.Length == 0)
			throw ExceptionBuilderBase.EmptyString("name");

		lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
		{
			try
			{
				// Query eagerly loaded items
				return propertiesByName.ContainsKey(name);
			}
			finally
			{
				Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
			}
		}
	}

	/// <summary>
	/// Returns a string that describes this collection.
	/// </summary>
	/// <returns>The type name and the number of properties in this collection.</returns>
	public override string ToString()
	{
		// InvariantCulture keeps the text the same on every machine, for example
		// "TdmsPropertyCollection: Count=3".
		return string.Format(CultureInfo.InvariantCulture, "{0}: Count={1}", GetType().Name, Count);
	}
	#endregion

	#region Properties
	/// <summary>
	/// Gets or sets the specified <see cref="TdmsProperty"/> in this collection.
	/// </summary>
	public TdmsProperty this[string name]
	{
		get
		{
			if(name == null)
		        throw ExceptionBuilderBase.ArgumentNull("name");
			if(name.Length == 0)
				throw ExceptionBuilderBase.EmptyString("name");

			lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
			{
				try
				{
					// Since we already loaded all the properties, we can go straight
					// to our list.
					// Query eagerly loaded properties.
					if(propertiesByName.ContainsKey(name))
						return propertiesByName[name];
					else
						return null;
				}
				finally
				{
					Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
				}
			}
		}
	}

	/// <summary>
	/// Gets or sets the specified <see cref="TdmsProperty"/> in this collection.
	/// </summary>
	public TdmsProperty this[int index]
	{
		get
		{
			lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
			{
				try
				{
					// The valid range is 0 to Count - 1. For example, with 3 properties, index 3
					// throws ArgumentGreaterThanCount.
					if(index < 0)
						throw NationalInstruments.Tdms.Internal.ExceptionBuilder.ArgumentLessThanZero("index");
					if(index >= Count)
						throw NationalInstruments.Tdms.Internal.ExceptionBuilder.ArgumentGreaterThanCount("index");
					return properties[index];
				}
				finally
				{
					Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
				}
			}
		}
	}
	#endregion

	#region IEnumerable and IList members
	/// <summary>
	/// Adds a property to the end of this collection.
	/// </summary>
	/// <param name="value">The property to be added to the end of this collection.
	/// </param>
	/// <returns>The index position in the collection at which the value has been added.</returns>
	public int Add(TdmsProperty value)
	{
		if(value == null)
		    throw ExceptionBuilderBase.ArgumentNull("value");

		// The duplicate-name check runs before the lock is taken and before anything is written to
		// the file. A name that is already present never reaches the native write.
		if(propertiesByName.ContainsKey(value.Name))
			throw NationalInstruments.Tdms.Internal.ExceptionBuilder.PropertyNameAlreadyExists();

		lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
		{
			try
			{
				// The property is written to the native object first. If that write throws,
				// neither the list nor the dictionary has been changed yet, so the collection
				// stays consistent with the file.
				switch(resourceType)
				{
					case Internal.ObjectKind.File:
						value.WriteToFile(propertyPath, (TdmsFile)propertyParent);
						break;
					case Internal.ObjectKind.ChannelGroup:
						value.WriteToGroup(propertyPath, (TdmsChannelGroup)propertyParent);
						break;
					case Internal.ObjectKind.Channel:
						value.WriteToChannel(propertyPath, (TdmsChannel)propertyParent);
						break;
				}
				// The list and the dictionary must always hold the same properties. The list gives
				// index order and the dictionary gives name lookup. Dictionary.Add throws on a
				// duplicate name, but by this point the property has already been written.
				properties.Add(value);
				propertiesByName.Add(value.Name, value);
				// The index is found by FullName rather than by reference. It is normally Count -
				// 1 right after the append, unless an earlier entry has the same FullName.
				return properties.IndexOf(value);
			}
			finally
			{
				Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
			}
		}
	}

	
	/// <summary>
	/// This is used only while a constructor loads existing properties. Nothing is written back,
	/// because the property already exists in the file. Both lookup structures are filled so that
	/// they stay in step.
	/// </summary>
	private void AddLoadedProperty(TdmsProperty eagerlyLoadedProperty)
	{	
		// This is only for internal use.  When we call add internally, 
		// we know that the property is already in the List and has already been
		// created by the access engine.
		properties.Add(eagerlyLoadedProperty);
		// Dictionary.Add throws on a repeated name. The constructors check ContainsKey before
		// calling here, so a duplicate name keeps only its first occurrence.
		propertiesByName.Add(eagerlyLoadedProperty.Name, eagerlyLoadedProperty);
	}



	/// <summary>
	/// Determines whether the property is in this collection.
	/// </summary>
	/// <param name="item">The property to locate in this collection.</param>
	/// <returns>Returns <b>true</b> if property is found in this collection; otherwise, <b>false</b>.</returns>
	/// <remarks>This uses this property's <see cref="TdmsProperty.FullName">FullName</see> to check 
	/// for membership in the collection.</remarks>
	/// <exception cref="TdmsException"><paramref name="item"/> is null.</exception>
	public bool Contains(TdmsProperty item)
	{
		if(item == null)
		    throw ExceptionBuilderBase.ArgumentNull("item");

		lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
		{
			try
			{
				string fullName = item.FullName;
				// Membership is matched by FullName, not by reference. A different TdmsProperty
				// instance with the same FullName counts as present.
				foreach(TdmsProperty property in properties)
				{
					if (fullName == property.FullName)
						return true;
				}
				return false;
			}
			finally
			{
				Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
			}
		}
	}

	/// <summary>
	/// Returns the index position of the property in this collection.
	/// </summary>
	/// <param name="value">The property for which to return the index position.</param>
	/// <returns>the index position of the property in this collection.</returns>
	/// <remarks> If <paramref name="value"/> is not in this collection, <b>-1</b> is returned. This uses this property's <see cref="TdmsProperty.FullName">FullName</see> to determine the index for the specified property.</remarks>
	/// <exception cref="TdmsException"><paramref name="value"/> is null.</exception>
	public int IndexOf(TdmsProperty value)
	{
		if(value == null)
		    throw ExceptionBuilderBase.ArgumentNull("value");
		
		lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
		{
			try
			{
				// The index is returned by full name, even if the property 
				// has been modified and not saved.
				string fullName = value.FullName;
				for(int i = 0; i < properties.Count; i++)
				{
					if (fullName == properties[i].FullName)
						return i;
				}
				return -1;
			}
			finally
			{
				Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
			}
		}
	}

	/// <summary>
	/// Gets the number of properties in this collection.
	/// </summary>
	/// <value>The value contains the number of properties in this collection.</value>
	public int Count
	{
		get
		{
			lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
			{
				try
				{
					return properties.Count;
				}
				finally
				{
					Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
				}
			}
		}
	}

	/// <summary>
	/// Copies the elements of this collection to the specified array of properties, starting at the specified index in the target array.
	/// </summary>
	/// <param name="array">The target array to copy the properties to.</param>
	/// <param name="arrayIndex">The zero-based relative index in the target array, where the copy begins.</param>
	public void CopyTo(TdmsProperty[] array, int arrayIndex)
	{				
		lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
		{
			try
			{
				// These checks run inside the lock, so Count cannot change between the capacity
				// check and the copy.
				if(array == null)
				    throw ExceptionBuilderBase.ArgumentNull("array");
				if(arrayIndex < 0)
					throw NationalInstruments.Tdms.Internal.ExceptionBuilder.ArgumentLessThanZero("arrayIndex");
				// An empty target array with index 0 is allowed, so an empty collection can be
				// copied into an empty array. Any other index at or past the array's length
				// throws.
				if(arrayIndex >= array.Length && !(arrayIndex == 0 && array.Length == 0))
					throw NationalInstruments.Tdms.Internal.ExceptionBuilder.ArgumentGreaterThanLength("arrayIndex");
				// This rejects the copy when there is too little room. For example, with an array
				// length of 5, an arrayIndex of 3 and 3 properties, 3 > 5 - 3 = 2, so
				// NotEnoughCapacity is thrown before any element is written.
				if(Count > array.Length - arrayIndex)
					throw NationalInstruments.Tdms.Internal.ExceptionBuilder.NotEnoughCapacity();

				for(int i = 0; i < Count; i++, arrayIndex ++)
				{								
					array[arrayIndex] = this[i];
				}			
			}
			finally
			{
				Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
			}
		}
	}

	object System.Collections.IList.this[int index]
	{
		get
		{
			lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
			{
				try
				{
					return this[index];
				}
				finally
				{
					Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
				}
			}
		}
		// Replacing an item by index is not supported, because properties are written to the file
		// through Add only.
		set
		{			
			throw NationalInstruments.Tdms.Internal.ExceptionBuilder.MethodNotSupported();
		}
	}

	int System.Collections.IList.Add(object value)
	{
		if(value == null)
		    throw ExceptionBuilderBase.ArgumentNull("value");

		lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
		{
			try
			{
				// Non-null values that are not a TdmsProperty are rejected with a typed-collection
				// exception instead of being cast.
				TdmsProperty property = value as TdmsProperty;
				if(property == null)
				{
					throw ExceptionBuilderBase.TypedCollectionDoesNotSupportType(typeof(TdmsProperty), value);
				}
				else
				{
					// This forwards to the typed Add, which does the duplicate check and the
					// native write.
					return Add(property);
				}
			}
			finally
			{
				Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
			}
		}
	}
	
	void System.Collections.IList.Clear()
	{
		throw NationalInstruments.Tdms.Internal.ExceptionBuilder.MethodNotSupported();
	}
	
	bool System.Collections.IList.Contains(object value)
	{
		if(value == null)
		    throw ExceptionBuilderBase.ArgumentNull("value");

		lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
		{
			try
			{
				// A non-property argument throws instead of returning false.
				TdmsProperty property = value as TdmsProperty;
				if(property == null)
				{
					throw ExceptionBuilderBase.TypedCollectionDoesNotSupportType(typeof(TdmsProperty), value);
				}
				else
				{
					return Contains(property);
				}
			}
			finally
			{
				Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
			}
		}
	}

	int System.Collections.IList.IndexOf(object value)
	{
		if(value == null)
		    throw ExceptionBuilderBase.ArgumentNull("value");

		lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
		{
			try
			{
				// A non-property argument throws instead of returning -1.
				TdmsProperty property = value as TdmsProperty;
				if(property == null)
				{
					throw ExceptionBuilderBase.TypedCollectionDoesNotSupportType(typeof(TdmsProperty), value);
				}
				else
				{
					return IndexOf(property);
				}
			}
			finally
			{
				Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
			}
		}
	}

	void System.Collections.IList.Insert(int index, object value)
	{
		throw NationalInstruments.Tdms.Internal.ExceptionBuilder.MethodNotSupported();
	}
	
	/// <summary>
	/// The collection can grow through Add but cannot be cleared or shrunk. Insert, Remove,
	/// RemoveAt, Clear and the setters all throw MethodNotSupported.
	/// </summary>
	bool System.Collections.IList.IsFixedSize
	{
		get
		{
			return false;
		}
	}
	
	bool System.Collections.IList.IsReadOnly
	{
		get
		{
			return false;
		}
	}
	
	void System.Collections.IList.Remove(object value)
	{
		throw NationalInstruments.Tdms.Internal.ExceptionBuilder.MethodNotSupported();
	}

	void System.Collections.IList.RemoveAt(int index)
	{
		throw NationalInstruments.Tdms.Internal.ExceptionBuilder.MethodNotSupported();
	}

	TdmsProperty IList<TdmsProperty>.this[int index]
	{
		get
		{
			lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
			{
				try
				{
					return this[index];
				}
				finally
				{
					Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
				}
			}
		}
		set
		{			
			throw NationalInstruments.Tdms.Internal.ExceptionBuilder.MethodNotSupported();
		}
	}

	int IList<TdmsProperty>.IndexOf(TdmsProperty value)
	{
		if(value == null)
		    throw ExceptionBuilderBase.ArgumentNull("value");

		lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
		{
			try
			{
				// This forwards to the public IndexOf, which matches by FullName.
				return IndexOf(value);
			}
			finally 
			{
				Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
			}
		}
	}

	void IList<TdmsProperty>.Insert(int index, TdmsProperty value)
	{
		throw NationalInstruments.Tdms.Internal.ExceptionBuilder.MethodNotSupported();
	}

	void IList<TdmsProperty>.RemoveAt(int index)
	{
		throw NationalInstruments.Tdms.Internal.ExceptionBuilder.MethodNotSupported();
	}

	void System.Collections.ICollection.CopyTo(Array array, int index)
	{
		lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
		{
			try
			{
				if(array == null)
				    throw ExceptionBuilderBase.ArgumentNull("array");
				if(index < 0)
					throw NationalInstruments.Tdms.Internal.ExceptionBuilder.ArgumentLessThanZero("index");
				// This follows the same bounds rules as the typed CopyTo. An empty array with
				// index 0 passes, and the capacity check uses array.Length - index.
				if(index >= array.Length && !(index == 0 && array.Length == 0))
					throw NationalInstruments.Tdms.Internal.ExceptionBuilder.ArgumentGreaterThanLength("index");
				if(Count > array.Length - index)
					throw NationalInstruments.Tdms.Internal.ExceptionBuilder.NotEnoughCapacity();

				for(int i = 0; i < Count; i++, index ++)
				{								
					// Array.SetValue throws if the target array's element type cannot hold a
					// TdmsProperty.
					array.SetValue(this[i], index);
				}
			}
			finally
			{
				Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
			}
		}
	}

	int System.Collections.ICollection.Count
	{
		get
		{
			lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
			{
				try
				{
					return Count;
				}
				finally
				{
					Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
				}
			}
		}
	}
	
	/// <summary>
	/// Reports false even though members lock internally. Those internal locks are taken on the
	/// resource name, not on SyncRoot.
	/// </summary>
	bool System.Collections.ICollection.IsSynchronized
	{
		get
		{
			return false;
		}
	}
	
	/// <summary>
	/// This is static, so every collection instance returns the same SyncRoot object. Locking on it
	/// does not take the resource lock that the members use.
	/// </summary>
	private static readonly object fsyncRootLock = new Object();	
	object System.Collections.ICollection.SyncRoot
	{
		get
		{
			return fsyncRootLock;
		}
	}
	
	void ICollection<TdmsProperty>.Add(TdmsProperty value)
	{
		if(value == null)
		    throw ExceptionBuilderBase.ArgumentNull("value");

		lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
		{
			try
			{
				// The returned index is discarded, because ICollection<T>.Add returns void.
				Add(value);
			}
			finally
			{
				Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
			}
		}
	}	

	bool ICollection<TdmsProperty>.Remove(TdmsProperty value)
	{
		throw NationalInstruments.Tdms.Internal.ExceptionBuilder.MethodNotSupported();
	}
	
	bool ICollection<TdmsProperty>.IsReadOnly
	{
		get
		{
			return false;
		}
	}
	
	void ICollection<TdmsProperty>.Clear()
	{
		throw NationalInstruments.Tdms.Internal.ExceptionBuilder.MethodNotSupported();
	}
	#endregion

	#region Enumerators	
	/// <summary>
	/// This is an iterator, so nothing in its body runs until the first MoveNext. The lock is taken
	/// then and released in the finally block only when enumeration finishes or the enumerator is
	/// disposed. Count is read again on every pass, so the loop bound follows Add calls made on the
	/// same thread during enumeration.
	/// </summary>
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
		{
			try
			{
				for(int i = 0; i < Count; i++)
				{
					yield return this[i];
				}
			}
			finally
			{
				Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
			}
		}
	}

	/// <summary>
	/// This uses the same lazy lock pattern as the non-generic enumerator. The lock is acquired on
	/// the first MoveNext and released when the loop ends or Dispose runs the finally block.
	/// </summary>
	IEnumerator<TdmsProperty> IEnumerable<TdmsProperty>.GetEnumerator()
	{
		lock(Internal.ResourceLocks.GetLockObjectFor(ResourceNameToLock))
		{
			try
			{
				// Count and this[i] each re-enter the same resource lock. Monitor locks are
				// reentrant on the owning thread, so this nesting does not block.
				for(int i = 0; i < Count; i++)
				{
					yield return this[i];
				}
			}
			finally
			{
				Internal.ResourceLocks.UnlockOnObject(ResourceNameToLock);
			}
		}
	}
	#endregion
}
#endregion
#region interface ITdmsContainerObject
/// <summary>
/// Defines the properties for a container object. A container object contains child objects and has its own name, description and properties.
/// </summary>
/// <remarks>The implementer of this interface can be a file (<see cref="TdmsFile"/>) or a group (<see cref="TdmsChannelGroup">TDMS channel group</see>) or a channel (<see cref="TdmsChannel">TDMS channel</see>).</remarks>
public interface ITdmsContainerObject : ITdmsObject
{
	/// <summary>
	/// Returns the description for this object.
	/// </summary>
	string Description
	{
		get;
	}

	/// <summary>
	/// Returns the property collection for this object.
	/// </summary>
	/// <returns>The property collection of this object.</returns>
	TdmsPropertyCollection GetProperties();

	/// <summary>
	/// Returns child objects for this object.
	/// </summary>
	/// <returns>An object of type <see cref="IEnumerable"/> that can enumerates this object's children.</returns>
	IEnumerable<ITdmsContainerObject> GetChildren();
}
#endregion
#region interface ITdmsObject
/// <summary>
/// Defines a basic object for the channel hierarchy.
/// </summary>
/// <remarks><para>The TDMS channel hierarchy is based on the natural hierarchy of an object in which files contain groups, which in turn, contain channels.</para>
/// <para>Refer to the TDMS Channel Hierarchy topic for more information.</para></remarks>
public interface ITdmsObject
{
	/// <summary>
	/// Returns the name of this object.
	/// </summary>
	/// <returns>The name of this object.</returns>
	string Name
	{
		get;
	}

	/// <summary>Returns the parent for this object.</summary>
	/// <returns>The parent for this object.</returns>
	ITdmsContainerObject Parent
	{
		get;
	}
}
#endregion


}
namespace NationalInstruments.Tdms.Internal
{
/// <summary>
/// This struct has an explicit 16-byte layout: an unsigned 64-bit fraction at offset 0 and a signed
/// 64-bit seconds count at offset 8. The offsets fix the field order in memory regardless of how
/// the fields are declared.
/// </summary>
[System.Runtime.InteropServices.StructLayout(LayoutKind.Explicit)]
internal struct Timestamp 
{
	[FieldOffset(0)]
	public UInt64 Fraction;
	[FieldOffset(8)]
	public Int64 Seconds;
}
}
