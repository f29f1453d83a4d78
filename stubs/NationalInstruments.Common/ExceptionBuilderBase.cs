// Stand-in for the maker's common library (NationalInstruments.Common): the shared exception builder
// that the libraries derive their own builders from.
using System;
using System.ComponentModel;
using System.Globalization;

namespace NationalInstruments.Restricted
{
    /// <summary>Builds the standard .NET exceptions with their messages.</summary>
    public class ExceptionBuilderBase
    {
        protected ExceptionBuilderBase()
        {
        }

        public static Exception Trace(Exception exception)
        {
            System.Diagnostics.Trace.WriteLine(exception.Message);
            return exception;
        }

        public static Exception ArgumentNull(string paramName)
        {
            return Trace(new ArgumentNullException(paramName));
        }

        public static Exception EmptyString(string paramName)
        {
            return Trace(new ArgumentException("The string cannot be empty.", paramName));
        }

        public static Exception InvalidArgument(string paramName, string message)
        {
            return Trace(new ArgumentException(message, paramName));
        }

        public static Exception ArgumentOutOfRange(string message)
        {
            return Trace(new ArgumentOutOfRangeException(null, message));
        }

        public static Exception InvalidEnumArgument(string paramName, int value, Type enumType)
        {
            return Trace(new InvalidEnumArgumentException(paramName, value, enumType));
        }

        public static Exception TypedCollectionDoesNotSupportType(Type supportedType, object value)
        {
            return Trace(new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                "The collection holds only {0} items; {1} is not one.", supportedType, value == null ? "null" : value.GetType().ToString())));
        }

        public static Exception NotSupported()
        {
            return Trace(new NotSupportedException());
        }

        public static Exception NotSupported(string message)
        {
            return Trace(new NotSupportedException(message));
        }

        public static Exception InvalidOperation()
        {
            return Trace(new InvalidOperationException());
        }

        public static Exception InvalidOperation(string message)
        {
            return Trace(new InvalidOperationException(message));
        }

        public static Exception ObjectDisposed(string objectName)
        {
            return Trace(new ObjectDisposedException(objectName));
        }

        public static Exception IndexOutOfRange(string message)
        {
            return Trace(new IndexOutOfRangeException(message));
        }

        public static Exception DllNotFound(string message)
        {
            return Trace(new DllNotFoundException(message));
        }
    }
}
