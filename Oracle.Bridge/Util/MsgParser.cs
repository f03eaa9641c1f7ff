using Oracle.Bridge.Model;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Oracle.Bridge.Util
{
    /// <summary>
    /// XML serializer and deserializer class to convert POS requests and response between the msgData and TransactionResponse/TransactionRequest formats. 
    /// </summary>
    public class MsgParser
    {
        /// <summary>
        /// Deserialize XML string to new <see cref="TransactionRequest"/> instance
        /// </summary>
        /// <param name="xml">XML string to deserialize</param>
        /// <returns>Instance of the deserialized <see cref="T:Oracle.Bridge.Model.TransactionRequest" /></returns>
        public TransactionRequest StringToTransactionRequest(string xml)
        {
            return DeserializeXML<TransactionRequest>(xml);
        }

        /// <summary>
        /// Serialize <see cref="TransactionRequest"/> to XML string
        /// </summary>
        /// <param name="request">instance of <see cref="TransactionRequest"/> to serialize</param>
        /// <returns>Serialized XML string of <see cref="TransactionRequest"/></returns>
        public string TransactionRequestToString(TransactionRequest request)
        {
            return SerializeXML<TransactionRequest>(request);
        }

        /// <summary>
        /// Deserialize XML string to new <see cref="TransactionResponse"/> instance
        /// </summary>
        /// <param name="xml">XML string to deserialize</param>
        /// <returns>Instance of the deserialized <see cref="TransactionResponse"/></returns>
        public TransactionResponse StringToTransactionResponse(string xml)
        {
            return DeserializeXML<TransactionResponse>(xml);
        }

        /// <summary>
        /// Serialize <see cref="TransactionResponse"/> to XML string
        /// </summary>
        /// <param name="response">instance of <see cref="TransactionResponse"/> to serialize</param>
        /// <returns>Serialized XML string of <see cref="TransactionResponse"/></returns>
        public string TransactionResponseToString(TransactionResponse response)
        {
            return SerializeXML<TransactionResponse>(response);
        }

        private static T DeserializeXML<T>(string xml)
        {
            // Null or empty input gives default(T), which is null for the message classes, instead
            // of an exception.
            if (string.IsNullOrEmpty(xml))
                return default(T);
            var serializer = new XmlSerializer(typeof(T));
            // DTDs are ignored and no resolver is set, so external entities in incoming XML are
            // never fetched.
            using var reader = new IgnoreNamespaceXmlTextReader(new StringReader(xml))
            {
                DtdProcessing = DtdProcessing.Ignore,
                XmlResolver = null,
            };
            return (T)serializer.Deserialize(reader);
        }

        private static string SerializeXML<T>(T o)
        {
            if (o is null)
                throw new ArgumentException("param cannot be null", nameof (o));
            using var stringWriter = new StringWriter();
            // Omits the declaration and indents the output; existing newlines in values are left
            // untouched.
            var settings = new XmlWriterSettings
            {
                Indent = true,
                NewLineHandling = NewLineHandling.None,
                OmitXmlDeclaration = true,
            };
            var namespaces = new XmlSerializerNamespaces();
            // The empty prefix mapping stops the serializer from adding xsi and xsd namespace
            // declarations to the root element.
            namespaces.Add(string.Empty, string.Empty);
            using var writer = XmlWriter.Create(stringWriter, settings);
            var serializer = new XmlSerializer(typeof(T));
            serializer.Serialize(writer, o, namespaces);
            return stringWriter.ToString();
        }

        internal class IgnoreNamespaceXmlTextReader : XmlTextReader
        {

            public IgnoreNamespaceXmlTextReader(TextReader reader) : base(reader)
            {
            }

            /// <summary>
            /// Every element reports no namespace, so messages deserialize whether or not they
            /// carry a namespace.
            /// </summary>
            public override string NamespaceURI => string.Empty;
        }
    }
}
