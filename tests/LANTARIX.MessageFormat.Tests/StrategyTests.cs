/*
 * Checks the message-format pack and unpack strategies in pairs. A payload is packed into exactly
 * one line of bytes, its leading header bytes are compared with fixed values, and the matching
 * unpack strategy must give the original data back. TPDU and CLNP strategies wrap a child strategy
 * that frames the inner part. A MsgUnpackStrategyMsgFuse instance carries state from one Unpack
 * call to the next, so several tests feed one instance a line in pieces and count the payloads it
 * completes.
 */
using System.Linq;
using System.Text;
using LANTARIX.MessageFormat;
using Xunit;

namespace LANTARIX.MessageFormat.Tests
{
    public class StrategyTests
    {
        /// <summary>
        /// Body is 11 bytes long, which is where the 11, 13 and "0015" in the fuse header
        /// expectations below come from.
        /// </summary>
        private static readonly byte[] Body = Encoding.ASCII.GetBytes("HELLO WORLD");

        /// <summary>
        /// Single() fails the test unless Pack yields exactly one payload.
        /// </summary>
        private static byte[] PackToLine(IMsgPackStrategy strategy, byte[] data)
        {
            return strategy.Pack(new MsgStrategyPayload(data)).Single().GetBytes();
        }

        [Fact]
        public void Tpdu_PacksBcdNiisAndUnpacksThroughChild()
        {
            var line = PackToLine(new MsgPackStrategyTPDU(12, 345, new MsgPackStrategyMsgFuse(MsgFuseHeaderType.ht2ByteHighLow)), Body);

            // The line starts with 0x60, then 345 as four BCD digits (03 45), then 12 (00 12), so
            // the second constructor argument is written first. The next two bytes are the child
            // fuse's high-low length, 0 and 11.
            Assert.Equal(new byte[] { 0x60, 0x03, 0x45, 0x00, 0x12, 0x00, (byte)Body.Length }, line.Take(7).ToArray());
            var unpacked = ((IMsgUnpackStrategy)new MsgUnpackStrategyTPDU(new MsgUnpackStrategyMsgFuse(MsgFuseHeaderType.ht2ByteHighLow)))
                .Unpack(new MsgStrategyPayload(line)).Single();
            Assert.Equal(Body, unpacked.Data);
        }

        [Fact]
        public void Tpdu_PayloadOfHeaderOnlyYieldsNothing()
        {
            IMsgUnpackStrategy unpack = new MsgUnpackStrategyTPDU();

            // Five bytes is exactly a TPDU header as above (0x60 plus four BCD bytes). With no
            // data after it, the unpack yields no payload at all rather than an empty one.
            Assert.Empty(unpack.Unpack(new MsgStrategyPayload(new byte[] { 0x60, 0, 1, 0, 2 })));
        }

        [Fact]
        public void Clnp_PackedHeaderIsReadByFuseUnpack()
        {
            var line = PackToLine(new MsgPackStrategyCLNP("1", "4", null), Body);

            // Bytes 5 and 6 hold a high-low length of 0x15 plus the body, here 21 + 11 = 32.
            Assert.Equal(0x15 + Body.Length, line[5] * 256 + line[6]);
            var unpacked = new MsgUnpackStrategyMsgFuse(MsgFuseHeaderType.htCLNP).Unpack(new MsgStrategyPayload(line)).Single();
            Assert.Equal(Body, unpacked.Data);
            var header = new CLNPHeader();
            // The first constructor argument comes back as Source and the second as Destination.
            // Each is ten characters starting with 49, with the number right-aligned in zeros.
            Assert.True(header.Unpack(unpacked.Header, 0));
            Assert.Equal("4900000004", header.Destination);
            Assert.Equal("4900000001", header.Source);
        }

        [Fact]
        public void Clnp_LengthCountsTheInnerHeaders()
        {
            var line = PackToLine(new MsgPackStrategyCLNP("1", "4", new MsgPackStrategyTPDU(12, 345, null)), Body);

            // The inner TPDU, with no child of its own, adds its 5 header bytes to the CLNP
            // length: 21 + 5 + 11 = 37.
            Assert.Equal(0x15 + 5 + Body.Length, line[5] * 256 + line[6]);
        }

