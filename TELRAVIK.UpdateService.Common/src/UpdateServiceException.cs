using System;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// The exception type used for any error encountered by NIU directly.
    /// </summary>
    public class UpdateServiceException : Exception
    {
        /// <summary>
        /// Kept as a readonly field, set once in the constructor and exposed through GetErrorType.
        /// </summary>
        private readonly ErrorType type;

        /// <summary>
        /// Provides the required constructor overload for serialization support, with any native exception caught on our behalf.
        /// </summary>
        /// <param name="innerException">The native exception.</param>
        /// <param name="type">The type of error encountered.</param>
        /// <param name="internalMessage">Additional information about the error encountered. Format string should be written using InvariantCultureUtils.FormatInvariant().</param>
        public UpdateServiceException(Exception innerException, ErrorType type, string internalMessage)
            : base(internalMessage, innerException)
        {
            this.type = type;
        }

        /// <summary>
        /// Provides the required constructor overload for serialization support, with any native exception caught on our behalf.
        /// </summary>
        /// <param name="innerException">The native exception.</param>
        /// <param name="type">The type of error encountered.</param>
        /// <param name="internalMessage">Additional information about the error encountered.</param>
        /// <param name="args">Arguments to pass into the error message format string.</param>
        public UpdateServiceException(Exception innerException, ErrorType type, string internalMessage, params object[] args)
            : this(innerException, type, StringUtils.FormatInvariant(internalMessage, args))
        {
        }
        
        /// <summary>
        /// Provides the required constructor overload for serialization support.
        /// </summary>
        /// <param name="type">The type of error encountered.</param>
        /// <param name="internalMessage">Additional information about the error encountered.</param>
        public UpdateServiceException(ErrorType type, string internalMessage)
            : base(internalMessage)
        {
            this.type = type;
        }

        /// <summary>
        /// Provides the required constructor overload for serialization support.
        /// </summary>
        /// <param name="type">The type of error encountered.</param>
        /// <param name="internalMessage">Additional information about the error encountered.</param>
        /// <param name="args">Arguments to pass into the error message format string.</param>
        public UpdateServiceException(ErrorType type, string internalMessage, params object[] args)
            : this(type, StringUtils.FormatInvariant(internalMessage, args))
        {
        }

        /// <summary>
        /// The type of error encountered.
        /// </summary>
        public ErrorType GetErrorType => this.type;

        /// <summary>
        /// Determines whether or not the exception should be considered fatal.
        /// </summary>
        public virtual bool Fatal { get { return true; } }
    }

    /// <summary>
    /// A non-fatal exception caused by a NIU error.
    /// </summary>
    public class UpdateServiceNonFatalException : UpdateServiceException
    {
        /// <summary>
        /// Provides the required constructor overload for serialization support, with any native exception caught on our behalf.
        /// </summary>
        /// <param name="innerException">The native exception.</param>
        /// <param name="type">The type of error encountered.</param>
        /// <param name="internalMessage">Additional information about the error encountered. Format string should be written using InvariantCultureUtils.FormatInvariant().</param>
        public UpdateServiceNonFatalException(Exception innerException, ErrorType type, string internalMessage)
            : base(innerException, type, internalMessage)
        {
        }

        /// <summary>
        /// Provides the required constructor overload for serialization support, with any native exception caught on our behalf.
        /// </summary>
        /// <param name="innerException">The native exception.</param>
        /// <param name="type">The type of error encountered.</param>
        /// <param name="internalMessage">Additional information about the error encountered.</param>
        /// <param name="args">Arguments to pass into the error message format string.</param>
        public UpdateServiceNonFatalException(Exception innerException, ErrorType type, string internalMessage, params object[] args)
            : base(innerException, type, internalMessage, args)
        {
        }

        /// <summary>
        /// Provides the required constructor overload for serialization support.
        /// </summary>
        /// <param name="type">The type of error encountered.</param>
        /// <param name="internalMessage">Additional information about the error encountered. Format string should be written using InvariantCultureUtils.FormatInvariant().</param>
        public UpdateServiceNonFatalException(ErrorType type, string internalMessage)
            : base(type, internalMessage)
        {
        }

        /// <summary>
        /// Provides the required constructor overload for serialization support.
        /// </summary>
        /// <param name="type">The type of error encountered.</param>
        /// <param name="internalMessage">Additional information about the error encountered.</param>
        /// <param name="args">Arguments to pass into the error message format string.</param>
        public UpdateServiceNonFatalException(ErrorType type, string internalMessage, params object[] args)
            : base(type, internalMessage, args)
        {
        }

        /// <summary>
        /// Determines whether or not the exception should be considered fatal.
        /// </summary>
        public override bool Fatal { get { return false; } }
    }
}
