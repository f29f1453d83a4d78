/*
 * Binds the managed TDMS layer to the native cvitdms.dll through platform invoke: creating,
 * opening, saving and closing files, adding groups and channels, appending and reading channel
 * values, and getting and setting properties on files, groups and channels. Before any member of
 * the class is first used, the static constructor asks the library for its version and throws if
 * that version is older than the required one, so every binding here runs only after that check
 * has passed. Handles returned by the create, open and add calls are passed back into later calls,
 * and counts from the GetNum functions size the arrays that the matching getters fill. Timestamp
 * properties go through three managed wrappers, which choose by-value or by-ref marshalling of the
 * array according to process bitness.
 */
using NationalInstruments;
using NationalInstruments.Restricted;
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace NationalInstruments.Tdms.Internal
{
    /// <summary>
    /// Applies to every method in the class. Under .NET Framework code access security it replaces
    /// the per-call stack walk for unmanaged-code permission with a link-time check, and on .NET
    /// Core it has no effect. Repeating the attribute on individual methods below changes nothing
    /// beyond what this class-level one already does.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class TdmsNativeMethods
    {
        #region constants
        /// <summary>
        /// Every DllImport in this class uses this name. The runtime finds the library through its
        /// normal native-library search the first time a binding is called. Because the static
        /// constructor's version call always runs before any other binding, a missing library shows
        /// up there, as a DllNotFoundException wrapped in a TypeInitializationException.
        /// </summary>
        private const string NtdmsLibraryName = "cvitdms.dll";
        /// <summary>
        /// Tests to see if we are running in a 64 bit process. Use the 32 bit version otherwise.
        /// </summary>
        internal static readonly bool Is64Bit = IntPtr.Size == 8;
        /// <summary>
        /// These four constants together form the minimum accepted library version, 15.0.0.408.
        /// CheckLibraryVersion compares the parts from left to right, so a later part matters only
        /// when every earlier part is equal.
        /// </summary>
        private const int _requiredMajor = 15;
        private const int _requiredMinor = 0; // Bump the minor if there are breaking API changes in a build that has the same major.
        private const int _requiredMicro = 0; // Update this each build if the interface has changed.
        /// <summary>
        /// Last and least significant part of the comparison. If the library reports 15.0.0, a
        /// build of 408 or higher passes and 407 fails. If it reports 15.0.1 or anything newer in
        /// an earlier part, any build number passes.
        /// </summary>
        private const int _requiredBuild = 408;

        #endregion

        #region static constructor and support methods

        /// <summary>
        /// Runs once per application domain, before the first access to any static member, so every
        /// binding below sits behind the version check. If the check throws, the runtime wraps the
        /// exception in TypeInitializationException. Every later access to the class then throws
        /// again without repeating the check, so the process needs a restart once a suitable
        /// library is installed.
        /// </summary>
        static TdmsNativeMethods()
        {
            // Is64Bit is already set at this point, because static field initializers run before
            // the body of the static constructor.
            CheckLibraryVersion();
        }

        /// <summary>
        /// Builds the required and the found version as System.Version values and throws only when
        /// the found one sorts lower. An equal or newer library is accepted, including one with a
        /// higher major number.
        /// </summary>
        private static void CheckLibraryVersion()
        {
            // System.Version's constructor takes major, minor, build, revision in that order. So
            // _requiredMicro lands in Version.Build and _requiredBuild in Version.Revision. The
            // found version goes through the same mapping, so both sides are compared part for
            // part.
            Version requiredVersion = new Version(_requiredMajor, _requiredMinor, _requiredMicro, _requiredBuild);

            uint major, minor, revision, build;
            // This is the first call into the native library. The four out values arrive as
            // unsigned integers in the order major, minor, revision, build, and they fill the
            // Version built on the next line in that same order.
            int status = TDMS_GetLibraryVersion(out major, out minor, out revision, out build);
            // Each unsigned part is cast to int because System.Version takes int. In the default
            // unchecked context, a part above int.MaxValue turns negative, and the Version
            // constructor then throws ArgumentOutOfRangeException instead of reaching the version
            // message below.
            Version foundVersion = new Version((int)major, (int)minor, (int)revision, (int)build);
            if (foundVersion.CompareTo(requiredVersion) < 0)
            {
                throw ExceptionBuilderBase.DllNotFound(string.Format(
                   "Required version of \"{0}\" not found on the system.\n\tFound: {1}\n\tExpected: {2} or newer.",
                   NtdmsLibraryName,
                   foundVersion,
                   requiredVersion));
            }
        }
        #endregion

        #region P/Invoke Bindings

        #region PropertyAccess

        /// <summary>
        /// Automatically dispatch to the 32 or 64 bit version of TDMS_SetFilePropertyV
        /// </summary>
        public static int SetFileProperty(TdmsFileHandle file,
                                               string name,
                                               TdmsPropertyDataType dataType,
                                               params Timestamp[] paramArray)
        {
            // In a 32-bit process the array goes to the params overload, which passes the native
            // side the address of the first Timestamp. In a 64-bit process the ref overload is
            // used, which passes the address of a pointer to the elements instead. Both overloads
            // bind the one export TDMS_SetFilePropertyV, so only the level of indirection differs
            // between the two branches.
            if (!Is64Bit)
                return SetFilePropertyV(file, name, dataType, paramArray);
            // paramArray is this wrapper's own parameter, so passing it by ref cannot change which
            // array the caller's variable refers to. The caller still gets only the int result.
            return SetFilePropertyV(file, name, dataType, ref paramArray);
        }
        /// <summary>
        /// Applies the same bitness dispatch as SetFileProperty to a channel group. Both branches
        /// reach the export TDMS_SetChannelGroupPropertyV. A single Timestamp can be passed
        /// directly, and params wraps it in a one-element array.
        /// </summary>
        public static int SetChannelGroupProperty(ChannelGroupHandle channelGroup,
                                               string name,
                                               TdmsPropertyDataType dataType,
                                               params Timestamp[] paramArray)

        {
            // Is64Bit is fixed for the life of the process, so every call from a given process
            // takes the same branch.
            if (!Is64Bit)
                return SetChannelGroupPropertyV(channelGroup, name, dataType, paramArray);
            return SetChannelGroupPropertyV(channelGroup, name, dataType, ref paramArray);
        }

        /// <summary>
        /// Applies the same dispatch to a channel. The group-level and channel-level Timestamp
        /// overloads are public, unlike the file-level ones, so this bitness choice applies only
        /// when callers come through this method and not when they call the overloads directly.
        /// </summary>
        public static int SetChannelProperty(ChannelHandle channel,
                                               string name,
                                               TdmsPropertyDataType dataType,
                                               params Timestamp[] paramArray)
        {
            if (!Is64Bit)
                return SetChannelPropertyV(channel, name, dataType, paramArray);
            return SetChannelPropertyV(channel, name, dataType, ref paramArray);
        }

        #endregion

        #region cvitdms.dll
        // TDMS Library Version function to verify dll version.
        [DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_GetLibraryVersion(out uint majorVersion, out uint minorVersion, out uint revision, out uint build);

        // Utf8 is used to support file paths in the Japanese locale.


        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_CreateFileExUtf8([In] byte[] path,
                                                       [In] TdmsFileFormat format,
                                                       [In] TdmsByteOrder byteOrder,
                                                       uint initialChildVectorLength,
                                                       [In] byte[] title,
                                                       [In] byte[] author,
                                                       [In] byte[] description,
                                                       [In] byte[] timeZone,
                                                       out TdmsFileHandle outFile);

        /// <summary>
        /// Unlike the Utf8 entry points, name and description are plain strings. On Windows they
        /// are converted to the system ANSI code page. With BestFitMapping off and
        /// ThrowOnUnmappableChar on, a character that code page cannot hold raises
        /// ArgumentException before the native call, instead of being silently replaced. The new
        /// group's handle comes back through outChannelGroupRef, and TDMS_AddChannel takes it.
        /// </summary>
        [
            SuppressUnmanagedCodeSecurity,
            DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_AddChannelGroup(TdmsFileHandle file,
                                                      string name,
                                                      string description,
                                                      out ChannelGroupHandle outChannelGroupRef);

        /// <summary>
        /// The TdmsDataType fixed here matters for every later append. The append calls carry no
        /// element type of their own, so the buffer can only be read according to the channel's
        /// type, and the managed overload a caller picks has to match the type given here. The
        /// three strings follow the same ANSI rules as TDMS_AddChannelGroup.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_AddChannel(ChannelGroupHandle group,
                                                 TdmsDataType type,
                                                 string name,
                                                 string description,
                                                 string units,
                                                 out ChannelHandle outChannel);

        /// <summary>
        /// No CharSet or ExactSpelling is given, so the C# default Ansi applies. If the exact
        /// export name is not found, the runtime also looks for an 'A'-suffixed name. The handle is
        /// the one produced by create or open.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TDMS_SaveFile(TdmsFileHandle file);

        /// <summary>
        /// Two CloseFile overloads bind the same export. This one takes the typed file handle. The
        /// HandleRef one below is for code that holds only a raw pointer together with the object
        /// that owns it.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TDMS_CloseFile(TdmsFileHandle file);

        /// <summary>
        /// HandleRef passes its Handle value and keeps its Wrapper object reachable until the call
        /// returns, so the owner cannot be finalized in the middle of the call. The group and
        /// channel close functions below accept only this form.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TDMS_CloseFile(HandleRef file);

        /// <summary>
        /// The path arrives as bytes the caller has already encoded, so the ANSI settings on the
        /// attribute do not touch it, and no length accompanies the array. openFlags and
        /// initialChildVectorLength go to the native side unchanged. On return, file holds the
        /// handle used by the file-level calls that follow.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_OpenFileExUtf8([In] byte[] filePath, int openFlags, uint initialChildVectorLength, out TdmsFileHandle file);

        /// <summary>
        /// Works on a path rather than a handle, so it addresses the file by name on disk. Like the
        /// other path functions here, it takes pre-encoded bytes.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_DefragmentFileUtf8([In] byte[] path);

        /// <summary>
        /// Writes the format of the named file into outFormat. That TdmsFileFormat value has the
        /// same type as the format argument of TDMS_ConvertFileFormatUtf8 and of the create
        /// function.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetFileFormatUtf8([In] byte[] fileName, out TdmsFileFormat outFormat);

        /// <summary>
        /// Takes only the source path and the target format. There is no separate output path
        /// argument, so the one file name is all the native side receives.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_ConvertFileFormatUtf8([In] byte[] inFileName, TdmsFileFormat outFormat);

        /// <summary>
        /// Closes a group through a HandleRef. No overload here takes ChannelGroupHandle, so a
        /// caller has to supply the raw value and its owner.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TDMS_CloseChannelGroup(HandleRef file);

        /// <summary>
        /// Closes a channel, again only through HandleRef. No overload here takes the typed
        /// ChannelHandle.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TDMS_CloseChannel(HandleRef file);



        /// <summary>
        /// The answer arrives as an int in fragmented, not as a bool. minMetaDataSize,
        /// percentThreshold and defragFlags are passed unchanged, and the native side decides what
        /// they mean. Like the other path-based functions, it takes encoded bytes.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_FileIsFragmentedInternalUtf8([In] byte[] filePath, ulong minMetaDataSize, double percentThreshold, int defragFlags, out int fragmented);

        /// <summary>
        /// Takes an open file handle, unlike the path-based functions above, so it acts on a file
        /// the caller currently has open.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TDMS_FlushFileInternal(TdmsFileHandle file);

        #endregion //TDMS

        #region Append Data Values

        /// <summary>
        /// Each single-channel append overload binds the same TDMS_AppendDataValues export and
        /// differs only in the managed element type. The array is passed as a pointer to its first
        /// element with no length, so numValues is the only bound the native side sees, and it must
        /// not exceed values.Length. nuint is pointer-sized: 4 bytes in a 32-bit process and 8 in a
        /// 64-bit one.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_AppendDataValues(ChannelHandle channel, [In] sbyte[] values, nuint numValues, int sizeHint);

        /// <summary>
        /// Worked case: a byte[] of 512 samples appended with numValues 512 sends all of them,
        /// while numValues 100 sends only the first 100. C# chooses this overload from the array's
        /// static type, not from the channel's type.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_AppendDataValues(ChannelHandle channel, [In] byte[] values, nuint numValues, int sizeHint);

        /// <summary>
        /// For blittable element types such as short, the marshaller pins the array for the
        /// duration of the call instead of copying it. [In] records that nothing is copied back.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_AppendDataValues(ChannelHandle channel, [In] short[] values, nuint numValues, int sizeHint);

        /// <summary>
        /// An unsigned 16-bit buffer goes here. Passing it as short[] would need a conversion at
        /// the caller, because C# does not convert between the two array types implicitly.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_AppendDataValues(ChannelHandle channel, [In] ushort[] values, nuint numValues, int sizeHint);

        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_AppendDataValues(ChannelHandle channel, [In] int[] values, nuint numValues, int sizeHint);

        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_AppendDataValues(ChannelHandle channel, [In] uint[] values, nuint numValues, int sizeHint);

        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_AppendDataValues(ChannelHandle channel, [In] long[] values, nuint numValues, int sizeHint);

        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_AppendDataValues(ChannelHandle channel, [In] ulong[] values, nuint numValues, int sizeHint);

        /// <summary>
        /// float and double buffers are blittable just like the integer ones, so the same pinning
        /// applies and numValues counts elements, not bytes.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_AppendDataValues(ChannelHandle channel, [In] float[] values, nuint numValues, int sizeHint);

        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_AppendDataValues(ChannelHandle channel, [In] double[] values, nuint numValues, int sizeHint);

        /// <summary>
        /// Strings are passed as an array of pointers, one per value, so each element must point to
        /// text in unmanaged memory that stays valid until the call returns. Only the IntPtr array
        /// is pinned, not the text it points to. The CharSet settings have no effect here, because
        /// the signature has no string parameter.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_AppendDataValuesUtf8(ChannelHandle channel, [In] IntPtr[] values, nuint numValues, int sizeHint);

        /// <summary>
        /// Timestamp values are passed in the struct's marshalled layout. That layout has to agree
        /// with what the native side expects for the values to be read correctly.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_AppendDataValues(ChannelHandle channel, [In] Timestamp[] values, nuint numValues, int sizeHint);

        /// <summary>
        /// Appends to several channels in one call. channels holds raw channel handles, numChannels
        /// says how many of them to use, and values holds numChannels times numValuesPerChannel
        /// elements arranged as dataLayout specifies. Worked case: 3 channels with 100 values each
        /// need 300 elements. Both arrays must be at least as long as these counts, because only
        /// pointers cross the boundary.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_AppendDataValuesMultiChannel(
                       IntPtr[] channels,
                       nuint numChannels,
                       [In] sbyte[] values,
                       nuint numValuesPerChannel,
                       TdmsDataLayout dataLayout,
                       int sizeHint);

        /// <summary>
        /// The channels array holds IntPtr values, not ChannelHandle objects. The caller therefore
        /// extracts raw handles and must keep whatever owns them alive until the call returns,
        /// because the runtime does not track raw pointers.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_AppendDataValuesMultiChannel(
                       IntPtr[] channels,
                       nuint numChannels,
                       [In] byte[] values,
                       nuint numValuesPerChannel,
                       TdmsDataLayout dataLayout,
                       int sizeHint);

        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_AppendDataValuesMultiChannel(
                       IntPtr[] channels,
                       nuint numChannels,
                       [In] short[] values,
                       nuint numValuesPerChannel,
                       TdmsDataLayout dataLayout,
                       int sizeHint);

        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_AppendDataValuesMultiChannel(
                       IntPtr[] channels,
                       nuint numChannels,
                       [In] ushort[] values,
                       nuint numValuesPerChannel,
                       TdmsDataLayout dataLayout,
                       int sizeHint);

        /// <summary>
        /// Same layout rule for int data. With numValuesPerChannel set to 0, the counts describe an
        /// empty buffer, while numChannels still says how many handles to read.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_AppendDataValuesMultiChannel(
                       IntPtr[] channels,
                       nuint numChannels,
                       [In] int[] values,
                       nuint numValuesPerChannel,
                       TdmsDataLayout dataLayout,
                       int sizeHint);

        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_AppendDataValuesMultiChannel(
                       IntPtr[] channels,
                       nuint numChannels,
                       [In] uint[] values,
                       nuint numValuesPerChannel,
                       TdmsDataLayout dataLayout,
                       int sizeHint);

        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_AppendDataValuesMultiChannel(
                       IntPtr[] channels,
                       nuint numChannels,
                       [In] long[] values,
                       nuint numValuesPerChannel,
                       TdmsDataLayout dataLayout,
                       int sizeHint);

        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_AppendDataValuesMultiChannel(
                       IntPtr[] channels,
                       nuint numChannels,
                       [In] ulong[] values,
                       nuint numValuesPerChannel,
                       TdmsDataLayout dataLayout,
                       int sizeHint);

        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_AppendDataValuesMultiChannel(
                       IntPtr[] channels,
                       nuint numChannels,
                       [In] float[] values,
                       nuint numValuesPerChannel,
                       TdmsDataLayout dataLayout,
                       int sizeHint);

        /// <summary>
        /// dataLayout decides how the one flat buffer is split among the channels. The same 300
        /// doubles can therefore end up in different channels under different layouts, even though
        /// the array is unchanged.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_AppendDataValuesMultiChannel(
                       IntPtr[] channels,
                       nuint numChannels,
                       [In] double[] values,
                       nuint numValuesPerChannel,
                       TdmsDataLayout dataLayout,
                       int sizeHint);

        /// <summary>
        /// String form of the multichannel append. values is a flat array of pointers with one
        /// entry per string across all channels, so 2 channels of 5 strings need 10 pointers, each
        /// to unmanaged text that stays valid for the duration of the call.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_AppendDataValuesMultiChannelUtf8(
                       IntPtr[] channels,
                       nuint numChannels,
                       [In] IntPtr[] values,
                       nuint numValuesPerChannel,
                       TdmsDataLayout dataLayout,
                       int sizeHint);

        /// <summary>
        /// Timestamp form of the multichannel append. Its elements are passed in the struct's
        /// marshalled layout, like the single-channel Timestamp overload.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_AppendDataValuesMultiChannel(
                       IntPtr[] channels,
                       nuint numChannels,
                       [In] Timestamp[] values,
                       nuint numValuesPerChannel,
                       TdmsDataLayout dataLayout,
                       int sizeHint);


        /// <summary>
        /// First half of a count-then-fill pair: count gives the size of the IntPtr array that
        /// TDMS_GetChannelGroups fills.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TDMS_GetNumChannelGroups(TdmsFileHandle file, out uint count);

        /// <summary>
        /// Writes raw group handles into groups. count tells the native side how many slots it has,
        /// so groups needs at least count elements. IntPtr arrays are blittable and pinned, so the
        /// native writes land directly in the caller's array.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TDMS_GetChannelGroups(TdmsFileHandle file, [Out] IntPtr[] groups, nuint count);

        /// <summary>
        /// Count-then-fill again, now for the channels of one group. The uint count sizes the array
        /// passed to TDMS_GetChannels.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TDMS_GetNumChannels(ChannelGroupHandle group, out uint count);

        /// <summary>
        /// Channel handles come back as IntPtr, the same raw form the multichannel append expects
        /// in its channels array. That lets the two calls be chained without conversion.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TDMS_GetChannels(ChannelGroupHandle group, [Out] IntPtr[] channels, nuint count);

        #endregion

        #region Get data values

        /// <summary>
        /// The count arrives as a ulong, which is wider than the nuint readCount in a 32-bit
        /// process. To read everything at once on 32-bit, the count has to fit in 32 bits;
        /// otherwise the read has to be split into chunks.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TDMS_GetNumDataValues(ChannelHandle channel, out ulong valueCount);

        /// <summary>
        /// Reads readCount values, starting at startIndex, into values. The array is pinned and
        /// filled in place, so it needs at least readCount elements. Worked case: with 1000 values
        /// stored, startIndex 900 and readCount 100 ask for 100 values beginning at position 900.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_GetDataValuesEx(
                         ChannelHandle channel,
                         ulong startIndex,
                         nuint readCount,
                         [Out] sbyte[] values);

        /// <summary>
        /// As with the appends, C# picks the overload from the managed array type. TDMS_GetDataType
        /// returns the channel's TdmsDataType, which the caller maps to one of these overloads.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_GetDataValuesEx(
                                                ChannelHandle channel,
                                                ulong startIndex,
                                                nuint readCount,
                                                [Out] byte[] values);

        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_GetDataValuesEx(
                                                ChannelHandle channel,
                                                ulong startIndex,
                                                nuint readCount,
                                                [Out] short[] values);

        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_GetDataValuesEx(
                                                ChannelHandle channel,
                                                ulong startIndex,
                                                nuint readCount,
                                                [Out] ushort[] values);

        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_GetDataValuesEx(
                                                ChannelHandle channel,
                                                ulong startIndex,
                                                nuint readCount,
                                                [Out] int[] values);

        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_GetDataValuesEx(
                                                ChannelHandle channel,
                                                ulong startIndex,
                                                nuint readCount,
                                                [Out] uint[] values);


        /// <summary>
        /// The 64-bit integer overloads pair with ulong startIndex, so a channel holding more than
        /// 4 billion values can still be addressed by position.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_GetDataValuesEx(
                                                ChannelHandle channel,
                                                ulong startIndex,
                                                nuint readCount,
                                                [Out] long[] values);

        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_GetDataValuesEx(
                                                ChannelHandle channel,
                                                ulong startIndex,
                                                nuint readCount,
                                                [Out] ulong[] values);

        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_GetDataValuesEx(
                                                ChannelHandle channel,
                                                ulong startIndex,
                                                nuint readCount,
                                                [Out] float[] values);

        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        public static extern int TDMS_GetDataValuesEx(
                                                ChannelHandle channel,
                                                ulong startIndex,
                                                nuint readCount,
                                                [Out] double[] values);

        /// <summary>
        /// Fills values with readCount pointers to text placed there by the native side. The caller
        /// then converts each entry to a managed string. The IntPtr array belongs to the caller;
        /// the text it points to does not.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetDataValuesExUtf8(
                                                ChannelHandle channel,
                                                ulong startIndex,
                                                nuint readCount,
                                                [Out] IntPtr[] values);

        /// <summary>
        /// Takes a raw destination address instead of a managed array, so no pinning and no bounds
        /// apply. The memory at values must already be large enough for readCount values of the
        /// channel's element size. Worked case: 256 double values need 2048 bytes.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetDataValuesEx(
                                                ChannelHandle channel,
                                                ulong startIndex,
                                                nuint readCount,
                                                [Out, MarshalAs(UnmanagedType.AsAny)] IntPtr values);

        /// <summary>
        /// Reports the channel's element type through the out parameter, which the caller can use
        /// to choose among the typed read and append overloads.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,
        DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TDMS_GetDataType(ChannelHandle channel, out TdmsDataType type);

        #endregion

        #region Properties
        /// <summary>
        /// Every SetFilePropertyV overload binds the single export TDMS_SetFilePropertyV through
        /// EntryPoint. The native side gets only a pointer to the elements, so dataType is what
        /// tells it how to read them, and it has to describe the array's element type. Thanks to
        /// params, a single value works: passing the literal 5 builds a one-element int[] and picks
        /// the int overload, while 5.0 picks double.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetFilePropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetFilePropertyV(
                                  TdmsFileHandle file,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] params sbyte[] paramArray);

        /// <summary>
        /// A byte variable picks this overload, because an identity conversion beats widening to
        /// short, int or the other numeric types. name is still an ANSI string and throws
        /// ArgumentException on unmappable characters.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetFilePropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetFilePropertyV(
                                  TdmsFileHandle file,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] params byte[] paramArray);

        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetFilePropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetFilePropertyV(
                                  TdmsFileHandle file,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] params short[] paramArray);

        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetFilePropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetFilePropertyV(
                                  TdmsFileHandle file,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] params ushort[] paramArray);

        /// <summary>
        /// The int overload is the one an unsuffixed integer literal selects. A value meant for an
        /// 8-bit or 16-bit property therefore has to be cast or typed explicitly, or it will be
        /// sent as int.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetFilePropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetFilePropertyV(
                                  TdmsFileHandle file,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] params int[] paramArray);

        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetFilePropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetFilePropertyV(
                                  TdmsFileHandle file,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] params uint[] paramArray);

        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetFilePropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetFilePropertyV(
                                  TdmsFileHandle file,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] params long[] paramArray);

        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetFilePropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetFilePropertyV(
                                  TdmsFileHandle file,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] params ulong[] paramArray);

        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetFilePropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetFilePropertyV(
                                  TdmsFileHandle file,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] params float[] paramArray);

        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetFilePropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetFilePropertyV(
                                  TdmsFileHandle file,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] params double[] paramArray);


        /// <summary>
        /// Declared Cdecl, while its neighbours are StdCall. In a 32-bit process the declared
        /// convention decides who removes the arguments from the stack, so it has to match the
        /// export; in a 64-bit Windows process both names mean the same single convention. With
        /// AsAny, the byte[] value is passed as a pointer to its contents, and no length goes with
        /// it.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_SetFilePropertyUtf8(
                                  TdmsFileHandle file,
                                  [In] byte[] name,
                                  TdmsPropertyDataType dataType,
                                  [In, MarshalAs(UnmanagedType.AsAny)] byte[] value);




        /// <summary>
        /// Private, so outside code sets file-level Timestamp properties only through
        /// SetFileProperty, which chooses between this overload and the ref one below.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetFilePropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private static extern int SetFilePropertyV(
                                  TdmsFileHandle file,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] params Timestamp[] paramArray);

        /// <summary>
        /// The 64-bit branch of SetFileProperty. A ref array is marshalled as a pointer to a
        /// pointer to the elements, one level deeper than the params overload above.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetFilePropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private static extern int SetFilePropertyV(
                                  TdmsFileHandle file,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] ref Timestamp[] paramArray);

        /// <summary>
        /// Reads a scalar property by name into an out value. Each overload binds
        /// TDMS_GetFileProperty and differs only in the out type, which together with valueLength
        /// describes the destination to the native side. [Out] adds nothing to out, which is
        /// already output-only. TDMS_GetFilePropertyType tells which overload fits a given
        /// property.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetFileProperty(
                                  TdmsFileHandle file,
                                  string name,
                                  [Out] out sbyte value,
                                  nuint valueLength);

        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetFileProperty(
                                  TdmsFileHandle file,
                                  string name,
                                  [Out] out byte value,
                                  nuint valueLength);

        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetFileProperty(
                                  TdmsFileHandle file,
                                  string name,
                                  [Out] out short value,
                                  nuint valueLength);

        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetFileProperty(
                                  TdmsFileHandle file,
                                  string name,
                                  [Out] out ushort value,
                                  nuint valueLength);

        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetFileProperty(
                                  TdmsFileHandle file,
                                  string name,
                                  [Out] out int value,
                                  nuint valueLength);

        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetFileProperty(
                                  TdmsFileHandle file,
                                  string name,
                                  [Out] out uint value,
                                  nuint valueLength);

        /// <summary>
        /// The 64-bit integer overloads read into an 8-byte destination, so valueLength has to
        /// describe that size for the whole value to arrive.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetFileProperty(
                                  TdmsFileHandle file,
                                  string name,
                                  [Out] out long value,
                                  nuint valueLength);

        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetFileProperty(
                                  TdmsFileHandle file,
                                  string name,
                                  [Out] out ulong value,
                                  nuint valueLength);

        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetFileProperty(
                                  TdmsFileHandle file,
                                  string name,
                                  [Out] out float value,
                                  nuint valueLength);

        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetFileProperty(
                                  TdmsFileHandle file,
                                  string name,
                                  [Out] out double value,
                                  nuint valueLength);

        /// <summary>
        /// Text properties come back into a byte[] the caller has sized, with its size given in
        /// valueLength. TDMS_GetFileStringPropertyLengthUtf8 reports a length through its ref uint
        /// that the caller can use to size this buffer. The name goes in as pre-encoded bytes.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetFilePropertyUtf8(
                                  TdmsFileHandle file,
                                  [In] byte[] name,
                                  [Out, MarshalAs(UnmanagedType.AsAny)] byte[] value,
                                  nuint valueLength);

        /// <summary>
        /// Same pattern, with a Timestamp out value that the native side fills in the struct's
        /// marshalled layout.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetFileProperty(
                                  TdmsFileHandle file,
                                  string name,
                                  [Out] out Timestamp value,
                                  nuint valueLength);

        /// <summary>
        /// Bulk read of file properties. propNames, propTypes and strings are caller arrays that
        /// the native side writes into, and maxProps is the only size it receives, so each needs at
        /// least maxProps elements. IntPtr arrays are blittable and pinned, so native writes into
        /// propNames and strings reach the caller even without [Out].
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetAllFilePropertiesInternalUtf8(
                              TdmsFileHandle channel,
                              nuint maxProps,
                              IntPtr[] propNames,
                              [Out] TdmsPropertyDataType[] propTypes,
                              IntPtr[] strings);

        /// <summary>
        /// Has the same signature and the same array sizing rule as the All variant above. The two
        /// are bound separately, and the native side decides which properties each one returns.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetFilePropertiesInternalUtf8(
                              TdmsFileHandle channel,
                              nuint maxProps,
                              IntPtr[] propNames,
                              [Out] TdmsPropertyDataType[] propTypes,
                              IntPtr[] strings);

        /// <summary>
        /// The length arrives through a ref uint, so C# requires the caller to assign stringLength
        /// before the call. The property name is passed as encoded bytes, matching
        /// TDMS_GetFilePropertyUtf8.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetFileStringPropertyLengthUtf8(
                              TdmsFileHandle file,
                              [In] byte[] propName,
                              ref uint stringLength);

        /// <summary>
        /// The answer arrives through ref int exists, so the caller must initialise it first.
        /// propName here is an ANSI string, unlike the byte[] names of the Utf8 functions, so a
        /// name with characters outside that code page throws ArgumentException before native code
        /// is reached.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_FilePropertyExists(
                                  TdmsFileHandle file,
                                  string propName,
                                  ref int exists);

        /// <summary>
        /// The count arrives through a ref uint. It can serve as maxProps for the bulk property
        /// reads above.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TDMS_GetNumFileProperties(
                                  TdmsFileHandle file,
                                  ref uint count);





        /// <summary>
        /// The TdmsPropertyDataType returned here tells which typed TDMS_GetFileProperty overload,
        /// or the Utf8 text form, matches the property.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetFilePropertyType(
                                  TdmsFileHandle file,
                                  string propName,
                                  out TdmsPropertyDataType type);




        /// <summary>
        /// Group counterpart of SetFilePropertyV. Every overload binds
        /// TDMS_SetChannelGroupPropertyV, and dataType has to describe the array's element type.
        /// With params, one value can be passed, and its static type selects the overload.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelGroupPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelGroupPropertyV(
                           ChannelGroupHandle channelGroup,
                           string name,
                           TdmsPropertyDataType dataType,
                           [In] params sbyte[] paramArray);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelGroupPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelGroupPropertyV(
                           ChannelGroupHandle channelGroup,
                           string name,
                           TdmsPropertyDataType dataType,
                           [In] params byte[] paramArray);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelGroupPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelGroupPropertyV(
                           ChannelGroupHandle channelGroup,
                           string name,
                           TdmsPropertyDataType dataType,
                           [In] params short[] paramArray);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelGroupPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelGroupPropertyV(
                           ChannelGroupHandle channelGroup,
                           string name,
                           TdmsPropertyDataType dataType,
                           [In] params ushort[] paramArray);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelGroupPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelGroupPropertyV(
                           ChannelGroupHandle channelGroup,
                           string name,
                           TdmsPropertyDataType dataType,
                           [In] params int[] paramArray);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelGroupPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelGroupPropertyV(
                           ChannelGroupHandle channelGroup,
                           string name,
                           TdmsPropertyDataType dataType,
                           [In] params uint[] paramArray);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelGroupPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelGroupPropertyV(
                           ChannelGroupHandle channelGroup,
                           string name,
                           TdmsPropertyDataType dataType,
                           [In] params long[] paramArray);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelGroupPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelGroupPropertyV(
                           ChannelGroupHandle channelGroup,
                           string name,
                           TdmsPropertyDataType dataType,
                           [In] params ulong[] paramArray);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelGroupPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelGroupPropertyV(
                           ChannelGroupHandle channelGroup,
                           string name,
                           TdmsPropertyDataType dataType,
                           [In] params float[] paramArray);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelGroupPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelGroupPropertyV(
                           ChannelGroupHandle channelGroup,
                           string name,
                           TdmsPropertyDataType dataType,
                           [In] params double[] paramArray);


        /// <summary>
        /// Same Cdecl arrangement as the file-level Utf8 setter, now taking a group handle. The
        /// value is passed through AsAny as a pointer to the byte contents.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]

        public static extern int TDMS_SetChannelGroupPropertyUtf8(
                           ChannelGroupHandle channelGroup,
                           [In] byte[] name,
                           TdmsPropertyDataType dataType,
                           [In, MarshalAs(UnmanagedType.AsAny)] byte[] value);




        /// <summary>
        /// Public, unlike the file-level Timestamp overloads. SetChannelGroupProperty chooses
        /// between this form and the ref form below according to process bitness.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelGroupPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelGroupPropertyV(
                           ChannelGroupHandle channelGroup,
                           string name,
                           TdmsPropertyDataType dataType,
                           [In] params Timestamp[] paramArray);

        /// <summary>
        /// By-ref counterpart used on 64-bit: the array is marshalled as a pointer to a pointer to
        /// the elements.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelGroupPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelGroupPropertyV(
                   ChannelGroupHandle channelGroup,
                   string name,
                   TdmsPropertyDataType dataType,
                   [In] ref Timestamp[] paramArray);

        /// <summary>
        /// Group-level scalar read. It has the same out-type overload set as TDMS_GetFileProperty
        /// and binds TDMS_GetChannelGroupProperty.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelGroupProperty(
                           ChannelGroupHandle channelGroup,
                           string name,
                           [Out] out sbyte value,
                           nuint valueLength);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelGroupProperty(
                           ChannelGroupHandle channelGroup,
                           string name,
                           [Out] out byte value,
                           nuint valueLength);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelGroupProperty(
                           ChannelGroupHandle channelGroup,
                           string name,
                           [Out] out short value,
                           nuint valueLength);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelGroupProperty(
                           ChannelGroupHandle channelGroup,
                           string name,
                           [Out] out ushort value,
                           nuint valueLength);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelGroupProperty(
                           ChannelGroupHandle channelGroup,
                           string name,
                           [Out] out int value,
                           nuint valueLength);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelGroupProperty(
                           ChannelGroupHandle channelGroup,
                           string name,
                           [Out] out uint value,
                           nuint valueLength);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelGroupProperty(
                           ChannelGroupHandle channelGroup,
                           string name,
                           [Out] out long value,
                           nuint valueLength);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelGroupProperty(
                           ChannelGroupHandle channelGroup,
                           string name,
                           [Out] out ulong value,
                           nuint valueLength);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelGroupProperty(
                           ChannelGroupHandle channelGroup,
                           string name,
                           [Out] out float value,
                           nuint valueLength);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelGroupProperty(
                           ChannelGroupHandle channelGroup,
                           string name,
                           [Out] out double value,
                           nuint valueLength);

        /// <summary>
        /// Group-level text read into a byte[] buffer sized by valueLength, which can be sized from
        /// TDMS_GetChannelGroupStringPropertyLengthUtf8.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelGroupPropertyUtf8(
                           ChannelGroupHandle channelGroup,
                           [In] byte[] name,
                           [Out, MarshalAs(UnmanagedType.AsAny)] byte[] value,
                           nuint valueLength);

        /// <summary>
        /// Timestamp read for a group, filled in the struct's marshalled layout.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelGroupProperty(
                           ChannelGroupHandle channelGroup,
                           string name,
                           [Out] out Timestamp value,
                           nuint valueLength);

        /// <summary>
        /// Bulk read for a group, sized the same way as the file-level bulk reads: every array
        /// needs at least maxProps elements, and IntPtr arrays are filled in place.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetAllChannelGroupPropertiesInternalUtf8(
                              ChannelGroupHandle channel,
                              nuint maxProps,
                              IntPtr[] propNames,
                              [Out] TdmsPropertyDataType[] propTypes,
                              IntPtr[] strings);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelGroupPropertiesInternalUtf8(
                              ChannelGroupHandle channel,
                              nuint maxProps,
                              IntPtr[] propNames,
                              [Out] TdmsPropertyDataType[] propTypes,
                              IntPtr[] strings);

        /// <summary>
        /// The ref uint has to be assigned before the call. The result can size the buffer passed
        /// to TDMS_GetChannelGroupPropertyUtf8.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelGroupStringPropertyLengthUtf8(
                           ChannelGroupHandle channel,
                           [In] byte[] propName,
                           ref uint stringLength);

        /// <summary>
        /// The answer comes back through ref int, and the name is an ANSI string with the usual
        /// throw on unmappable characters.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_ChannelGroupPropertyExists(
                           ChannelGroupHandle channelGroup,
                           string name,
                           ref int exists);

        /// <summary>
        /// The group property count can serve as maxProps for the group bulk reads, or as the slot
        /// count for TDMS_GetChannelGroupPropertyNames.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TDMS_GetNumChannelGroupProperties(
                           ChannelGroupHandle channelGroup,
                           ref uint count);

        /// <summary>
        /// Writes name pointers into namesOut. namesBufSize tells the native side how many slots
        /// there are, so it must not exceed namesOut.Length. Of the three levels, only the group
        /// level has a separate names function in this class.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelGroupPropertyNames(
                           ChannelGroupHandle channel,
                           [Out] IntPtr[] namesOut,
                           nuint namesBufSize);





        /// <summary>
        /// Reports a group property's type, so the caller can pick among the typed group getters.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelGroupPropertyType(
                           ChannelGroupHandle channelGroup,
                           string propName,
                           out TdmsPropertyDataType type);




        /// <summary>
        /// Channel counterpart of SetFilePropertyV. Every overload binds TDMS_SetChannelPropertyV,
        /// and dataType has to describe the element type of the array that params builds or the
        /// caller passes.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelPropertyV(
                                  ChannelHandle channel,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] params sbyte[] paramArray);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelPropertyV(
                                  ChannelHandle channel,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] params byte[] paramArray);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelPropertyV(
                                  ChannelHandle channel,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] params short[] paramArray);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelPropertyV(
                                  ChannelHandle channel,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] params ushort[] paramArray);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelPropertyV(
                                  ChannelHandle channel,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] params int[] paramArray);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelPropertyV(
                                  ChannelHandle channel,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] params uint[] paramArray);

        /// <summary>
        /// Same Cdecl arrangement as the other Utf8 setters. [In] on the handle and on dataType
        /// changes nothing, since by-value arguments are already in-only.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_SetChannelPropertyUtf8(
                                  [In] ChannelHandle channel,
                                  [In] byte[] name,
                                  [In] TdmsPropertyDataType dataType,
                                  [In, MarshalAs(UnmanagedType.AsAny)] byte[] value);




        /// <summary>
        /// The long and ulong channel overloads come after the Utf8 setter here. Declaration order
        /// has no effect on overload resolution or binding.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelPropertyV(
                                  ChannelHandle channel,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] params long[] paramArray);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelPropertyV(
                                  ChannelHandle channel,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] params ulong[] paramArray);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelPropertyV(
                                  ChannelHandle channel,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] params float[] paramArray);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelPropertyV(
                                  ChannelHandle channel,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] params double[] paramArray);

        /// <summary>
        /// Public Timestamp form for channels, one of the two paths SetChannelProperty chooses
        /// between by bitness.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelPropertyV(
                                  ChannelHandle channel,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] params Timestamp[] paramArray);

        /// <summary>
        /// By-ref form used on 64-bit, marshalled as a pointer to a pointer to the Timestamp
        /// elements.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, EntryPoint = "TDMS_SetChannelPropertyV", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetChannelPropertyV(
                                  ChannelHandle channel,
                                  string name,
                                  TdmsPropertyDataType dataType,
                                  [In] ref Timestamp[] paramArray);


        /// <summary>
        /// Channel-level scalar read. It binds TDMS_GetChannelProperty and has the same out-type
        /// overload set as the file and group getters.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelProperty(
                              ChannelHandle channel,
                              string name,
                              [Out] out sbyte value,
                              nuint valueLength);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelProperty(
                              ChannelHandle channel,
                              string name,
                              [Out] out byte value,
                              nuint valueLength);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelProperty(
                              ChannelHandle channel,
                              string name,
                              [Out] out short value,
                              nuint valueLength);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelProperty(
                              ChannelHandle channel,
                              string name,
                              [Out] out ushort value,
                              nuint valueLength);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelProperty(
                              ChannelHandle channel,
                              string name,
                              [Out] out int value,
                              nuint valueLength);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelProperty(
                              ChannelHandle channel,
                              string name,
                              [Out] out uint value,
                              nuint valueLength);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelProperty(
                              ChannelHandle channel,
                              string name,
                              [Out] out long value,
                              nuint valueLength);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelProperty(
                              ChannelHandle channel,
                              string name,
                              [Out] out ulong value,
                              nuint valueLength);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelProperty(
                              ChannelHandle channel,
                              string name,
                              [Out] out float value,
                              nuint valueLength);

        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelProperty(
                              ChannelHandle channel,
                              string name,
                              [Out] out double value,
                              nuint valueLength);

        /// <summary>
        /// Channel-level text read into a byte[] buffer, whose size is given in valueLength and can
        /// be taken from TDMS_GetChannelStringPropertyLengthUtf8.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelPropertyUtf8(
                          ChannelHandle channel,
                          [In] byte[] name,
                          [Out, MarshalAs(UnmanagedType.AsAny)] byte[] value,
                          nuint valueLength);

        /// <summary>
        /// Timestamp read for a channel, filled in the struct's marshalled layout.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelProperty(
                              ChannelHandle channel,
                              string name,
                              [Out] out Timestamp value,
                              nuint valueLength);

        /// <summary>
        /// The ref uint has to be assigned before the call, and the name is passed as encoded
        /// bytes.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelStringPropertyLengthUtf8(
                           ChannelHandle channel,
                           [In] byte[] propName,
                           ref uint stringLength);

        /// <summary>
        /// The answer comes back through ref int. The name is ANSI-converted and throws on
        /// unmappable characters, unlike the byte[] names of the Utf8 calls.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_ChannelPropertyExists(
                                  ChannelHandle channel,
                                  string name,
                                  ref int exists);

        /// <summary>
        /// The channel property count can serve as maxProps for the two channel bulk reads below.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TDMS_GetNumChannelProperties(
                                  ChannelHandle channel,
                                  ref uint count);




        /// <summary>
        /// Reports a channel property's type, so the caller can pick the matching
        /// TDMS_GetChannelProperty overload or the text form.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelPropertyType(
                                  ChannelHandle channel,
                                  string propName,
                                  out TdmsPropertyDataType type);

  

        /// <summary>
        /// Bulk read for a channel. All three arrays need at least maxProps elements, and the
        /// native side writes into them in place.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetAllChannelPropertiesInternalUtf8(
                              ChannelHandle channel,
                              nuint maxProps,
                              IntPtr[] propNames,
                              [Out] TdmsPropertyDataType[] propTypes,
                              IntPtr[] strings);

        /// <summary>
        /// Same signature and sizing rule as the All variant above, bound to a separate export
        /// whose selection of properties the native side decides.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int TDMS_GetChannelPropertiesInternalUtf8(
                              ChannelHandle channel,
                              nuint maxProps,
                              IntPtr[] propNames,
                              [Out] TdmsPropertyDataType[] propTypes,
                              IntPtr[] strings);

        #endregion Properties

        #region conversion


        /// <summary>
        /// Maps legacy type identifiers to a type identifier and a size in a single call. Both
        /// results are out parameters, so the caller need not initialise them.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int TDMS_ConvertToFullType(uint legacyTypeId, out uint type, out int size);

        #endregion conversion

        #region Errors

        /// <summary>
        /// Returns the description as a raw pointer rather than a string. A string return type
        /// would make the marshaller free the buffer with CoTaskMemFree, whereas IntPtr leaves the
        /// buffer untouched for the caller to convert, for example with Marshal.PtrToStringAnsi.
        /// </summary>
        [SuppressUnmanagedCodeSecurity,DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern IntPtr TDMS_GetLibraryErrorDescription(int errorCode);

        #endregion

        #region Memory Management
        /// <summary>
        /// Releases memory given by address, through the library's own export rather than through
        /// Marshal. It is declared with a void return, so no status comes back and a failure cannot
        /// be reported to the caller.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport(NtdmsLibraryName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern void TDMS_FreeMemory(IntPtr address);
        #endregion

        #endregion P/Invoke Bindings
    }
}
