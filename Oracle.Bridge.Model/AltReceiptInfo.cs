/*
 * Holds optional extra receipt fields, each limited by data-annotation length checks; no property
 * is required, so a null value passes validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Oracle.Bridge.Model
{
    public class AltReceiptInfo
	{
		[StringLength(26)]
		public string? CardholderName { get; set; }


		[StringLength(16)]
		public string? APP { get; set; }


		[StringLength(32)]
		public string? AID { get; set; }


		[StringLength(10)]
		public string? TVR { get; set; }


		[StringLength(10)]
		public string? TSI { get; set; }


		[StringLength(16)]
		public string? TC { get; set; }


		/// <summary>
		/// RegularExpressionAttribute requires the match to span the whole value, so only digits
		/// pass here; an empty string passes too.
		/// </summary>
		[StringLength(4)]
		[RegularExpression(@"^[0-9]*")]
		public string? Commission { get; set; }


		[StringLength(4)]
		[RegularExpression(@"^[0-9]*")]
		public string? Markup { get; set; }


		[StringLength(21)]
		public string? MarkupText { get; set; }


		[StringLength(300)]
		public string? Disclaimer { get; set; }


		[StringLength(80)]
		public string? OtherInfo { get; set; }

	}
}
