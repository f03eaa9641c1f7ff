using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Oracle.Bridge.Data;
using Oracle.Bridge.Model;
using Tests.Shared;
using Xunit;

namespace Oracle.Bridge.Tests
{
    /// <summary>
    /// The bridge with an available balance of 100.00 on the stand-in terminal.
    /// </summary>
    public sealed class BridgeFixture : IAsyncLifetime
    {
        internal int EFTClientPort { get; private set; }
        internal IHost Host { get; private set; }

        public async Task InitializeAsync()
        {
            EFTClientPort = await BridgeHost.StartEFTClientStandInAsync(100m);
            Host = BridgeHost.CreateBuilder(EFTClientPort, out _).Build();
        }

        public Task DisposeAsync()
        {
            Host.Dispose();
            return Task.CompletedTask;
        }
    }

    public class TransactionTests : IClassFixture<BridgeFixture>
    {
        private readonly BridgeFixture _bridge;
        /// <summary>
        /// Static, so the counter keeps counting across the separate class instances xUnit creates
        /// for each test. Interlocked makes each increment atomic.
        /// </summary>
        private static int _sequenceNo;

        public TransactionTests(BridgeFixture bridge)
        {
            _bridge = bridge;
        }

        private static TransactionRequest Request(string transType, string amount = "1250", string pan = "4111111111111111") => new TransactionRequest
        {
            SequenceNo = Interlocked.Increment(ref _sequenceNo).ToString(),
            TransType = transType,
            TransAmount = amount,
            PAN = pan,
            ExpiryDate = "1230",
            IndustryCode = "1",
            OriginalRRN = "000000000001",
            AlternateTransRef = "ALT-REF"
        };

        private static Task<TransactionResponse> ProcessAsync(IHost host, TransactionRequest request) =>
            host.Services.GetRequiredService<IOracleRepository>().ProcessOracleRequestAsync(request, CancellationToken.None);

        /// <summary>
        /// Single fails the test if the store holds no record, or more than one, with that sequence
        /// number.
        /// </summary>
        private async Task<StoredTransactionResponse> StoredAsync(string sequenceNo) =>
            (await _bridge.Host.Services.GetRequiredService<IBridgeDataStore>().GetAllTransactionsAsync()).Single(t => t.SequenceNo == sequenceNo);

        [Fact]
        public async Task Purchase_Approved_IsMappedAndStoredComplete()
        {
            var request = Request("01");

            var response = await ProcessAsync(_bridge.Host, request);

            Assert.Equal(("00", "TRANSACTION APPROVED"), (response.RespCode, response.RespText));
            Assert.Equal("1250", response.TransAmount);
            // The PAN comes back masked down to its last four digits.
            Assert.Equal("XXXXXXXXXXXX1111", response.PAN);
            Assert.Matches("^[0-9]{12}$", response.RRN);
            Assert.Equal(EntryMode.ManualEntryNoCVM.Value, response.EntryMode);
            Assert.Equal(IssuerId.VISA.Value, response.IssuerId);
            Assert.Equal("N", response.OfflineFlag);
            Assert.StartsWith("MERCHANT ", response.PrintData);
            Assert.EndsWith("APPROVED#@", response.PrintData);

            var stored = await StoredAsync(request.SequenceNo);
            Assert.Equal(TransactionState.Complete, stored.State);
            Assert.Equal('P', stored.EFTTransType);
            // The stored RRN is not the 12-digit one returned to the caller; it is 44 characters
            // long.
            Assert.NotEqual(response.RRN, stored.RRN);
            Assert.Equal(44, stored.RRN.Length);
            Assert.Equal(BridgeHost.BankDescription, stored.BankDescription);
        }

        [Fact]
        public void EntryMode_OfAChipCardWithoutSignature_IsEMVPINVerify()
        {
            Assert.Equal(EntryMode.EMVPINVerify.Value, EntryMode.Get('E'));
        }

        [Fact]
        public async Task Purchase_OverTheBalance_IsDeclined()
        {
            var response = await ProcessAsync(_bridge.Host, Request("01", "99999999"));

            Assert.Equal(("PT", "51 - INSUFFICIENT FUNDS"), (response.RespCode, response.RespText));
        }

