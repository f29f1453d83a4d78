using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace NationalInstruments.Tdms {
    /// <summary>
    /// The exception that is thrown when a TDMS error occurs.
    /// </summary>
    [Serializable]
    public class TdmsException : SystemException, ISerializable {

        #region Constants
        /// <summary>
        /// The constant for "ErrorCode".
        /// </summary>
        private const string ErrorCodeKey = "ErrorCode";
        #endregion

        #region Variables
        /// <summary>
        /// The error code of the TdmsException.
        /// </summary>
        private readonly int _errorCode;
        #endregion

        #region TdmsException()
        /// <summary>
        /// Initializes a new instance of the <see cref="TdmsException"/> class.
        /// </summary>
        public TdmsException() {
        }
        #endregion

        #region TdmsException(String)
        /// <summary>
        /// Initializes a new instance of the <see cref="TdmsException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public TdmsException(String message) : this(message, null) {
        }
        #endregion

        #region TdmsException(String, Exception)
        /// <summary>
        /// Initializes a new instance of the <see cref="TdmsException"/> class with a specified error message
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public TdmsException(String message, Exception inner) : this(message, inner, 0) {
        }
        #endregion

        #region TdmsException(String, int)
        /// <summary>
        /// Initializes a new instance of the <see cref="TdmsException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="errorCode">A TDMS error code.</param>
        public TdmsException(String message, int errorCode) : this(message, null, errorCode) {
        }
        #endregion

        #region TdmsException(String, Exception, int)
        /// <summary>
        /// Initializes a new instance of the <see cref="TdmsException"/> class with a specified error message
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        /// <param name="errorCode">A TDMS error code.</param>
        public TdmsException(String message, Exception inner, int errorCode) : base(message, inner) {
            // The constructors without a code chain to here with 0, so a code of 0 also means that
            // no TDMS code was supplied.
            _errorCode = errorCode;
        }
        #endregion

        #region TdmsException(SerializationInfo, StreamingContext)
        /// <summary>
        /// Initializes a new instance of the <see cref="TdmsException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> object that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> object that contains contextual information about the source or destination.</param>
        protected TdmsException(SerializationInfo info, StreamingContext context) : base(info, context) {
            // The base constructor runs first and already checks info, so this check only guards
            // the read below.
            if (info == null) {
                throw new ArgumentNullException("info");
            }
            // This reads the key written by GetObjectData. Serialized data without the key throws
            // a SerializationException.
            _errorCode = info.GetInt32(ErrorCodeKey);
        }
        #endregion

        #region GetObjectData
        /// <summary>
        /// Sets the target <see cref="SerializationInfo"/> with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination. </param>
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            // The base data is written first. The null check after it only guards AddValue,
            // because the base call already rejects a null info.
            base.GetObjectData(info, context);
            if (info == null) {
                throw new ArgumentNullException("info"); 
            }
            // This key name must stay the same as the one read in the serialization constructor,
            // or deserialization fails.
            info.AddValue(ErrorCodeKey, _errorCode);
        }
        #endregion

        #region ErrorCode
        /// <summary>
        /// Gets a error code.
        /// </summary>
        public int ErrorCode {
            get {
                return _errorCode;
            }
        }
        #endregion
    }
}
