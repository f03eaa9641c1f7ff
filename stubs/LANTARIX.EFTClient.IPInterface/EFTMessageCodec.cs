// Replacement for the outside LANTARIX.EFTClient.IPInterface library (stubs/): the wire format
// between this replacement and the EFT-Client stand-in, one line of JSON per message.
using System;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace LANTARIX.EFTClient.IPInterface
{
    /// <summary>
    /// Each line is {"Type": the message class's name, "Message": its properties}.
    /// </summary>
    public static class EFTMessageCodec
    {
        public static string Encode(object message)
        {
            return new JsonObject
            {
                ["Type"] = message.GetType().Name,
                ["Message"] = JsonSerializer.SerializeToNode(message, message.GetType())
            }.ToJsonString();
        }

        /// <summary>
        /// Throws FormatException for a line that names no message class of this library.
        /// </summary>
        public static object Decode(string line)
        {
            var node = JsonNode.Parse(line)!;
            var typeName = (string)node["Type"];
            var type = typeof(EFTMessageCodec).Assembly.GetType(typeof(EFTMessageCodec).Namespace + "." + typeName)
                       ?? throw new FormatException($"Unknown message type '{typeName}'");
            return node["Message"].Deserialize(type);
        }
    }
}
