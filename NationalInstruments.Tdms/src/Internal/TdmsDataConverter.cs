using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace NationalInstruments.Tdms.Internal
{
    /// <summary>
    /// Data conversion utility to help convert objects between TDMS.NET and TDMS.
    /// </summary>
    internal class TdmsDataConverter
    {
        #region Internal constants

        private const string PathSeparator = "/";

        private const string NoTimeChannelPropertyValue = "none";
        private const string SingleTimeChannelPropertyValue = "one";
        private const string PairedTimeAndSampleChannelsPropertyValue = "multiple";

        private const string RelativeTimingPropertyValue = "relative";
        private const string AbsoluteTimingPropertyValue = "absolute";

        /// <summary>
        /// This accepts a file path, which may itself contain "/", followed by two non-empty segments
        /// with no "/" inside them. Group 1 is everything before the last segment, group 2 the file
        /// path, and group 3 the last segment.
        /// </summary>
        private const string FullNameMatcher = @"^((.+)/[^/]+)/([^/]+)$";

        // This is the chunk size modified from the chunking algorithm we use in LabVIEW.  It should not be customizable programmatically.
        private const long MaxChunkSize = 2000000000;           // 2000000000 bytes is 2 GB (approximately 6% smaller than supposed 32 bit size limits).
        // Datetime internal constants
        public static readonly double SecondsPerDateTimeTick = 100 * Math.Pow(10, -9);

        #endregion

        #region Constructor

        /// <summary>
        /// The private constructor prevents instances; every member is static.
        /// </summary>
        private TdmsDataConverter()
        {

        }

        #endregion

        #region TDMS.NET object full name generation

        /// <summary>
        /// Generates a TDMS.NET full name for a channel group.
        /// </summary>
        /// <param name="filePath">The file to attach the channel group to.</param>
        /// <param name="channelGroupName">The name of the channel group.</param>
        public static string CreateChannelGroupFullName(string filePath, string channelGroupName)
        {
            return CreateFullName(filePath, channelGroupName);
        }

        /// <summary>
        /// Generates a TDMS.NET full name for a channel.
        /// </summary>
        /// <param name="filePath">The file to attach the channel to.</param>
        /// <param name="channelGroupName">The channel group to attach the channel to.</param>
        /// <param name="channelName">The name of the channel.</param>
        public static string CreateChannelFullName(string filePath, string channelGroupName, string channelName)
        {
            return CreateFullName(filePath, channelGroupName, channelName);
        }

        /// <summary>
        /// Generates a TDMS.NET full name for a file property.
        /// </summary>
        /// <param name="filePath">The file to attach the property to.</param>
        /// <param name="propertyName">The name of the property.</param>
        public static string CreatePropertyFullName(string filePath, string propertyName)
        {
            return CreateFullName(filePath, propertyName);
        }

        /// <summary>
        /// Generates a TDMS.NET full name for a channel group property.
        /// </summary>
        /// <param name="filePath">The file the channel group's in.</param>
        /// <param name="channelGroupName">The channel group to attach the property to.</param>
        /// <param name="propertyName">The name of the property.</param>
        public static string CreatePropertyFullName(string filePath, string channelGroupName, string propertyName)
        {
            return CreateFullName(filePath, channelGroupName, propertyName);
        }

        /// <summary>
        /// Generates a TDMS.NET full name for a channel property.
        /// </summary>
        /// <param name="filePath">The file the channel group's in.</param>
        /// <param name="channelGroupName">The channel group the channel's in.</param>
        /// <param name="channelName">The channel to attach the property to.</param>
        /// <param name="propertyName">The name of the property.</param>
        public static string CreatePropertyFullName(string filePath, string channelGroupName, string channelName, string propertyName)
        {
            return CreateFullName(filePath, channelGroupName, channelName, propertyName);
        }

        /// <summary>
        /// Parses a channel's full name to generate its channel group's full name.
        /// </summary>
        /// <param name="channelFullName">The channel's full name.</param>
        public static string GetChannelGroupFullNameFromChannel(string channelFullName)
        {
            string groupFullName = string.Empty;
            // The file path is the first segment and may itself contain "/"; only the last two
            // segments are split off.
            Regex parser = new Regex(FullNameMatcher);
            
            // "f/g/c" yields "f/g". Input with fewer segments, or an empty group or channel segment,
            // does not match and leaves the result empty.
            Match match = parser.Match(channelFullName);
            if (match.Success)
            {
                // The 1st group is the group full name, see FullNameMatcher const for capture group indexing
                groupFullName = match.Groups[1].Value;
            }

            // An empty string here means the name was not a file path, group and channel.
            return groupFullName;
        }

        #endregion

        #region Object Path Utilities

        /// <summary>
        /// Segments are joined with PathSeparator and are neither escaped nor checked, so a segment
        /// containing "/" changes how GetChannelGroupFullNameFromChannel splits the result. Calling
        /// this with no segments returns an empty string.
        /// </summary>
        private static string CreateFullName(params string[] paths)
        {
            StringBuilder stringBuilder = new StringBuilder();
            bool firstTime = true;

            foreach (string path in paths)
            {
                if (!firstTime)
                {
                    stringBuilder.Append(PathSeparator);
                }

                firstTime = false;
                stringBuilder.Append(path);
            }

            return stringBuilder.ToString();
        }

        #endregion

        #region Waveform Layout conversions

        /// <summary>
        /// Converts the string-represented waveform layout type back into the enum.
        /// </summary>
        public static TdmsWaveformLayout StringToTdmsWaveformLayout(string waveformLayout)
        {
            switch (waveformLayout)
            {
                case NoTimeChannelPropertyValue:
                    return TdmsWaveformLayout.NoTimeChannel;
                case SingleTimeChannelPropertyValue:
                    return TdmsWaveformLayout.SingleTimeChannel;
                case PairedTimeAndSampleChannelsPropertyValue:
                    return TdmsWaveformLayout.PairedTimeAndSampleChannels;
                // Unknown or null text falls back to NoTimeChannel instead of throwing, unlike the
                // reverse conversion below.
                default:
                    return TdmsWaveformLayout.NoTimeChannel;
            }
        }

        /// <summary>
        /// Converts the waveform layout enum into its string representation for writing in a file.
        /// </summary>
        public static string TdmsWaveformLayoutToString(TdmsWaveformLayout waveformLayout)
        {
            switch (waveformLayout)
            {
                case TdmsWaveformLayout.NoTimeChannel:
                    return NoTimeChannelPropertyValue;
                case TdmsWaveformLayout.SingleTimeChannel:
                    return SingleTimeChannelPropertyValue;
                case TdmsWaveformLayout.PairedTimeAndSampleChannels:
                    return PairedTimeAndSampleChannelsPropertyValue;
                // Only the three known layouts have text forms, so the round trip through
                // StringToTdmsWaveformLayout is exact for them.
                default:
                    throw ExceptionBuilder.UnknownWaveformLayout();
            }
        }

        #endregion

        #region Waveform Timing conversions

        /// <summary>
        /// Converts the waveform timing enum into its string representation for writing in a file.
        /// </summary>
        public static string TdmsWaveformTimingTypeToString(TdmsWaveformTimingType timingType)
        {
            switch (timingType)
            {
                case TdmsWaveformTimingType.Relative:
                    return RelativeTimingPropertyValue;
                case TdmsWaveformTimingType.Absolute:
                    return AbsoluteTimingPropertyValue;
                default:
                    throw ExceptionBuilder.UnknownWaveformTimingType();
            }
        }

        #endregion

        #region Type Conversion methods

        /// <summary>
        /// Converts a TDMS datatype (as an Enum value) into .Net type to be used in conversions to Object array.
        /// </summary>
        /// <param name="dataType">TDMS datatype.</param>
        /// <returns>.Net datatype (as a Type object).</returns>
        public static Type TdmsPropertyDataTypeToType(TdmsPropertyDataType dataType)
        {
            switch (dataType)
            {
                case TdmsPropertyDataType.Int8:
                    return typeof(sbyte);
                case TdmsPropertyDataType.UInt8:
                    return typeof(byte);
                case TdmsPropertyDataType.Int16:
                    return typeof(Int16);
                case TdmsPropertyDataType.UInt16:
                    return typeof(UInt16);
                case TdmsPropertyDataType.Int32:
                    return typeof(Int32);
                case TdmsPropertyDataType.UInt32:
                    return typeof(UInt32);
                case TdmsPropertyDataType.Int64:
                    return typeof(Int64);
                case TdmsPropertyDataType.UInt64:
                    return typeof(UInt64);
                case TdmsPropertyDataType.Float:
                    return typeof(float);
                case TdmsPropertyDataType.Double:
                    return typeof(double);
                case TdmsPropertyDataType.String:
                    return typeof(string);
                case TdmsPropertyDataType.Boolean:
                    return typeof(bool);
                case TdmsPropertyDataType.DateTime:
                    return typeof(PrecisionDateTime);
                default:
                    throw ExceptionBuilder.UnsupportedTdmsDataType();
            }
        }

        /// <summary>
        /// Converts .Net string to null terminated UTF-8 byte array
        /// </summary>
        /// <param name="stringValue">.Net UTF-16 encoded string.</param>
        /// <returns>Null terminated Utf-8 encoded byte array.</returns>
        public static byte[] StringToNullTerminatedUtf8Bytes(string stringValue)
        {
            // Null and empty both become a single zero byte, so the callee always gets a
            // terminator.
            if (string.IsNullOrEmpty(stringValue))
            {
                return new byte[1];
            }

            // Appending "\0" before encoding puts the terminator at the end of the encoded bytes.
            // A string that already holds '\0' characters ends at the first one for a native
            // reader.
            return Encoding.UTF8.GetBytes(string.Concat(stringValue, "\0"));
        }

        /// <summary>
        /// Conversion from Utf8 Encoded byte array to .Net string.
        /// Note: Special consideration is that byte arrays coming from TDMS may have
        /// the null terminated character, as well as length > than the actual string length
        /// so in this method we ensure a "clean" string with no trailing characters. We do
        /// allow this as a method due to byte arrays potentially being larger than the string size.
        /// E.g. "Hello" is a 5 letter string, but the array may contain 10 slots so we strip
        /// out the unused indices from the string and trim off the possible null terminating character.
        /// </summary>
        /// <param name="utf8Bytes">Utf8 Encoded byte array.</param>
        /// <returns>.Net string</returns>
        public static string Utf8BytesToString(byte[] utf8Bytes)
        {
            if (utf8Bytes == null)
            {
                return string.Empty;
            }

            // Removes only trailing zero bytes. A zero in the middle stays in the string.
            return Encoding.UTF8.GetString(utf8Bytes).TrimEnd('\0');
        }

        /// <summary>
        /// Converts an array of intPtr objects into a .Net string array.
        /// </summary>
        /// <param name="intPtrArray">Array of pointers to the actual null terminated string data.</param>
        /// <returns> .Net string array.</returns>
        public static string[] IntPtrArrayToUtf8EncodedStringArray(IntPtr[] intPtrArray)
        {
            // A zero pointer in the input becomes a null entry, not an empty string.
            string[] stringArray = new string[intPtrArray.Length];

            for (int propertyIterator = 0; propertyIterator < intPtrArray.Length; propertyIterator++)
            {
                stringArray[propertyIterator] = IntPtrToUtf8EncodedString(intPtrArray[propertyIterator]);
            }

            return stringArray;
        }

        /// <summary>
        /// Converts a .Net string array into an intPtr array where each array element is
        /// an intPtr pointing to a Utf8 encoded string in unmanaged memory
        /// </summary>
        /// <param name="stringArray">.Net string array</param>
        /// <returns>An intPtr array referencing unmanaged strings</returns>
        public static IntPtr[] StringArrayToUtf8EncodedIntPtrArray(string[] stringArray)
        {
            // Each element is a separate AllocHGlobal block that the caller must free one by one.
            IntPtr[] intPtrArray = new IntPtr[stringArray.Length];

            for (int propertyIterator = 0; propertyIterator < stringArray.Length; propertyIterator++)
            {
                intPtrArray[propertyIterator] = StringToUtf8EncodedIntPtr(stringArray[propertyIterator]);
            }

            return intPtrArray;
        }

        /// <summary>
        /// Converts a .Net string into an intPtr pointing to a Utf8 encoded string in unmanaged Memory
        /// </summary>
        /// <param name="stringValue">.Net string</param>
        /// <returns>An intPtr to the Utf8 encoded unmanaged string</returns>
        public static IntPtr StringToUtf8EncodedIntPtr(string stringValue)
        {
            // stringValue must not be null here, unlike StringToNullTerminatedUtf8Bytes.
            byte[] utf8Bytes = Encoding.UTF8.GetBytes(stringValue);
            // One extra byte holds the terminator. The memory comes from AllocHGlobal and is owned
            // by the caller, who must release it with Marshal.FreeHGlobal.
            IntPtr unmanagedStringPtr = Marshal.AllocHGlobal(utf8Bytes.Length + 1);
            Marshal.Copy(utf8Bytes, 0, unmanagedStringPtr, utf8Bytes.Length);
            Marshal.WriteByte(unmanagedStringPtr, utf8Bytes.Length, 0); // null terminate

            return unmanagedStringPtr;
        }

        /// <summary>
        /// Converts an intPtr array from TDMS into an object array of marshaled values
        /// that correlate to a .Net type as defined by the TDMS propertyDataType at the
        /// same zero-based index.  Obviously these two arrays must be the same length.
        /// For example, the 2nd IntPtr element points to an Int32, so convert it to
        /// an object containing the marshaled Int32 value, etc.
        /// </summary>
        /// <param name="intPtrValues">IntPtr array of values from the TDMS dll.</param>
        /// <param name="propertyDataTypes">TdmsPropertyDataType array of TDMS datatypes corresponding to each index in the intPtrValues array.</param>
        /// <param name="dateTimeKind">DateTimeKind to use for any PrecisionDateTime values.</param>
        /// <returns>Data converted to actual .Net types, stored in an opaque object array.</returns>
        public static object[] IntPtrPropertyArrayToObjectArray(IntPtr[] intPtrValues, TdmsPropertyDataType[] propertyDataTypes, DateTimeKind dateTimeKind)
        {
            // We have to marshal the types from their intPtrs to their correct .Net type, then convert that into
            // a generic object that all properties could set in the interface dictionary.
            object[] properties = new object[intPtrValues.Length];

            for (int i = 0; i < intPtrValues.Length; i++)
            {
                if (propertyDataTypes[i] == TdmsPropertyDataType.Int8)
                {
                    properties[i] = (sbyte)Marshal.PtrToStructure(intPtrValues[i], typeof(sbyte));
                }
                else if (propertyDataTypes[i] == TdmsPropertyDataType.UInt8)
                {
                    properties[i] = (byte)Marshal.PtrToStructure(intPtrValues[i], typeof(byte));
                }
                else if (propertyDataTypes[i] == TdmsPropertyDataType.Int16)
                {
                    properties[i] = (short)Marshal.PtrToStructure(intPtrValues[i], typeof(short));
                }
                else if (propertyDataTypes[i] == TdmsPropertyDataType.UInt16)
                {
                    properties[i] = (UInt16)Marshal.PtrToStructure(intPtrValues[i], typeof(UInt16));
                }
                else if (propertyDataTypes[i] == TdmsPropertyDataType.Int32)
                {
                    properties[i] = (Int32)Marshal.PtrToStructure(intPtrValues[i], typeof(Int32));
                }
                else if (propertyDataTypes[i] == TdmsPropertyDataType.UInt32)
                {
                    properties[i] = (UInt32)Marshal.PtrToStructure(intPtrValues[i], typeof(UInt32));
                }
                else if (propertyDataTypes[i] == TdmsPropertyDataType.Int64)
                {
                    properties[i] = (Int64)Marshal.PtrToStructure(intPtrValues[i], typeof(Int64));
                }
                else if (propertyDataTypes[i] == TdmsPropertyDataType.UInt64)
                {
                    properties[i] = (UInt64)Marshal.PtrToStructure(intPtrValues[i], typeof(UInt64));
                }
                else if (propertyDataTypes[i] == TdmsPropertyDataType.Float)
                {
                    properties[i] = (float)Marshal.PtrToStructure(intPtrValues[i], typeof(float));
                }
                else if (propertyDataTypes[i] == TdmsPropertyDataType.Double)
                {
                    properties[i] = (double)Marshal.PtrToStructure(intPtrValues[i], typeof(double));
                }
                else if (propertyDataTypes[i] == TdmsPropertyDataType.Boolean)
                {
                    // The value is read with the marshaller's default bool layout.
                    properties[i] = (bool)Marshal.PtrToStructure(intPtrValues[i], typeof(bool));
                }
                else if (propertyDataTypes[i] == TdmsPropertyDataType.String)
                {
                    properties[i] = IntPtrToUtf8EncodedString(intPtrValues[i]);
                }
                else if (propertyDataTypes[i] == TdmsPropertyDataType.DateTime)
                {
                    // Timestamps are read by value and are always treated as UTC before any Local
                    // conversion.
                    Timestamp tdmsDateTime = (Timestamp)Marshal.PtrToStructure(new IntPtr(intPtrValues[i].ToInt64()), typeof(Timestamp));
                    properties[i] = TdmsDateTimeToPrecisionDateTime(tdmsDateTime, dateTimeKind);
                }
                else
                {
                    // An unmatched type aborts the whole conversion; no partial array is returned.
                    throw ExceptionBuilder.UnknownDataType();
                }
            }

            return properties;
        }

        /// <summary>
        /// Converts a IntPtr to a Utf8 encoded string to a fully realized string object
        /// </summary>
        /// <param name="bufferPtr">IntPtr to memory buffer containing a Utf8 encoded string. MUST BE NULL TERMINATED!!</param>
        /// <returns>Utf16 encoded .Net string.</returns>
        public static string IntPtrToUtf8EncodedString(IntPtr bufferPtr)
        {
            string convertedString = null;

            // A zero pointer returns null rather than an empty string.
            if (bufferPtr != System.IntPtr.Zero)
            {
                List<byte> byteBuffer = new List<byte>();
                byte charByte = 0;
                int byteIndex = 0;

                // Reads byte by byte up to the first zero. Memory without a terminator is read
                // past its end.
                while ((charByte = Marshal.ReadByte(bufferPtr, byteIndex++)) != 0)
                {
                    byteBuffer.Add(charByte);
                }

                convertedString = Encoding.UTF8.GetString(byteBuffer.ToArray());
            }

            return convertedString;
        }

        /// <summary>
        /// Converts a IntPtr to a Utf8 encoded string to a fully realized string object
        /// </summary>
        /// <param name="bufferPtr">IntPtr to memory buffer containing a Utf8 encoded string.</param>
        /// <param name="bufferSize">Size of the memory buffer.</param>
        /// <returns>Utf16 encoded .Net string.</returns>
        public static string IntPtrToUtf8EncodedString(IntPtr bufferPtr, int bufferSize)
        {
            string convertedString = null;

            if (bufferPtr != System.IntPtr.Zero)
            {
                // Exactly bufferSize bytes are copied, and trailing zero padding is trimmed
                // afterwards.
                byte[] byteBuffer = new byte[bufferSize];

                Marshal.Copy(bufferPtr, byteBuffer, 0, bufferSize);

                convertedString = Encoding.UTF8.GetString(byteBuffer).TrimEnd('\0');
            }

            return convertedString;
        }

        #endregion

        #region DateTime Conversions

        /// <summary>
        /// Converts an IntPtr from TDMS into a .Net PrecisionDateTime object.
        /// </summary>
        /// <param name="intPtr">The IntPtr containing the TDMS DateTime structure. There are an array of TDMS DateTimes
        ///                      at this memory location along with extra padding due to the way the marshaller aligns structs.</param>
        /// <param name="numValues">The total number of TDMS DateTimes in this array.</param>
        /// <param name="dateTimeKind">The DateTimeKind of the PrecisionDateTimes which should be derived from the property field in the file or
        ///                            passed into the reader constructor.</param>
        /// <returns> Array of PrecisionDateTime.</returns>
        public static PrecisionDateTime[] IntPtrToPrecisionDateTimeArray(IntPtr intPtr, UInt32 numValues, DateTimeKind dateTimeKind)
        {
            // When numValues is zero, this returns an empty array and reads no memory.
            PrecisionDateTime[] precisionDateTimeArray = new PrecisionDateTime[numValues];

            for (UInt32 i = 0; i < numValues; i++)
            {
                // Elements are addressed at i times the marshalled size of Timestamp, so the
                // native array must use that same stride. The offset is computed in 64 bits so
                // large arrays do not wrap the address.
                Timestamp datetime = (Timestamp)Marshal.PtrToStructure(new IntPtr(intPtr.ToInt64() + (i * Marshal.SizeOf(typeof(Timestamp)))), typeof(Timestamp));
                precisionDateTimeArray[i] = TdmsDateTimeToPrecisionDateTime(datetime, dateTimeKind);
            }
            return precisionDateTimeArray;
        }

        /// <summary>
        /// Converts an IntPtr from TDMS into a .Net DateTime object.
        /// </summary>
        /// <param name="intPtr">The IntPtr containing the TDMS DateTime structure. There are an array of TDMS DateTimes
        ///                      at this memory location along with extra padding due to the way the marshaller aligns structs.</param>
        /// <param name="numValues">The total number of TDMS DateTimes in this array.</param>
        /// <param name="dateTimeKind">The DateTimeKind of the DataTimes which should be derived from the property field in the file or
        ///                            passed into the reader constructor.</param>
        /// <returns> Array of DateTime.</returns>
        public static DateTime[] IntPtrToDateTimeArray(IntPtr intPtr, UInt32 numValues, DateTimeKind dateTimeKind)
        {
            DateTime[] dateTimeArray = new DateTime[numValues];

            for (UInt32 i = 0; i < numValues; i++)
            {
                // This uses the same stride rule as IntPtrToPrecisionDateTimeArray.
                Timestamp datetime = (Timestamp)Marshal.PtrToStructure(new IntPtr(intPtr.ToInt64() + (i * Marshal.SizeOf(typeof(Timestamp)))), typeof(Timestamp));
                dateTimeArray[i] = TdmsDateTimeToDateTime(datetime, dateTimeKind);
            }
            return dateTimeArray;
        }

        /// <summary>
        /// Converts a .Net PrecisionDateTime array into a TDMS DateTime array to pass down to dll.
        /// </summary>
        /// <param name="precisionDateTimeArray">.Net PrecisionDateTime array.</param>
        /// <returns>TDMS DateTime structure array.</returns>
        public static Timestamp[] PrecisionDateTimeArrayToTdmsDateTimeArray(PrecisionDateTime[] precisionDateTimeArray)
        {
            Timestamp[] tdmsDateTimeArray = new Timestamp[precisionDateTimeArray.Length];

            for (int i = 0; i < tdmsDateTimeArray.Length; i++)
            {
                tdmsDateTimeArray[i] = PrecisionDateTimeToTdmsDateTime(precisionDateTimeArray[i]);
            }
            return tdmsDateTimeArray;
        }

        /// <summary>
        /// Converts a .Net DateTime array into a TDMS DateTime array to pass down to dll.
        /// </summary>
        /// <param name="dateTimeArray">.Net DateTime array.</param>
        /// <returns>TDMS DateTime structure array.</returns>
        public static Timestamp[] DateTimeArrayToTdmsDateTimeArray(DateTime[] dateTimeArray)
        {
            Timestamp[] tdmsDateTimeArray = new Timestamp[dateTimeArray.Length];

            for (int i = 0; i < tdmsDateTimeArray.Length; i++)
            {
                tdmsDateTimeArray[i] = DateTimeToTdmsDateTime(dateTimeArray[i]);
            }
            return tdmsDateTimeArray;
        }

        /// <summary>
        /// Converts a .Net PrecisionDateTime object into a TDMS DateTime structure.
        /// </summary>
        /// <param name="precisionDateTime">A .Net PrecisionDateTime struct.</param>
        /// <returns> TDMS DateTime struct.</returns>
        public static Timestamp PrecisionDateTimeToTdmsDateTime(PrecisionDateTime precisionDateTime)
        {
            Timestamp tdmsDateTime;
            Int64 fractionalPart;
            UInt64 wholePart;

            // Local values are converted to UTC first, so the stored timestamp is always
            // UTC-based. Unspecified values are passed through unchanged.
            if (precisionDateTime.Kind == DateTimeKind.Local)
            {
                precisionDateTime = precisionDateTime.ToUniversalTime();
            }

            precisionDateTime.ToLabViewTime(out fractionalPart, out wholePart);
            // The outputs of ToLabViewTime are passed through in their named order. Fraction takes
            // the unsigned part and Seconds the signed part, matching the types of the Timestamp
            // fields.
            tdmsDateTime.Fraction = wholePart;
            tdmsDateTime.Seconds = fractionalPart;
            return tdmsDateTime;
        }

        /// <summary>
        /// Converts a .Net DateTime object into a TDMS DateTime structure.
        /// </summary>
        /// <param name="dateTime">A .Net DateTime struct.</param>
        /// <returns> TDMS DateTime struct.</returns>
        public static Timestamp DateTimeToTdmsDateTime(DateTime dateTime)
        {
            Timestamp tdmsDateTime;
            Int64 fractionalPart;
            UInt64 wholePart;

            // Each DateTime tick is 100 ns, so the product is seconds since 0001-01-01. For
            // example, 10,000,000 ticks gives 1.0. Passing through a double limits this path to
            // double precision.
            double d = dateTime.Ticks * SecondsPerDateTimeTick;
            PrecisionDateTime precisionDateTime = new PrecisionDateTime(d, dateTime.Kind);

            if (precisionDateTime.Kind == DateTimeKind.Local)
            {
                precisionDateTime = precisionDateTime.ToUniversalTime();
            }

            precisionDateTime.ToLabViewTime(out fractionalPart, out wholePart);
            tdmsDateTime.Fraction = wholePart;
            tdmsDateTime.Seconds = fractionalPart;
            return tdmsDateTime;
        }

        /// <summary>
        /// Converts a TDMS DateTime struct into a .Net PrecisionDateTime struct.
        /// </summary>
        /// <param name="tdmsDateTime">The TDMS DateTime structure.</param>
        /// <param name="dateTimeKind">The DateTimeKind for the time in the PrecisionDateTime.</param>
        /// <returns> .Net PrecisionDateTime.</returns>
        public static PrecisionDateTime TdmsDateTimeToPrecisionDateTime(Timestamp tdmsDateTime,
                                                                        DateTimeKind dateTimeKind)
        {
            // The stored value is always read as UTC. Only the Local kind triggers a conversion;
            // Unspecified stays labelled Utc.
            PrecisionDateTime precisionDateTime = PrecisionDateTime.FromLabViewTime(tdmsDateTime.Seconds,
                                                                                    tdmsDateTime.Fraction, DateTimeKind.Utc);
            if (dateTimeKind == DateTimeKind.Local)
            {
                precisionDateTime = precisionDateTime.ToLocalTime();
            }

            return precisionDateTime;
        }

        /// <summary>
        /// Converts a TDMS DateTime struct into a .Net DateTime struct.
        /// </summary>
        /// <param name="tdmsDateTime">The TDMS DateTime structure.</param>
        /// <param name="dateTimeKind">The DateTimeKind for the time in the DateTime.</param>
        /// <returns> .Net DateTime.</returns>
        public static DateTime TdmsDateTimeToDateTime(Timestamp tdmsDateTime, DateTimeKind dateTimeKind)
        {
            PrecisionDateTime precisionDateTime = PrecisionDateTime.FromLabViewTime(tdmsDateTime.Seconds,
                                                                                    tdmsDateTime.Fraction, DateTimeKind.Utc);
            // The Local conversion happens after leaving PrecisionDateTime, so it uses the
            // DateTime rules.
            if (dateTimeKind == DateTimeKind.Local)
            {
                return precisionDateTime.ToDateTime().ToLocalTime();
            }

            return precisionDateTime.ToDateTime();
        }

        #endregion

        #region Channel Handle Conversions

        /// <summary>
        /// Converts channel handles into unmanaged TDMS channel handle pointers.
        /// </summary>
        /// <param name="channels">The channel handle array.</param>
        /// <returns>TDMS channel handle array.</returns>
        public static IntPtr[] ChannelHandleArrayToIntPtrArray(ChannelHandle[] channels)
        {
            IntPtr[] tdmsChannelHandles = new IntPtr[channels.Length];

            for (int i = 0; i < channels.Length; i++)
            {
                // Each handle must be non-null.
                tdmsChannelHandles[i] = channels[i].GetPointer();
            }

            return tdmsChannelHandles;
        }

        #endregion

        #region Chunking calculations

        /// <summary>
        /// NeedToChunk is a helper method for GetChunkSampleCount - basically
        /// it handles any overflow exceptions that get thrown, and
        /// by definition of this method if the calculation overflows
        /// then we need to chunk.
        /// </summary>
        private static bool NeedToChunk(int channelCount, uint dataCount, int dataTypeSize)
        {
            // Any overflow counts as needing a chunk, since the true size is then beyond any
            // single chunk.
            bool needToChunk = false;

            try
            {
                // int times uint is evaluated as long, so with positive sizes this product cannot
                // exceed the long range. The checked context and the catch below still treat any
                // overflow as needing a chunk.
                long totalDataWrittenPerIteration = checked(channelCount * dataCount * dataTypeSize);

                // The comparison is inclusive: a write of exactly MaxChunkSize bytes is chunked
                // too.
                if (totalDataWrittenPerIteration >= MaxChunkSize)
                {
                    needToChunk = true;
                }
            }
            catch (OverflowException)
            {
                needToChunk = true;
            }

            return needToChunk;
        }

        /// <summary>
        /// GetChunkSampleCount calculates iteratively to determine
        /// how many data points we can write per chunk while
        /// staying under MaxChunkSize.
        /// Defining this in the converter to keep all the chunking
        /// calculations together in one location.  Also makes it
        /// easy to modify, but still make it available to the file
        /// builder, the channel reader, and channel writers all
        /// through one source.
        /// </summary>
        public static int GetChunkSampleCount(int channelCount, uint dataCount, int dataTypeSize)
        {
            // Stays 0 if a single sample alone already reaches MaxChunkSize, because the loop then
            // breaks before counting any sample.
            int samplesPerChunk = 0;

            if (NeedToChunk(channelCount, dataCount, dataTypeSize))
            {
                long chunkIterator = 0;
                // This is the byte cost of one sample across all channels. It is computed in int
                // before widening to long.
                long totalDataWrittenPerIteration = channelCount * dataTypeSize;

                // This loop counts whole samples until adding one more would reach MaxChunkSize.
                // For example, 4 channels of 8-byte data cost 32 bytes per sample; the loop stops
                // at 1,999,999,968 bytes, giving 62,499,999 samples rather than 62,500,000.
                while (chunkIterator < MaxChunkSize)
                {
                    // Because this check uses >=, the chunk total always stays strictly below
                    // MaxChunkSize.
                    if ((chunkIterator + totalDataWrittenPerIteration) >= MaxChunkSize)
                    {
                        break;
                    }

                    try
                    {
                        // Either sum overflowing ends the count with the last good value rather
                        // than throwing.
                        long tempIterator = checked(chunkIterator + totalDataWrittenPerIteration);
                        int tempSampleCount = checked(samplesPerChunk + 1);

                        chunkIterator = tempIterator;
                        samplesPerChunk = tempSampleCount;
                    }
                    catch (OverflowException)
                    {
                        break;
                    }
                }
            }
            else if (dataCount > Int32.MaxValue)
            {
                samplesPerChunk = Int32.MaxValue;
            }
            else
            {
                // Everything fits in one chunk, so the chunk holds every sample.
                samplesPerChunk = (int)dataCount;
            }

            return samplesPerChunk;
        }

        #endregion
    }
}
