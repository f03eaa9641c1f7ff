namespace LANTARIX.EFTServer
{
    /// <summary>
    /// One message between a client and the EFT server: its type and the rest of the frame's text.
    /// </summary>
    public class EFTServerMessage
    {
        public MsgType MsgType { get; set; }

        public string Data { get; set; } = string.Empty;
    }

    /// <summary>
    /// The answer to the server's HelloRequest. The parser gives one for each HelloRequest it reads,
    /// and it goes back out as a HelloResponse with the same text.
    /// </summary>
    public class EFTServerHelloResponse : EFTServerMessage
    {
        public EFTServerHelloResponse()
        {
            MsgType = MsgType.HelloResponse;
        }
    }
}
