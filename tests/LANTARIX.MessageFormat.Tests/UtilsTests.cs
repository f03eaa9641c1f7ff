/*
 * Checks the Utils and MessageData helpers one at a time against fixed inputs: BCD, hex text, the
 * Encode/Decode round trip, LastIndexOf, XML character-reference cleaning, the Luhn digit and a
 * CRC.
 */
using LANTARIX.MessageFormat;
using Xunit;

namespace LANTARIX.MessageFormat.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void Bcd_OddDigitCountsAreRightAligned()
        {
            var packed = new MessageData(2);
            // Three digits in two bytes are right-aligned, so the spare high nibble is 0. Passing
            // false to AscToBcd instead left-aligns them and fills the last nibble with F.
            Utils.BinToBcd(123, packed, 3);
            Assert.Equal(new byte[] { 0x01, 0x23 }, packed.ToByteArray());
            Assert.Equal("123", Utils.BcdToAsc(packed));

            var unpadded = new MessageData(2);
            Utils.AscToBcd("123", unpadded, false);
            Assert.Equal(new byte[] { 0x12, 0x3F }, unpadded.ToByteArray());
        }

        [Fact]
        public void Hex_EncodesAndDecodes()
        {
            // With true, a space follows every byte, including the last one.
            Assert.Equal("0A FF ", Utils.HexEncode(new byte[] { 0x0A, 0xFF }, 2, true));
            Assert.Equal(new byte[] { 0x0A, 0xFF }, Utils.HexDecode("0aff").ToByteArray());
        }

        [Fact]
        public void Decode_ReadsBackWhatEncodeWrites()
        {
            var content = new byte[] { (byte)'A', 0x0A, (byte)'\\' };

            Assert.Equal(content, Utils.Decode(Utils.Encode(content, content.Length)).ToByteArray());
        }

        [Fact]
        public void LastIndexOf_FindsTheLastMatchAfterAPartialOne()
        {
            // In "xabb" the match is at 1, and in "abc" a match at index 0 is still found.
            Assert.Equal(1, new MessageData("xabb").LastIndexOf("ab"));
            Assert.Equal(0, new MessageData("abc").LastIndexOf("ab"));
        }

        [Fact]
        public void CleanInvalidXmlChars_RemovesOnlyDisallowedReferences()
        {
            // Only the &#x80; reference is dropped for XML 1.0; &#x8A9F; is kept as written.
            Assert.Equal("&#x8A9F;", Utils.CleanInvalidXmlChars("&#x8A9F;&#x80;", "1.0"));
        }

        [Fact]
        public void LuhnDigit_OfKnownNumber()
        {
            Assert.Equal(3, Utils.CalculateLuhnDigit("7992739871"));
        }

        [Fact]
        public void Crc_OfCheckString()
        {
            // CRC-16/X-25 of "123456789" is 0x906E; GenCRC gives it byte-swapped.
            Assert.Equal(0x6E90, Utils.GenCRC("123456789", 9));
        }
    }
}
