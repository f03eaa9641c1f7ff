/*
 * Extends TransactionResponse with record identifiers, a state, a bank description, an industry
 * code and a timestamp normalized when set.
 */
using System;

namespace Oracle.Bridge.Model
{
    public class StoredTransactionResponse : TransactionResponse
    {
        public int? Id { get; set; }

        public TransactionState? State { get; set; }

        public char EFTTransType { get; set; }

        public string? BankDescription { get; set; }

        public int? IndustryCode { get; set; }

        private DateTime _transactionDateTime;

        public DateTime TransactionDateTime
        {
            get { return _transactionDateTime; }
            set { 
                // Drops sub-second parts and stores UTC: a Local 10:15:30.750 at UTC+2 is kept as
                // 08:15:30 UTC, while an Unspecified value is treated as local time.
                value = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second, value.Kind);
                _transactionDateTime = value.ToUniversalTime();
            }
        }

        public string? BridgeId { get; set; }

        public string? TransactionId { get; set; }

        public string? TerminalType { get; set; }

    }
}
