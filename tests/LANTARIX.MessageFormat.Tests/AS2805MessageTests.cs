using System;
using LANTARIX.MessageFormat;
using Xunit;

namespace LANTARIX.MessageFormat.Tests
{
    public class AS2805MessageTests
    {
        [Fact]
        public void BuildThenParse_KeepsFixedVariableAndBinaryFields()
        {
            var message = new AS2805Message
            {
                Type = 200,
                PANString = "4111111111111111111",
                ProcessingCode = 3000,
                TransactionAmount = 1250m,
                STAN = 42,
                CATID = "T0000001",
                AdditionalPrivateDataString = "PRIVATE DATA",
                MAC = new MessageData(8)
            };

            MessageData built = message.Build();
            var parsed = new AS2805Message();

            Assert.True(parsed.Parse(new MessageData(built.ToByteArray(), 0, built.Length)));
            Assert.Equal("0200", parsed.TypeString);
            Assert.Equal("4111111111111111111", parsed.PANString);
            Assert.Equal(3000, parsed.ProcessingCode);
            Assert.Equal(1250m, parsed.TransactionAmount);
            Assert.Equal(42, parsed.STAN);
            Assert.Equal("T0000001", parsed.CATID);
            Assert.Equal("PRIVATE DATA", parsed.AdditionalPrivateDataString);
            // The MAC is a binary field, built as eight zero bytes.
            Assert.Equal(new byte[8], parsed.MAC.ToByteArray());
            Assert.False(parsed.BitTest(5));
        }

        [Fact]
        public void Parse_RejectsEmptyAndTruncatedMessages()
        {
            Assert.False(new AS2805Message().Parse(new MessageData()));

            var built = new AS2805Message { Type = 200, AdditionalPrivateDataString = "PRIVATE DATA" }.Build();
            var truncated = new MessageData(built.ToByteArray(), 0, built.Length - 3);
            var ex = Assert.Throws<Exception>(() => new AS2805Message().Parse(truncated));
            Assert.Equal("Field length exceeds message data.", ex.Message);
        }

        [Fact]
        public void FieldData_RejectsValuesTheFieldCannotHold()
        {
            var message = new AS2805Message();

            Assert.Throws<Exception>(() => message.Fields[41].Data = 12);
            Assert.Throws<Exception>(() => message.Fields[32].Data = new MessageData("123456789012345678"));
        }
    }
}
