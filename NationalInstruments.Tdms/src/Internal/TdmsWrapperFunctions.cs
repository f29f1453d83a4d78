/*
 * Wraps native TDMS library calls for a single channel: writing and reading typed sample arrays,
 * setting and getting typed properties, and querying counts, data types and property lists. Each
 * wrapper first converts managed values into the form the native call takes: UTF-8 byte arrays or
 * pointer arrays for strings, bytes for booleans, and Timestamp structures for date-time values.
 * It then calls TdmsNativeMethods and hands the integer code to
 * ExceptionBuilder.CheckErrorAndThrow, so failures surface as exceptions. Memory the native side
 * returns is freed with TDMS_FreeMemory in finally blocks, and memory allocated here is freed with
 * Utf8Memory or Marshal.FreeHGlobal. ChannelGroupHandle and ChannelHandle are SafeHandles that
 * pair a native pointer with their owning file handle and close it under a lock keyed by that
 * file's name.
 */
using NationalInstruments.Common.Internal;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using System.Security;
using System.Text;

namespace NationalInstruments.Tdms.Internal
{
	/// <summary>
	/// Holds no state: every method takes the ChannelHandle it acts on, so the wrappers can be
	/// called in any order on an open handle.
	/// </summary>
	internal static class ChannelApi
	{
		#region Data Write Functions

