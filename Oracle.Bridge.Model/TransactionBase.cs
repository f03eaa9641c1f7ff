/*
 * Adds to the message base the amount, authorization, token and card fields for transactions; none
 * is required, so a null value passes every check.
 */
using System.ComponentModel.DataAnnotations;

namespace Oracle.Bridge.Model
{
    public abstract class TransactionBase : OracleMessageBase
    {


        /// <summary>
        /// The whole value must match, so digits with optional leading or trailing spaces pass,
        /// e.g. "   1250", while "12.50" fails.
        /// </summary>
        [StringLength(12)]
        [RegularExpression(@"^ *[0-9]* *")]
        public string? TransAmount { get; set; }


        /// <summary>
        /// When not null, the code must be 2 to 6 characters; an empty string fails the minimum.
        /// </summary>
        [StringLength(6, MinimumLength = 2)]
        public string? AuthCode { get; set; }



        [StringLength(12)]
        [RegularExpression(@"^ *[0-9]* *")]
        public string? OtherAmount { get; set; }


        [StringLength(12)]
        [RegularExpression(@"^ *[0-9]* *")]
        public string? TipAmount { get; set; }


        [StringLength(30)]
        [RegularExpression(@"^[A-Za-z0-9_. ]*")]
        public string? TransToken { get; set; }


        public string? AlternateTransRef { get; set; }

        [StringLength(2)]
        public string? IssuerId { get; set; }

        [StringLength(19)]
        public string? PAN { get; set; }

        public string? ExpiryDate { get; set; }

        [StringLength(1)]
        [RegularExpression(@"^[0-9]*")]
        public string? DCCIndicator { get; set; }

        [StringLength(32)]
        [RegularExpression(@"^[0-9]*")]
        public string? QCUID { get; set; }


        public string? DataName { get; set; }

        public string? SelectionName { get; set; }


    }
}
