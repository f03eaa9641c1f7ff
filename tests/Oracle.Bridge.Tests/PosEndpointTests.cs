/*
 * Drives the bridge through its HTTP endpoint and checks its defaults. The first test builds an
 * XML transaction request with MsgParser and posts it, plus an empty body, to the same path. The
 * second builds a host from an empty content root with no settings of its own.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Oracle.Bridge.Model;
using Oracle.Bridge.Util;
using Xunit;

namespace Oracle.Bridge.Tests
{
    public class PosEndpointTests
    {
        [Fact]
        public async Task PosRequest_OverHttp_IsAnsweredUnlicensedAndEmptyBodyIsRejected()
        {
            var eftClientPort = await BridgeHost.StartEFTClientStandInAsync(100m);
            using var host = BridgeHost.CreateBuilder(eftClientPort, out _).Build();
            await host.StartAsync();
            // The first address the server bound, which comes from the --urls loopback port that
            // BridgeHost picks.
            var address = host.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
            using var http = new HttpClient();
            var parser = new MsgParser();
            var request = parser.TransactionRequestToString(new TransactionRequest { SequenceNo = "1", TransType = "01", TransAmount = "1250" });

            var answer = await http.PostAsync($"{address}/Customers.Oracle.Bridge/", new StringContent(request, Encoding.UTF8, "application/xml"));
            var empty = await http.PostAsync($"{address}/Customers.Oracle.Bridge/", new StringContent(string.Empty));

            var response = parser.StringToTransactionResponse(await answer.Content.ReadAsStringAsync());
            // The folder is new, so there is no licence at LicensePath. The request is still
            // answered, with UNLICENSED and the request's own sequence number.
            Assert.Equal(HandlerResponseCodes.UNLICENSED, response.RespCode);
            Assert.Equal("1", response.SequenceNo);
            // An empty body gets HTTP 400 instead of a transaction response.
            Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
            await host.StopAsync();
        }

        [Fact]
        public void Bridge_WithoutAnAppSettingsSection_BuildsOnTheDefaults()
        {
            var emptyFolder = System.IO.Directory.CreateTempSubdirectory("oracle-bridge-").FullName;

            // This skips BridgeHost, so no AppSettings values are passed, and port 0 lets the
            // system pick the port.
            using var host = Program.CreateHostBuilder(new[] { $"--contentRoot={emptyFolder}", "--urls=http://127.0.0.1:0", "--console" }).Build();

            // Without a settings section, UpdateLicensePreExpiry is true; BridgeHost sets it to
            // false for the other tests.
            Assert.True(host.Services.GetRequiredService<Microsoft.Extensions.Options.IOptions<AppSettings>>().Value.UpdateLicensePreExpiry);
        }
    }
}