		/// <summary>
		/// The count passed is data.Length, an element count rather than a byte count, and
		/// appendData goes over as 1 or 0 through Convert.ToInt32. A null array throws
		/// NullReferenceException at data.Length, before the native call is made.
		/// </summary>
		public static void AppendData(ChannelHandle handle, sbyte[] data, bool appendData)
		{
			int errorCode = TdmsNativeMethods.TDMS_AppendDataValues(handle, data, (UIntPtr)data.Length, Convert.ToInt32(appendData));
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		/// <summary>
		/// Same pattern as the sbyte overload; the numeric overloads through double differ only in
		/// element type, which selects the matching native marshaling overload.
		/// </summary>
		public static void AppendData(ChannelHandle handle, byte[] data, bool appendData)
		{
			int errorCode = TdmsNativeMethods.TDMS_AppendDataValues(handle, data, (UIntPtr)data.Length, Convert.ToInt32(appendData));
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void AppendData(ChannelHandle handle, Int16[] data, bool appendData)
		{
			int errorCode = TdmsNativeMethods.TDMS_AppendDataValues(handle, data, (UIntPtr)data.Length, Convert.ToInt32(appendData));
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void AppendData(ChannelHandle handle, UInt16[] data, bool appendData)
		{
			int errorCode = TdmsNativeMethods.TDMS_AppendDataValues(handle, data, (UIntPtr)data.Length, Convert.ToInt32(appendData));
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void AppendData(ChannelHandle handle, Int32[] data, bool appendData)
		{
			int errorCode = TdmsNativeMethods.TDMS_AppendDataValues(handle, data, (UIntPtr)data.Length, Convert.ToInt32(appendData));
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void AppendData(ChannelHandle handle, UInt32[] data, bool appendData)
		{
			int errorCode = TdmsNativeMethods.TDMS_AppendDataValues(handle, data, (UIntPtr)data.Length, Convert.ToInt32(appendData));
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void AppendData(ChannelHandle handle, Int64[] data, bool appendData)
		{
			int errorCode = TdmsNativeMethods.TDMS_AppendDataValues(handle, data, (UIntPtr)data.Length, Convert.ToInt32(appendData));
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void AppendData(ChannelHandle handle, UInt64[] data, bool appendData)
		{
			int errorCode = TdmsNativeMethods.TDMS_AppendDataValues(handle, data, (UIntPtr)data.Length, Convert.ToInt32(appendData));
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void AppendData(ChannelHandle handle, float[] data, bool appendData)
		{
			int errorCode = TdmsNativeMethods.TDMS_AppendDataValues(handle, data, (UIntPtr)data.Length, Convert.ToInt32(appendData));
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void AppendData(ChannelHandle handle, double[] data, bool appendData)
		{
			int errorCode = TdmsNativeMethods.TDMS_AppendDataValues(handle, data, (UIntPtr)data.Length, Convert.ToInt32(appendData));
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		/// <summary>
		/// Each string is copied into an unmanaged UTF-8 buffer, one pointer per element. The
		/// finally frees those buffers whether the native call succeeds, fails or the error check
		/// throws.
		/// </summary>
		public static void AppendData(ChannelHandle handle, string[] data, bool appendData)
		{
			IntPtr[] unmanagedStrings = TdmsDataConverter.StringArrayToUtf8EncodedIntPtrArray(data);
			try
			{
				ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_AppendDataValuesUtf8(handle, unmanagedStrings, (UIntPtr)unmanagedStrings.Length, Convert.ToInt32(appendData)));
			}
			finally
			{
				Utf8Memory.FreeStringArray(unmanagedStrings);
			}
		}

		/// <summary>
		/// Booleans go over as one byte per value, converted by DataConverter; the count is taken
		/// from the converted byte array.
		/// </summary>
		public static void AppendData(ChannelHandle handle, bool[] data, bool appendData)
		{
			byte[] boolArray = DataConverter.Convert<byte[]>(data);
			int errorCode = TdmsNativeMethods.TDMS_AppendDataValues(handle, boolArray, (UIntPtr)boolArray.Length, Convert.ToInt32(appendData));
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		/// <summary>
		/// Each DateTime is converted to a native Timestamp before the write, and the count passed
		/// is that of the converted array.
		/// </summary>
		public static void AppendData(ChannelHandle handle, DateTime[] data, bool appendData)
		{
			Timestamp[] dataConverted = TdmsDataConverter.DateTimeArrayToTdmsDateTimeArray(data);
			int errorCode = TdmsNativeMethods.TDMS_AppendDataValues(handle, dataConverted, (UIntPtr)dataConverted.Length, Convert.ToInt32(appendData));
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		/// <summary>
		/// Same as the DateTime overload, with each PrecisionDateTime converted to a Timestamp.
		/// </summary>
		public static void AppendData(ChannelHandle handle, PrecisionDateTime[] data, bool appendData)
		{
			Timestamp[] dataConverted = TdmsDataConverter.PrecisionDateTimeArrayToTdmsDateTimeArray(data);
			int errorCode = TdmsNativeMethods.TDMS_AppendDataValues(handle, dataConverted, (UIntPtr)dataConverted.Length, Convert.ToInt32(appendData));
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		#endregion Data Write Functions

		#region Data Read Functions

		/// <summary>
		/// The output array is allocated with numberOfValues elements before the call and filled in
		/// place by the native reader, starting at startIndex. For example, startIndex 100 with
		/// numberOfValues 50 asks for 50 values beginning at position 100; numberOfValues 0 gives
		/// an empty array.
		/// </summary>
		public static void GetData(ChannelHandle handle, UInt64 startIndex, UInt32 numberOfValues, out sbyte[] data)
		{
			data = new sbyte[numberOfValues];
			int errorCode = TdmsNativeMethods.TDMS_GetDataValuesEx(handle, startIndex, (UIntPtr)numberOfValues, data);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void GetData(ChannelHandle handle, UInt64 startIndex, UInt32 numberOfValues, out byte[] data)
		{
			data = new byte[numberOfValues];
			int errorCode = TdmsNativeMethods.TDMS_GetDataValuesEx(handle, startIndex, (UIntPtr)numberOfValues, data);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void GetData(ChannelHandle handle, UInt64 startIndex, UInt32 numberOfValues, out Int16[] data)
		{
			data = new Int16[numberOfValues];
			int errorCode = TdmsNativeMethods.TDMS_GetDataValuesEx(handle, startIndex, (UIntPtr)numberOfValues, data);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void GetData(ChannelHandle handle, UInt64 startIndex, UInt32 numberOfValues, out UInt16[] data)
		{
			data = new UInt16[numberOfValues];
			int errorCode = TdmsNativeMethods.TDMS_GetDataValuesEx(handle, startIndex, (UIntPtr)numberOfValues, data);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void GetData(ChannelHandle handle, UInt64 startIndex, UInt32 numberOfValues, out Int32[] data)
		{
			data = new Int32[numberOfValues];
			int errorCode = TdmsNativeMethods.TDMS_GetDataValuesEx(handle, startIndex, (UIntPtr)numberOfValues, data);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void GetData(ChannelHandle handle, UInt64 startIndex, UInt32 numberOfValues, out UInt32[] data)
		{
			data = new UInt32[numberOfValues];
			int errorCode = TdmsNativeMethods.TDMS_GetDataValuesEx(handle, startIndex, (UIntPtr)numberOfValues, data);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void GetData(ChannelHandle handle, UInt64 startIndex, UInt32 numberOfValues, out Int64[] data)
		{
			data = new Int64[numberOfValues];
			int errorCode = TdmsNativeMethods.TDMS_GetDataValuesEx(handle, startIndex, (UIntPtr)numberOfValues, data);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void GetData(ChannelHandle handle, UInt64 startIndex, UInt32 numberOfValues, out UInt64[] data)
		{
			data = new UInt64[numberOfValues];
			int errorCode = TdmsNativeMethods.TDMS_GetDataValuesEx(handle, startIndex, (UIntPtr)numberOfValues, data);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void GetData(ChannelHandle handle, UInt64 startIndex, UInt32 numberOfValues, out float[] data)
		{
			data = new float[numberOfValues];
			int errorCode = TdmsNativeMethods.TDMS_GetDataValuesEx(handle, startIndex, (UIntPtr)numberOfValues, data);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void GetData(ChannelHandle handle, UInt64 startIndex, UInt32 numberOfValues, out double[] data)
		{
			data = new double[numberOfValues];
			int errorCode = TdmsNativeMethods.TDMS_GetDataValuesEx(handle, startIndex, (UIntPtr)numberOfValues, data);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		/// <summary>
		/// The native reader fills unmanagedStrings with one pointer per value, each pointing to
		/// UTF-8 text it allocated. Those pointers are decoded into managed strings, and every slot
		/// is then released with TDMS_FreeMemory in the finally, including when the error check or
		/// the decoding throws.
		/// </summary>
		public static void GetData(ChannelHandle handle, UInt64 startIndex, UInt32 numberOfValues, out string[] data)
		{
			IntPtr[] unmanagedStrings = new IntPtr[numberOfValues];

			try
			{
				int errorCode = TdmsNativeMethods.TDMS_GetDataValuesExUtf8(handle, startIndex, (UIntPtr)numberOfValues, unmanagedStrings);
				ExceptionBuilder.CheckErrorAndThrow(errorCode);

				data = TdmsDataConverter.IntPtrArrayToUtf8EncodedStringArray(unmanagedStrings);
			}
			finally
			{
				// Walks the full requested length, not a count of values actually read, so every
				// slot the native call may have filled is released.
				for (int i = 0; i < unmanagedStrings.Length; i++)
				{
					TdmsNativeMethods.TDMS_FreeMemory(unmanagedStrings[i]);
				}
			}
		}

		/// <summary>
		/// Values are read as raw bytes and converted to bool only after the error check passes.
		/// </summary>
		public static void GetData(ChannelHandle handle, UInt64 startIndex, UInt32 numberOfValues, out bool[] data)
		{
			byte[] boolArray = new byte[numberOfValues];
			int errorCode = TdmsNativeMethods.TDMS_GetDataValuesEx(handle, startIndex, (UIntPtr)numberOfValues, boolArray);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
			data = DataConverter.Convert<bool[]>(boolArray);
		}

		/// <summary>
		/// The unmanaged buffer holds numberOfValues Timestamp structures: its byte size is
		/// numberOfValues times the marshaled size of Timestamp, computed in UInt32 and cast to
		/// int. For example, 1000 values need 1000 times that size.
		/// </summary>
		public static void GetData(ChannelHandle handle, UInt64 startIndex, UInt32 numberOfValues, DateTimeKind dateTimeKind, out DateTime[] data)
		{
			// We don't have a marshaling type for DateTime structures, so we can't use the normal kind of marshaling that we do when reading these data types.
			// Instead, we'll allocate the memory ourselves and pass it to the function.

			IntPtr timeStructPointer = Marshal.AllocHGlobal((int)(numberOfValues * (UInt32)Marshal.SizeOf(typeof(Timestamp))));
			// Once the buffer exists, the try ensures FreeHGlobal runs even if the native read,
			// the error check or the conversion throws. The converter reads numberOfValues
			// structures out of the buffer and applies dateTimeKind to each result.
			try
			{
				int errorCode = TdmsNativeMethods.TDMS_GetDataValuesEx(handle, startIndex, (UIntPtr)numberOfValues, timeStructPointer);
				ExceptionBuilder.CheckErrorAndThrow(errorCode);

				data = TdmsDataConverter.IntPtrToDateTimeArray(timeStructPointer, numberOfValues, dateTimeKind);
			}
			finally
			{
				Marshal.FreeHGlobal(timeStructPointer);
			}
		}

		/// <summary>
		/// Same buffer handling as the DateTime overload; only the final conversion differs,
		/// producing PrecisionDateTime values.
		/// </summary>
		public static void GetData(ChannelHandle handle, UInt64 startIndex, UInt32 numberOfValues, DateTimeKind dateTimeKind, out PrecisionDateTime[] data)
		{
			// We don't have a marshaling type for DateTime structures, so we can't use the normal kind of marshaling that we do when reading these data types.
			// Instead, we'll allocate the memory ourselves and pass it to the function.

			IntPtr timeStructPointer = Marshal.AllocHGlobal((int)(numberOfValues* (UInt32)Marshal.SizeOf(typeof(Timestamp))));
			try
			{
				int errorCode = TdmsNativeMethods.TDMS_GetDataValuesEx(handle, startIndex, (UIntPtr)numberOfValues, timeStructPointer);
				ExceptionBuilder.CheckErrorAndThrow(errorCode);

				data = TdmsDataConverter.IntPtrToPrecisionDateTimeArray(timeStructPointer, numberOfValues, dateTimeKind);
			}
			finally
			{
				Marshal.FreeHGlobal(timeStructPointer);
			}
		}

		#endregion Data Read Functions

		#region Property Write Functions

		// Simplified writing wrappers
		public static void SetChannelProperty(ChannelHandle handle, string propertyName, Type type, object value)
		{
			// Dispatches on the declared type, not on the runtime type of value, and unboxes with
			// a cast. A boxed Int32 passed with typeof(Int64) therefore throws
			// InvalidCastException, while typeof(UInt16) with a boxed UInt16 reaches the UInt16
			// overload.
			if (type == typeof(sbyte))
			{
				SetChannelProperty(handle, propertyName, (sbyte)value);
			}
			else if (type == typeof(byte))
			{
				SetChannelProperty(handle, propertyName, (byte)value);
			}
			else if (type == typeof(Int16))
			{
				SetChannelProperty(handle, propertyName, (Int16)value);
			}
			else if (type == typeof(UInt16))
			{
				SetChannelProperty(handle, propertyName, (UInt16)value);
			}
			else if (type == typeof(Int32))
			{
				SetChannelProperty(handle, propertyName, (Int32)value);
			}
			else if (type == typeof(UInt32))
			{
				SetChannelProperty(handle, propertyName, (UInt32)value);
			}
			else if (type == typeof(Int64))
			{
				SetChannelProperty(handle, propertyName, (Int64)value);
			}
			else if (type == typeof(UInt64))
			{
				SetChannelProperty(handle, propertyName, (UInt64)value);
			}
			else if (type == typeof(float))
			{
				SetChannelProperty(handle, propertyName, (float)value);
			}
			else if (type == typeof(double))
			{
				SetChannelProperty(handle, propertyName, (double)value);
			}
			else if (type == typeof(string))
			{
				// The as cast yields null for a value that is not a string instead of throwing.
				SetChannelProperty(handle, propertyName, value as string);
			}
			else if (type == typeof(bool))
			{
				SetChannelProperty(handle, propertyName, (bool)value);
			}
			else if (type == typeof(DateTime) || type == typeof(PrecisionDateTime))
			{
				// DateTime and PrecisionDateTime share one branch and are told apart by the
				// runtime type of value. A value of any other type matches neither test, so
				// nothing is written and nothing is thrown.
				if (value is DateTime)
				{
					SetChannelProperty(handle, propertyName, (DateTime)value);
				}
				else if (value is PrecisionDateTime)
				{
					SetChannelProperty(handle, propertyName, (PrecisionDateTime)value);
				}
			}
			else
			{
				// Rejects any type other than the eight integer types, float, double, string, bool
				// and the two date-time types.
				throw ExceptionBuilder.UnknownDataType();
			}
		}

		/// <summary>
		/// Each scalar is sent as a one-element array together with the TdmsPropertyDataType tag
		/// that tells the native side how to interpret it.
		/// </summary>
		public static void SetChannelProperty(ChannelHandle handle, string propertyName, sbyte data)
		{
			int errorCode = TdmsNativeMethods.SetChannelPropertyV(handle, propertyName, TdmsPropertyDataType.Int8, new sbyte[] { data });
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void SetChannelProperty(ChannelHandle handle, string propertyName, byte data)
		{
			int errorCode = TdmsNativeMethods.SetChannelPropertyV(handle, propertyName, TdmsPropertyDataType.UInt8, new byte[] { data });
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void SetChannelProperty(ChannelHandle handle, string propertyName, Int16 data)
		{
			int errorCode = TdmsNativeMethods.SetChannelPropertyV(handle, propertyName, TdmsPropertyDataType.Int16, new Int16[] { data });
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void SetChannelProperty(ChannelHandle handle, string propertyName, UInt16 data)
		{
			int errorCode = TdmsNativeMethods.SetChannelPropertyV(handle, propertyName, TdmsPropertyDataType.UInt16, new UInt16[] { data });
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void SetChannelProperty(ChannelHandle handle, string propertyName, Int32 data)
		{
			int errorCode = TdmsNativeMethods.SetChannelPropertyV(handle, propertyName, TdmsPropertyDataType.Int32, new Int32[] { data });
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void SetChannelProperty(ChannelHandle handle, string propertyName, UInt32 data)
		{
			int errorCode = TdmsNativeMethods.SetChannelPropertyV(handle, propertyName, TdmsPropertyDataType.UInt32, new UInt32[] { data });
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void SetChannelProperty(ChannelHandle handle, string propertyName, Int64 data)
		{
			int errorCode = TdmsNativeMethods.SetChannelPropertyV(handle, propertyName, TdmsPropertyDataType.Int64, new Int64[] { data });
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void SetChannelProperty(ChannelHandle handle, string propertyName, UInt64 data)
		{
			int errorCode = TdmsNativeMethods.SetChannelPropertyV(handle, propertyName, TdmsPropertyDataType.UInt64, new UInt64[] { data });
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void SetChannelProperty(ChannelHandle handle, string propertyName, float data)
		{
			int errorCode = TdmsNativeMethods.SetChannelPropertyV(handle, propertyName, TdmsPropertyDataType.Float, new double[] { data });
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void SetChannelProperty(ChannelHandle handle, string propertyName, double data)
		{
			int errorCode = TdmsNativeMethods.SetChannelPropertyV(handle, propertyName, TdmsPropertyDataType.Double, new double[] { data });
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		/// <summary>
		/// Both the property name and the value are converted to null-terminated UTF-8 byte arrays
		/// and sent through the UTF-8 entry point with the String tag.
		/// </summary>
		public static void SetChannelProperty(ChannelHandle handle, string propertyName, string data)
		{
			int errorCode = TdmsNativeMethods.TDMS_SetChannelPropertyUtf8(handle, TdmsDataConverter.StringToNullTerminatedUtf8Bytes(propertyName), TdmsPropertyDataType.String, TdmsDataConverter.StringToNullTerminatedUtf8Bytes(data));
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		/// <summary>
		/// Booleans are stored as one byte: Convert.ToByte gives 1 for true and 0 for false.
		/// </summary>
		public static void SetChannelProperty(ChannelHandle handle, string propertyName, bool data)
		{
			byte booleanData = Convert.ToByte(data);

			int errorCode = TdmsNativeMethods.SetChannelPropertyV(handle, propertyName, TdmsPropertyDataType.Boolean, new byte[] { booleanData });
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		/// <summary>
		/// The value is converted to one Timestamp and written with the DateTime tag through
		/// SetChannelProperty rather than SetChannelPropertyV.
		/// </summary>
		public static void SetChannelProperty(ChannelHandle handle, string propertyName, DateTime data)
		{
			Timestamp tdmsDateTime = TdmsDataConverter.DateTimeToTdmsDateTime(data);

			int errorCode = TdmsNativeMethods.SetChannelProperty(handle, propertyName, TdmsPropertyDataType.DateTime, new Timestamp[] { tdmsDateTime });
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		/// <summary>
		/// Same as the DateTime overload, with the PrecisionDateTime converted to a Timestamp
		/// first.
		/// </summary>
		public static void SetChannelProperty(ChannelHandle handle, string propertyName, PrecisionDateTime data)
		{
			Timestamp tdmsDateTime = TdmsDataConverter.PrecisionDateTimeToTdmsDateTime(data);

			int errorCode = TdmsNativeMethods.SetChannelProperty(handle, propertyName, TdmsPropertyDataType.DateTime, new Timestamp[] { tdmsDateTime });
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		#endregion Property Write Functions

		#region Property Read Functions

		// Simplified reading wrappers
		public static void GetChannelProperty(ChannelHandle handle, string propertyName, Type type, DateTimeKind dateTimeKind, out object value)
		{
			// Every branch below either assigns value or throws, so this null is never returned to
			// the caller.
			value = null;

			// Mirrors the dispatch in SetChannelProperty: the requested type picks the typed
			// overload and the result is boxed into value. Only the two date-time branches use
			// dateTimeKind.
			if (type == typeof(sbyte))
			{
				sbyte propertyValue;
				GetChannelProperty(handle, propertyName, out propertyValue);
				value = propertyValue;
			}
			else if (type == typeof(byte))
			{
				byte propertyValue;
				GetChannelProperty(handle, propertyName, out propertyValue);
				value = propertyValue;
			}
			else if (type == typeof(Int16))
			{
				Int16 propertyValue;
				GetChannelProperty(handle, propertyName, out propertyValue);
				value = propertyValue;
			}
			else if (type == typeof(UInt16))
			{
				UInt16 propertyValue;
				GetChannelProperty(handle, propertyName, out propertyValue);
				value = propertyValue;
			}
			else if (type == typeof(Int32))
			{
				Int32 propertyValue;
				GetChannelProperty(handle, propertyName, out propertyValue);
				value = propertyValue;
			}
			else if (type == typeof(UInt32))
			{
				UInt32 propertyValue;
				GetChannelProperty(handle, propertyName, out propertyValue);
				value = propertyValue;
			}
			else if (type == typeof(Int64))
			{
				Int64 propertyValue;
				GetChannelProperty(handle, propertyName, out propertyValue);
				value = propertyValue;
			}
			else if (type == typeof(UInt64))
			{
				UInt64 propertyValue;
				GetChannelProperty(handle, propertyName, out propertyValue);
				value = propertyValue;
			}
			else if (type == typeof(float))
			{
				float propertyValue;
				GetChannelProperty(handle, propertyName, out propertyValue);
				value = propertyValue;
			}
			else if (type == typeof(double))
			{
				double propertyValue;
				GetChannelProperty(handle, propertyName, out propertyValue);
				value = propertyValue;
			}
			else if (type == typeof(string))
			{
				string propertyValue;
				GetChannelProperty(handle, propertyName, out propertyValue);
				value = propertyValue;
			}
			else if (type == typeof(bool))
			{
				Boolean propertyValue;
				GetChannelProperty(handle, propertyName, out propertyValue);
				value = propertyValue;
			}
			else if (type == typeof(DateTime))
			{
				DateTime propertyValue;
				GetChannelProperty(handle, propertyName, dateTimeKind, out propertyValue);
				value = propertyValue;
			}
			else if (type == typeof(PrecisionDateTime))
			{
				PrecisionDateTime propertyValue;
				GetChannelProperty(handle, propertyName, dateTimeKind, out propertyValue);
				value = propertyValue;
			}
			else
			{
				throw ExceptionBuilder.UnknownDataType();
			}
		}

		/// <summary>
		/// The last argument is the size in bytes of the receiving variable: 1 here, 2 for the
		/// 16-bit types, 4 for the 32-bit types and float, and 8 for the 64-bit types and double.
		/// </summary>
		public static void GetChannelProperty(ChannelHandle handle, string propertyName, out sbyte data)
		{
			int errorCode = TdmsNativeMethods.TDMS_GetChannelProperty(handle, propertyName, out data, (UIntPtr)1);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void GetChannelProperty(ChannelHandle handle, string propertyName, out byte data)
		{
			int errorCode = TdmsNativeMethods.TDMS_GetChannelProperty(handle, propertyName, out data, (UIntPtr)1);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void GetChannelProperty(ChannelHandle handle, string propertyName, out Int16 data)
		{
			int errorCode = TdmsNativeMethods.TDMS_GetChannelProperty(handle, propertyName, out data, (UIntPtr)2);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void GetChannelProperty(ChannelHandle handle, string propertyName, out UInt16 data)
		{
			int errorCode = TdmsNativeMethods.TDMS_GetChannelProperty(handle, propertyName, out data, (UIntPtr)2);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void GetChannelProperty(ChannelHandle handle, string propertyName, out Int32 data)
		{
			int errorCode = TdmsNativeMethods.TDMS_GetChannelProperty(handle, propertyName, out data, (UIntPtr)4);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void GetChannelProperty(ChannelHandle handle, string propertyName, out UInt32 data)
		{
			int errorCode = TdmsNativeMethods.TDMS_GetChannelProperty(handle, propertyName, out data, (UIntPtr)4);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void GetChannelProperty(ChannelHandle handle, string propertyName, out Int64 data)
		{
			int errorCode = TdmsNativeMethods.TDMS_GetChannelProperty(handle, propertyName, out data, (UIntPtr)8);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void GetChannelProperty(ChannelHandle handle, string propertyName, out UInt64 data)
		{
			int errorCode = TdmsNativeMethods.TDMS_GetChannelProperty(handle, propertyName, out data, (UIntPtr)8);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void GetChannelProperty(ChannelHandle handle, string propertyName, out float data)
		{
			int errorCode = TdmsNativeMethods.TDMS_GetChannelProperty(handle, propertyName, out data, (UIntPtr)4);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		public static void GetChannelProperty(ChannelHandle handle, string propertyName, out double data)
		{
			int errorCode = TdmsNativeMethods.TDMS_GetChannelProperty(handle, propertyName, out data, (UIntPtr)8);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
		}

		/// <summary>
		/// Makes two native calls: the first gets the stored string's UTF-8 length and the second
		/// reads into a buffer one byte longer. For example, a reported length of 5 gives a 6-byte
		/// buffer and a size argument of 6. The name is encoded afresh for each call.
		/// </summary>
		public static void GetChannelProperty(ChannelHandle handle, string propertyName, out string data)
		{
			UInt32 propertyLength = 0;
			ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_GetChannelStringPropertyLengthUtf8(handle, TdmsDataConverter.StringToNullTerminatedUtf8Bytes(propertyName), ref propertyLength));

			byte[] strData = new byte[propertyLength + 1];

			ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_GetChannelPropertyUtf8(handle, TdmsDataConverter.StringToNullTerminatedUtf8Bytes(propertyName), strData, (UIntPtr)(propertyLength + 1)));
			data = TdmsDataConverter.Utf8BytesToString(strData);
		}

		/// <summary>
		/// Read as a single byte and converted, so any nonzero byte yields true.
		/// </summary>
		public static void GetChannelProperty(ChannelHandle handle, string propertyName, out bool data)
		{
			byte boolProperty;
			int errorCode = TdmsNativeMethods.TDMS_GetChannelProperty(handle, propertyName, out boolProperty, (UIntPtr)1);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);

			data = Convert.ToBoolean(boolProperty);
		}

		/// <summary>
		/// The native call fills one Timestamp structure, which is converted to a DateTime of the
		/// requested dateTimeKind once the error check passes.
		/// </summary>
		public static void GetChannelProperty(ChannelHandle handle, string propertyName, DateTimeKind dateTimeKind, out DateTime data)
		{
			Timestamp tdmsTimeStruct;
			int errorCode = TdmsNativeMethods.TDMS_GetChannelProperty(handle, propertyName, out tdmsTimeStruct, (UIntPtr)0);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);

			data = TdmsDataConverter.TdmsDateTimeToDateTime(tdmsTimeStruct, dateTimeKind);
		}

		/// <summary>
		/// Same as the DateTime overload, with the Timestamp converted to a PrecisionDateTime
		/// instead.
		/// </summary>
		public static void GetChannelProperty(ChannelHandle handle, string propertyName, DateTimeKind dateTimeKind, out PrecisionDateTime data)
		{
			Timestamp tdmsTimeStruct;
			int errorCode = TdmsNativeMethods.TDMS_GetChannelProperty(handle, propertyName, out tdmsTimeStruct, (UIntPtr)0);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);

			data = TdmsDataConverter.TdmsDateTimeToPrecisionDateTime(tdmsTimeStruct, dateTimeKind);
		}

		#endregion Property Read Functions

		/// <summary>
		/// Returns the number of values the native side reports for the channel; a failing call
		/// throws instead of returning a count.
		/// </summary>
		public static UInt64 GetNumDataValues(ChannelHandle handle)
		{
			UInt64 numDataValues;
			int returnCode = TdmsNativeMethods.TDMS_GetNumDataValues(handle, out numDataValues);
			ExceptionBuilder.CheckErrorAndThrow(returnCode);
			return numDataValues;
		}

		public static TdmsDataType GetDataType(ChannelHandle handle)
		{
			TdmsDataType dataType;
			int returnCode = TdmsNativeMethods.TDMS_GetDataType(handle, out dataType);
			// Unlike the other queries this one does not throw: any nonzero return code is
			// reported as (TdmsDataType)0, no declared type, so callers must treat 0 as a possible failure.
			return (returnCode == 0) ? dataType : (TdmsDataType)0;
		}

		/// <summary>
		/// Existence comes back as an int and any nonzero value means true. A failing query throws
		/// rather than returning false.
		/// </summary>
		public static bool ChannelPropertyExists(ChannelHandle handle, string propertyName)
		{
			int exists = 0;
			int errorCode = TdmsNativeMethods.TDMS_ChannelPropertyExists(handle, propertyName, ref exists);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);

			return Convert.ToBoolean(exists);
		}

		/// <summary>
		/// The count from this call sizes the arrays in both GetAllChannelProperties overloads.
		/// </summary>
		public static UInt32 GetNumChannelProperties(ChannelHandle handle)
		{
			UInt32 numberOfProperties = 0;
			int errorCode = TdmsNativeMethods.TDMS_GetNumChannelProperties(handle, ref numberOfProperties);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
			return numberOfProperties;
		}

		/// <summary>
		/// Returns the tag the native side holds for the property; that tag determines which typed
		/// GetChannelProperty overload matches the stored value.
		/// </summary>
		public static TdmsPropertyDataType GetChannelPropertyType(ChannelHandle handle, string propertyName)
		{
			TdmsPropertyDataType propertyType;
			int errorCode = TdmsNativeMethods.TDMS_GetChannelPropertyType(handle, propertyName, out propertyType);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
			return propertyType;
		}

		/// <summary>
		/// Gets the property count first and sizes both output arrays from it, so the native call
		/// fills that many names and types. Null is passed in the slot where the other overload
		/// takes a values array.
		/// </summary>
		public static void GetAllChannelProperties(ChannelHandle handle, out string[] propertyNames, out TdmsPropertyDataType[] propertyTypes)
		{
			UInt32 numberOfProperties = GetNumChannelProperties(handle);
			IntPtr[] unmanagedNames = new IntPtr[numberOfProperties];
			propertyTypes = new TdmsPropertyDataType[numberOfProperties];

			ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_GetAllChannelPropertiesInternalUtf8(handle, new UIntPtr(numberOfProperties), unmanagedNames, propertyTypes, null));

			// Each name pointer is decoded from UTF-8 and then freed with TDMS_FreeMemory in the
			// finally, even if decoding throws.
			try
			{
				propertyNames = TdmsDataConverter.IntPtrArrayToUtf8EncodedStringArray(unmanagedNames);
			}
			finally
			{
				for (int i = 0; i < unmanagedNames.Length; i++)
				{
					TdmsNativeMethods.TDMS_FreeMemory(unmanagedNames[i]);
				}
			}
		}

		/// <summary>
		/// Follows the same count-then-fetch pattern as the names overload, but passes null in the
		/// names slot and receives one native pointer per property value. The converter reads each
		/// pointer together with the parallel propertyTypes entry and applies dateTimeKind to
		/// date-time values.
		/// </summary>
		public static void GetAllChannelProperties(ChannelHandle handle, DateTimeKind dateTimeKind, out object[] channelPropertyObjects)
		{
			UInt32 numberOfProperties = GetNumChannelProperties(handle);
			TdmsPropertyDataType[] propertyTypes = new TdmsPropertyDataType[numberOfProperties];
			IntPtr[] unmanagedProperties = new IntPtr[numberOfProperties];

			ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_GetAllChannelPropertiesInternalUtf8(handle, new UIntPtr(numberOfProperties), null, propertyTypes, unmanagedProperties));

			try
			{
				channelPropertyObjects = TdmsDataConverter.IntPtrPropertyArrayToObjectArray(unmanagedProperties, propertyTypes, dateTimeKind);
			}
			finally
			{
				for (int i = 0; i < unmanagedProperties.Length; i++)
				{
					TdmsNativeMethods.TDMS_FreeMemory(unmanagedProperties[i]);
				}
			}
		}

		/// <summary>
		/// Looks up only the named properties, and two kinds of unmanaged memory with different
		/// owners are involved. The UTF-8 name buffers built here are freed with Utf8Memory in the
		/// outer finally, and the value pointers the native call returns are freed with
		/// TDMS_FreeMemory in the inner finally. The nesting releases the name buffers even when
		/// the native call fails.
		/// </summary>
		public static void GetChannelProperties(ChannelHandle handle, string[] propertyNames, DateTimeKind dateTimeKind, out object[] channelPropertyObjects)
		{
			// The types and values arrays are sized from the number of names requested, so one
			// result slot exists per name.
			UInt32 numberOfProperties = (UInt32)propertyNames.Length;
			TdmsPropertyDataType[] propertyTypes = new TdmsPropertyDataType[numberOfProperties];
			IntPtr[] unmanagedProperties = new IntPtr[numberOfProperties];
			IntPtr[] unmanagedStrings = TdmsDataConverter.StringArrayToUtf8EncodedIntPtrArray(propertyNames);

			try
			{
				ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_GetChannelPropertiesInternalUtf8(handle, new UIntPtr(numberOfProperties), unmanagedStrings, propertyTypes, unmanagedProperties));

				try
				{
					channelPropertyObjects = TdmsDataConverter.IntPtrPropertyArrayToObjectArray(unmanagedProperties, propertyTypes, dateTimeKind);
				}
				finally
				{
					for (int i = 0; i < unmanagedProperties.Length; i++)
					{
						TdmsNativeMethods.TDMS_FreeMemory(unmanagedProperties[i]);
					}
				}
			}
			finally
			{
				Utf8Memory.FreeStringArray(unmanagedStrings);
			}
		}

		#region Extra Fun Stuff

		/// <summary>
		/// Passes the type code as UInt32 and gets back a mapped code plus an int flag named
		/// reallocationNecessary. The flag is returned as a bool, nonzero meaning true, and the
		/// mapped code is cast back into result.
		/// </summary>
		public static bool ConvertToFullType(TdmsDataType dataType, out TdmsDataType result)
		{
			int reallocationNecessary;
			UInt32 intDataType;

			int errorCode = TdmsNativeMethods.TDMS_ConvertToFullType((UInt32)dataType, out intDataType, out reallocationNecessary);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
			result = (TdmsDataType)intDataType;

			return reallocationNecessary == 0 ? false : true;
		}

		/// <summary>
		/// Same as the TdmsDataType overload: both enums go to the same native function as UInt32
		/// codes and are cast back afterwards.
		/// </summary>
		public static bool ConvertToFullType(TdmsPropertyDataType dataType, out TdmsPropertyDataType result)
		{
			int reallocationNecessary;
			UInt32 propertyDataType;

			int errorCode = TdmsNativeMethods.TDMS_ConvertToFullType((UInt32)dataType, out propertyDataType, out reallocationNecessary);
			ExceptionBuilder.CheckErrorAndThrow(errorCode);
			result = (TdmsPropertyDataType)propertyDataType;

			return reallocationNecessary == 0 ? false : true;
		}

		#endregion Extra Fun Stuff
	}

	/// <summary>
	/// Owns a native channel-group pointer and keeps the TdmsFileHandle it belongs to, so that
	/// release can check the file is still valid and lock on the file's name.
	/// </summary>
	internal class ChannelGroupHandle : SafeHandle
	{
		/// <summary>
		/// Read during release for its validity and file name, and exposed through File.
		/// </summary>
		private TdmsFileHandle parent;

		/// <summary>
		/// Starts with a zero handle and ownsHandle set to true, so the runtime calls ReleaseHandle
		/// for it. The parameterless form is the one P/Invoke marshaling needs to create a
		/// SafeHandle.
		/// </summary>
		private ChannelGroupHandle()
			: base(IntPtr.Zero, true)
		{
			this.parent = null;
		}

		/// <summary>
		/// Wraps a pointer obtained elsewhere; a zero ptr leaves the handle invalid according to
		/// IsInvalid.
		/// </summary>
		internal ChannelGroupHandle(IntPtr ptr, TdmsFileHandle parent)
			: this()
		{
			base.SetHandle(ptr);
			this.parent = parent;
		}

		/// <summary>
		/// Zero is the only invalid value, and a SafeHandle reported invalid is never passed to
		/// ReleaseHandle.
		/// </summary>
		public override bool IsInvalid
		{
			get { return handle == IntPtr.Zero; }
		}

		internal TdmsFileHandle File
		{
			get
			{
				return parent;
			}
		}

		/// <summary>
		/// Closes the native group only when a parent exists and is still valid. Otherwise nothing
		/// is closed, errorCode stays 0 and the release reports success. The close runs under the
		/// ResourceLocks lock for the file name, with the matching ReleaseLock in the finally, and
		/// the stored pointer is zeroed afterwards.
		/// </summary>
		protected override bool ReleaseHandle()
		{
			int errorCode = 0;

			if ((parent != null) && (!parent.IsInvalid))
			{
				string name = parent.GetFileName();
				lock (ResourceLocks.GetLockForObject(name))
				{
					try
					{
						// HandleRef keeps this object reachable for the duration of the native
						// close call.
						HandleRef refThis = new HandleRef(this, this.handle);
						errorCode = TdmsNativeMethods.TDMS_CloseChannelGroup(refThis);
						this.handle = IntPtr.Zero;
					}
					finally
					{
						ResourceLocks.ReleaseLock(name);
					}
				}
			}

			// Negative codes count as failure; zero and positive codes, including the
			// skipped-close case, count as success.
			return (errorCode >= 0);
		}
	}

	/// <summary>
	/// Same ownership and release pattern as ChannelGroupHandle, but for a channel; it exposes its
	/// raw pointer instead of its parent file.
	/// </summary>
	internal class ChannelHandle : SafeHandle
	{
		private TdmsFileHandle parent;

		private ChannelHandle()
			: base(IntPtr.Zero, true)
		{
			this.parent = null;
		}

		internal ChannelHandle(IntPtr ptr, TdmsFileHandle parent)
			: this()
		{
			base.SetHandle(ptr);
			this.parent = parent;
		}

		public override bool IsInvalid
		{
			get { return handle == IntPtr.Zero; }
		}

		/// <summary>
		/// Closes through TDMS_CloseChannel under the same per-file-name lock. It returns true for
		/// codes of zero or above, including when no close is attempted because the parent is
		/// missing or invalid.
		/// </summary>
		protected override bool ReleaseHandle()
		{
			int errorCode = 0;
			if ((parent != null) && (!parent.IsInvalid))
			{
				string name = parent.GetFileName();
				lock (ResourceLocks.GetLockForObject(name))
				{
					try
					{
						HandleRef refThis = new HandleRef(this, this.handle);
						errorCode = TdmsNativeMethods.TDMS_CloseChannel(refThis);
						this.handle = IntPtr.Zero;
					}
					finally
					{
						ResourceLocks.ReleaseLock(name);
					}
				}
			}

			return (errorCode >= 0);
		}

		/// <summary>
		/// Returns the raw native pointer without adding a reference. The value is meaningful only
		/// while this handle is open, and it reads as zero after a release that closed it.
		/// </summary>
		public IntPtr GetPointer()
		{
			return this.handle;
		}
	}
}
