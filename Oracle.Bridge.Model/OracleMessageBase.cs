/*
 * Base for messages, requiring a sequence number of up to 12 characters and a transaction type of
 * at most two.
 */
using System.ComponentModel.DataAnnotations;

namespace Oracle.Bridge.Model
{

    public abstract class OracleMessageBase
    {
        [Required]
        [StringLength(12)]
        public string? SequenceNo { get; set; }

        [Required]
        [StringLength(2)]
        public string? TransType { get; set; }
    }
}
