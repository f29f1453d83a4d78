using System;
using System.Globalization;
using System.Runtime.InteropServices;

using NationalInstruments.Restricted;

namespace NationalInstruments.Tdms.Internal
{
    /// <summary>
    /// This class defines the exceptions that are built within the TDMS package.
    /// </summary>
    internal sealed class ExceptionBuilder : ExceptionBuilderBase
    {
        /// <summary>
        /// The private constructor prevents instances. Every member is static and is reached
        /// through the class name.
        /// </summary>
        private ExceptionBuilder()
        {
        }

        /// <summary>
        /// Checks the specified error.
        /// </summary>
        /// <param name="status">The error value.</param>
        public static void CheckErrorAndThrow(int status)
        {
            // Only negative status values count as errors. Zero and positive values pass silently,
            // so a status that signals a warning with a positive number is never raised here.
            if (status < 0)
            {
                // The exception is thrown here, whereas every other member of this class only
                // returns one. Callers of those members write "throw ExceptionBuilder.X()"
                // themselves, which keeps the throw site visible at the point of failure.
                throw TdmsError(status);
            }
        }

        /// <summary>
        /// Builds a .NET Framework exception from a TDMS engine error value.
        /// </summary>
        /// <param name="error">The error value.</param>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception TdmsError(int error)
        {
            string errorMessage;
            try
            {
                // The engine owns the returned description, so the managed copy made on the next
                // line is what carries the text after this method returns.
                IntPtr errorMessagePtr = TdmsNativeMethods.TDMS_GetLibraryErrorDescription(error);
                // Any failure here, whether in the native call or in marshaling, is caught below,
                // so building the exception never throws for an unknown or unreadable code.
                errorMessage = Marshal.PtrToStringAnsi(errorMessagePtr);
                // The native error messages use "\n" for new lines. We need to replace them with
                // Environment.NewLine so the messages display properly both on Linux and Windows.
                errorMessage = errorMessage.Replace("\n", Environment.NewLine);
            }
            catch(Exception)
            {
                // This fallback text replaces the engine description completely. The numeric code
                // is still passed to the exception on the return line, so a code with no readable
                // text can still be identified.
                errorMessage = string.Format(CultureInfo.InvariantCulture, "Could not get error message.");
            }
            // The original engine code is kept on the exception alongside the text, so callers can
            // still branch on the number. Trace wraps every exception this method hands back.
            return Trace(new TdmsException(errorMessage, error));
        }

        /// <summary>
        /// Returns an exception for an argument less than zero.
        /// </summary>
        /// <param name="argumentName">The name of the argument.</param>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception ArgumentLessThanZero(string argumentName)
        {
            // The caller supplies the argument name, and it appears only inside the message text.
            return ArgumentOutOfRange(string.Format(CultureInfo.InvariantCulture, "{0} is less than zero.", argumentName));
        }

        /// <summary>
        /// Returns an exception for an argument greater than the count of elements.
        /// </summary>
        /// <param name="argumentName">The name of the argument.</param>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception ArgumentGreaterThanCount(string argumentName)
        {
            // This is reported as out of range so it matches ArgumentLessThanZero. Together the
            // two cover both ends of a valid index.
            return ArgumentOutOfRange(string.Format(CultureInfo.InvariantCulture, "{0} is greater than the number of elements.", argumentName));
        }

        /// <summary>
        /// Returns an exception for an argument value greater than the array length.
        /// </summary>
        /// <param name="argumentName">The name of the argument.</param>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception ArgumentGreaterThanLength(string argumentName)
        {
            // Unlike the other range checks, this one goes through InvalidArgument and passes the
            // argument name separately as well as inside the message. Callers therefore get the
            // argument-exception type rather than the out-of-range type.
            return InvalidArgument(argumentName, string.Format(CultureInfo.InvariantCulture, "{0} is greater than the array length.", argumentName));
        }

        /// <summary>
        /// Returns an exception for an argument where then count of elements is zero.
        /// </summary>
        /// <param name="argumentName">The name of the argument.</param>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception ArgumentCountZero(string argumentName)
        {
            // An empty input array is treated as out of range and not as an invalid argument.
            return ArgumentOutOfRange(string.Format(CultureInfo.InvariantCulture, "The number of elements in {0} is zero.", argumentName));
        }

        /// <summary>
        /// Returns an exception for not enough destination array capacity.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception NotEnoughCapacity()
        {
            // No single argument is at fault here, so an empty argument name is passed. The same
            // applies to every other InvalidArgument call below that passes an empty name.
            return InvalidArgument("", string.Format(CultureInfo.InvariantCulture, "The number of elements in the source array is greater than the space available in the destination array."));
        }
        
