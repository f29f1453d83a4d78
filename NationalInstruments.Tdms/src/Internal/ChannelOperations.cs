/*
 * Wraps native TDMS library calls for channel groups and channels: creating a channel, listing a
 * group's channels, setting and reading group properties, and appending sample arrays to several
 * channels in one call. Every operation makes a TdmsNativeMethods call and passes its integer
 * status to ExceptionBuilder.CheckErrorAndThrow, so native failures reach callers as exceptions
 * rather than return codes. The object-based SetGroupProperty and GetGroupProperty pick a strongly
 * typed overload from a System.Type, and each typed overload tags the value with a
 * TdmsPropertyDataType and shapes it for the native signature. Strings cross the boundary as
 * null-terminated UTF-8, and dates as Timestamp structs built by TdmsDataConverter. Unmanaged
 * pointer arrays that methods receive or build are released in finally blocks after conversion.
 */
using NationalInstruments.Tdms.Internal;
namespace NationalInstruments.Tdms.Internal
{
	/// <summary>
	/// Holds no fields, so every method depends only on its arguments and on the native state
	/// behind the handles it is given.
	/// </summary>
	internal static class ChannelOperations
	{
		/// <summary>
		/// Adds a channel under parentGroupHandle with the given data type, name, description and
		/// unit, then returns the handle the native call wrote to its out parameter. The status is
		/// checked before the return, so a failed call throws and the caller never receives the
		/// handle variable in whatever state the failed call left it.
		/// </summary>
		public static global::NationalInstruments.Tdms.Internal.ChannelHandle CreateChannel(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle parentGroupHandle, global::NationalInstruments.Tdms.TdmsDataType dataType, global::System.String tdmsName, global::System.String Description, global::System.String Unit){
			global::NationalInstruments.Tdms.Internal.ChannelHandle newChannelHandle;
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_AddChannel(parentGroupHandle, dataType, tdmsName, Description, Unit, out newChannelHandle);
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
			return newChannelHandle;
		}
		/// <summary>
		/// Reads the group's channel count from the native library at the moment of the call;
		/// GetChannels uses this value to size the pointer buffer for the query that follows.
		/// </summary>
		public static global::System.UInt32 GetChannelCount(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle parentGroupHandle){
			global::System.UInt32 numberOfChannels;
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_GetNumChannels(parentGroupHandle, out numberOfChannels);
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
			return numberOfChannels;
		}
		/// <summary>
		/// Lists the group's channels in two steps, first the count and then the pointers, so the
		/// buffer matches what the native side reported.
		/// </summary>
		public static global::NationalInstruments.Tdms.Internal.ChannelHandle[] GetChannels(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle parentGroupHandle){
			global::System.UInt32 numberOfChannels = global::NationalInstruments.Tdms.Internal.ChannelOperations.GetChannelCount(parentGroupHandle);
			// With no channels the native pointer query is skipped and a new empty array is
			// returned, so this path never asks GetChannelArray to fill a zero-length buffer.
			if (numberOfChannels == 0)
			{
				return new global::NationalInstruments.Tdms.Internal.ChannelHandle[0];
			}
			return global::NationalInstruments.Tdms.Internal.ChannelOperations.GetChannelArray(parentGroupHandle, numberOfChannels);
		}
		/// <summary>
		/// Fills a caller-sized buffer of raw native channel pointers and wraps each one in a
		/// ChannelHandle. numberOfChannels sets both the managed buffer length and the capacity
		/// passed to TDMS_GetChannels, so it should come from GetChannelCount on the same group; a
		/// count of 3 gives a 3-slot IntPtr array and a 3-element result.
		/// </summary>
		public static global::NationalInstruments.Tdms.Internal.ChannelHandle[] GetChannelArray(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle parentGroupHandle, global::System.UInt32 numberOfChannels){
			global::System.IntPtr[] channelHandlePtr = new global::System.IntPtr[numberOfChannels];
			// The count is converted to UIntPtr to match the native size parameter; the status is
			// checked before any pointer in the buffer is read.
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_GetChannels(parentGroupHandle, channelHandlePtr, (global::System.UIntPtr)numberOfChannels);
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
			// A second array of the same length holds the wrappers; the raw IntPtr buffer is only
			// used inside this method.
			global::NationalInstruments.Tdms.Internal.ChannelHandle[] channelHandles = new global::NationalInstruments.Tdms.Internal.ChannelHandle[numberOfChannels];
			for (uint i = 0; i < numberOfChannels; i++)
			{
				// Each wrapper receives the parent group's File along with its raw pointer, so
				// every returned channel handle is built with the same File as the group it was
				// listed from.
				channelHandles[i] = new global::NationalInstruments.Tdms.Internal.ChannelHandle(channelHandlePtr[i], parentGroupHandle.File);
			}
			return channelHandles;
		}
		/// <summary>
		/// Routes a boxed value to the typed overload chosen by type, not by the runtime type of
		/// value, except in the date branch. Each numeric and Boolean branch unboxes with a direct
		/// cast, which requires value to be boxed as exactly that type: a boxed Int32 passed with
		/// type Int64 throws InvalidCastException, and a null value in any of those branches throws
		/// NullReferenceException.
		/// </summary>
		public static void SetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, global::System.Type type, global::System.Object value){
			if (type == typeof(global::System.SByte))
			{
				global::System.SByte actualValue = (global::System.SByte)value;
				// Overload resolution on the local's static type selects the SByte overload below;
				// each branch relies on the same mechanism, so the local's declared type is what
				// decides which native tag is used.
				global::NationalInstruments.Tdms.Internal.ChannelOperations.SetGroupProperty(handle, name, actualValue);
            }
			else if (type == typeof(global::System.Byte))
			{
				global::System.Byte actualValue = (global::System.Byte)value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.SetGroupProperty(handle, name, actualValue);
            }
			else if (type == typeof(global::System.Int16))
			{
				global::System.Int16 actualValue = (global::System.Int16)value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.SetGroupProperty(handle, name, actualValue);
            }
			else if (type == typeof(global::System.UInt16))
			{
				global::System.UInt16 actualValue = (global::System.UInt16)value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.SetGroupProperty(handle, name, actualValue);
            }
			else if (type == typeof(global::System.Int32))
			{
				global::System.Int32 actualValue = (global::System.Int32)value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.SetGroupProperty(handle, name, actualValue);
            }
			else if (type == typeof(global::System.UInt32))
			{
				global::System.UInt32 actualValue = (global::System.UInt32)value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.SetGroupProperty(handle, name, actualValue);
            }
			else if (type == typeof(global::System.Int64))
			{
				global::System.Int64 actualValue = (global::System.Int64)value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.SetGroupProperty(handle, name, actualValue);
            }
			else if (type == typeof(global::System.UInt64))
			{
				global::System.UInt64 actualValue = (global::System.UInt64)value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.SetGroupProperty(handle, name, actualValue);
            }
			else if (type == typeof(global::System.Single))
			{
				global::System.Single actualValue = (global::System.Single)value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.SetGroupProperty(handle, name, actualValue);
            }
			else if (type == typeof(global::System.Double))
			{
				global::System.Double actualValue = (global::System.Double)value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.SetGroupProperty(handle, name, actualValue);
            }
			else if (type == typeof(global::System.String))
			{
				// The as operator yields null when value is not a string, and that null is handed
				// to the string overload instead of raising a cast error as the other branches
				// would.
				global::System.String actualValue = value as global::System.String;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.SetGroupProperty(handle, name, actualValue);
            }
			else if (type == typeof(global::System.Boolean))
			{
				global::System.Boolean actualValue = (global::System.Boolean)value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.SetGroupProperty(handle, name, actualValue);
            }
			else if (type == typeof(global::System.DateTime) || type == typeof(global::NationalInstruments.PrecisionDateTime))
			{
				if (value is global::System.DateTime)
				{
					global::System.DateTime actualValue = (global::System.DateTime)value;
					global::NationalInstruments.Tdms.Internal.ChannelOperations.SetGroupProperty(handle, name, actualValue);
                }
				else if (value is global::NationalInstruments.PrecisionDateTime)
				{
					global::NationalInstruments.PrecisionDateTime actualValue = (global::NationalInstruments.PrecisionDateTime)value;
					global::NationalInstruments.Tdms.Internal.ChannelOperations.SetGroupProperty(handle, name, actualValue);
                }
			}
			else
			{
				// Any other type, including a null type, fails every comparison above and ends
				// here, so an unmapped type raises an exception rather than being skipped.
				throw global::NationalInstruments.Tdms.Internal.ExceptionBuilder.UnknownDataType();
			}
		}
		/// <summary>
		/// Sets a 8-bit signed integer
		/// </summary>
		public static void SetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, global::System.SByte value){
			// The V entry point takes the value as a one-element array paired with the
			// TdmsPropertyDataType tag; the numeric overloads below repeat this pattern and differ
			// only in tag and element type.
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.SetChannelGroupPropertyV(handle, name, global::NationalInstruments.Tdms.TdmsPropertyDataType.Int8, new global::System.SByte[1] { value });
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Sets a 8-bit unsigned integer
		/// </summary>
		public static void SetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, global::System.Byte value){
			// Byte maps to the UInt8 tag, the unsigned counterpart of the Int8 overload above.
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.SetChannelGroupPropertyV(handle, name, global::NationalInstruments.Tdms.TdmsPropertyDataType.UInt8, new global::System.Byte[1] { value });
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Sets a 16-bit signed integer
		/// </summary>
		public static void SetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, global::System.Int16 value){
			// Int16 is sent under the Int16 tag as a one-element Int16 array, keeping the element
			// width equal to the tagged width.
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.SetChannelGroupPropertyV(handle, name, global::NationalInstruments.Tdms.TdmsPropertyDataType.Int16, new global::System.Int16[1] { value });
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Sets a 16-bit unsigned integer
		/// </summary>
		public static void SetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, global::System.UInt16 value){
			// UInt16 follows the same shape, so the tag and the element type always name the same
			// 16-bit unsigned width.
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.SetChannelGroupPropertyV(handle, name, global::NationalInstruments.Tdms.TdmsPropertyDataType.UInt16, new global::System.UInt16[1] { value });
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Sets a 32-bit signed integer
		/// </summary>
		public static void SetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, global::System.Int32 value){
			// Int32 values go out unchanged as a one-element Int32 array under the Int32 tag.
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.SetChannelGroupPropertyV(handle, name, global::NationalInstruments.Tdms.TdmsPropertyDataType.Int32, new global::System.Int32[1] { value });
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Sets a 32-bit unsigned integer
		/// </summary>
		public static void SetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, global::System.UInt32 value){
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.SetChannelGroupPropertyV(handle, name, global::NationalInstruments.Tdms.TdmsPropertyDataType.UInt32, new global::System.UInt32[1] { value });
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Sets a 64-bit signed integer
		/// </summary>
		public static void SetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, global::System.Int64 value){
			// The 64-bit overloads keep the full width in the array element, so no value is
			// narrowed on the way to the native call.
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.SetChannelGroupPropertyV(handle, name, global::NationalInstruments.Tdms.TdmsPropertyDataType.Int64, new global::System.Int64[1] { value });
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Sets a 64-bit unsigned integer
		/// </summary>
		public static void SetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, global::System.UInt64 value){
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.SetChannelGroupPropertyV(handle, name, global::NationalInstruments.Tdms.TdmsPropertyDataType.UInt64, new global::System.UInt64[1] { value });
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Sets a single-precision floating-point value
		/// </summary>
		public static void SetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, global::System.Single value){
			// The Single is widened to a Double array element while still tagged Float, so the
			// native call receives a double; float-to-double widening is exact, so 1.5f arrives as
			// 1.5.
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.SetChannelGroupPropertyV(handle, name, global::NationalInstruments.Tdms.TdmsPropertyDataType.Float, new global::System.Double[1] { value });
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Sets a double-precision floating-point value
		/// </summary>
		public static void SetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, global::System.Double value){
			// Double needs no widening; the element type and the tag are both double precision.
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.SetChannelGroupPropertyV(handle, name, global::NationalInstruments.Tdms.TdmsPropertyDataType.Double, new global::System.Double[1] { value });
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Sets a string value
		/// </summary>
		public static void SetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, global::System.String value){
			// Unlike the numeric overloads, both the property name and the value are encoded by
			// StringToNullTerminatedUtf8Bytes and sent through the Utf8 entry point, so non-ASCII
			// names and values cross the boundary as UTF-8 rather than as raw managed strings.
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_SetChannelGroupPropertyUtf8(handle, global::NationalInstruments.Tdms.Internal.TdmsDataConverter.StringToNullTerminatedUtf8Bytes(name), global::NationalInstruments.Tdms.TdmsPropertyDataType.String, global::NationalInstruments.Tdms.Internal.TdmsDataConverter.StringToNullTerminatedUtf8Bytes(value));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Sets a boolean value
		/// </summary>
		public static void SetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, global::System.Boolean value){
			// Convert.ToByte maps true to 1 and false to 0, and that single byte travels under the
			// Boolean tag.
			global::System.Byte tdmsValue = global::System.Convert.ToByte(value);
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.SetChannelGroupPropertyV(handle, name, global::NationalInstruments.Tdms.TdmsPropertyDataType.Boolean, new global::System.Byte[1] { tdmsValue });
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Sets a DateTime value
		/// </summary>
		public static void SetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, global::System.DateTime value){
			// The DateTime is first turned into a Timestamp by TdmsDataConverter and then sent
			// through SetChannelGroupProperty rather than the V entry point, still as a
			// one-element array under the DateTime tag.
			global::NationalInstruments.Tdms.Internal.Timestamp tdmsValue = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.DateTimeToTdmsDateTime(value);
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.SetChannelGroupProperty(handle, name, global::NationalInstruments.Tdms.TdmsPropertyDataType.DateTime, new global::NationalInstruments.Tdms.Internal.Timestamp[1]{tdmsValue});
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Sets a PrecisionDateTime value
		/// </summary>
		public static void SetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, global::NationalInstruments.PrecisionDateTime value){
			// PrecisionDateTime has its own converter but lands on the same DateTime tag, so a
			// property written by either date overload is stored with the same TDMS type.
			global::NationalInstruments.Tdms.Internal.Timestamp tdmsValue = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.PrecisionDateTimeToTdmsDateTime(value);
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.SetChannelGroupProperty(handle, name, global::NationalInstruments.Tdms.TdmsPropertyDataType.DateTime, new global::NationalInstruments.Tdms.Internal.Timestamp[1]{tdmsValue});
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Gets a value of the given type
		/// </summary>
		public static void GetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, global::System.Type type, global::System.DateTimeKind dateTimeKind, out System.Object actualValue){
			// Every branch below overwrites this and the unknown-type branch throws, so null is
			// only a starting value for the out parameter.
			actualValue = null;
			// Dispatch uses type alone; unlike the setter, DateTime and PrecisionDateTime get
			// separate branches, and dateTimeKind is forwarded only to those two.
			if (type == typeof(global::System.SByte))
			{
				global::System.SByte value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.GetGroupProperty(handle, name, out value);
				// Assigning to the object out parameter boxes the value, so the caller gets a
				// boxed instance of exactly the requested type.
				actualValue = value;
            }
			else if (type == typeof(global::System.Byte))
			{
				global::System.Byte value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.GetGroupProperty(handle, name, out value);
				actualValue = value;
            }
			else if (type == typeof(global::System.Int16))
			{
				global::System.Int16 value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.GetGroupProperty(handle, name, out value);
				actualValue = value;
            }
			else if (type == typeof(global::System.UInt16))
			{
				global::System.UInt16 value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.GetGroupProperty(handle, name, out value);
				actualValue = value;
            }
			else if (type == typeof(global::System.Int32))
			{
				global::System.Int32 value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.GetGroupProperty(handle, name, out value);
				actualValue = value;
            }
			else if (type == typeof(global::System.UInt32))
			{
				global::System.UInt32 value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.GetGroupProperty(handle, name, out value);
				actualValue = value;
            }
			else if (type == typeof(global::System.Int64))
			{
				global::System.Int64 value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.GetGroupProperty(handle, name, out value);
				actualValue = value;
            }
			else if (type == typeof(global::System.UInt64))
			{
				global::System.UInt64 value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.GetGroupProperty(handle, name, out value);
				actualValue = value;
            }
			else if (type == typeof(global::System.Single))
			{
				global::System.Single value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.GetGroupProperty(handle, name, out value);
				actualValue = value;
            }
			else if (type == typeof(global::System.Double))
			{
				global::System.Double value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.GetGroupProperty(handle, name, out value);
				actualValue = value;
            }
			else if (type == typeof(global::System.String))
			{
				global::System.String value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.GetGroupProperty(handle, name, out value);
				// A string read may return an empty string but is never boxed; the reference is
				// stored directly.
				actualValue = value;
            }
			else if (type == typeof(global::System.Boolean))
			{
				global::System.Boolean value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.GetGroupProperty(handle, name, out value);
				actualValue = value;
            }
			else if (type == typeof(global::System.DateTime))
			{
				global::System.DateTime value;
				// dateTimeKind reaches the converter that builds the DateTime from the stored
				// Timestamp.
				global::NationalInstruments.Tdms.Internal.ChannelOperations.GetGroupProperty(handle, name, dateTimeKind, out value);
				actualValue = value;
            }
			else if (type == typeof(global::NationalInstruments.PrecisionDateTime))
			{
				global::NationalInstruments.PrecisionDateTime value;
				global::NationalInstruments.Tdms.Internal.ChannelOperations.GetGroupProperty(handle, name, dateTimeKind, out value);
				// The PrecisionDateTime branch reads the same kind of stored Timestamp as the
				// DateTime branch and differs only in the result type.
				actualValue = value;
            }
			else
			{
				// As in the setter, an unmapped or null type throws after actualValue has been set
				// to null.
				throw global::NationalInstruments.Tdms.Internal.ExceptionBuilder.UnknownDataType();
			}
		}
		/// <summary>
		/// Gets a 8-bit signed integer
		/// </summary>
		public static void GetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, out global::System.SByte value){
			// The size argument tells the native call how many bytes the out variable holds;
			// sizeof(SByte) is 1, and the wider overloads below pass 2, 4 or 8 in the same way.
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_GetChannelGroupProperty(handle, name, out value, (global::System.UIntPtr)sizeof(global::System.SByte));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Gets a 8-bit unsigned integer
		/// </summary>
		public static void GetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, out global::System.Byte value){
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_GetChannelGroupProperty(handle, name, out value, (global::System.UIntPtr)sizeof(global::System.Byte));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Gets a 16-bit signed integer
		/// </summary>
		public static void GetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, out global::System.Int16 value){
			// sizeof(Int16) is 2, so the native call is told it may write two bytes into value.
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_GetChannelGroupProperty(handle, name, out value, (global::System.UIntPtr)sizeof(global::System.Int16));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Gets a 16-bit unsigned integer
		/// </summary>
		public static void GetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, out global::System.UInt16 value){
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_GetChannelGroupProperty(handle, name, out value, (global::System.UIntPtr)sizeof(global::System.UInt16));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Gets a 32-bit signed integer
		/// </summary>
		public static void GetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, out global::System.Int32 value){
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_GetChannelGroupProperty(handle, name, out value, (global::System.UIntPtr)sizeof(global::System.Int32));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Gets a 32-bit unsigned integer
		/// </summary>
		public static void GetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, out global::System.UInt32 value){
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_GetChannelGroupProperty(handle, name, out value, (global::System.UIntPtr)sizeof(global::System.UInt32));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Gets a 64-bit signed integer
		/// </summary>
		public static void GetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, out global::System.Int64 value){
			// sizeof(Int64) is 8, matching the eight-byte slot the native call writes into.
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_GetChannelGroupProperty(handle, name, out value, (global::System.UIntPtr)sizeof(global::System.Int64));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Gets a 64-bit unsigned integer
		/// </summary>
		public static void GetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, out global::System.UInt64 value){
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_GetChannelGroupProperty(handle, name, out value, (global::System.UIntPtr)sizeof(global::System.UInt64));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Gets a single-precision floating-point value
		/// </summary>
		public static void GetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, out global::System.Single value){
			// Unlike the setter, which widens a Single to a Double, this getter reads into a
			// four-byte float slot and passes sizeof(Single), which is 4.
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_GetChannelGroupProperty(handle, name, out value, (global::System.UIntPtr)sizeof(global::System.Single));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Gets a double-precision floating-point value
		/// </summary>
		public static void GetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, out global::System.Double value){
			// Double reads pass 8, the same width the Double setter writes.
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_GetChannelGroupProperty(handle, name, out value, (global::System.UIntPtr)sizeof(global::System.Double));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Gets a string value
		/// </summary>
		public static void GetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, out global::System.String value){
			// String reads take two native calls: the first reports the stored length into
			// bufferSize, and the second copies the bytes into a buffer sized from it.
			global::System.UInt32 bufferSize = 0;
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_GetChannelGroupStringPropertyLengthUtf8(handle, global::NationalInstruments.Tdms.Internal.TdmsDataConverter.StringToNullTerminatedUtf8Bytes(name), ref bufferSize));
			// One extra byte is allocated beyond the reported length, and the same length plus one
			// is passed as the buffer size below; a reported length of 5 gives a 6-byte buffer.
			var propertyValueBytes = new global::System.Byte[bufferSize + 1];
			// The name is encoded to UTF-8 again for this second call rather than reusing the
			// bytes from the length query.
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_GetChannelGroupPropertyUtf8(handle, global::NationalInstruments.Tdms.Internal.TdmsDataConverter.StringToNullTerminatedUtf8Bytes(name), propertyValueBytes, (global::System.UIntPtr)(bufferSize + 1)));
			// Utf8BytesToString decodes the filled buffer into the managed string returned through
			// value.
			value = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.Utf8BytesToString(propertyValueBytes);
		}
		/// <summary>
		/// Gets a boolean value
		/// </summary>
		public static void GetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, out global::System.Boolean value){
			global::System.Byte tdmsValue;
			// The Boolean is fetched as a single byte, the same width the Boolean setter writes.
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_GetChannelGroupProperty(handle, name, out tdmsValue, (global::System.UIntPtr)sizeof(global::System.Byte));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
			// Convert.ToBoolean treats any nonzero byte as true, so a stored 1 or 2 both read back
			// as true and only 0 reads back as false.
			value = global::System.Convert.ToBoolean(tdmsValue);
		}
		/// <summary>
		/// Gets a DateTime value
		/// </summary>
		public static void GetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, global::System.DateTimeKind dateTimeKind, out global::System.DateTime value){
			global::NationalInstruments.Tdms.Internal.Timestamp tdmsValue;
			// The size argument here is zero rather than the size of a Timestamp, unlike the
			// numeric getters.
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_GetChannelGroupProperty(handle, name, out tdmsValue, (global::System.UIntPtr)0);
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
			// dateTimeKind is handed to the converter that turns the Timestamp into the returned
			// DateTime.
			value = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.TdmsDateTimeToDateTime(tdmsValue, dateTimeKind);
		}
		/// <summary>
		/// Gets a PrecisionDateTime value
		/// </summary>
		public static void GetGroupProperty(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name, global::System.DateTimeKind dateTimeKind, out global::NationalInstruments.PrecisionDateTime value){
			global::NationalInstruments.Tdms.Internal.Timestamp tdmsValue;
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_GetChannelGroupProperty(handle, name, out tdmsValue, (global::System.UIntPtr)0);
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
			// Reads the Timestamp exactly as the DateTime overload does; only this final
			// conversion differs.
			value = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.TdmsDateTimeToPrecisionDateTime(tdmsValue, dateTimeKind);
		}
		/// <summary>
		/// Reports presence through an int flag that the native call sets by reference. found
		/// starts at 0, so the result stays false unless the call writes a nonzero value, and a
		/// failing status throws instead of returning false.
		/// </summary>
		public static global::System.Boolean GroupPropertyExists(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name){
			var found = 0;
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_ChannelGroupPropertyExists(handle, name, ref found);
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
			return global::System.Convert.ToBoolean(found);
		}
		public static global::System.UInt32 GetGroupPropertyCount(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle){
			// Starts at zero and is passed by reference for the native call to fill;
			// GetAllGroupPropertyNames and GetAllGroupProperties size their buffers from this
			// value.
			global::System.UInt32 numberOfProperties = 0;
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_GetNumChannelGroupProperties(handle, ref numberOfProperties);
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
			return numberOfProperties;
		}
		/// <summary>
		/// Returns the TdmsPropertyDataType the native library reports for the named property; a
		/// failing status throws instead of returning a type.
		/// </summary>
		public static global::NationalInstruments.Tdms.TdmsPropertyDataType GetGroupPropertyType(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String name){
			global::NationalInstruments.Tdms.TdmsPropertyDataType type;
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_GetChannelGroupPropertyType(handle, name, out type);
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
			return type;
		}
		/// <summary>
		/// Reads every property name and type of the group in one native call. The count is taken
		/// first to size both arrays, and the values argument is null so only names and types are
		/// requested. Names come back as unmanaged UTF-8 pointers that are decoded to managed
		/// strings and then released.
		/// </summary>
		public static void GetAllGroupPropertyNames(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, out global::System.String[] names, out global::NationalInstruments.Tdms.TdmsPropertyDataType[] types){
			var numberOfProperties = GetGroupPropertyCount(handle);
			global::System.IntPtr[] namesPointer = new global::System.IntPtr[numberOfProperties];
			types = new global::NationalInstruments.Tdms.TdmsPropertyDataType[numberOfProperties];
			// types is filled in place by this call and returned without further conversion; only
			// the names need decoding.
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_GetAllChannelGroupPropertiesInternalUtf8(handle, (global::System.UIntPtr)numberOfProperties, namesPointer, types, null);
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
			// Decoding is wrapped so each returned pointer is passed to TDMS_FreeMemory even if
			// conversion throws; if the native call itself fails, the throw above happens before
			// this block and this loop does not run.
			try
			{
				names = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.IntPtrArrayToUtf8EncodedStringArray (namesPointer);
			}
			finally
			{
				// The loop covers every slot of namesPointer, one TDMS_FreeMemory call per
				// pointer.
				for (int i = 0; i < namesPointer.Length; i++)
				{
					global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_FreeMemory(namesPointer[i]);
				}
			}
		}
		/// <summary>
		/// Mirrors GetAllGroupPropertyNames but requests values instead of names: the names
		/// argument is null and valuesPointer receives one unmanaged pointer per property.
		/// IntPtrPropertyArrayToObjectArray decodes each pointer using the types entry at the same
		/// index, with dateTimeKind applied to date values.
		/// </summary>
		public static void GetAllGroupProperties(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.DateTimeKind dateTimeKind, out global::System.Object[] values){
			var numberOfProperties = GetGroupPropertyCount (handle);
			var types = new global::NationalInstruments.Tdms.TdmsPropertyDataType[numberOfProperties];
			var valuesPointer = new global::System.IntPtr[numberOfProperties];
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_GetAllChannelGroupPropertiesInternalUtf8(handle, (global::System.UIntPtr)numberOfProperties, null, types, valuesPointer);
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
			try
			{
				values = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.IntPtrPropertyArrayToObjectArray (valuesPointer, types, dateTimeKind);
			}
			finally
			{
				// Every value pointer is released through TDMS_FreeMemory whether decoding
				// succeeds or throws.
				for (int i = 0; i < valuesPointer.Length; i++)
				{
					global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_FreeMemory(valuesPointer[i]);
				}
			}
		}
		/// <summary>
		/// Fetches only the named properties. The count comes from names.Length, so a null array
		/// throws NullReferenceException before any native call, and an empty array sends a count
		/// of zero. Name buffers are built here and released by Utf8Memory, while value pointers
		/// are released through TDMS_FreeMemory, so two try/finally levels handle each set
		/// separately.
		/// </summary>
		public static void GetGroupPropertiesByName(global::NationalInstruments.Tdms.Internal.ChannelGroupHandle handle, global::System.String[] names, global::System.DateTimeKind dateTimeKind, out global::System.Object[] values){
			var numberOfProperties = (uint)names.Length;
			var types = new global::NationalInstruments.Tdms.TdmsPropertyDataType[numberOfProperties];
			var valuesPointer = new global::System.IntPtr[numberOfProperties];
			// Built before the outer try, so once this line succeeds the outer finally always has
			// the name buffers to release.
			var namesPointer = TdmsDataConverter.StringArrayToUtf8EncodedIntPtrArray(names);
			try
			{
				int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_GetChannelGroupPropertiesInternalUtf8(handle, (global::System.UIntPtr)numberOfProperties, namesPointer, types, valuesPointer);
				global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
				// The inner finally frees the value pointers first and the outer finally then
				// releases the name buffers, so an exception from decoding still frees both sets.
				try
				{
					values = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.IntPtrPropertyArrayToObjectArray(valuesPointer, types, dateTimeKind);
				}
				finally
				{
					for (int i = 0; i < valuesPointer.Length; i++)
					{
						global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_FreeMemory(valuesPointer[i]);
					}
				}
			}
			finally
			{
				// CleanupMemoryArray releases the UTF-8 name buffers built above, and runs even
				// when the native call reports an error.
				global::NationalInstruments.Tdms.Internal.Utf8Memory.CleanupMemoryArray(namesPointer);
			}
		}
		/// <summary>
		/// Writes one flat array of samples to several channels in one native call. The handles
		/// become raw pointers, and the handle count and the sample count are sent as separate
		/// values, with layout passed through unchanged. Three handles and 300 sbytes send 3 and
		/// 300. async is sent as 1 for true and 0 for false through Convert.ToInt32.
		/// </summary>
		public static void AppendDataValues(global::NationalInstruments.Tdms.Internal.ChannelHandle[] handles, global::System.SByte[] data, global::NationalInstruments.Tdms.TdmsDataLayout layout, global::System.Boolean async)
		{
			var handlePointers = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.ChannelHandleArrayToIntPtrArray (handles);
			// The sample count passed is data.Length, the whole array's length, not a per-channel
			// figure.
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_AppendDataValuesMultiChannel (handlePointers, (System.UIntPtr)((uint)handles.Length), data, (System.UIntPtr)((uint)data.Length), layout, global::System.Convert.ToInt32(async));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Same call shape as the SByte overload; the Byte array goes to the native call as it is,
		/// with no conversion step.
		/// </summary>
		public static void AppendDataValues(global::NationalInstruments.Tdms.Internal.ChannelHandle[] handles, global::System.Byte[] data, global::NationalInstruments.Tdms.TdmsDataLayout layout, global::System.Boolean async)
		{
			var handlePointers = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.ChannelHandleArrayToIntPtrArray (handles);
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_AppendDataValuesMultiChannel (handlePointers, (System.UIntPtr)((uint)handles.Length), data, (System.UIntPtr)((uint)data.Length), layout, global::System.Convert.ToInt32(async));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Int16 and the integer overloads that follow differ from the SByte overload only in
		/// element type; each passes its array and its length directly.
		/// </summary>
		public static void AppendDataValues(global::NationalInstruments.Tdms.Internal.ChannelHandle[] handles, global::System.Int16[] data, global::NationalInstruments.Tdms.TdmsDataLayout layout, global::System.Boolean async)
		{
			var handlePointers = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.ChannelHandleArrayToIntPtrArray (handles);
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_AppendDataValuesMultiChannel (handlePointers, (System.UIntPtr)((uint)handles.Length), data, (System.UIntPtr)((uint)data.Length), layout, global::System.Convert.ToInt32(async));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		public static void AppendDataValues(global::NationalInstruments.Tdms.Internal.ChannelHandle[] handles, global::System.UInt16[] data, global::NationalInstruments.Tdms.TdmsDataLayout layout, global::System.Boolean async)
		{
			var handlePointers = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.ChannelHandleArrayToIntPtrArray (handles);
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_AppendDataValuesMultiChannel (handlePointers, (System.UIntPtr)((uint)handles.Length), data, (System.UIntPtr)((uint)data.Length), layout, global::System.Convert.ToInt32(async));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		public static void AppendDataValues(global::NationalInstruments.Tdms.Internal.ChannelHandle[] handles, global::System.Int32[] data, global::NationalInstruments.Tdms.TdmsDataLayout layout, global::System.Boolean async)
		{
			var handlePointers = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.ChannelHandleArrayToIntPtrArray (handles);
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_AppendDataValuesMultiChannel (handlePointers, (System.UIntPtr)((uint)handles.Length), data, (System.UIntPtr)((uint)data.Length), layout, global::System.Convert.ToInt32(async));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		public static void AppendDataValues(global::NationalInstruments.Tdms.Internal.ChannelHandle[] handles, global::System.UInt32[] data, global::NationalInstruments.Tdms.TdmsDataLayout layout, global::System.Boolean async)
		{
			var handlePointers = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.ChannelHandleArrayToIntPtrArray (handles);
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_AppendDataValuesMultiChannel (handlePointers, (System.UIntPtr)((uint)handles.Length), data, (System.UIntPtr)((uint)data.Length), layout, global::System.Convert.ToInt32(async));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		public static void AppendDataValues(global::NationalInstruments.Tdms.Internal.ChannelHandle[] handles, global::System.Int64[] data, global::NationalInstruments.Tdms.TdmsDataLayout layout, global::System.Boolean async)
		{
			var handlePointers = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.ChannelHandleArrayToIntPtrArray (handles);
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_AppendDataValuesMultiChannel (handlePointers, (System.UIntPtr)((uint)handles.Length), data, (System.UIntPtr)((uint)data.Length), layout, global::System.Convert.ToInt32(async));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		public static void AppendDataValues(global::NationalInstruments.Tdms.Internal.ChannelHandle[] handles, global::System.UInt64[] data, global::NationalInstruments.Tdms.TdmsDataLayout layout, global::System.Boolean async)
		{
			var handlePointers = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.ChannelHandleArrayToIntPtrArray (handles);
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_AppendDataValuesMultiChannel (handlePointers, (System.UIntPtr)((uint)handles.Length), data, (System.UIntPtr)((uint)data.Length), layout, global::System.Convert.ToInt32(async));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Single samples are passed as a float array; unlike the Single property setter, no
		/// widening to double happens here.
		/// </summary>
		public static void AppendDataValues(global::NationalInstruments.Tdms.Internal.ChannelHandle[] handles, global::System.Single[] data, global::NationalInstruments.Tdms.TdmsDataLayout layout, global::System.Boolean async)
		{
			var handlePointers = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.ChannelHandleArrayToIntPtrArray (handles);
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_AppendDataValuesMultiChannel (handlePointers, (System.UIntPtr)((uint)handles.Length), data, (System.UIntPtr)((uint)data.Length), layout, global::System.Convert.ToInt32(async));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Double samples pass straight through with their array length as the count.
		/// </summary>
		public static void AppendDataValues(global::NationalInstruments.Tdms.Internal.ChannelHandle[] handles, global::System.Double[] data, global::NationalInstruments.Tdms.TdmsDataLayout layout, global::System.Boolean async)
		{
			var handlePointers = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.ChannelHandleArrayToIntPtrArray (handles);
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_AppendDataValuesMultiChannel (handlePointers, (System.UIntPtr)((uint)handles.Length), data, (System.UIntPtr)((uint)data.Length), layout, global::System.Convert.ToInt32(async));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Each string is copied to an unmanaged UTF-8 buffer and the array of those pointers goes
		/// to the Utf8 entry point; the count is still data.Length, one entry per string.
		/// </summary>
		public static void AppendDataValues(global::NationalInstruments.Tdms.Internal.ChannelHandle[] handles, global::System.String[] data, global::NationalInstruments.Tdms.TdmsDataLayout layout, global::System.Boolean async)
		{
			var handlePointers = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.ChannelHandleArrayToIntPtrArray (handles);
			var strings = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.StringArrayToUtf8EncodedIntPtrArray (data);
			// The string buffers are released in finally, so a failing status from the native call
			// still frees them before the exception propagates.
			try
			{
				int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_AppendDataValuesMultiChannelUtf8(handlePointers, (System.UIntPtr)((uint)handles.Length), strings, (System.UIntPtr)((uint)data.Length), layout, global::System.Convert.ToInt32 (async));
				global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow (error);
			}
			finally
			{
				global::NationalInstruments.Tdms.Internal.Utf8Memory.CleanupMemoryArray (strings);
			}
		}
		/// <summary>
		/// Booleans are converted to a byte array by DataConverter before the call, but the count
		/// still comes from the original data.Length.
		/// </summary>
		public static void AppendDataValues(global::NationalInstruments.Tdms.Internal.ChannelHandle[] handles, global::System.Boolean[] data, global::NationalInstruments.Tdms.TdmsDataLayout layout, global::System.Boolean async)
		{
			var handlePointers = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.ChannelHandleArrayToIntPtrArray (handles);
			var convertedData = DataConverter.Convert<byte[]>(data);
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_AppendDataValuesMultiChannel (handlePointers, (System.UIntPtr)((uint)handles.Length), convertedData, (System.UIntPtr)((uint)data.Length), layout, global::System.Convert.ToInt32(async));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// Each DateTime becomes a Timestamp before the call; the count is read from the source
		/// array, data, rather than from the converted one.
		/// </summary>
		public static void AppendDataValues(global::NationalInstruments.Tdms.Internal.ChannelHandle[] handles, global::System.DateTime[] data, global::NationalInstruments.Tdms.TdmsDataLayout layout, global::System.Boolean async)
		{
			var handlePointers = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.ChannelHandleArrayToIntPtrArray (handles);
			var convertedData = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.DateTimeArrayToTdmsDateTimeArray(data);
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_AppendDataValuesMultiChannel (handlePointers, (System.UIntPtr)((uint)handles.Length), convertedData, (System.UIntPtr)((uint)data.Length), layout, global::System.Convert.ToInt32(async));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
		/// <summary>
		/// PrecisionDateTime values use their own array converter to Timestamp and otherwise follow
		/// the DateTime overload, including taking the count from data.
		/// </summary>
		public static void AppendDataValues(global::NationalInstruments.Tdms.Internal.ChannelHandle[] handles, global::NationalInstruments.PrecisionDateTime[] data, global::NationalInstruments.Tdms.TdmsDataLayout layout, global::System.Boolean async)
		{
			var handlePointers = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.ChannelHandleArrayToIntPtrArray (handles);
			var convertedData = global::NationalInstruments.Tdms.Internal.TdmsDataConverter.PrecisionDateTimeArrayToTdmsDateTimeArray(data);
			int error = global::NationalInstruments.Tdms.Internal.TdmsNativeMethods.TDMS_AppendDataValuesMultiChannel (handlePointers, (System.UIntPtr)((uint)handles.Length), convertedData, (System.UIntPtr)((uint)data.Length), layout, global::System.Convert.ToInt32(async));
			global::NationalInstruments.Tdms.Internal.ExceptionBuilder.CheckErrorAndThrow(error);
		}
	}
}
