/*
 * Turns .NET calls on TDMS files into native library calls, passing paths, names and string values
 * as null-terminated UTF-8 bytes and taking results back through out or ref arguments. Opening and
 * creating return a handle, which is then given an upper-cased canonical path as its file name.
 * Property access picks the native overload matching the requested .NET type and converts booleans
 * and timestamps on the way. The bulk property readers get a count from the native library, size
 * their arrays to it, and free the native pointers it returns once the values are converted.
 */
namespace NationalInstruments.Tdms.Internal
{
    using System;
    using System.Globalization;

    /// <summary>
    /// File-level wrappers over TdmsNativeMethods, in the pattern of ChannelOperations (groups) and
    /// ChannelApi (channels): each native status goes through ExceptionBuilder.CheckErrorAndThrow.
    /// </summary>
    internal static class FileNativeMethods
    {
        // openFlags bits for TDMS_OpenFileExUtf8, one per TdmsFileOptions switch.
        private const int OpenReadWrite = 0x1;
        private const int OpenBufferingDisabled = 0x2;
        private const int OpenCreateIndexFile = 0x4;
        private const int OpenAllowAnyFileExtension = 0x8;

        public static TdmsFileFormat GetFileFormat(string path)
        {
            TdmsFileFormat format;
            // The format is returned only after the status check passes; a failing status throws
            // before the out value is used.
            ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_GetFileFormatUtf8(TdmsDataConverter.StringToNullTerminatedUtf8Bytes(path), out format));
            return format;
        }