        /// <summary>
        /// The expected headers follow from the 11-byte body. A plain length is 11. A length that
        /// includes a 2-byte header is 13, and one that includes a 4-byte ASCII header is 15,
        /// written as "0015".
        /// </summary>
        [Theory]
        [InlineData(MsgFuseHeaderType.ht2ByteHighLow, new byte[] { 0, 11 })]
        [InlineData(MsgFuseHeaderType.ht2ByteLowHigh, new byte[] { 11, 0 })]
        [InlineData(MsgFuseHeaderType.ht2ByteHighLowLengthIncludesHeader, new byte[] { 0, 13 })]
        [InlineData(MsgFuseHeaderType.ht2ByteLowHighLengthIncludesHeader, new byte[] { 13, 0 })]
        [InlineData(MsgFuseHeaderType.ht4ByteAsciiLengthIncludesHeader, new byte[] { (byte)'0', (byte)'0', (byte)'1', (byte)'5' })]
        public void Fuse_PackWritesHeaderThatUnpackReads(MsgFuseHeaderType type, byte[] header)
        {
            var line = PackToLine(new MsgPackStrategyMsgFuse(type), Body);

            Assert.Equal(header, line.Take(header.Length).ToArray());
            Assert.Equal(Body, new MsgUnpackStrategyMsgFuse(type).Unpack(new MsgStrategyPayload(line)).Single().Data);
        }

        [Fact]
        public void FuseUnpack_JoinsPayloadSplitAcrossReads()
        {
            var line = PackToLine(new MsgPackStrategyMsgFuse(MsgFuseHeaderType.ht2ByteHighLow), Body);
            var unpack = new MsgUnpackStrategyMsgFuse(MsgFuseHeaderType.ht2ByteHighLow);

            // The 2-byte header announces 11 bytes but only 4 have arrived, so nothing comes out
            // yet. The remaining 7 bytes then complete the payload on the same instance.
            Assert.Empty(unpack.Unpack(new MsgStrategyPayload(line.Take(6).ToArray())));
            Assert.Equal(Body, unpack.Unpack(new MsgStrategyPayload(line.Skip(6).ToArray())).Single().Data);
        }

        [Fact]
        public void FuseUnpack_HoldsAHeaderSplitAcrossReads()
        {
            var pack = new MsgPackStrategyMsgFuse(MsgFuseHeaderType.ht2ByteHighLow);
            var line = PackToLine(pack, Body).Concat(PackToLine(pack, Body)).ToArray();
            var unpack = new MsgUnpackStrategyMsgFuse(MsgFuseHeaderType.ht2ByteHighLow);

            // Each packed line is 13 bytes, so the first read of 14 bytes holds one whole payload
            // plus the first byte of the second header. That byte must be kept for the next read.
            Assert.Single(unpack.Unpack(new MsgStrategyPayload(line.Take(Body.Length + 3).ToArray())));
            Assert.Equal(Body, unpack.Unpack(new MsgStrategyPayload(line.Skip(Body.Length + 3).ToArray())).Single().Data);
        }

        [Fact]
        public void FuseUnpack_EachPartialPayloadHasItsOwnTimeout()
        {
            var pack = new MsgPackStrategyMsgFuse(MsgFuseHeaderType.ht2ByteHighLow);
            var line = Enumerable.Repeat(PackToLine(pack, Body), 4).SelectMany(b => b).ToArray();
            // The 300 ms limit is above the 200 ms pause between reads, but well below the roughly
            // one second the whole run takes.
            var unpack = new MsgUnpackStrategyMsgFuse(MsgFuseHeaderType.ht2ByteHighLow) { SplitMsgTimeoutMSecs = 300 };

            // Each read completes one payload and ends partway into the next, 200 ms apart.
            var received = 0;
            // Over the 52 bytes (four 13-byte lines), the first read gets 7 bytes and yields
            // nothing. Each later read finishes the held payload and starts the next, and the last
            // 6 bytes finish the fourth. All four must arrive, which requires the limit to apply
            // to each partial payload and not to the run as a whole.
            var ends = new[] { 0, 7, 20, 33, 46, line.Length };
            for (var i = 1; i < ends.Length; i++)
            {
                received += unpack.Unpack(new MsgStrategyPayload(line[ends[i - 1]..ends[i]])).Count;
                System.Threading.Thread.Sleep(200);
            }

            Assert.Equal(4, received);
        }

        [Fact]
        public void FuseUnpack_SplitsTwoPayloadsInOneRead()
        {
            var pack = new MsgPackStrategyMsgFuse(MsgFuseHeaderType.ht2ByteHighLow);
            var second = Encoding.ASCII.GetBytes("BYE");
            var line = PackToLine(pack, Body).Concat(PackToLine(pack, second)).ToArray();

            var payloads = new MsgUnpackStrategyMsgFuse(MsgFuseHeaderType.ht2ByteHighLow).Unpack(new MsgStrategyPayload(line));

            // One read holding two complete lines gives both payloads, in the order they were
            // sent.
            Assert.Equal(new[] { Body, second }, payloads.Select(p => p.Data));
        }

        [Fact]
        public void FuseUnpack_RejectsNonNumericAsciiHeader()
        {
            var unpack = new MsgUnpackStrategyMsgFuse(MsgFuseHeaderType.ht4ByteAsciiLengthIncludesHeader);

            // A non-digit in the ASCII length header yields no payload.
            Assert.Empty(unpack.Unpack(new MsgStrategyPayload(Encoding.ASCII.GetBytes("00X5HELLO"))));
        }
    }
}
