namespace Oracle.Bridge.Model
{
	using System.ComponentModel.DataAnnotations;


	/// <summary>
	/// Response fields follow the same validation rules as the request: nothing is checked until
	/// validation runs, and null optional fields pass. RespCode must be exactly two uppercase
	/// letters or digits. RRN, OfflineFlag and RespText are Required, so a response without them
	/// fails validation.
	/// </summary>
	public class TransactionResponse : TransactionBase
    {
		/// <summary>
        /// LARGE ENUM
        /// COMMON REFERENCES:
        /// 00=Success
        /// 04=Retry
        /// 05=Declined
        /// 23=Invalid Tip Amount
        /// 58=Decline, Prompted For Retry
        /// 841=Soft Decline, Card Holder Needs To Present To Host Teller
        /// NC=Network Connection Down
        /// EA=System Error
        /// O1=Unlicensed (App returns immediately with O1 and a description of unlicensed)
        /// O2=Unable to decrypt (Happens when you can't decrypt the request. Normally wrong key or request wasn’t encrypted)
        /// OPI/OPI Nucleus only codes (not comprehensive)
        /// SC= Server Cancelled (Valid response if user cancels on the server. Printresult often contains customer facing error message)
        /// NR= No Response (Increment Auth server response was not received from EFT Client in the designated time in milliseconds or was not able to successfully scan credit card from POSLink. 
        ///  If no response is not seen and this error message is shown to the end user it should simply be retried) 
        /// IP=Invalid POS Info Request (Happens when the consumer supplied POSInfo is not correct format on initial request or is incorrect once populated on a IA Request). 
        /// RE=Reversal By EFT
        /// </summary>
		[Required,
        StringLength(2),
        RegularExpressionAttribute(@"^[A-Z0-9]{2}")]
		public string RespCode { get; set; }
        /// <summary>
        /// If Declined then Insert as Description in Point of Sale
        /// </summary>
		[Required,
        StringLength(32)]
        public string RespText { get; set; }
        /// <summary>
        /// Must be present when RespCode <> NC
        /// Format: NNNNNNNNNNNN
        /// </summary>
        [Required,
        StringLength(12)]
        public string RRN { get; set; }
		/// <summary>
        /// Must be present when RespCode <> NC
        /// Format: x
        /// </summary>
		[Required,
		StringLength(1),
		RegularExpression("^(Y|N)")]
        public string OfflineFlag { get; set; }

		
        /// <summary>
        /// This tells whether the transaction was Chip, Swiped, Keyed, Contactless Chip or Contactless Swiped
        /// IF FLOW TO POINT OF SALE SHOULD BE STORED IN POINTS OF SALE. 
        /// VALUE 01,05,101 SHOULD BE SAVED AS MSR
        /// VALUES 04, 105 SHOULD BE SAVED AS SMART CARD OR EMV.
        /// Format: x
        /// </summary>
        [StringLength(2),
		RegularExpression("^[0-9]{2}")]
		public string EntryMode { get; set; }

		/// <summary>
        /// Must be the Balance returned from the OPI for a given transaction.
        /// </summary>
		[RegularExpressionAttribute(@"^[0-9]*")]
		public string Balance { get; set; }

		/// <summary>
        /// The currency code (the ISO alpha code of the customer’s transaction currency)
        /// SHALL be returned in the DE-51 Field of the ISO 8583 Host Authorization Response Message.
        /// Available on EMV only 
        /// </summary>
		[StringLength(3)]
		public string BillingCurrency { get; set; }

		/// <summary>
        /// Available on EMV only
        /// </summary>
		[StringLength(12),
		RegularExpressionAttribute(@"^[0-9]*")]
		public string BillingAmount { get; set; }

		/// <summary>
        /// The currency conversion rate SHALL be returned in the Tag 9F42 Field of the ISO 8583 Host Authorization Response Message. 
        /// Available on EMV only
        /// </summary>
		[StringLength(10)]
		public string DCCExchangeRate { get; set; }

