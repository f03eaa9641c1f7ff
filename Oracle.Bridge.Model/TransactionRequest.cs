namespace Oracle.Bridge.Model
{
    using System;
    using System.ComponentModel.DataAnnotations;
    public class TransactionRequest : TransactionBase
    {
        /// <summary>
        /// REQ - Must be numeric, cannot contain spaces, Must be between 0 and 99999999
        /// Format: NNNNNNNN
        /// </summary>
        [StringLength(3)]
        [RegularExpression("^*[0-9]*")]
        public string TransCurrency { get; set; }

        /// <summary>
        /// RA - Must be numeric, cannot contain spaces, Must be between 0 and 99999999
        /// Format: NNNNNNNN
        /// </summary>
        [StringLength(8)]
        [RegularExpression("^*[0-9]*")]
        public string TaxAmount { get; set; }

        /// <summary>
        /// REQ - Contains only valid ASCII characters
        /// Format: YYYY-MM-DDTHH:MM:SS+HH:00
        /// </summary>
        [Required,
         StringLength(25),
         MinLength(20),
         RegularExpressionAttribute(@"^[0-9:+\-T]*")]
        public string TransDateTime { get; set; }

        /// <summary>
        /// RA - This must be the RRN of the original transaction
        /// Format: NNNNNNNNNNNN
        /// </summary>
        [StringLength(12)]
        public string OriginalRRN { get; set; }

        /// <summary>
        /// RA - Y = PostSwipe, N = ManualKey
        /// Format: N or Y
        /// </summary>
        [StringLength(1)]
        public string CardPresent { get; set; }

        /// <summary>
        /// RA - 1 = send PA Response if OPI supports it, 0 = May not send PA Response. ACIPA4NEC card will be ignored and not send PA Response at all.
        /// Format: n
        /// </summary>
        [StringLength(1)]
        [RegularExpression("^[01]")]
        public string PartialAuthFlag { get; set; }

        /// <summary>
        /// RA - Placeholder to support older hotel based transaction calls
        /// </summary>
		[StringLength(1)]
		[RegularExpression("^[01]")]
		[Obsolete("Deprecated - Do not use")]
		public string SAF { get; set; }

        /// <summary>
        /// REQ - type: string max-length: 61 required
        /// </summary>
        [Required,
        StringLength(61)]
        public string SiteId { get; set; }

        /// <summary>
        /// RA - Code of POS workstation. Used to override the POS WSNo configured
        /// </summary>
        [StringLength(61)]
        public string WSNo { get; set; }

        /// <summary>
        /// RA - Code of tender operator. Used to override the POS Operator configured.
        /// </summary>
        [StringLength(26)]
        public string Operator { get; set; }

        /// <summary>
        /// EO - Used to display guest folio number at Increment Authorization request.
        /// Format: string
        /// </summary>		
        public string GuestNo { get; set; }

        /// <summary>
        /// RA - Format: room-number/check-number/bar-number/table-number
        /// </summary>
        [StringLength(20)]
        public string ChargeInfo { get; set; }

        /// <summary>
        /// REQ - Only for TRS POS
        /// Format: n
        /// </summary>
        [Required,
		StringLength(1)]
        [RegularExpression("^[1-3]")]
        public string IndustryCode { get; set; }

        /// <summary>
        /// RA - 1 = Unknown, 2 = Regular Lodging, 3 = Lodging (Gas/Merchandise Charges)
        /// Format: n
        /// </summary>
		[StringLength(1)]
		[RegularExpression("^[1-3]")]
        public string LodgingCode { get; set; }

        /// <summary>
        /// RA - Must be between 0 and 9999999.99
        /// Format: N.NN
        /// </summary>
        [StringLength(13)]
		[RegularExpression("^[0-9]*\\.{0,1}[0-9]*$")]
		public string RoomRate { get; set; }

        /// <summary>
        /// RA - Guest last name
        /// Format: NNNNNNNNx...
        /// </summary>
        [StringLength(80)]
		public string GuestName { get; set; }

        /// <summary>
        /// RA - YYYYMMDD
        /// Format: NNNNNNNN
        /// </summary>
        [StringLength(8),
		RegularExpression("^[0-9]*", ErrorMessage = "Format is YYYYMMDD")]
		public string CheckInDate { get; set; }

        /// <summary>
        /// RA - YYYYMMDD
        /// Format: NNNNNNNN
        /// </summary>
        [StringLength(8),
		RegularExpression("^[0-9]*", ErrorMessage = "Format is YYYYMMDD")]
		public string CheckOutDate { get; set; }

        /// <summary>
        /// REQ - Requester public key
        /// </summary>
        [Required,
		StringLength(40)]
        public string ProxyInfo { get; set; }

        /// <summary>
        /// REQ - Requester public key
        /// </summary>
        [Required,
        StringLength(40)]
        public string POSInfo { get; set; }

        /// <summary>
        /// REQ - inquiry operation type (i.e. "17" = BL Inquiry; "4"=Return), See OPI Documentation for list of valid Original Types
        /// Format: x..2
        /// </summary>
        [StringLength(2)]
        public string OriginalType { get; set; }

        /// <summary>
        /// RA - Used for Return and Seems to verify transaction existance
        /// </summary>
        [StringLength(25),
        MinLength(20),
        RegularExpressionAttribute(@"^[0-9:+\-T]*")]
        public string OriginalTime { get; set; }

        /// <summary>
        /// RA - Type of check being processed in transaction. 1=personal, 2=business, 3=payroll
        /// </summary>
        public string CheckType { get; set; }

        /// <summary>
        /// RA - Name on the checking account
        /// </summary>
        public string CheckName { get; set; }

        /// <summary>
        /// RA - Check number
        /// </summary>
        public string CheckNumber { get; set; }

        /// <summary>
        /// RA - Checking account number
        /// </summary>
        public string CheckAccount { get; set; }

        /// <summary>
        /// RA - Routing (ABA) number of the financial institution
        /// </summary>
        public string CheckRouting { get; set; }

        /// <summary>
        /// OPTIONAL. RA - The type of ID presented to the clerk to validate the transaction
        /// 1 = driver’s license
        /// 2 = government ID (non-driver’s license)
        /// 3 = resident alien ID
        /// 4 = customer’s existing ID
        /// 5 = social security card
        /// 6 = passport number
        /// E = existing ID on file
        /// </summary>
        public string CheckIDType { get; set; }

        /// <summary>
        /// OPTIONAL: Used with CheckIDType. However, if CheckIDType E is used this field must be used
        /// </summary>
        public string CheckIDDetails { get; set; }

        /// <summary>
        /// OPTIONAL. RA - If it's desired to simply pass the raw MICR data from the DL/Passport/MagStripe to the host, use this field
        /// </summary>
        public string CheckRawData { get; set; }

        /// <summary>
        /// OPTIONAL RA - This is the state of origin for the driver's license.  Only used when CheckIDType is equal to 1 and the processor is managing the check.
        /// </summary>
        public string DriversLicenseState { get; set; }

        /// <summary>
        /// OPTIONAL RA - The check holders date of birth.
        /// Format MM/DD/YYYY or MM-DD-YYYY
        /// </summary>
		[StringLength(10)]
		public string DateOfBirth { get; set; }

        /// <summary>
        /// OPTIONAL RA - The total before economic or simple discounts are applied
        /// Format: NNNNNNNN
        /// </summary>
		[StringLength(12),
		RegularExpression("^[0-9]*")]
		public string TotalDue { get; set; }

        /// <summary>
        /// OPTIONAL RA - The flat dollar amount of the economic or simple discount
        /// Format: NNNNNNNN
        /// </summary>
		[StringLength(12),
		RegularExpression("^[0-9]*")]
		public string DsctAmount { get; set; }

        /// <summary>
        /// OPTIONAL RA - The sum of the service charges being applied separately from the discounts.
        /// Format: NNNNNNNN
        /// </summary>
		[StringLength(12),
		RegularExpression("^[0-9]*")]
		public string SvcAmount { get; set; }

        /// <summary>
        /// OPTIONAL RA - The sum of the service charges being applied separately from the discounts.
        /// Format: NNNNNNNN
        /// </summary>
		[StringLength(12),
		RegularExpression("^[0-9]*")]
		public string PrepaidAmount { get; set; }

        /// <summary>
        /// OPTIONAL RA - A total amount of the transaction before discounts
        /// </summary>
        [StringLength(12),
		RegularExpression("^ *[0-9]* *")]
		public string OriginalTransAmount { get; set; }

        /// <summary>
        /// Validator does not recurse into collections, so the attributes on each LineItem are not
        /// checked when this request is validated. The array may be null or empty. Any per-item
        /// validation has to be run on each element separately.
        /// </summary>
        public LineItem[] LineItem { get; set; }

        /// <summary>
        /// REQ
        /// Available on Prepaid
        /// </summary>
        public string PromptText { get; set; }

        /// <summary>
        /// OI
        /// Available on EMV only
        /// </summary>
        public string AcceptLabel { get; set; }

        /// <summary>
        /// OI
        /// Available on EMV only
        /// </summary>
        public string DeclineLabel { get; set; }

        /// <summary>
        /// OI
        /// Available on Prepaid
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// OI
        /// Available on Prepaid
        /// </summary>
        public string GuidanceText { get; set; }

        /// <summary>
        ///  OI
        /// Available on Prepaid
        /// </summary>
        [RegularExpressionAttribute(@"^[0-9]*")]
        public string MaxLength { get; set; }

        /// <summary>
        /// OI
        /// Available on Prepaid
        /// </summary>
        public string Regex { get; set; }

        /// <summary>
        /// OI - In Seconds
        /// Allows for Max of 59 Seconds or stops after 1 Minute
        /// Available on Prepaid
        /// </summary>
        public string Timeout { get; set; }

        /// <summary>
        /// OI - For use with button based Prepaid Services
        /// </summary>
        public string ButtonLabel { get; set; }

        /// <summary>
        /// OI - For use with button based Prepaid Services
        /// </summary>
        public string ButtonLabel1 { get; set; }

        /// <summary>
        /// OI - For use with button based Prepaid Services
        /// </summary>
        public string ButtonLabel2 { get; set; }

        /// <summary>
        /// OI - For use with button based Prepaid Services
        /// </summary>
        public string ButtonLabel3 { get; set; }

        /// <summary>
        /// OI - For use with button based Prepaid Services
        /// </summary>
        public string ButtonLabel4 { get; set; }

        /// <summary>
        /// OI - For use with button based Prepaid Services
        /// </summary>
        public string ButtonLabel5 { get; set; }

        /// <summary>
        /// OI - For use with button based Prepaid Services
        /// </summary>
        public string ButtonLabel6 { get; set; }

        /// <summary>
        /// OI - For use with button based Prepaid Services
        /// </summary>
        public string ButtonLabel7 { get; set; }

        /// <summary>
        /// OI - For use with button based Prepaid Services
        /// </summary>
        public string ButtonLabel8 { get; set; }

        /// <summary>
        /// OI - For use with button based Prepaid Services
        /// </summary>
        public string ButtonLabel9 { get; set; }

        /// <summary>
        /// OI - For use with button based Prepaid Services
        /// </summary>
        public string ButtonLabel10 { get; set; }

        /// <summary>
        /// OI
        /// Available on Prepaid
        /// </summary>
        public string SubmitLabel { get; set; }

        /// <summary>
        /// OI
        /// Available on Prepaid
        /// </summary>
        public string SkipLabel { get; set; }

        /// <summary>
        /// OI
        /// Available on Prepaid
        /// Only for use with QR Code Device. Tells code to display a QR Code
        /// </summary>
        public string QRCodeData { get; set; }

        /// <summary>
        /// OI
        /// Used for Managed Extensions. Adds another authorization to an open transaction.
        /// [Integer]
        /// </summary>
		[StringLength(1),
		RegularExpression("^[0-9]")]
		public string NewIncrementalAuth { get; set; }
	}
}