        /// <summary>
        /// Returns an exception for an invalid file path that does not specify a TDMS file.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception FilePathNotTdmsFile()
        {
            return InvalidArgument("", string.Format(CultureInfo.InvariantCulture, "The specified file is not a TDMS file."));
        }

        /// <summary>
        /// Returns an exception for an invalid file path that does not have the correct format.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception InvalidFilePath()
        {
            return InvalidArgument("", string.Format(CultureInfo.InvariantCulture, "The specified file path is in an invalid format."));
        }

        /// <summary>
        /// Returns an exception indicating that the TDMS file has not been opened.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception FileNotInitialized()
        {
            // This member raises the disposed-object exception type, not an invalid-operation one.
            // Callers that catch ObjectDisposedException will therefore also catch the case where
            // the file was never opened.
            return ObjectDisposed(string.Format(CultureInfo.InvariantCulture, "This operation is only valid when the TDMS file is open."));
        }

        /// <summary>
        /// Returns an exception indicating that the TDMS channel group has not been initialized.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception ChannelGroupNotInitialized()
        {
            // A channel group that is not yet attached to a file is reported as an invalid
            // operation. This keeps it apart from ChannelGroupDisposed, which signals that the
            // group was disposed.
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "This operation is not valid until the channel group has been associated with a TDMS file."));
        }

        /// <summary>
        /// Returns an exception indicating that the TDMS channel group has been disposed.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception ChannelGroupDisposed()
        {
            // The disposed-object name is the full type name of TdmsChannelGroup, produced by
            // Type.ToString. Renaming or moving that type changes the text users see.
            return ObjectDisposed(typeof(TdmsChannelGroup).ToString());
        }

        /// <summary>
        /// Returns an exception indicating that the TDMS channel has not been initialized.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception ChannelNotInitialized()
        {
            // A channel that is not yet attached to a group is reported as an invalid operation,
            // which keeps it apart from ChannelDisposed.
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "This operation is not valid until the channel has been associated with a TDMS channel group."));
        }

        /// <summary>
        /// Returns an exception indicating that the TDMS channel has been disposed.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception ChannelDisposed()
        {
            // As with the channel group, the reported object name follows the full name of
            // TdmsChannel.
            return ObjectDisposed(typeof(TdmsChannel).ToString());
        }

        /// <summary>
        /// Returns an exception indicating that the TDMS property has not been initialized.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception PropertyNotInitialized()
        {
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "This operation is not valid until the property has been associated with a TDMS file, channel group, or channel."));
        }
        /// <summary>
        /// Returns an exception for attempting to set a member when an associated channel group already exists.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception ChannelGroupAlreadyMemberOfFile()
        {
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "The specified channel group is already a member of a TDMS file."));
        }

        /// <summary>
        /// Returns an exception for attempting to set a member when an associated channel already exists.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception ChannelAlreadyMemberOfChannelGroup()
        {
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "The specified channel is already a member of a TDMS channel group."));
        }

        /// <summary>
        /// Returns an exception for attempting to set a member when an associated property already exists.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception PropertyAlreadyMember()
        {
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "The specified property is already a member of a TDMS file, channel group, or channel."));
        }

        /// <summary>
        /// Returns an exception for attempting to set a member when an associated property name already exists.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception PropertyNameAlreadyExists()
        {
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "A property with the specified name is already a member of a TDMS file, channel group, or channel."));
        }

        /// <summary>
        /// Returns an exception for referencing a non-exist property when using a property collection.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception PropertyNotMemberOfCollection()
        {
            return InvalidArgument("", string.Format(CultureInfo.InvariantCulture, "The specified property name is not a member of the property collection."));
        }

        /// <summary>
        /// Returns an exception for attempting to read or write channel data with a type that does not match the channel data type.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception MethodTypeDoesNotMatchChannelDataType()
        {
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "The type parameter of the method does not match the data type of the TDMS channel data."));
        }

        /// <summary>
        /// Returns an exception for attempting to read or write a property with a type that does not match the property data type.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception MethodTypeDoesNotMatchPropertyDataType()
        {
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "The type parameter of the method does not match the data type of the TDMS property."));
        }

        /// <summary>
        /// Returns an exception for attempting to write scaled data to a channel with a type that does not match double.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception ChannelDataTypeMustBeDoubleForScaledData()
        {
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "The data type of the TDMS channel must be type double for writing scaled waveform data."));
        }

        /// <summary>
        /// Returns an exception for an attempt to read or write data outside the range of one-dimensional array.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception DataIndexOutOfRange()
        {
            // This is an index exception, not an argument exception. The message states the valid
            // range as 0 through count minus 1. For example, with 10 values the valid indexes run
            // from 0 to 9.
            return IndexOutOfRange(string.Format(CultureInfo.InvariantCulture, "The index is less than zero or greater than or equal to the number of data values."));
        }

        /// <summary>
        /// Returns an exception for an attempt to read or write data outside the range of a one-dimensional array for a specified count.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception DataCountOutOfRange()
        {
            // The count check is reported as an argument out of range, which differs from the
            // index-out-of-range type used just above.
            return ArgumentOutOfRange(string.Format(CultureInfo.InvariantCulture, "The count is less than zero or index plus count is greater than or equal to the number of data values."));
        }

        /// <summary>
        /// Returns an exception for an attempt to execute a method with a type that is not supported.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception TypedMethodDoesNotSupportDataType(Type invalidType)
        {
            // Only the short type name is shown, without its namespace. For example,
            // System.Decimal appears as "Decimal". A null type passed here would fail before any
            // exception is built.
            return InvalidArgument("", string.Format(CultureInfo.InvariantCulture, "The strongly typed method does not support objects of type {0}.", invalidType.Name));
        }

        /// <summary>
        /// Returns an exception for an attempt to execute a method with a channel not in the channels group.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception ChannelNotMemberOfChannelGroup()
        {
            return InvalidArgument("", string.Format(CultureInfo.InvariantCulture, "The specified channel is not a member of the channel group."));
        }

        /// <summary>
        /// Returns an exception for not supporting writing a waveform with a single time channel.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception WritingSingleWaveformNotSupported()
        {
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "Writing a waveform with a single time channel is not supported."));
        }

        /// <summary>
        /// Returns an exception for not supporting writing a digital waveform with a paired time channel.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception WritingMultipleDigitalWaveformNotSupported()
        {
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "Writing a digital waveform with paired time channels is not supported."));
        }

        /// <summary>
        /// Returns an exception for attempting to read waveform data for a waveform with no corresponding timing channel.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception NoCorrespondingTimingChannel()
        {
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "The specified waveform channel does not have a corresponding timing channel."));
        }

        /// <summary>
        /// Returns an exception for attempting to read waveform data for a waveform with an invalid timing channel.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception TimingChannelNotValid()
        {
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "The corresponding timing channel does not contain valid time stamps."));
        }

        /// <summary>
        /// Returns an exception for attempting to read waveform data from a channel that is not a timing or data channel.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception ChannelDataNotWaveform(string channelName)
        {
            // The channel name is inserted as given, inside single quotes, so a null name shows up
            // as empty quotes.
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "The specified channel '{0}' does not contain recognizable waveform data.", channelName));
        }

        /// <summary>
        /// Returns an exception for attempting to read waveform data from a channel that is not part of the current waveform layout.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception ChannelDoesNotMatchWaveformLayout(string channelName)
        {
            // This is raised as an invalid argument, because the caller passed the wrong channel
            // for a layout that is itself valid.
            return InvalidArgument("", string.Format(CultureInfo.InvariantCulture, "The specified channel '{0}' is not a valid waveform channel within the current waveform layout.", channelName));
        }

        /// <summary>
        /// Returns an exception for attempting to write waveform data with timing that does not match the corresponding channel's waveform layout.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception WaveformDoesNotMatchWaveformLayout(string channelName)
        {
            // This is raised as an invalid operation, because the waveform's timing conflicts with
            // the state of the channel it is written to.
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "The timing of the specified waveform does not match the waveform layout of channel '{0}'.", channelName));
        }

        /// <summary>
        /// Returns an exception for attempting to write waveform data to a channel whose data does not match the number of time stamps on the corresponding timing channel.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception SampleAndTimeStampCountNotEqual(string channelName)
        {
            // The sample count of the data must equal the number of time stamps on the paired
            // timing channel. For example, 100 samples require 100 time stamps.
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "The number of time stamps on the timing channel associated with the specified channel '{0}' is not equal to the number of data samples.", channelName));
        }

        /// <summary>
        /// Returns an exception for attempting to write waveform data to a channel group whose channel layout does not match the written waveforms.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception ChannelsDoNotMatchWaveformLayout()
        {
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "The channels in the channel group do not match the current waveform layout."));
        }

        /// <summary>
        /// Returns an exception for attempting to write waveform data with more digital signals than channels within the channel group.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception NotEnoughDigitalWaveformChannels()
        {
            // The number of digital signals may not exceed the number of channels in the group.
            // For example, 8 lines need at least 8 channels.
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "There are more signals in the digital waveform than channels in the channel group."));
        }

        /// <summary>
        /// Returns an exception for attempting to write waveform data with mismatching parameter arrays.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception MismatchedArrays()
        {
            // All parallel array parameters must have the same length. For example, 3 channels
            // must come with 3 waveforms.
            return InvalidArgument("", string.Format(CultureInfo.InvariantCulture, "The number of elements in the array parameters must be the same."));
        }

        /// <summary>
        /// Returns an exception for attempting to write waveform data with a channel that does not match the first digital signal in the waveform.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception ChannelNotFirstDigitalSignal(string channelName)
        {
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "The specified channel '{0}' is not the first digital signal line in the waveform.", channelName));
        }

        /// <summary>
        /// Returns an exception for attempting to use the single time channel or paired time channel waveform layouts for digital waveform data. Only one time channel per waveform is supported.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception DigitalWaveformLayoutNotSupported()
        {
            // Digital data supports only the layout with one time channel per waveform. The single
            // time channel and paired time channel layouts are rejected.
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "The single time channel and paired time channel waveform layouts are not supported for digital waveforms."));
        }

        /// <summary>
        /// Returns an exception for attempting to write digital waveform data with a type other than UInt8.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception DigitalDataNotBytes()
        {
            // Each digital state is stored as a single unsigned byte.
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "Digital waveform data must be of type UInt8."));
        }

        /// <summary>
        /// Returns an exception for attempting to write digital waveform data with an invalid digital data state.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception DigitalDataNotDigitalState()
        {
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "Digital waveform data must be a valid digital waveform state."));
        }

        /// <summary>
        /// Returns an exception for a compressed digital waveform that doesn't contain any valid data.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception CompressedDigitalWaveformNoData()
        {
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "The compressed digital waveform does not contain any data."));
        }

        /// <summary>
        /// Returns an exception for attempting to write digital waveform data where the compression channel is incorrect.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception DigitalCompressionNotUInt()
        {
            // The compression channel of a digital waveform must hold 32-bit unsigned values.
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "The compression channel for digital waveform data must be of type UInt32."));
        }

        /// <summary>
        /// Returns an exception for attempting to read data of an unknown type.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception UnknownDataType()
        {
            // This covers a type code the library does not know at all. UnsupportedTdmsDataType
            // covers a type that is known but cannot be represented.
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "Unknown TDMS data type."));
        }

        /// <summary>
        /// Returns an exception for attempting to read data of an unsupported type that is known, but cannot be represented.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception UnsupportedTdmsDataType()
        {
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "This channel or property value contains a data type that is not recognized by this version of Measurement Studio."));
        }

        /// <summary>
        /// Returns an exception for attempting to call an unsupported method.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception MethodNotSupported()
        {
            // This reports a not-supported condition, not an invalid operation, so the call is
            // never valid whatever the object's state.
            return NotSupported("The method or operation is not supported.");
        }

        /// <summary>
        /// Returns an exception for attempting to operate on a file with an unknown waveform layout.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception UnknownWaveformLayout()
        {
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "Unknown waveform layout."));
        }

        /// <summary>
        /// Returns an exception for attempting to operate on a file with an unknown waveform timing type.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception UnknownWaveformTimingType()
        {
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "Unknown waveform timing type."));
        }

        /// <summary>
        /// Returns an exception for attempting to open a nonexistent file read access.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception OpeningNonExistentFileForReading(string path)
        {
            // The path is quoted in the message so that leading or trailing spaces stay visible.
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "The file \"{0}\" does not exist to open it in Read mode.", path));
        }

        /// <summary>
        /// Returns an exception indicating interleaved data is not supported for strings.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception WriteStringDataInterleaved()
        {
            // String data cannot be written interleaved, whatever the file version.
            return NotSupported(string.Format(CultureInfo.InvariantCulture, "Writing string data in interleaved data format is not supported."));
        }

        /// <summary>
        /// Returns an exception indicating interleaved data is not supported in the current TDMS File format version.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception WriteDataInterleaved10()
        {
            // Interleaved writes need file format 2.0 or later, so a file using the 1.0 format
            // rejects them.
            return NotSupported(string.Format(CultureInfo.InvariantCulture, "Writing interleaved data is only supported for TDMS verion 2.0 and later."));
        }

        /// <summary>
        /// Returns an exception indicating interleaved data is not supported without auto save.
        /// </summary>
        /// <returns>An exception that describes the error condition.</returns>
        public static Exception WriteDataInterleavedNoAutoSave()
        {
            // This is reported as an invalid operation, not a not-supported condition, because
            // enabling auto save makes the same call valid.
            return InvalidOperation(string.Format(CultureInfo.InvariantCulture, "Writing interleaved data without auto save is not supported."));
        }
    }
}