        [Fact]
        public async Task CashOutWithPurchase_ReportsCashAmount()
        {
            var response = await ProcessAsync(_bridge.Host, Request("02", "500"));

            // For type 02, the response reports 500 both as the transaction amount and as the cash
            // amount.
            Assert.Equal(("00", "500", "500"), (response.RespCode, response.TransAmount, response.CashbackAmount));
        }

        [Theory]
        [InlineData("03")]
        [InlineData("05")]
        [InlineData("07")]
        [InlineData("16")]
        [InlineData("27")]
        public async Task TerminalTransaction_IsApproved(string transType)
        {
            var response = await ProcessAsync(_bridge.Host, Request(transType, "100"));

            Assert.Equal("00", response.RespCode);
            Assert.Matches("^[0-9]{12}$", response.RRN);
        }

        [Fact]
        public async Task Void_IsSentWithTheCardUnlessTreatedAsRefund()
        {
            using var refundHost = BridgeHost.CreateBuilder(_bridge.EFTClientPort, out _, "AppSettings:TreatVoidAsRefund=true").Build();

            var asVoid = await ProcessAsync(_bridge.Host, Request("08", "100"));
            var asRefund = await ProcessAsync(refundHost, Request("08", "100"));

            Assert.Equal(("00", "XXXXXXXXXXXX1111", EntryMode.ManualEntryNoCVM.Value), (asVoid.RespCode, asVoid.PAN, asVoid.EntryMode));
            // Sent as a refund, the void comes back with an empty PAN and the ICCNoCVM entry mode,
            // not the manual entry the card gives.
            Assert.Equal(("00", "", EntryMode.ICCNoCVM.Value), (asRefund.RespCode, asRefund.PAN, asRefund.EntryMode));
        }

        [Fact]
        public async Task Inquiry_ReturnsTheTerminalsLastTransaction()
        {
            var purchase = await ProcessAsync(_bridge.Host, Request("01", "200"));

            var inquiry = await ProcessAsync(_bridge.Host, Request("20"));

            Assert.Equal(("00", purchase.RRN, "200"), (inquiry.RespCode, inquiry.RRN, inquiry.TransAmount));
        }

        [Fact]
        public async Task Settlement_IsApprovedWithTotalsReceipt()
        {
            var response = await ProcessAsync(_bridge.Host, Request("10"));

            Assert.Equal("00", response.RespCode);
            Assert.StartsWith("SETTLEMENT#TRANSACTIONS ", response.PrintData);
        }

        [Fact]
        public async Task Reversal_IsAnsweredByTheBridge()
        {
            var response = await ProcessAsync(_bridge.Host, Request("04"));

            // The RRN in the answer is the OriginalRRN that Request always sets.
            Assert.Equal(("00", "000000000001"), (response.RespCode, response.RRN));
        }

        [Fact]
        public async Task TypesTheBridgeDoesNotRun_AreRefusedAndStoredFailed()
        {
            var unsupported = Request("06");

            // Both requests throw OracleException: 06 for a known type the bridge does not run, 12
            // for an unknown type.
            var notSupported = await Assert.ThrowsAsync<OracleException>(() => ProcessAsync(_bridge.Host, unsupported));
            var unknown = await Assert.ThrowsAsync<OracleException>(() => ProcessAsync(_bridge.Host, Request("99")));

            Assert.Equal(("06", "NOT SUPPORTED"), (notSupported.Code, notSupported.Text));
            Assert.Equal(("12", "UNKNOWN TRANS TYPE"), (unknown.Code, unknown.Text));
            // Only the unsupported request's record is checked; it is stored as Failed.
            Assert.Equal(TransactionState.Failed, (await StoredAsync(unsupported.SequenceNo)).State);
        }

        [Fact]
        public async Task UnreachableEFTClient_Gives22()
        {
            // FreePort leaves nothing listening on that port, so the bridge cannot reach an
            // EFT-Client and the exception code is 22.
            using var host = BridgeHost.CreateBuilder(StandIn.FreePort(), out _).Build();

            var ex = await Assert.ThrowsAsync<OracleException>(() => ProcessAsync(host, Request("01")));

            Assert.Equal("22", ex.Code);
        }
    }
}