        /// <summary>
        /// Opens an existing file. The handle is named by the same lock name TdmsFile uses, so
        /// groups, channels and the file lock alike.
        /// </summary>
        public static TdmsFileHandle LoadFile(string path, TdmsFileOptions options)
        {
            // Each option adds its own bit, so any combination is valid. Read-only access with no
            // other options gives 0, and read-write with an index file gives 0x1 | 0x4 = 0x5.
            int flags = (options.Access == TdmsFileAccess.ReadWrite ? OpenReadWrite : 0)
                | (options.BufferingDisabled ? OpenBufferingDisabled : 0)
                | (options.CreateIndexFile ? OpenCreateIndexFile : 0)
                | (options.AllowAnyFileExtension ? OpenAllowAnyFileExtension : 0);
            TdmsFileHandle handle;
            ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_OpenFileExUtf8(TdmsDataConverter.StringToNullTerminatedUtf8Bytes(path), flags, 0, out handle));
            // The name is set only after the native open succeeds. Upper-casing with the invariant
            // culture makes canonical paths that differ only in letter case end up as the same
            // name.
            handle.SetFileName(Utf8Memory.GetCanonicalPath(path).ToUpper(CultureInfo.InvariantCulture));
            return handle;
        }

        public static TdmsFileHandle CreateFile(string path, TdmsFileOptions options, string title, string author, string description, string timeZone)
        {
            TdmsFileHandle handle;
            ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_CreateFileExUtf8(
                TdmsDataConverter.StringToNullTerminatedUtf8Bytes(path), options.FileFormat, options.ByteOrder, 0,
                TdmsDataConverter.StringToNullTerminatedUtf8Bytes(title), TdmsDataConverter.StringToNullTerminatedUtf8Bytes(author),
                TdmsDataConverter.StringToNullTerminatedUtf8Bytes(description), TdmsDataConverter.StringToNullTerminatedUtf8Bytes(timeZone), out handle));
            // Named the same way as in LoadFile, so a file created here and one later opened at
            // the same path get the same name.
            handle.SetFileName(Utf8Memory.GetCanonicalPath(path).ToUpper(CultureInfo.InvariantCulture));
            return handle;
        }

        public static void Commit(TdmsFileHandle handle)
        {
            ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_SaveFile(handle));
        }

        public static void Flush(TdmsFileHandle handle)
        {
            ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_FlushFileInternal(handle));
        }

        public static void Defragment(string path)
        {
            // Works on a path rather than a handle, so no open TdmsFileHandle is needed.
            ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_DefragmentFileUtf8(TdmsDataConverter.StringToNullTerminatedUtf8Bytes(path)));
        }

        public static void ConvertFileFormat(string path, TdmsFileFormat format)
        {
            // Also works by path; the target format is passed through unchanged.
            ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_ConvertFileFormatUtf8(TdmsDataConverter.StringToNullTerminatedUtf8Bytes(path), format));
        }

        public static bool IsFileFragmented(string path, ulong minDataFileSize, double indexToMainFileSizeRatioThreshold, int segmentCountThreshold)
        {
            int fragmented;
            ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_FileIsFragmentedInternalUtf8(TdmsDataConverter.StringToNullTerminatedUtf8Bytes(path),
                minDataFileSize, indexToMainFileSizeRatioThreshold, segmentCountThreshold, out fragmented));
            // The native call reports fragmentation as an int, and any nonzero value converts to
            // true; the three thresholds are passed through unchanged.
            return Convert.ToBoolean(fragmented);
        }

        /// <summary>
        /// Each group handle is given the file handle as parent, so its channels know their file.
        /// </summary>
        public static ChannelGroupHandle[] GetChannelGroups(TdmsFileHandle handle)
        {
            uint count;
            ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_GetNumChannelGroups(handle, out count));
            IntPtr[] pointers = new IntPtr[count];
            // The count sizes the pointer array. With zero groups the second native call is
            // skipped and an empty array is returned.
            if (count > 0)
            {
                ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_GetChannelGroups(handle, pointers, (UIntPtr)count));
            }
            // Conversion keeps the groups in the order the native call returned them.
            return Array.ConvertAll(pointers, pointer => new ChannelGroupHandle(pointer, handle));
        }

        public static ChannelGroupHandle CreateChannelGroup(TdmsFileHandle handle, string name, string description)
        {
            ChannelGroupHandle group;
            // Unlike the path and property calls here, name and description go to the native
            // function as .NET strings, with no UTF-8 conversion in this method.
            ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_AddChannelGroup(handle, name, description, out group));
            return group;
        }

        public static bool HasProperty(TdmsFileHandle handle, string name)
        {
            int exists = 0;
            // exists starts at 0, so it reads false unless the native call sets it; any nonzero
            // value means the property is present.
            ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_FilePropertyExists(handle, name, ref exists));
            return Convert.ToBoolean(exists);
        }

        public static TdmsPropertyDataType GetPropertyType(TdmsFileHandle handle, string name)
        {
            TdmsPropertyDataType type;
            ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_GetFilePropertyType(handle, name, out type));
            return type;
        }

        public static TdmsPropertyDataType GetPropertyDataType(TdmsFileHandle handle, string name)
        {
            // Returns exactly what GetPropertyType returns.
            return GetPropertyType(handle, name);
        }

        /// <summary>
        /// Reads a string property: its length first, then its UTF-8 bytes, as ChannelOperations does.
        /// </summary>
        public static void GetProperty(TdmsFileHandle handle, string name, out string value)
        {
            uint length = 0;
            // The name is converted once and reused by both native calls.
            byte[] nameBytes = TdmsDataConverter.StringToNullTerminatedUtf8Bytes(name);
            ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_GetFileStringPropertyLengthUtf8(handle, nameBytes, ref length));
            // One byte beyond the reported length is allocated for the terminator. For a length of
            // 5 the buffer is 6 bytes, and the same size is passed so the native call knows the
            // limit.
            byte[] bytes = new byte[length + 1];
            ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_GetFilePropertyUtf8(handle, nameBytes, bytes, (UIntPtr)(length + 1)));
            value = TdmsDataConverter.Utf8BytesToString(bytes);
        }

        public static void GetProperty(TdmsFileHandle handle, string name, Type type, DateTimeKind dateTimeKind, out object value)
        {
            int error;
            // Each numeric branch passes the size of the value it reads, and the status is checked
            // once after the chain. Booleans are read as one byte, and any nonzero byte becomes
            // true. The requested type must match a listed type exactly.
            if (type == typeof(sbyte)) { sbyte v; error = TdmsNativeMethods.TDMS_GetFileProperty(handle, name, out v, (UIntPtr)sizeof(sbyte)); value = v; }
            else if (type == typeof(byte)) { byte v; error = TdmsNativeMethods.TDMS_GetFileProperty(handle, name, out v, (UIntPtr)sizeof(byte)); value = v; }
            else if (type == typeof(short)) { short v; error = TdmsNativeMethods.TDMS_GetFileProperty(handle, name, out v, (UIntPtr)sizeof(short)); value = v; }
            else if (type == typeof(ushort)) { ushort v; error = TdmsNativeMethods.TDMS_GetFileProperty(handle, name, out v, (UIntPtr)sizeof(ushort)); value = v; }
            else if (type == typeof(int)) { int v; error = TdmsNativeMethods.TDMS_GetFileProperty(handle, name, out v, (UIntPtr)sizeof(int)); value = v; }
            else if (type == typeof(uint)) { uint v; error = TdmsNativeMethods.TDMS_GetFileProperty(handle, name, out v, (UIntPtr)sizeof(uint)); value = v; }
            else if (type == typeof(long)) { long v; error = TdmsNativeMethods.TDMS_GetFileProperty(handle, name, out v, (UIntPtr)sizeof(long)); value = v; }
            else if (type == typeof(ulong)) { ulong v; error = TdmsNativeMethods.TDMS_GetFileProperty(handle, name, out v, (UIntPtr)sizeof(ulong)); value = v; }
            else if (type == typeof(float)) { float v; error = TdmsNativeMethods.TDMS_GetFileProperty(handle, name, out v, (UIntPtr)sizeof(float)); value = v; }
            else if (type == typeof(double)) { double v; error = TdmsNativeMethods.TDMS_GetFileProperty(handle, name, out v, (UIntPtr)sizeof(double)); value = v; }
            else if (type == typeof(bool)) { byte v; error = TdmsNativeMethods.TDMS_GetFileProperty(handle, name, out v, (UIntPtr)sizeof(byte)); value = Convert.ToBoolean(v); }
            else if (type == typeof(string)) { string v; GetProperty(handle, name, out v); value = v; return; }
            else if (type == typeof(DateTime) || type == typeof(PrecisionDateTime))
            {
                // Timestamps check the status here and return early, so the conversion to DateTime
                // or PrecisionDateTime only ever runs on a value that was read successfully.
                Timestamp v;
                error = TdmsNativeMethods.TDMS_GetFileProperty(handle, name, out v, (UIntPtr)0);
                ExceptionBuilder.CheckErrorAndThrow(error);
                // The requested type, not the stored one, decides which of the two time types is
                // returned, using the given DateTimeKind.
                value = type == typeof(DateTime) ? (object)TdmsDataConverter.TdmsDateTimeToDateTime(v, dateTimeKind) : TdmsDataConverter.TdmsDateTimeToPrecisionDateTime(v, dateTimeKind);
                return;
            }
            else
            {
                // Any other requested type, including enums and nullable types, throws before the
                // native library is called.
                throw ExceptionBuilder.UnknownDataType();
            }
            ExceptionBuilder.CheckErrorAndThrow(error);
        }

        public static void SetProperty(TdmsFileHandle handle, string name, string value)
        {
            // Name and value both go as null-terminated UTF-8, tagged with the String type.
            ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_SetFilePropertyUtf8(handle, TdmsDataConverter.StringToNullTerminatedUtf8Bytes(name),
                TdmsPropertyDataType.String, TdmsDataConverter.StringToNullTerminatedUtf8Bytes(value)));
        }

        /// <summary>
        /// Writes a value of the given type; floats go as double, booleans as one byte, times as
        /// timestamps, as in ChannelOperations.SetGroupProperty.
        /// </summary>
        public static void SetProperty(TdmsFileHandle handle, string name, Type type, object value)
        {
            int error;
            // The casts unbox, so the boxed value must be exactly the named type. A boxed int
            // passed with typeof(long) throws InvalidCastException before any native call.
            if (type == typeof(sbyte)) error = TdmsNativeMethods.SetFilePropertyV(handle, name, TdmsPropertyDataType.Int8, (sbyte)value);
            else if (type == typeof(byte)) error = TdmsNativeMethods.SetFilePropertyV(handle, name, TdmsPropertyDataType.UInt8, (byte)value);
            else if (type == typeof(short)) error = TdmsNativeMethods.SetFilePropertyV(handle, name, TdmsPropertyDataType.Int16, (short)value);
            else if (type == typeof(ushort)) error = TdmsNativeMethods.SetFilePropertyV(handle, name, TdmsPropertyDataType.UInt16, (ushort)value);
            else if (type == typeof(int)) error = TdmsNativeMethods.SetFilePropertyV(handle, name, TdmsPropertyDataType.Int32, (int)value);
            else if (type == typeof(uint)) error = TdmsNativeMethods.SetFilePropertyV(handle, name, TdmsPropertyDataType.UInt32, (uint)value);
            else if (type == typeof(long)) error = TdmsNativeMethods.SetFilePropertyV(handle, name, TdmsPropertyDataType.Int64, (long)value);
            else if (type == typeof(ulong)) error = TdmsNativeMethods.SetFilePropertyV(handle, name, TdmsPropertyDataType.UInt64, (ulong)value);
            else if (type == typeof(float)) error = TdmsNativeMethods.SetFilePropertyV(handle, name, TdmsPropertyDataType.Float, (double)(float)value);
            else if (type == typeof(double)) error = TdmsNativeMethods.SetFilePropertyV(handle, name, TdmsPropertyDataType.Double, (double)value);
            else if (type == typeof(bool)) error = TdmsNativeMethods.SetFilePropertyV(handle, name, TdmsPropertyDataType.Boolean, Convert.ToByte((bool)value));
            else if (type == typeof(string)) { SetProperty(handle, name, value as string); return; }
            else if (type == typeof(DateTime) || type == typeof(PrecisionDateTime))
            {
                // The conversion is chosen by the value's runtime type rather than by type, so a
                // DateTime value passed with typeof(PrecisionDateTime) is still converted as a
                // DateTime.
                Timestamp stamp = value is DateTime ? TdmsDataConverter.DateTimeToTdmsDateTime((DateTime)value) : TdmsDataConverter.PrecisionDateTimeToTdmsDateTime((PrecisionDateTime)value);
                error = TdmsNativeMethods.SetFileProperty(handle, name, TdmsPropertyDataType.DateTime, stamp);
            }
            else
            {
                // Unlisted types throw before any native call, as in GetProperty.
                throw ExceptionBuilder.UnknownDataType();
            }
            ExceptionBuilder.CheckErrorAndThrow(error);
        }

        /// <summary>
        /// Names and types of all file properties, in matching order.
        /// </summary>
        public static void GetFileProperties(TdmsFileHandle handle, out string[] names, out TdmsPropertyDataType[] types)
        {
            // The count sizes both arrays; passing null for the values makes the native call fill
            // only names and types.
            uint count = GetPropertyCount(handle);
            IntPtr[] namePointers = new IntPtr[count];
            types = new TdmsPropertyDataType[count];
            ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_GetAllFilePropertiesInternalUtf8(handle, (UIntPtr)count, namePointers, types, null));
            try
            {
                names = TdmsDataConverter.IntPtrArrayToUtf8EncodedStringArray(namePointers);
            }
            finally
            {
                // The finally frees each native name pointer even if conversion throws; the
                // strings already in names are managed and stay valid.
                FreeNative(namePointers);
            }
        }

        /// <summary>
        /// Values of all file properties, timestamps in the given kind.
        /// </summary>
        public static void GetFileProperties(TdmsFileHandle handle, DateTimeKind dateTimeKind, out object[] values)
        {
            uint count = GetPropertyCount(handle);
            TdmsPropertyDataType[] types = new TdmsPropertyDataType[count];
            IntPtr[] valuePointers = new IntPtr[count];
            // Here null replaces the names array, so only the types and value pointers are filled,
            // and the types decide how each value pointer is converted.
            ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_GetAllFilePropertiesInternalUtf8(handle, (UIntPtr)count, null, types, valuePointers));
            try
            {
                values = TdmsDataConverter.IntPtrPropertyArrayToObjectArray(valuePointers, types, dateTimeKind);
            }
            finally
            {
                // Every value pointer is freed after conversion, whether or not the conversion
                // succeeded.
                FreeNative(valuePointers);
            }
        }

        /// <summary>
        /// Values of the named file properties, in the order of names.
        /// </summary>
        public static void GetFileProperties(TdmsFileHandle handle, string[] names, DateTimeKind dateTimeKind, out object[] values)
        {
            // Both arrays are sized by the requested names, not by the file's property count.
            TdmsPropertyDataType[] types = new TdmsPropertyDataType[names.Length];
            IntPtr[] valuePointers = new IntPtr[names.Length];
            // The names are marshalled into native UTF-8 strings owned by this method and freed in
            // the outer finally.
            IntPtr[] namePointers = TdmsDataConverter.StringArrayToUtf8EncodedIntPtrArray(names);
            try
            {
                // The native call fills types and value pointers in the order of names.
                ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_GetFilePropertiesInternalUtf8(handle, (UIntPtr)names.Length, namePointers, types, valuePointers));
                try
                {
                    values = TdmsDataConverter.IntPtrPropertyArrayToObjectArray(valuePointers, types, dateTimeKind);
                }
                finally
                {
                    // Value pointers are freed in the inner finally, before the name strings are
                    // freed in the outer one.
                    FreeNative(valuePointers);
                }
            }
            finally
            {
                Utf8Memory.FreeStringArray(namePointers);
            }
        }

        private static uint GetPropertyCount(TdmsFileHandle handle)
        {
            uint count = 0;
            // count starts at 0 and is valid only once the status check passes.
            ExceptionBuilder.CheckErrorAndThrow(TdmsNativeMethods.TDMS_GetNumFileProperties(handle, ref count));
            return count;
        }

        private static void FreeNative(IntPtr[] pointers)
        {
            foreach (IntPtr pointer in pointers)
            {
                // One native free call for each pointer, in array order.
                TdmsNativeMethods.TDMS_FreeMemory(pointer);
            }
        }
    }
}