		/// <summary>
        /// For comparing response to Request
        /// </summary>
		[StringLength(15)]
		public string MerchantId { get; set; }

		/// <summary>
		/// Limited to 8 characters by validation, alongside the 15-character MerchantId used for
		/// matching against the request.
		/// </summary>
		[StringLength(8)]
		public string TerminalId { get; set; }

		/// <summary>
		/// Holds the print text exactly as last normalized by the setter.
		/// </summary>
		private string printData;
		/// <summary>
		/// A non-empty value always ends with '@' after assignment.
		/// </summary>
		public string PrintData
		{
			// Returns the stored value, including the '@' appended by the setter.
			get => printData;
			// Null and empty values are stored unchanged, so the getter returns them without a
			// terminator.
			set
			{
				printData = value;
				// Check the existing ending first so the '@' is never doubled. For example,
				// "LINE1" becomes "LINE1@", while "LINE1@" stays as it is, so assigning the
				// getter's value back leaves it unchanged.
				if (printData?.Length > 0 && !printData.EndsWith('@'))
				{
					// Appends one '@' to a non-empty value that lacks it.
					printData += "@";
				}
			}
		}

		/// <summary>
		/// This field has no length or format attribute, so validation places no limit on it.
		/// </summary>
		public string ElectronicSignature { get; set; }
		/// <summary>
		/// This field has no length or format attribute, so validation places no limit on it.
		/// </summary>
		public string MimeType { get; set; }

		/// <summary> 
        /// Optional. 
        /// If only a partial amount is allowed, put the authorized amount here. 
        /// </summary> 
		[StringLength(12),
		RegularExpressionAttribute(@"^[0-9]*")]
		public string CashbackAmount { get; set; }
        /// <summary>
        /// The attributes inside AltReceiptInfo are not checked when the response is validated,
        /// because validation does not descend into this object. It may be null.
        /// </summary>
        public AltReceiptInfo AltReceiptInfo { get; set; }

		/// <summary>
        /// RA - Track1 response data from Credit Card. Not secure.
        /// Format: NNNNNNNNNNNNNNNNNNNNNNNNx, will not exceed 200 characters. If it does, truncate.
        /// </summary>
		[StringLength(200)]
		public string Track1Data { get; set; }

        /// <summary>
        /// REQ - Track2 response data from Credit Card. Not secure.
        /// Format: NNNNNNNNNNNNNNNNNNNNNNNNx, will not exceed 200 characters. If it does, truncate.
        /// </summary>
        [StringLength(200)]
        public string Track2Data { get; set; }

        /// <summary>
        /// RA - Track3 response data from Credit Card. Not secure.
        /// Format: NNNNNNNNNNNNNNNNNNNNNNNNx, will not exceed 200 characters. If it does, truncate.
        /// </summary>
        [StringLength(200)]
        public string Track3Data { get; set; }

        /// <summary>
	    /// RA - Includes YYYYMM of the StartDate of the card.  This is Card Present ONLY!
	    /// Format: NNNN
        /// </summary>
		[StringLength(4),
		RegularExpression("^[0-9]*", ErrorMessage = "Format is YYMM")]
		public string StartDate { get; set; }

		/// <summary>
        /// REQ- Set to a value by the end user which represents which item form a list of options the consumer selects. 
        /// We suggest 'START' is the default value for first TP Tip selection.
        /// This is a translated value based on the display options they are supplied such as percent, .25, .50, $.25, $.50 all can be supported as long as they have a maximum length of 2 characters and are represented as letters or numbers
        /// </summary>
        [StringLength(2)]
        public string CustomerSelection { get; set; }

        /// <summary>
        /// Can Be the value of a Amount from Taps Or a Digit from Prepaid Product
        /// </summary>
		public string Value { get; set; }
	}
}
