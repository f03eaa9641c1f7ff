/*
 * Exception that always carries a response code and copies its Code and Text. Every constructor
 * funnels into the three-argument one, which substitutes RC06Error when the code is null.
 */
using System;
using Oracle.Bridge.Model;

namespace Oracle.Bridge
{
    public class OracleException : Exception
    {
        public OracleException() : this(ResponseCode.RC06Error, null, null)
        {
        }

        /// <summary>
        /// The null code passed here becomes RC06Error through that substitution, while the message
        /// is kept as given.
        /// </summary>
        public OracleException(string message) : this((ResponseCode)null, message, null)
        {
        }

        public OracleException(string message, Exception innerException) : this(ResponseCode.RC06Error, message, innerException)
        {
        }

        public OracleException(OracleException other) : this(other.ResponseCode, other.Message, other.InnerException)
        {
        }

        /// <summary>
        /// The message is the code's ToString, or null when the code itself is null.
        /// </summary>
        public OracleException(ResponseCode responseCode) : this(responseCode, responseCode?.ToString(), null)
        {
        }

        public OracleException(ResponseCode responseCode, string message) : this(responseCode, message, null)
        {
        }

        public OracleException(ResponseCode responseCode, string message, Exception innerException) : base(message, innerException)
        {
            responseCode ??= ResponseCode.RC06Error;

            ResponseCode = responseCode;
            Code = responseCode.Code;
            Text = responseCode.Text;
        }

        public string Text { get; private set; }
        public string Code { get; private set; }
        public ResponseCode ResponseCode { get; private set; }
    }
}
