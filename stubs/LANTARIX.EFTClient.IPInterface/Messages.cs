// Replacement for the outside LANTARIX.EFTClient.IPInterface library (stubs/): the requests and
// responses the bridge exchanges with the EFT-Client program, with the members the bridge uses.
using System;

namespace LANTARIX.EFTClient.IPInterface
{
    public abstract class EFTRequest
    {
        private readonly Type _pairedResponseType;

        protected EFTRequest(Type pairedResponseType)
        {
            _pairedResponseType = pairedResponseType;
        }

        /// <summary>
        /// The response type that answers this request; null when none does.
        /// </summary>
        public Type GetPairedResponseType() => _pairedResponseType;
    }

    public abstract class EFTResponse
    {
    }

    public class EFTTransactionRequest : EFTRequest
    {
        public EFTTransactionRequest() : base(typeof(EFTTransactionResponse))
        {
        }

        public string Merchant { get; set; }
        public TerminalApplication Application { get; set; }
        public TransactionType TxnType { get; set; }
        public string TxnRef { get; set; }
        public string DateExpiry { get; set; }
        public decimal AmtCash { get; set; }
        public decimal AmtPurchase { get; set; }
        public int AuthCode { get; set; }
        public string CurrencyCode { get; set; }
        public ReceiptPrintModeType ReceiptAutoPrint { get; set; }
        public PadField PurchaseAnalysisData { get; set; } = new PadField();
        public string Track2 { get; set; }
        public string RRN { get; set; }
        public string Pan { get; set; }
        public PanSource PanSource { get; set; }
    }

    /// <summary>
    /// What a transaction response and a last-transaction response both report.
    /// </summary>
    public abstract class EFTTransactionResultResponse : EFTResponse
    {
        public bool Success { get; set; }
        public string ResponseCode { get; set; }
        public string ResponseText { get; set; }
        public decimal AmtPurchase { get; set; }
        public decimal AmtCash { get; set; }
        public decimal AmtTip { get; set; }
        public decimal AvailableBalance { get; set; }
        public string RRN { get; set; }
        public string Pan { get; set; }
        public int CardName { get; set; }
        public string CardType { get; set; }
        public string DateExpiry { get; set; }
        public TxnFlags TxnFlags { get; set; } = new TxnFlags();
        public int AuthCode { get; set; }
        public string Caid { get; set; }
        public string Catid { get; set; }
        public DateTime Date { get; set; }
        public PadField PurchaseAnalysisData { get; set; } = new PadField();
    }

    public class EFTTransactionResponse : EFTTransactionResultResponse
    {
    }

    public class EFTGetLastTransactionRequest : EFTRequest
    {
        public EFTGetLastTransactionRequest() : this(string.Empty)
        {
        }

        public EFTGetLastTransactionRequest(string txnRef) : base(typeof(EFTGetLastTransactionResponse))
        {
            TxnRef = txnRef;
        }

        public string TxnRef { get; set; }
    }

    public class EFTGetLastTransactionResponse : EFTTransactionResultResponse
    {
    }

    public class EFTSettlementRequest : EFTRequest
    {
        public EFTSettlementRequest() : base(typeof(EFTSettlementResponse))
        {
        }

        public TerminalApplication Application { get; set; }
        public SettlementType SettlementType { get; set; }
    }

    public class EFTSettlementResponse : EFTResponse
    {
        public bool Success { get; set; }
        public string ResponseCode { get; set; }
        public string ResponseText { get; set; }
    }

    public class EFTStatusRequest : EFTRequest
    {
        public EFTStatusRequest() : base(typeof(EFTStatusResponse))
        {
        }

        public string Merchant { get; set; }
        public TerminalApplication Application { get; set; }
        public StatusType StatusType { get; set; }
    }

    public class EFTStatusResponse : EFTResponse
    {
        public string BankDescription { get; set; }
    }

    /// <summary>
    /// Carries Data to the cloud: MonitoringType '1' asks for a certificate, '2' for a licence,
    /// '3' uploads a transaction.
    /// </summary>
    public class EFTMonitoringRequest : EFTRequest
    {
        public EFTMonitoringRequest() : this(null)
        {
        }

        public EFTMonitoringRequest(string data) : base(typeof(EFTMonitoringResponse))
        {
            Data = data;
        }

        public string Merchant { get; set; }
        public char MonitoringType { get; set; }
        public TerminalApplication Application { get; set; }
        public string ProductCode { get; set; }
        public Version Version { get; set; }
        public string Data { get; set; }
    }

    public class EFTMonitoringResponse : EFTResponse
    {
        public string ResponseCode { get; set; }
        public string ResponseText { get; set; }
        public string Data { get; set; }
    }

    /// <summary>
    /// A key press on the PIN pad; nothing answers it.
    /// </summary>
    public class EFTSendKeyRequest : EFTRequest
    {
        public EFTSendKeyRequest() : base(null)
        {
        }

        public EFTPOSKey Key { get; set; }
    }

    public class EFTReceiptResponse : EFTResponse
    {
        public string[] ReceiptText { get; set; } = Array.Empty<string>();
    }

    public class EFTDisplayResponse : EFTResponse
    {
        public bool DeclineNoKeyFlag { get; set; }
    }
}
