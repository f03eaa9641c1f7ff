/*
 * Decides whether this installation is licensed by checking two files: a handler certificate chain
 * and a signed JWT license. It then matches the license's custom claims against device-identity
 * values read from the device-id builder and the registry. When the license or certificate must be
 * refreshed, it talks to an EFT client over TCP. For a license, it sends an AES-encrypted request
 * whose session key is wrapped with the handler certificate's RSA key, decrypts the reply and
 * saves the new token. For a certificate, it overwrites the stored chain. Two process-wide
 * semaphores serialise access to the certificate file and the license file respectively.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using DeviceId;
using DeviceId.Encoders;
using DeviceId.Formatters;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Oracle.Bridge.Util;
using LANTARIX.EFTClient.IPInterface;

namespace Oracle.Bridge.Data
{
    internal sealed partial class LicenseService : ILicenseService
    {
        /// <summary>
        /// Trust anchors for chain building, filled from an embedded PEM resource by the
        /// constructor and read by GetVerificationChain; it is static, so every instance shares it.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
        private static readonly X509Certificate2Collection RootCerts = new X509Certificate2Collection();

        /// <summary>
        /// Guards reads and writes of the certificate file; it is static with a count of one, so
        /// only one thread across all instances touches the file at a time.
        /// </summary>
        private static readonly SemaphoreSlim CertLock = new SemaphoreSlim(1);
        /// <summary>
        /// Guards reads and writes of the license file, in the same way CertLock guards the
        /// certificate file.
        /// </summary>
        private static readonly SemaphoreSlim LicenseLock = new SemaphoreSlim(1);
        private readonly IEFTClientIPAsyncFactory _clientFactory;

        /// <summary>
        /// Builds the X509Chain used to verify the handler certificate; it defaults to
        /// GetVerificationChain, and the internal constructor can replace it.
        /// </summary>
        private readonly Func<X509Certificate2Collection, X509Chain> _chain = GetVerificationChain;
        private readonly ILogger<LicenseService> _log;
        private readonly IRegistryWrapper _registry;

        private readonly AppSettings _settings;
        /// <summary>
        /// The audience the license JWT must carry, enforced as ValidAudience when the token is
        /// validated.
        /// </summary>
        internal const string AudienceName = "OracleBridge";
        /// <summary>
        /// The subject simple name the handler certificate must have; LoadAndVerifyHandlerCert uses
        /// it both to pick the certificate and to reject it.
        /// </summary>
        internal const string ServerCertCn = "certs.vendor.example";

        public LicenseService(IOptions<AppSettings> settings, ILogger<LicenseService> log, IEFTClientIPAsyncFactory clientFactory,
            IRegistryWrapper registry)
        {
            _settings = settings?.Value ?? throw new ArgumentNullException(nameof(settings));
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
            _registry = registry ?? throw new ArgumentNullException(nameof(registry));

            // Imports the embedded PEM root certificates into the shared static RootCerts
            // collection; if the resource is missing, the null stream makes the StreamReader
            // throw.
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            using var s = asm.GetManifestResourceStream("Oracle.Bridge.Resources.rcs");
            using var sr = new StreamReader(s!);
            RootCerts.ImportFromPem(sr.ReadToEnd());
        }

        /// <summary>
        /// Same as the public constructor, but the certificate chain is built by the supplied
        /// delegate instead of GetVerificationChain.
        /// </summary>
        internal LicenseService(IOptions<AppSettings> settings, ILogger<LicenseService> log, IEFTClientIPAsyncFactory clientFactory,
            IRegistryWrapper registry, Func<X509Certificate2Collection, X509Chain> chainGenerator)
            : this(settings, log, clientFactory, registry)
        {
            _chain = chainGenerator;
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure decides licStatus: logon identifiers,
        /// certificate load and verify, certificate validity window, license signature and
        /// audience, license validity window, and device-claim match. Exceptions are mapped to
        /// statuses by the catch blocks below; anything unmapped, such as a lock TimeoutException,
        /// leaves Error.
        /// </summary>
        public bool IsCurrentlyLicensed(CancellationToken ct, out LicenseStatus licStatus)
        {
            licStatus = LicenseStatus.Error;
            try
            {
                // Without the PINPAD merchant and terminal IDs in the registry, the device
                // identity cannot match any license, so checking stops here.
                if (IsLogonRequired())
                {
                    _log.LogWarning("Logon Required");
                    licStatus = LicenseStatus.LogonRequired;
                    return false;
                }

                // A null result means the certificate file was missing or unreadable, or held only
                // certificates whose subject and issuer names are equal.
                using var cert = LoadAndVerifyHandlerCert(_settings.CertificatePath!, ct);
                if (cert == null)
                {
                    licStatus = LicenseStatus.InvalidServerCert;
                    return false;
                }

                var utcNow = DateTime.UtcNow;
                // Both bounds are exclusive of now, so a certificate whose NotAfter equals the
                // current instant already counts as expired.
                if (cert.NotBefore >= utcNow || cert.NotAfter <= utcNow)
                {
                    licStatus = LicenseStatus.ExpiredServerCert;
                    return false;
                }

                // This throws SecurityToken exceptions for a bad signature, audience or lifetime,
                // and those are mapped by the catches; null only means the file could not be read.
                var licToken = LoadAndVerifyLicenseFile(_settings.LicensePath!, cert, ct);
                if (licToken == null)
                {
                    licStatus = LicenseStatus.InvalidLicense;
                    return false;
                }

                // This is a second lifetime check on top of the one ValidateToken already made
                // with zero clock skew.
                if (licToken.ValidFrom >= utcNow || licToken.ValidTo <= utcNow)
                {
                    licStatus = LicenseStatus.ExpiredLicense;
                    return false;
                }

                // Builds the expected identity: the device-id components plus the PINPAD, LANEINFO
                // and bridge registry values, each keyed by name.
                var clientId = GetIdAsDictionary(GetDeviceId(),
                    new PlainTextDeviceIdComponentEncoder());
                // Every claim other than the standard JWT ones must equal the local value under
                // the same key. Local keys the token does not mention are not required.
                foreach (var claim in licToken.Claims)
                {
                    switch (claim.Type)
                    {
                        case JwtRegisteredClaimNames.Iat:
                        case JwtRegisteredClaimNames.Nbf:
                        case JwtRegisteredClaimNames.Exp:
                        case JwtRegisteredClaimNames.Sub:
                        case JwtRegisteredClaimNames.Iss:
                        case JwtRegisteredClaimNames.Aud:
                            continue;
                        default:
                            // A claim with an unknown key fails too, so a license issued for
                            // another terminal, lane or store is rejected.
                            if (!clientId.TryGetValue(claim.Type, out string idVal) || idVal != claim.Value)
                            {
                                licStatus = LicenseStatus.InvalidLicense;
                                return false;
                            }

                            break;
                    }
                }

                // Reports that the license needs an update once expiry falls within the configured
                // window. With 60 minutes configured, now at 09:45 and ValidTo at 10:30, 10:45 >=
                // 10:30 gives LicensedNeedsUpdate; at 09:15 the check gives 10:15, which is
                // Licensed.
                licStatus = utcNow.AddMinutes(_settings.UpdateLicenseBeforeExpiryMinutes) >= licToken.ValidTo ? LicenseStatus.LicensedNeedsUpdate : LicenseStatus.Licensed;
                return true;
            }
            catch (HandlerCertificateException e)
            {
                // Only an expired handler certificate is reported as ExpiredServerCert;
                // NotBeforeInFuture, InvalidCN and CouldNotBeVerified all become
                // InvalidServerCert.
                var errType = e.CertErrorType;
                switch (errType)
                {
                    case HandlerCertificateException.CertificateErrorType.Expired:
                        licStatus = LicenseStatus.ExpiredServerCert;
                        break;
                    default:
                        licStatus = LicenseStatus.InvalidServerCert;
                        break;
                }

                return false;
            }
            catch (SecurityTokenExpiredException)
            {
                // This is raised by ValidateToken's lifetime check; with ClockSkew zero, there is
                // no grace period after exp.
                _log.LogWarning("License Expired");
                licStatus = LicenseStatus.ExpiredLicense;
                return false;
            }
            catch (SecurityTokenNotYetValidException)
            {
                _log.LogError("License not yet valid. Try synchronizing clock");
                licStatus = LicenseStatus.ExpiredLicense;
                return false;
            }
            catch (SecurityTokenSignatureKeyNotFoundException)
            {
                // LoadAndVerifyLicenseFile throws this when it is given a null certificate, and
                // ValidateToken throws it when no key matches the signature; both point at the
                // certificate, not the license.
                licStatus = LicenseStatus.InvalidServerCert;
                return false;
            }
            catch (SecurityTokenInvalidAudienceException)
            {
                licStatus = LicenseStatus.InvalidLicense;
                return false;
            }
            catch (SecurityTokenException)
            {
                // This catch must stay after the more specific SecurityToken subclasses above,
                // since it would otherwise swallow them; it also covers the "Invalid format"
                // thrown when the text is not a JWT.
                licStatus = LicenseStatus.InvalidLicense;
                return false;
            }
            catch (Exception e)
            {
                // licStatus keeps its initial Error value here.
                _log.LogError(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Performs one request/response round trip with the EFT client, then re-runs
        /// IsCurrentlyLicensed on the saved token to decide the result. Any exception, including a
        /// timeout or cancellation, is turned into Error by the outer catch.
        /// </summary>
        public async Task<LicenseUpdateResult> UpdateLicenseAsync(CancellationToken clientDisconnectToken)
        {
            try
            {
                _log.LogInformation("Updating License...");
                // The linked token fires on either client disconnect or the default timeout. It
                // bounds the certificate lock wait and the response read; the connect and write
                // calls do not receive it.
                using var timeoutTokenSource = new CancellationTokenSource(TimeSpanUtil.GetDefaultTimeout());
                using var linkedTokenSource =
                    CancellationTokenSource.CreateLinkedTokenSource(clientDisconnectToken, timeoutTokenSource.Token);

                if (IsLogonRequired())
                {
                    _log.LogWarning("Logon Required");
                    return LicenseUpdateResult.LogonRequired;
                }

                using var handlerCert = LoadAndVerifyHandlerCert(_settings.CertificatePath!, linkedTokenSource.Token);
                if (handlerCert == null)
                {
                    _log.LogInformation("Could not find or load certificate file...");
                    return LicenseUpdateResult.InvalidCert;
                }

                // The license request can only be encrypted for the server if the handler
                // certificate has an RSA public key.
                using var rsa = handlerCert.GetRSAPublicKey();
                if (rsa == null)
                {
                    _log.LogInformation("Invalid certificate file");
                    return LicenseUpdateResult.InvalidCert;
                }

                // The nonce, IV and session key are kept so the encrypted reply can be decrypted
                // and matched to this request.
                var clientRequest = GenerateOracleLicenseRequest(rsa!, out var nonce, out var iv, out var sessionKey);
                var request = clientRequest.ToEftLicenseRequest();

                using var eftClient =
                    _clientFactory.GetClient(TimeSpanUtil.GetDefaultTimeout(), ClientPurpose.Licensing, clientDisconnectToken);
                _log.LogInformation("Connecting to EFT-Client...");
                var connResult = await eftClient.ConnectAsync(_settings.EFTClientAddress!, _settings.EFTClientPort,
                    _settings.EFTClientCloudMode, false);

                if (!connResult)
                {
                    _log.LogError($"Error connecting to EFT-Client on {_settings.EFTClientAddress}:{_settings.EFTClientPort}");
                    return LicenseUpdateResult.ConnectionError;
                }

                var sendResult = await eftClient.WriteRequestAsync(request, nameof(UpdateLicenseAsync));
                if (!sendResult)
                {
                    _log.LogError($"Error sending request to EFT-Client on {_settings.EFTClientAddress}:{_settings.EFTClientPort}");
                    return LicenseUpdateResult.ConnectionError;
                }

                var response = await eftClient.ReadResponseAsync(linkedTokenSource.Token);
                _log.LogDebug("Received response from EFT-Client");

                // Any other response type is treated as a generic failure.
                if (response is not EFTMonitoringResponse eftResponse) return LicenseUpdateResult.Error;

                //Server didn't like the format, probably need to update the cert
                if (eftResponse.ResponseCode == "O2")
                {
                    _log.LogError("Server unable to read request, update cert");
                    return LicenseUpdateResult.InvalidCert;
                }

                //Server responded, but there's no valid license for us
                if (eftResponse.ResponseCode == "O1")
                {
                    _log.LogError("No valid license found");
                    return LicenseUpdateResult.Unlicensed;
                }

                // "00" is the only success code; every other code not handled above becomes
                // ServerError, and the code and text are logged.
                if (eftResponse.ResponseCode != "00")
                {
                    _log.LogError($"Error response from server when updating license, returned {eftResponse.ResponseCode} '{eftResponse.ResponseText}'");
                    return LicenseUpdateResult.ServerError;
                }

                var licenseResponse = JsonSerializer.Deserialize<EncryptedLicenseResponseInfo>(eftResponse.Data!);
                if (licenseResponse == null)
                {
                    _log.LogError("Invalid license response received");
                    return LicenseUpdateResult.Error;
                }

                // This decrypts with the same AES key and IV that were generated for the request.
                var licenseResponseInfo = licenseResponse.Decrypt(iv, sessionKey);
                if (licenseResponseInfo == null)
                {
                    _log.LogError("Invalid license response");
                    return LicenseUpdateResult.Error;
                }

                // The reply must echo the random nonce from this request, which ties the token to
                // this exchange.
                if (!nonce.SequenceEqual(licenseResponseInfo.Nonce))
                {
                    _log.LogError("Invalid license response.");
                    return LicenseUpdateResult.Error;
                }

                if (string.IsNullOrEmpty(licenseResponseInfo.Token))
                {
                    _log.LogError("Invalid license response.");
                    return LicenseUpdateResult.Error;
                }

                // The token is saved before it is checked; the following IsCurrentlyLicensed call
                // verifies it by reading it back from disk.
                await WriteLicenseToken(licenseResponseInfo.Token!, clientDisconnectToken);
                IsCurrentlyLicensed(clientDisconnectToken, out var licenseStatus);

                // A license that is valid but close to expiry still counts as Licensed; only Error
                // maps to Error, and every other failure status becomes Unlicensed.
                return licenseStatus switch
                {
                    LicenseStatus.Licensed or LicenseStatus.LicensedNeedsUpdate => LicenseUpdateResult.Licensed,
                    LicenseStatus.Error => LicenseUpdateResult.Error,
                    _ => LicenseUpdateResult.Unlicensed,
                };
            }
            catch (Exception e)
            {
                _log.LogError("Error updating license", e);
                return LicenseUpdateResult.Error;
            }
        }

        /// <summary>
        /// Replaces the certificate file with the whole collection in serialized-store form. It
        /// returns false if creating the folder or writing the file fails, and throws
        /// TimeoutException if the lock cannot be taken within ts.
        /// </summary>
        public bool WriteHandlerCertCollection(X509Certificate2Collection handlerCertChain, TimeSpan ts, CancellationToken ct)
        {
            // Wait returns false on timeout and throws if ct is cancelled; the lock is released
            // only on the path where it was acquired.
            if (CertLock.Wait(ts, ct))
            {
                try
                {
                    // Creates the target folder first, so a first-time write does not fail for a
                    // missing directory.
                    Directory.CreateDirectory(Path.GetDirectoryName(_settings.CertificatePath!) ?? string.Empty);
                    File.WriteAllBytes(_settings.CertificatePath!, handlerCertChain.Export(X509ContentType.SerializedStore)!);
                }
                catch (Exception e)
                {
                    _log.LogError("Error updating certificate file", e);
                    return false;
                }
                finally
                {
                    CertLock.Release();
                }
            }
            else
            {
                _log.LogError("Timed out writing certificate file");
                throw new TimeoutException("Unable to get Intermediate Cert Lock");
            }

            return true;
        }

        /// <summary>
        /// Wraps the device identity in a LicenseRequestInfo, serialises it to JSON and encrypts it
        /// with a fresh AES key and IV. The AES key is encrypted with the RSA key using PKCS#1 key
        /// exchange. The returned request carries the base64 ciphertext, the plain IV and the
        /// wrapped key.
        /// </summary>
        public OracleLicenseRequest GenerateOracleLicenseRequest(RSA rsa, out byte[] nonce, out byte[] iv, out byte[] sessionKey)
        {
            sessionKey = Array.Empty<byte>();
            var clientId = GetIdAsDictionary(GetDeviceId(),
                new PlainTextDeviceIdComponentEncoder());
            var licenseRequest = new LicenseRequestInfo(clientId);
            // A copy is taken, so later changes to the request object cannot alter the nonce used
            // to check the reply.
            nonce = licenseRequest.Nonce.ToArray();

            using var aes = Aes.Create();
            aes.GenerateIV();
            iv = aes.IV;
            aes.GenerateKey();
            sessionKey = aes.Key;
            // Only the holder of the handler certificate's private key can recover the session
            // key.
            var keyEx = new RSAPKCS1KeyExchangeFormatter(rsa);
            var encryptedKey = keyEx.CreateKeyExchange(aes.Key, typeof(Aes));

            using var ms = new MemoryStream();
            using (var enc = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
            {
                var reqJson = JsonSerializer.Serialize(licenseRequest);
                var reqDataArray = Encoding.UTF8.GetBytes(reqJson);
                enc.Write(reqDataArray, 0, reqDataArray.Length);
                // Closing the stream flushes the final padded block into ms; reading ms before
                // this would give truncated ciphertext.
                enc.Close();

                var cipher = ms.ToArray();
                var base64Encoded = Convert.ToBase64String(cipher);
                return new OracleLicenseRequest(base64Encoded, iv, encryptedKey);
            }
        }

        /// <summary>
        /// Fetches a new handler certificate chain through the EFT client and writes it to the
        /// certificate file. Connection and send failures give ConnectionError; a bad response, bad
        /// certificate data or a failed write gives ServerError or Error.
        /// </summary>
        public async Task<CertificateUpdateResult> UpdateCertificateAsync(CancellationToken clientDisconnectToken)
        {
            var request = new OracleCertificateRequest();
            using var eftClient = _clientFactory.GetClient(TimeSpanUtil.GetDefaultTimeout(), ClientPurpose.Licensing,
                clientDisconnectToken);

            var connResult = await eftClient.ConnectAsync(_settings.EFTClientAddress!, _settings.EFTClientPort, _settings.EFTClientCloudMode, false);
            if (!connResult)
            {
                _log.LogError($"Error connecting to EFT-Client on {_settings.EFTClientAddress}:{_settings.EFTClientPort}");
                return CertificateUpdateResult.ConnectionError;
            }

            // The timeout starts only after the connection is made, and it bounds the response
            // read and the file-lock wait.
            using var timeoutTokenSource = new CancellationTokenSource(TimeSpanUtil.GetDefaultTimeout());
            using var linkedTokenSource =
                CancellationTokenSource.CreateLinkedTokenSource(clientDisconnectToken, timeoutTokenSource.Token);

            var sendResult = await eftClient.WriteRequestAsync(request.ToEftLicenseRequest(), nameof(UpdateCertificateAsync));
            if (!sendResult)
            {
                _log.LogError($"Error sending request to EFT-Client on {_settings.EFTClientAddress}:{_settings.EFTClientPort}");
                return CertificateUpdateResult.ConnectionError;
            }

            var response = await eftClient.ReadResponseAsync(linkedTokenSource.Token);
            if (response is not EFTMonitoringResponse eftResponse)
            {
                _log.LogError("Error updating certificate, response was invalid");
                return CertificateUpdateResult.ServerError;
            }

            if (eftResponse.ResponseCode != "00")
            {
                _log.LogError($"Error response from server when updating license, returned {eftResponse.ResponseCode} '{eftResponse.ResponseText}'");
                return CertificateUpdateResult.ServerError;
            }

            // Any exception here, including a TimeoutException from the certificate lock, is
            // reported as ServerError.
            try
            {
                var certResponse = JsonSerializer.Deserialize<CertificateResponseInfo>(eftResponse.Data!);
                if (certResponse == null) return CertificateUpdateResult.ServerError;
                var coll = new X509Certificate2Collection();
                // The returned bytes are imported as-is, without any chain check; they are
                // verified only the next time LoadAndVerifyHandlerCert reads the file.
                coll.Import(certResponse.Data);
                if(!WriteHandlerCertCollection(coll, TimeSpanUtil.GetDefaultTimeout(), linkedTokenSource.Token))
                    return CertificateUpdateResult.Error;
            }
            catch (Exception)
            {
                _log.LogError("Error updating certificate, response contained invalid cert");
                return CertificateUpdateResult.ServerError;
            }

            return CertificateUpdateResult.Updated;
        }

        /// <summary>
        /// Waits for the certificate lock indefinitely, still honouring cancellation.
        /// </summary>
        internal X509Certificate2? LoadAndVerifyHandlerCert(string path, CancellationToken ct)
        {
            return LoadAndVerifyHandlerCert(path, _chain, Timeout.InfiniteTimeSpan, ct);
        }

        internal X509Certificate2? LoadAndVerifyHandlerCert(string path, TimeSpan ts, CancellationToken ct)
        {
            return LoadAndVerifyHandlerCert(path, _chain, ts, ct);
        }

        /// <summary>
        /// Reads the certificate collection under CertLock, keeps the certificates whose subject
        /// and issuer simple names differ, and picks the one named ServerCertCn. It then builds a
        /// chain from it to the embedded roots, outside the lock. It returns null for a missing or
        /// unparsable file, and throws HandlerCertificateException for a wrong name or a failed
        /// chain.
        /// </summary>
        private static X509Certificate2? LoadAndVerifyHandlerCert(string path, Func<X509Certificate2Collection, X509Chain> chainGenerator, TimeSpan ts,
            CancellationToken ct)
        {
            X509Certificate2? handlerCert = null;
            X509Certificate2Collection handlerCertChain;

            // On timeout this throws instead of returning null, so callers see a TimeoutException
            // rather than an invalid-certificate result.
            if (CertLock.Wait(ts, ct))
            {
                try
                {
                    handlerCertChain = new X509Certificate2Collection();
                    handlerCertChain.Import(path);

                    // Certificates whose subject name equals their issuer name, such as roots, are
                    // dropped; trust comes only from RootCerts.
                    var certs = handlerCertChain.Where(c => c.GetNameInfo(X509NameType.SimpleName, false) != c.GetNameInfo(X509NameType.SimpleName, true))
                        .ToArray();
                    if (certs.Length == 0) 
                        return null;
                    handlerCertChain = new X509Certificate2Collection(certs);
                    if (handlerCertChain.Count == 0) 
                        return null;

                    // If no certificate has the expected name, InvalidCN is thrown. That exception
                    // is not caught by the two catches below, and it propagates after the lock is
                    // released.
                    handlerCert = handlerCertChain.FirstOrDefault(x => x?.GetNameInfo(X509NameType.SimpleName, false) == ServerCertCn);
                    if(handlerCert == null)
                        throw new HandlerCertificateException($"Invalid Certificate, err code {(int)HandlerCertificateException.CertificateErrorType.InvalidCN}",
                            HandlerCertificateException.CertificateErrorType.InvalidCN);
                }
                catch (FileNotFoundException)
                {
                    return null;
                }
                catch (CryptographicException)
                {
                    return null;
                }
                finally
                {
                    CertLock.Release();
                }
            }
            else
            {
                throw new TimeoutException("Unable to get Intermediate Cert Lock");
            }

            // ReSharper disable once UseAwaitUsing
            using var chain = chainGenerator(handlerCertChain);
            // The chain built by the delegate uses the other certificates from the file as
            // intermediates.
            var chainValid = chain.Build(handlerCert);

            // After a failed verification, a more specific error type is chosen in this order: not
            // yet valid, expired, wrong name, or else CouldNotBeVerified. For example, if NotAfter
            // was yesterday, the type is Expired, and IsCurrentlyLicensed reports
            // ExpiredServerCert.
            if (!chainValid || handlerCert.GetNameInfo(X509NameType.SimpleName, false) != ServerCertCn)
            {
                var errType = HandlerCertificateException.CertificateErrorType.CouldNotBeVerified;

                var utcNow = DateTime.UtcNow;
                if (handlerCert.NotBefore >= utcNow)
                    errType = HandlerCertificateException.CertificateErrorType.NotBeforeInFuture;
                else if (handlerCert.NotAfter <= utcNow)
                    errType = HandlerCertificateException.CertificateErrorType.Expired;
                else if (handlerCert.GetNameInfo(X509NameType.SimpleName, false) != ServerCertCn)
                    errType = HandlerCertificateException.CertificateErrorType.InvalidCN;

                throw new HandlerCertificateException($"Invalid Certificate, err code {(int)errType}",
                    errType);
            }


            return handlerCert;
        }

        /// <summary>
        /// Waits for the license lock indefinitely, still honouring cancellation.
        /// </summary>
        internal static JwtSecurityToken? LoadAndVerifyLicenseFile(string licensePath, X509Certificate2? handlerCert, CancellationToken ct)
        {
            return LoadAndVerifyLicenseFile(licensePath, handlerCert, Timeout.InfiniteTimeSpan, ct);
        }

        internal static JwtSecurityToken? LoadAndVerifyLicenseFile(string licensePath, X509Certificate2? handlerCert, TimeSpan ts,
            CancellationToken ct)
        {
            // The caller maps this exception type to InvalidServerCert.
            if (handlerCert == null)
                throw new SecurityTokenSignatureKeyNotFoundException("Server cert was null");

            string licenseText;
            // The lock is held only while the file is read; parsing and validation run after it is
            // released.
            if (LicenseLock.Wait(ts, ct))
            {
                try
                {
                    licenseText = File.ReadAllText(licensePath);
                }
                catch
                {
                    // Any read failure, such as a missing file or denied access, returns null,
                    // which IsCurrentlyLicensed reports as InvalidLicense.
                    return null;
                }
                finally
                {
                    LicenseLock.Release();
                }
            }
            else
            {
                throw new TimeoutException("Unable to get License File Lock");
            }

            var validator = new JwtSecurityTokenHandler();
            // Text that is not in JWT format is rejected before validation.
            if (!validator.CanReadToken(licenseText))
                throw new SecurityTokenException("Invalid format");

            validator.ReadJwtToken(licenseText);
            // The signature must verify against the handler certificate's key and the audience
            // must equal AudienceName. The issuer is not checked. Lifetime is checked with zero
            // skew, so exp is exact.
            validator.ValidateToken(licenseText, new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = new X509SecurityKey(handlerCert),
                ValidateIssuer = false,
                ValidAudience = AudienceName,
                ClockSkew = TimeSpan.Zero
            }, out var token);
            return (JwtSecurityToken)token;
        }

        /// <summary>
        /// Combines the device-id components with the registry values into one map of claim names
        /// to expected values. A missing registry value becomes an empty string, and Add throws if
        /// two sources produce the same key.
        /// </summary>
        internal Dictionary<string, string> GetIdAsDictionary(DeviceIdBuilder builder, IDeviceIdComponentEncoder encoder)
        {
            var dictionary = new Dictionary<string, string>();
            // Each component value is passed through the given encoder; IsCurrentlyLicensed and
            // the license request both pass a plain-text encoder.
            foreach (var id in builder.Components) dictionary.Add(id.Key, encoder.Encode(id.Value));

            // The keys are the registry subkey and value name joined by a backslash, and they must
            // match the claim types in the license exactly.
            dictionary.Add("PINPAD\\ACQUIRER", _registry.GetValue<string?>("SOFTWARE\\VelviLia\\EFTCLIENT\\PINPAD\\", "ACQUIRER", string.Empty)!);
            dictionary.Add("PINPAD\\MERCHANTID", _registry.GetValue<string?>("SOFTWARE\\VelviLia\\EFTCLIENT\\PINPAD\\", "MERCHANTID", string.Empty)!);
            dictionary.Add("PINPAD\\TERMINALID", _registry.GetValue<string?>("SOFTWARE\\VelviLia\\EFTCLIENT\\PINPAD\\", "TERMINALID", string.Empty)!);

            dictionary.Add("LANEINFO\\LaneId", _registry.GetValue<string?>("SOFTWARE\\VelviLia\\EFTCLIENT\\LANEINFO\\", "LaneId", string.Empty)!);
            dictionary.Add("LANEINFO\\MerchantId", _registry.GetValue<string?>("SOFTWARE\\VelviLia\\EFTCLIENT\\LANEINFO\\", "MerchantId", string.Empty)!);
            dictionary.Add("LANEINFO\\StoreId", _registry.GetValue<string?>("SOFTWARE\\VelviLia\\EFTCLIENT\\LANEINFO\\", "StoreId", string.Empty)!);

            dictionary.Add("OracleBridge\\BridgeId", _registry.GetValue<string?>("SOFTWARE\\VelviLia\\OracleBridge\\", "BridgeId", string.Empty)!);
            return dictionary;
        }

        /// <summary>
        /// Overwrites the license file with the token under LicenseLock. It returns false for an
        /// empty token or a write failure; cancellation while waiting for the lock throws.
        /// </summary>
        internal async Task<bool> WriteLicenseToken(string token, CancellationToken clientDisconnectToken)
        {
            if (string.IsNullOrEmpty(token))
            {
                _log.LogError("Tried to save null or empty license file");
                return false;
            }

            // Unlike the certificate paths, this wait has no timeout and ends only when the lock
            // is free or the token is cancelled.
            await LicenseLock.WaitAsync(clientDisconnectToken);

            try
            {
                _log.LogDebug("Writing license");
                Directory.CreateDirectory(Path.GetDirectoryName(_settings.LicensePath) ?? string.Empty);

                await File.WriteAllTextAsync(_settings.LicensePath!, token, clientDisconnectToken);
            }
            catch (Exception)
            {
                _log.LogError("Error saving license file");
                return false;
            }
            finally
            {
                LicenseLock.Release();
            }

            return true;
        }

        /// <summary>
        /// Returns true when either the PINPAD merchant ID or terminal ID is missing or empty in
        /// the registry; both are needed before licensing can proceed.
        /// </summary>
        internal bool IsLogonRequired()
        {
            var merchantId = _registry.GetValue<string?>("SOFTWARE\\VelviLia\\EFTCLIENT\\PINPAD\\", "MERCHANTID", string.Empty);
            if (string.IsNullOrEmpty(merchantId))
            {
                _log.LogWarning("'VelviLia\\EFTCLIENT\\PINPAD\\MERCHANTID' registry key is not set");
                return true;
            }

            var terminalId = _registry.GetValue<string?>("SOFTWARE\\VelviLia\\EFTCLIENT\\PINPAD\\", "TERMINALID", string.Empty);
            if (string.IsNullOrEmpty(terminalId))
            {
                _log.LogWarning("'VelviLia\\EFTCLIENT\\PINPAD\\TERMINALID' registry key is not set");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates a fresh chain for each verification. The embedded roots are the only trust
        /// anchors, the supplied certificates are extra intermediates, and revocation is not
        /// checked. The caller disposes the chain.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
        private static X509Chain GetVerificationChain(X509Certificate2Collection intermediateCerts)
        {
            var chain = new X509Chain();
            // Because RootCerts is static and filled by every constructor, all instances build
            // chains against the same trust store.
            foreach (var c in RootCerts) chain.ChainPolicy.CustomTrustStore.Add(c);

            foreach (var c in intermediateCerts) chain.ChainPolicy.ExtraStore.Add(c);

            // CustomRootTrust makes the chain ignore the machine's certificate stores, so only
            // RootCerts can anchor it.
            chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            return chain;
        }
    }
}
