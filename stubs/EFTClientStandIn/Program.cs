// Stand-in for the EFT-Client program (stubs/), which drives the PIN pad and reaches the bank, the
// cloud monitoring service and the licence server. It answers the requests of the
// LANTARIX.EFTClient.IPInterface replacement on 127.0.0.1, one connection at a time, from the
// settings on its command line. Certificate and licence requests are always refused: no
// certificate, key or licence is made here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using LANTARIX.EFTClient.IPInterface;

namespace EFTClientStandIn
{
    public class Program
    {
        /// <summary>
        /// Arguments: port [availableBalance] [bankDescription] [terminalId] [merchantId].
        /// </summary>
        public static async Task Main(string[] args)
        {
            var port = int.Parse(args[0]);
            var terminal = new Terminal(
                args.Length > 1 ? decimal.Parse(args[1], CultureInfo.InvariantCulture) : 1000m,
                args.Length > 2 ? args[2] : "STAND-IN BANK",
                args.Length > 3 ? args[3] : "T0000001",
                args.Length > 4 ? args[4] : "M00000000000001");

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"EFT-Client stand-in listening on 127.0.0.1:{port}");
            while (true)
            {
                using var client = await listener.AcceptTcpClientAsync();
                try
                {
                    await terminal.ServeAsync(client.GetStream());
                }
                catch (IOException)
                {
                    // The bridge dropped the connection; wait for the next one.
                }
            }
        }
    }

    /// <summary>
    /// A terminal with an available balance that approved transactions draw on.
    /// </summary>
    internal class Terminal
    {
        private readonly string _bankDescription;
        private readonly string _terminalId;
        private readonly string _merchantId;
        private decimal _availableBalance;
        private long _rrn;
        private EFTGetLastTransactionResponse _last;
        private int _settlementCount;
        private decimal _settlementTotal;

        public Terminal(decimal availableBalance, string bankDescription, string terminalId, string merchantId)
        {
            _availableBalance = availableBalance;
            _bankDescription = bankDescription;
            _terminalId = terminalId;
            _merchantId = merchantId;
        }

        public async Task ServeAsync(Stream stream)
        {
            using var reader = new StreamReader(stream, Encoding.UTF8);
            using var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
            string line;
            while ((line = await reader.ReadLineAsync()) != null)
            {
                var request = EFTMessageCodec.Decode(line);
                var responses = Answer(request).ToList();
                Console.WriteLine($"{request.GetType().Name} -> {string.Join(", ", responses.Select(r => r.GetType().Name))}");
                foreach (var response in responses)
                    await writer.WriteLineAsync(EFTMessageCodec.Encode(response));
            }
        }

        private IEnumerable<EFTResponse> Answer(object request)
        {
            switch (request)
            {
                case EFTTransactionRequest transaction:
                    yield return new EFTDisplayResponse { DeclineNoKeyFlag = true };
                    var response = Transact(transaction);
                    yield return new EFTReceiptResponse
                    {
                        ReceiptText = new[]
                        {
                            $"MERCHANT {_merchantId}", $"TERMINAL {_terminalId}", transaction.TxnType.ToString().ToUpperInvariant(),
                            $"REF {transaction.TxnRef}", $"AMOUNT {transaction.AmtPurchase + transaction.AmtCash:0.00}", response.ResponseText
                        }
                    };
                    yield return response;
                    break;
                case EFTGetLastTransactionRequest:
                    yield return _last ?? new EFTGetLastTransactionResponse { Success = false, ResponseCode = "P6", ResponseText = "NO LAST TRANSACTION" };
                    break;
                case EFTSettlementRequest:
                    yield return new EFTReceiptResponse
                    {
                        ReceiptText = new[] { "SETTLEMENT", $"TRANSACTIONS {_settlementCount}", $"TOTAL {_settlementTotal:0.00}" }
                    };
                    _settlementCount = 0;
                    _settlementTotal = 0;
                    yield return new EFTSettlementResponse { Success = true, ResponseCode = "00", ResponseText = "APPROVED" };
                    break;
                case EFTStatusRequest:
                    yield return new EFTStatusResponse { BankDescription = _bankDescription };
                    break;
                case EFTMonitoringRequest monitoring:
                    // Only transaction uploads ('3') are accepted; the licence server is not stood in for.
                    yield return monitoring.MonitoringType == '3'
                        ? new EFTMonitoringResponse { ResponseCode = "00", ResponseText = "ACCEPTED" }
                        : new EFTMonitoringResponse { ResponseCode = "O1", ResponseText = "REFUSED" };
                    break;
            }
        }

        /// <summary>
        /// Approves while the amount is within the available balance, which it then lowers;
        /// declines with 51 otherwise.
        /// </summary>
        private EFTTransactionResponse Transact(EFTTransactionRequest request)
        {
            var amount = request.AmtPurchase + request.AmtCash;
            var approved = amount <= _availableBalance;
            var rrn = ++_rrn;
            if (approved)
            {
                _availableBalance -= amount;
                _settlementCount++;
                _settlementTotal += amount;
            }

            var pan = request.Pan ?? string.Empty;
            var response = new EFTTransactionResponse
            {
                Success = approved,
                ResponseCode = approved ? "00" : "51",
                ResponseText = approved ? "APPROVED" : "INSUFFICIENT FUNDS",
                AmtPurchase = request.AmtPurchase,
                AmtCash = request.AmtCash,
                AmtTip = request.TxnType == TransactionType.Tip ? request.AmtPurchase : 0,
                AvailableBalance = _availableBalance,
                RRN = rrn.ToString("D12"),
                Pan = pan,
                // The issuer follows the card number's first digit.
                CardName = pan.StartsWith('4') ? 4 : pan.StartsWith('5') ? 3 : pan.StartsWith('3') ? 5 : 1,
                CardType = pan.StartsWith('4') ? "VISA" : pan.StartsWith('5') ? "MASTERCARD" : pan.StartsWith('3') ? "AMEX" : "DEBIT",
                DateExpiry = request.DateExpiry,
                // A card number from the POS is keyed; without one the card is tapped.
                TxnFlags = new TxnFlags { CardEntry = pan.Length > 0 ? 'K' : 'C' },
                AuthCode = approved ? (int)(rrn % 1000000) : 0,
                Caid = _merchantId,
                Catid = _terminalId,
                Date = DateTime.Now,
                PurchaseAnalysisData = request.PurchaseAnalysisData
            };
            _last = JsonSerializer.Deserialize<EFTGetLastTransactionResponse>(JsonSerializer.Serialize(response));
            return response;
        }
    }
}
