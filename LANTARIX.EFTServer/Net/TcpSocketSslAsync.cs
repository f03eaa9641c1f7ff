/*
 * Wraps the connection in TLS during connect and decides on the server certificate: the platform's
 * own verdict stands unless its only error is an untrusted chain, in which case the chain is
 * rebuilt against the roots loaded from CustomRootCerts.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using LANTARIX.Util;

namespace LANTARIX.Net
{
    /// <summary>
    /// TcpSocketAsync over TLS. The server's certificate must match the host name and chain to the
    /// machine's roots or to a root in one of the files in CustomRootCerts.
    /// </summary>
    public class TcpSocketSslAsync : TcpSocketAsync
    {
        public List<string> CustomRootCerts { get; set; } = new List<string>();

        protected override async Task<Stream> OpenStreamAsync(NetworkStream networkStream, string hostName)
        {
            var sslStream = new SslStream(networkStream, false, ValidateServerCertificate);
            await sslStream.AuthenticateAsClientAsync(hostName);
            return sslStream;
        }

        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None)
                return true;
            // Errors are flags, so a name mismatch together with a chain error also lands here;
            // without custom roots a chain error is final.
            if (errors != SslPolicyErrors.RemoteCertificateChainErrors || CustomRootCerts.Count == 0)
            {
                Log(LogLevel.Error, $"Server certificate rejected: {errors}");
                return false;
            }

            using var customChain = new X509Chain();
            // Only the custom store counts as roots here, not the machine's, and revocation is not
            // checked.
            customChain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
            customChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            customChain.ChainPolicy.CustomTrustStore.AddRange(
                CustomRootCerts.Select(f => X509CertificateLoader.LoadCertificateFromFile(f)).ToArray());
            // The intermediates the server sent help link its certificate to a custom root.
            customChain.ChainPolicy.ExtraStore.AddRange(chain.ChainElements.Select(e => e.Certificate).ToArray());
            var valid = customChain.Build(new X509Certificate2(certificate));
            if (!valid)
                Log(LogLevel.Error, "Server certificate does not chain to a custom root");
            return valid;
        }
    }
}
