using System;

namespace LANTARIX.EFTServer
{
    /// <summary>
    /// A frame is a two-character little-endian length that counts the whole frame, then the
    /// message: its MsgType character and its text.
    /// </summary>
    public class MessageParser : IMessageParser
    {
        private const int HeaderLength = 2;

        /// <summary>
        /// Returns null for a frame without a type character, and throws FormatException for a type
        /// that MsgType does not define.
        /// </summary>
        public EFTServerMessage StringToEFTServerMessage(string msg)
        {
            if (msg == null || msg.Length <= HeaderLength)
                return null;

            var msgType = (MsgType)msg[HeaderLength];
            if (!Enum.IsDefined(msgType))
                throw new FormatException($"Unknown MsgType '{msg[HeaderLength]}'");

            var message = msgType == MsgType.HelloRequest ? new EFTServerHelloResponse() : new EFTServerMessage { MsgType = msgType };
            message.Data = msg.Substring(HeaderLength + 1);
            return message;
        }

        public string EFTServerMessageToString(EFTServerMessage eftRequest)
        {
            var length = HeaderLength + 1 + eftRequest.Data.Length;
            return $"{(char)(length % 256)}{(char)(length / 256)}{(char)eftRequest.MsgType}{eftRequest.Data}";
        }
    }
}
