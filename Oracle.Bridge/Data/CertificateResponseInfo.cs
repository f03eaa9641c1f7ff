/*
 * Carries certificate bytes read from JSON; JsonInclude lets deserialization use the private
 * setter.
 */
using JS = System.Text.Json;
using JSSER = System.Text.Json.Serialization;

namespace Oracle.Bridge.Data
{
    public class CertificateResponseInfo
    {
        [JSSER.JsonInclude]
        public byte[] Data { get; private set; }
    }
}
