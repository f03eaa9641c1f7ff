/*
 * Round-trips AS2805Message and AS2805Field: each test builds bytes, parses them with a fresh
 * object and compares fields, so build and parse must agree on bitmaps, length prefixes and
 * packing. Reparse carries the ASCIIOnly and ASCIIVariableLengthForAlphaNumeric flags over,
 * because a message built under one setting is only expected to parse under the same one. The last
 * tests check refusals: empty or truncated input, and field values a field cannot hold.
 */
using System;
using LANTARIX.MessageFormat;
using Xunit;

namespace LANTARIX.MessageFormat.Tests
{
    public class AS2805MessageTests
    {
        /// <summary>
        /// Eight arbitrary bytes used as MAC field content; only their exact return is checked.
        /// </summary>
        private static readonly byte[] Mac = { 1, 2, 3, 4, 5, 6, 7, 8 };

        private static AS2805Message Reparse(MessageData built, bool asciiOnly = false, bool asciiLengths = false)
        {
            var parsed = new AS2805Message { ASCIIOnly = asciiOnly, ASCIIVariableLengthForAlphaNumeric = asciiLengths };
            // Parse gets a MessageData over the built bytes from offset 0 for their full length
            // and must report success.
            Assert.True(parsed.Parse(new MessageData(built.ToByteArray(), 0, built.Length)));
            return parsed;
        }

        [Fact]
        public void BuildThenParse_KeepsFixedVariableAndBinaryFields()
        {
            // Sets fixed-length, variable-length and binary fields in one message, including a
            // 19-digit PAN, so every kind must survive the round trip together.
            var message = new AS2805Message
            {
                Type = 200,
                PANString = "4111111111111111111",
                ProcessingCode = 3000,
                TransactionAmount = 1250m,
                STAN = 42,
                CATID = "T0000001",
                AdditionalPrivateDataString = "PRIVATE DATA",
                MAC = new MessageData(Mac, 0, 8)
            };

            var parsed = Reparse(message.Build());

            Assert.Equal("0200", parsed.TypeString);
            Assert.Equal("4111111111111111111", parsed.PANString);
            Assert.Equal(3000, parsed.ProcessingCode);
            Assert.Equal(1250m, parsed.TransactionAmount);
            Assert.Equal(42, parsed.STAN);
            Assert.Equal("T0000001", parsed.CATID);
            Assert.Equal("PRIVATE DATA", parsed.AdditionalPrivateDataString);
            Assert.Equal(Mac, parsed.MAC.ToByteArray());
            // Field 5 was never set, so its bitmap bit must stay clear after parsing.
            Assert.False(parsed.BitTest(5));
        }

        [Fact]
        public void ParsedMessage_WithSecondaryBitmapAndMac_BuildsAgainTheSame()
        {
            // NMIC is set as the text "301" and must read back as the number 301; rebuilding the
            // parsed message must give the very same bytes, bitmaps and MAC included.
            var built = new AS2805Message { Type = 800, NMICString = "301", CATID = "T0000001", MAC = new MessageData(Mac, 0, 8) }.Build();

            var parsed = Reparse(built);
            Assert.Equal(301, parsed.NMIC);
            Assert.Equal(built.ToByteArray(), parsed.Build().ToByteArray());
        }

        [Fact]
        public void TextMessage_KeepsTrackDataAndTheFieldsAfterIt()
        {
            // With ASCIIOnly the whole message is text, so the track data with its '=' separator
            // and the CATID field after it must both survive.
            var built = new AS2805Message { ASCIIOnly = true, Type = 200, Track2DataString = "4111111111111111=2512101", CATID = "T0000001" }.Build();

            var parsed = Reparse(built, asciiOnly: true);

            Assert.Equal("4111111111111111=2512101", parsed.Track2DataString);
            Assert.Equal("T0000001", parsed.CATID);
        }

        [Fact]
        public void AsciiLengthsForAlphaNumeric_AreBuiltAsTheyAreParsed()
        {
            // Only the length prefixes of alphanumeric fields switch to ASCII here; both the
            // variable private-data field and the CATID after it must parse.
            var built = new AS2805Message { ASCIIVariableLengthForAlphaNumeric = true, Type = 200, AdditionalPrivateDataString = "PRIVATE DATA", CATID = "T0000001" }.Build();

            var parsed = Reparse(built, asciiLengths: true);

            Assert.Equal("PRIVATE DATA", parsed.AdditionalPrivateDataString);
            Assert.Equal("T0000001", parsed.CATID);
        }

        [Fact]
        public void NumericFieldSetFromText_IsSentPacked()
        {
            var message = new AS2805Message { Type = 200, CATID = "T0000001" };
            // Field 4 gets the 12-digit text "000000001250"; the build must pack it so that it
            // parses back as TransactionAmount 1250.
            message.Fields[4].Data = "000000001250";

            var parsed = Reparse(message.Build());

            Assert.Equal(1250m, parsed.TransactionAmount);
            Assert.Equal("T0000001", parsed.CATID);
        }

        [Fact]
        public void FieldClearedAfterABuild_IsLeftOutOfTheNextBuild()
        {
            var message = new AS2805Message { Type = 200, STAN = 42, CATID = "T0000001" };
            message.Build();
            // Clearing field 41 after one build must drop its bit from the next build, so CATID
            // reads back as null while STAN is kept.
            message.Fields[41].Data = null;

            var parsed = Reparse(message.Build());

            Assert.False(parsed.BitTest(41));
            Assert.Null(parsed.CATID);
            Assert.Equal(42, parsed.STAN);
        }

        [Theory]
        [InlineData("LLLLVAR")]
        [InlineData("LLLLLVAR")]
        public void LongVariableNumericField_BuildsTheLengthItParses(string format)
        {
            // Field number 2, numeric, with a four- or five-digit length prefix; a fresh field
            // must read the prefix the way it was built, and pos must end exactly at the end of
            // the built bytes.
            var field = new AS2805Field(2, format, AS2805Field.FieldAttributeType.Numeric, 0);
            field.ParseASCII("12345");
            var binary = new MessageData();
            field.Build(binary);

            var parsed = new AS2805Field(2, format, AS2805Field.FieldAttributeType.Numeric, 0);
            int pos = 0;
            parsed.Parse(binary, ref pos);

            Assert.Equal(binary.Length, pos);
            Assert.Equal("12345", parsed.BuildASCII());
        }

        [Fact]
        public void Parse_RejectsEmptyAndTruncatedMessages()
        {
            // Empty input gives false rather than an exception.
            Assert.False(new AS2805Message().Parse(new MessageData()));

            var built = new AS2805Message { Type = 200, AdditionalPrivateDataString = "PRIVATE DATA" }.Build();
            // Cutting the last three bytes leaves the private-data field shorter than its length
            // prefix claims, which Parse reports with a plain Exception and this exact message.
            var truncated = new MessageData(built.ToByteArray(), 0, built.Length - 3);
            var ex = Assert.Throws<Exception>(() => new AS2805Message().Parse(truncated));
            Assert.Equal("Field length exceeds message data.", ex.Message);
        }

        [Fact]
        public void FieldData_RejectsValuesTheFieldCannotHold()
        {
            var message = new AS2805Message();

            // Field 41 must reject an int and field 32 an 18-character value, each by throwing a
            // plain Exception when Data is set.
            Assert.Throws<Exception>(() => message.Fields[41].Data = 12);
            Assert.Throws<Exception>(() => message.Fields[32].Data = new MessageData("123456789012345678"));
        }
    }
}
