// Builds an AS2805 0200 message, frames it for the line (a TPDU header over a length header),
// takes the frame off again and parses the message back.
using System;
using LANTARIX.MessageFormat;

var request = new AS2805Message
{
    Type = 200,
    PANString = "4111111111111111",
    ProcessingCode = 3000,
    TransactionAmount = 1250m,
    STAN = 42,
    CATID = "T0000001",
    CAID = "M00000000000001"
};
MessageData built = request.Build();

IMsgPackStrategy pack = new MsgPackStrategyTPDU(1, 2, new MsgPackStrategyMsgFuse(MsgFuseHeaderType.ht2ByteHighLow));
byte[] line = pack.Pack(new MsgStrategyPayload(built.ToByteArray()))[0].GetBytes();
Console.WriteLine($"On the line: {Utils.HexEncode(line, line.Length, true)}");

IMsgUnpackStrategy unpack = new MsgUnpackStrategyTPDU(new MsgUnpackStrategyMsgFuse(MsgFuseHeaderType.ht2ByteHighLow));
byte[] data = unpack.Unpack(new MsgStrategyPayload(line))[0].Data;

var parsed = new AS2805Message();
parsed.Parse(new MessageData(data, 0, data.Length));
Console.WriteLine($"Type {parsed.TypeString}, PAN {parsed.PANString}, processing code {parsed.ProcessingCodeString}, " +
                  $"amount {parsed.TransactionAmount}, STAN {parsed.STAN}, terminal {parsed.CATID}, merchant {parsed.CAID}");
