using System;

namespace Oracle.Bridge
{
    /// <summary>
    /// Exception class for certificate verification errors
    /// </summary>
    public class HandlerCertificateException : Exception
    {
        /// <summary>
        /// Certificate validation error code
        /// </summary>
        public CertificateErrorType CertErrorType { get; }

        /// <summary>
        /// Construct a new exception with the a given user-defined error message and <see cref="errType"/>
        /// </summary>
        /// <param name="message">description of the exception</param>
        /// <param name="errType">certificate-specific error type</param>
        public HandlerCertificateException(string message, CertificateErrorType errType = HandlerCertificateException.CertificateErrorType.Undefined) : base(message)
        {
            // Defaults to Undefined when not given, so callers that only have a message still get
            // a valid error type.
            CertErrorType = errType;
        }

        /// <summary>
        /// Construct a new exception
        /// </summary>
        public HandlerCertificateException()
        {
            
        }

        /// <summary>
        /// Construct a new exception with the a given user-defined error message and inner exception and <see cref="errType"/>
        /// </summary>
        /// <param name="message">description of the exception</param>
        /// <param name="innerException">the exception that is the cause of the current exception, or a null reference if no inner exception is specified</param>
        /// <param name="errType">certificate-specific error type</param>
        public HandlerCertificateException(string message, Exception innerException, CertificateErrorType errType = CertificateErrorType.Undefined) : base(message, innerException)
        {
            // Keeps the error type alongside the inner exception, so the original cause and the
            // certificate-specific code both travel together.
            CertErrorType = errType;
        }
        
        
        /// <summary>
        /// Valid certificate error codes as defined by OPI
        /// </summary>
        public enum CertificateErrorType
        {
            /// <summary>
            /// Unspecified error
            /// </summary>
            Undefined,
            /// <summary>
            /// Certificate has expired
            /// </summary>
            Expired = 1,
            /// <summary>
            /// Certificate is not valid until some time in the future
            /// </summary>
            NotBeforeInFuture,
            /// <summary>
            /// The certificate's CN does not match the Host name
            /// </summary>
            InvalidCN,
            /// <summary>
            /// The certificate could not be verified as valid
            /// </summary>
            CouldNotBeVerified
        }
    }
}
