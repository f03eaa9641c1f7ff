using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using LANTARIX.EFTClient.IPInterface;
using Oracle.Bridge.Data;
using Oracle.Bridge.Model;
using Oracle.Bridge.Util;
using Xunit;

namespace Oracle.Bridge.Tests
{
    public class BackgroundServiceTests
    {
        [Fact]
        public async Task Monitoring_UploadsStoredRecordsAndDeletesAcceptedOnes()
        {
            var eftClientPort = await BridgeHost.StartEFTClientStandInAsync(100m);
            // One second overrides BridgeHost's default of 86400, so the monitoring work repeats
            // within the test.
            using var host = BridgeHost.CreateBuilder(eftClientPort, out _, "AppSettings:MonitoringIntervalSeconds=1").Build();
            var dataStore = host.Services.GetRequiredService<IBridgeDataStore>();
            foreach (var sequenceNo in new[] { "1", "2" })
            {
                // Two complete records with different sequence numbers and 12-digit RRNs.
                await dataStore.AddUpdateTransactionAsync(new StoredTransactionResponse
                {
                    State = TransactionState.Complete, SequenceNo = sequenceNo, TransType = "01", EFTTransType = 'P',
                    RespCode = "00", RRN = "00000000000" + sequenceNo, TransactionDateTime = DateTime.UtcNow
                });
            }

            await host.StartAsync();
            // Polls up to 100 times, 100 ms apart (about 10 seconds), and stops early once the
            // store is empty. The assertion after the loop then reports a timeout as a failure
            // instead of hanging.
            for (var i = 0; i < 100 && (await dataStore.GetAllTransactionsAsync()).Any(); i++)
                await Task.Delay(100);

            Assert.Empty(await dataStore.GetAllTransactionsAsync());
            await host.StopAsync();
        }

        [Fact]
        public async Task Monitoring_SendsTheBridgeVersion_AndClientRequestsCancelTheUpload()
        {
            // This test stands in for an EFT-Client that takes the upload and does not answer.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using var host = BridgeHost.CreateBuilder(((IPEndPoint)listener.LocalEndpoint).Port, out _).Build();
            var dataStore = host.Services.GetRequiredService<IBridgeDataStore>();
            await dataStore.AddUpdateTransactionAsync(new StoredTransactionResponse
            {
                State = TransactionState.Complete, SequenceNo = "1", TransType = "01", EFTTransType = 'P', RespCode = "00", TransactionDateTime = DateTime.UtcNow
            });

            await host.StartAsync();
            // Every wait on the bridge is capped at 10 seconds, so a bridge that never connects or
            // writes fails the test rather than stalling it.
            using var eftClient = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(10));
            using var lines = new StreamReader(eftClient.GetStream());
            object request;
            // Reads one line at a time and decodes it, skipping any decoded message that is not an
            // EFTMonitoringRequest.
            do request = EFTMessageCodec.Decode(await lines.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(10)));
            while (request is not EFTMonitoringRequest);

            Assert.Equal(typeof(Program).Assembly.GetName().Version, ((EFTMonitoringRequest)request).Version);
            var factory = host.Services.GetRequiredService<IEFTClientIPAsyncFactory>();
            // Both transaction clients are requested while the upload is still unanswered; the
            // test's name says these requests cancel it. The test reaches StopAsync only after
            // both calls have returned.
            factory.GetClient(ClientPurpose.Transaction, CancellationToken.None).Dispose();
            factory.GetClient(ClientPurpose.Transaction, CancellationToken.None).Dispose();
            await host.StopAsync();
            listener.Stop();
        }

        [Fact]
        public async Task LicenceUpkeep_AgainstRefusingServer_StaysUnlicensedAndWritesNoFiles()
        {
            var eftClientPort = await BridgeHost.StartEFTClientStandInAsync(100m);
            // MemoryRegistry replaces the Windows registry and starts with only a merchant and a
            // terminal id.
            var registry = new MemoryRegistry();
            registry.Values[WindowsRegistry.KEY_MERCHANTID] = "M00000000000001";
            registry.Values[WindowsRegistry.KEY_TERMINALID] = "T0000001";
            // Overrides BridgeHost's false so that the licence upkeep runs.
            using var host = BridgeHost.CreateBuilder(eftClientPort, out var folder, "AppSettings:UpdateLicensePreExpiry=true")
                .ConfigureServices(services => services.AddSingleton<IRegistryWrapper>(registry))
                .Build();
            var licensingRequested = new TaskCompletionSource();
            // TrySetResult keeps later licensing requests from throwing once the task is already
            // complete.
            host.Services.GetRequiredService<IEFTClientIPAsyncFactory>().ClientRequested += (_, e) =>
            {
                if (e.Purpose == ClientPurpose.Licensing)
                    licensingRequested.TrySetResult();
            };
            var licenseService = host.Services.GetRequiredService<ILicenseService>();

            await host.StartAsync();
            await licensingRequested.Task.WaitAsync(TimeSpan.FromSeconds(10));

            // Waits for the client that the update service holds before asking again.
            Assert.Equal(CertificateUpdateResult.ServerError, await licenseService.UpdateCertificateAsync(CancellationToken.None));
            Assert.Equal(LicenseUpdateResult.InvalidCert, await licenseService.UpdateLicenseAsync(CancellationToken.None));
            // The status returned with false names the invalid server certificate, matching the
            // results of the two updates above.
            Assert.False(licenseService.IsCurrentlyLicensed(CancellationToken.None, out var status));
            Assert.Equal(LicenseStatus.InvalidServerCert, status);
            // Neither file exists at the paths BridgeHost gave the bridge inside its own temporary
            // folder.
            Assert.False(File.Exists(Path.Combine(folder, "sc.dat")));
            Assert.False(File.Exists(Path.Combine(folder, "bridge.lic")));
            // The monitoring service made the bridge's id once, at start.
            Assert.True(Guid.TryParse((string)registry.Values[WindowsRegistry.KEY_BRIDGEID], out _));
            await host.StopAsync();
        }
    }
}
