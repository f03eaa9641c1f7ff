/*
 * Bridges Oracle payment requests to an EFT client over its IP interface and turns the EFT replies
 * back into Oracle responses. ProcessOracleRequestAsync chooses a path by transaction type.
 * Inquiry, settlement and transaction requests go through ProcessEFTRequest, which connects,
 * writes the request and hands the connection to ReadEFTResponse. ReadEFTResponse loops over
 * incoming messages until the reply paired with the request arrives, then asks for terminal status
 * to refresh a per-terminal bank description cache. Transactions are written to the data store as
 * pending before any EFT traffic and written again with their final state and response fields
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using AutoMapper;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Oracle.Bridge.Model;
using Oracle.Bridge.Util;
using LANTARIX.EFTClient.IPInterface;
using LANTARIX.MessageFormat;
using LANTARIX.WebAPI.Logging;
using TransactionRequest = Oracle.Bridge.Model.TransactionRequest;

namespace Oracle.Bridge.Data
{
    /// <summary>
    /// Holds one cache of acquirer data, keyed by merchant id plus terminal id, that the status
    /// request fills and the transaction path reads when it stores a result.
    /// </summary>
    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Oracle bridge code requires exceptions to be handled at all points")]
    public sealed class OracleRepository : IOracleRepository
    {
        /// <summary>
        /// A cached bank description is fetched again once it is more than this many hours old.
        /// </summary>
        private const int AcquirerValidityHours = 24;

        private readonly IMapper _mapper;
        private readonly IBridgeDataStore _dataStore;
        private readonly AppSettings _settings;
        private readonly IEFTClientIPAsyncFactory _clientFactory;
        private readonly IRegistryWrapper _registryWrapper;
        private readonly ILogger<OracleRepository> _log;
        /// <summary>
        /// Maps merchant id concatenated with terminal id to the last bank description and its
        /// fetch time; a pair with no entry gets no BankDescription when a transaction is stored.
        /// </summary>
        private readonly Dictionary<string, AcquirerInfo> _terminalAcquirer = new ();

        /// <summary>
        /// Settings, registry wrapper and client factory are checked for null here; the mapper,
        /// data store and logger are stored as given.
        /// </summary>
        public OracleRepository(IMapper mapper, IBridgeDataStore dataStore, IOptions<AppSettings> settings, ILogger<OracleRepository> log,
            IRegistryWrapper registryWrapper, IEFTClientIPAsyncFactory clientFactory)
        {
            _mapper = mapper;
            _dataStore = dataStore;
            _settings = settings?.Value ?? throw new ArgumentNullException(nameof(settings));
            _log = log;
            this._registryWrapper = registryWrapper ?? throw new ArgumentNullException(nameof(registryWrapper));
            this._clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        }

        /// <summary>
        /// Inquiry, settlement and reversal have dedicated paths; every other type, including
        /// unrecognised ones, goes to the transaction path, which rejects what it cannot map.
        /// </summary>
        public async Task<Model.TransactionResponse> ProcessOracleRequestAsync(TransactionRequest request, CancellationToken cancellationToken)
        {
            return request.TransType switch
            {
                OracleTransactionType.TransactionInquiry => await ProcessLastTransactionRequestAsync(request).ConfigureAwait(false),
                OracleTransactionType.Settlement => await ProcessSettlementRequestAsync(request, cancellationToken).ConfigureAwait(false),
                OracleTransactionType.Reversal => ProcessReversalRequest(request),
                _ => await ProcessTransactionRequestAsync(request, cancellationToken).ConfigureAwait(false)
            };
        }

        /// <summary>
        /// Answers a reversal locally without contacting the EFT client: the response is approved
        /// with text "OK", offline flag "N", and the RRN taken from OriginalRRN, or from SequenceNo
        /// when that is null.
        /// </summary>
        private Model.TransactionResponse ProcessReversalRequest(TransactionRequest request)
        {
            var response = _mapper.Map<Model.TransactionResponse>(request);

            response.RespCode = ResponseCode.RC96SystemError.Code;
            response.RespText = ResponseCode.RC96SystemError.Text;

            // The approved code set below replaces the system error defaults set above.
            response.RRN = request.OriginalRRN ?? request.SequenceNo;
            response.OfflineFlag = "N";
            response.RespCode = ResponseCode.RC00Approved.Code;
            response.RespText = "OK";


            return response;
        }

        /// <summary>
        /// Asks the EFT client for the last transaction matching the request's OriginalRRN and maps
        /// that reply into the response. An OracleException updates the response code and is
        /// rethrown; any other exception is logged and the response goes back with the system error
        /// defaults.
        /// </summary>
        private async Task<Model.TransactionResponse> ProcessLastTransactionRequestAsync(TransactionRequest request)
        {
            Model.TransactionResponse response = _mapper.Map<Model.TransactionResponse>(request);

            response.RespCode = ResponseCode.RC96SystemError.Code;
            response.RespText = ResponseCode.RC96SystemError.Text;

            try
            {
                _log.LogInformation("Processing Oracle Transaction Inquiry for SequenceNo: {}....", request.SequenceNo);

                // The original RRN identifies which earlier transaction is being queried.
                EFTGetLastTransactionRequest eftRequest = new EFTGetLastTransactionRequest(request.OriginalRRN);

                // A default token is passed, so this inquiry is not cut short by a client
                // disconnect; only the per-read timeouts in ReadEFTResponse apply.
                await ProcessEFTRequest(eftRequest, response, request, default).ConfigureAwait(false);

                return response;
            }
            catch (OracleException ex)
            {
                response.RespCode = ex.Code;
                response.RespText = ex.Text;
                _log.LogError($"Exception: {ex.Message} {ex.InnerException}");
                throw;
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error loading transaction with SequenceNo " + request?.SequenceNo);
                return response;
            }
        }

        /// <summary>
        /// Runs a card transaction. It saves a pending record, checks the type can be mapped, sends
        /// the EFT request, then in every outcome saves the record again with state Failed or
        /// Complete and the response fields. OracleExceptions are rethrown after the record is
        /// saved; other exceptions leave the response at the system error defaults.
        /// </summary>
        private async Task<Model.TransactionResponse> ProcessTransactionRequestAsync(TransactionRequest request, CancellationToken cancellationToken)
        {
            // Void becomes Refund here when TreatVoidAsRefund is set, which later also decides
            // whether the PAN is sent.
            TransactionType type = GetEFTTransactionType(request.TransType, _settings.TreatVoidAsRefund);
            Model.TransactionResponse response = _mapper.Map<Model.TransactionResponse>(request);

            response.RespCode = ResponseCode.RC96SystemError.Code;
            response.RespText = ResponseCode.RC96SystemError.Text;

            EFTTransactionResponse? eftTransactionResponse = null;

            // Stored as the transaction time unless the EFT response carries its own non-default
            // date.
            var nowUtc = DateTime.UtcNow;

            // Terminal, merchant, bridge and terminal type come from the registry, with an empty
            // string when a key is absent, and each attempt gets a fresh GUID as TransactionId.
            StoredTransactionResponse storedResponse = new()
            {
                State = TransactionState.PendingEFTClient,
                SequenceNo = request.SequenceNo,
                TransType = request.TransType,
                EFTTransType = (char) type,
                TransAmount = request.TransAmount,
                TipAmount = request.TipAmount,
                TerminalId = _registryWrapper.GetValue(WindowsRegistry.KEY_TERMINALID, string.Empty)!,
                MerchantId = _registryWrapper.GetValue(WindowsRegistry.KEY_MERCHANTID, string.Empty)!,
                BridgeId = _registryWrapper.GetValue(WindowsRegistry.KEY_BRIDGEID, string.Empty),
                TransactionId = Guid.NewGuid().ToString(),
                TerminalType = _registryWrapper.GetValue(WindowsRegistry.KEY_PP_TERMINAL_TYPE, string.Empty),
                TransactionDateTime = nowUtc
            };

            // A non-numeric industry code is skipped rather than failing the request.
            if (int.TryParse(request.IndustryCode, out int industryCode))
            {
                storedResponse.IndustryCode = industryCode;
            }

            // The pending record is written before the try block, so a record exists even if
            // validation or the EFT exchange fails.
            await _dataStore.AddUpdateTransactionAsync(storedResponse).ConfigureAwait(false);

            try
            {
                _log.LogInformation("Processing Oracle Transaction request....");

                // When the mapped type's value is zero, the request is refused before any EFT
                // traffic: a type the Oracle side knows but has no EFT mapping gets RC06 "NOT
                // SUPPORTED", and an unrecognised one gets RC12 "UNKNOWN TRANS TYPE".
                if (storedResponse.EFTTransType == '\0')
                {
                    if (OracleTransactionType.IsKnownType(request.TransType))
                    {
                        string logMessage = $"Not Supported TransType '{request.TransType}'.";
                        _log.LogError(logMessage);
                        throw new OracleException(ResponseCode.CreateWithCustomText(ResponseCode.RC06Error, "NOT SUPPORTED"), logMessage);
                    }
                    else
                    {
                        throw new OracleException(ResponseCode.CreateWithCustomText(ResponseCode.RC12InvalidTransaction, "UNKNOWN TRANS TYPE"),
                            $"Unknown TransType '{request.TransType}'.");
                    }
                }

                // The EFT reply is kept only when it is a transaction response, so that its date
                // can be used when the record is saved.
                EFTTransactionRequest eftRequest = OracleToEFTTransactionRequest(request, type);

                EFTResponse? eftResponse = await ProcessEFTRequest(eftRequest, response, request, cancellationToken).ConfigureAwait(false);
                eftTransactionResponse = eftResponse as EFTTransactionResponse;
            }
            catch (OracleException ex)
            {
                // The record is marked Failed and the response takes the exception's code and text
                // before rethrowing; the finally block still saves them.
                storedResponse.State = TransactionState.Failed;
                response.RespCode = ex.Code;
                response.RespText = ex.Text;
                _log.LogError($"Exception: {ex.Message} {ex.InnerException}");
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is not rethrown, so the caller receives the response as it
                // stands, normally the system error defaults.
                _log.LogError($"Exception: {ex.Message} {ex.InnerException}");
                storedResponse.State = TransactionState.Failed;
            }
            finally
            {
                // Failed is kept; any other state, including the initial PendingEFTClient, becomes
                // Complete.
                if (storedResponse.State != TransactionState.Failed)
                {
                    storedResponse.State = TransactionState.Complete;
                }

                storedResponse.RespCode = response.RespCode;
                storedResponse.RespText = response.RespText;
                storedResponse.RRN = response.RRN;
                storedResponse.OfflineFlag = response.OfflineFlag;
                storedResponse.TransToken = response.TransToken;
                storedResponse.IssuerId = response.IssuerId;
                storedResponse.PAN = response.PAN;
                storedResponse.ExpiryDate = response.ExpiryDate;
                storedResponse.AuthCode = response.AuthCode;
                storedResponse.EntryMode = response.EntryMode;
                storedResponse.PrintData = response.PrintData;

                // The bank description is only known if an earlier or current status request
                // cached it for the merchant and terminal ids that the response now carries.
                if (_terminalAcquirer.TryGetValue(response.MerchantId + response.TerminalId, out var acquirerInfo))
                {
                    storedResponse.BankDescription = acquirerInfo.BankDescription;
                }

                // Replaces the local UTC time taken at the start with the EFT response's date
                // converted to UTC, unless that date is the default value.
                if (eftTransactionResponse?.Date is { } timeStamp && !timeStamp.Equals(default))
                {
                    storedResponse.TransactionDateTime = eftTransactionResponse.Date.ToUniversalTime();
                }

                // Second write of the same record, holding its final state and the response
                // fields, whether or not an exception occurred.
                await _dataStore.AddUpdateTransactionAsync(storedResponse).ConfigureAwait(false);
            }

            return response;
        }

        /// <summary>
        /// Fetches the terminal's bank description with a status request and caches it, but only
        /// when the cache has no entry for this merchant and terminal or the entry is older than
        /// AcquirerValidityHours. Failures are logged and swallowed, so a status problem never
        /// changes a transaction result.
        /// </summary>
        private async Task SendStatusRequestAsync(IEFTClientIPAsync eftClient, string merchantId, string terminalId, CancellationToken clientDisconnectToken)
        {
            string terminalKey = merchantId + terminalId;
            // An empty key is only logged; the request still goes out and the result is cached
            // under the empty key.
            if (terminalKey.Length == 0)
            {
                _log.LogError("Empty terminal key when sending status request.");
            }

            // Age is measured in local time, matching the local time stored with each entry; for
            // example an entry fetched 25 hours ago is refreshed, one fetched 23 hours ago is
            // reused.
            if (!_terminalAcquirer.TryGetValue(terminalKey, out var currentValue) || DateTime.Now.Subtract(currentValue.LastUpdate).TotalHours > AcquirerValidityHours)
            {
                try
                {
                    // The status exchange is bounded by the default timeout as well as the
                    // caller's disconnect token, whichever fires first.
                    using var tokenSource = new CancellationTokenSource(TimeSpanUtil.GetDefaultTimeout());
                    using var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(clientDisconnectToken, tokenSource.Token);
                    // Reconnects only if needed, because the transaction exchange may have left
                    // the connection open or closed.
                    if (!eftClient.IsConnected)
                    {
                        _log.LogDebug("Connecting to EFT-Client...");
                        if (!await eftClient.ConnectAsync(_settings.EFTClientAddress, _settings.EFTClientPort, _settings.EFTClientCloudMode).WaitAsync(linkedTokenSource.Token).ConfigureAwait(false))
                        {
                            throw new OracleException(ResponseCode.RC22SuspectedMalfunction, $"Error connecting to EFT-Client on {_settings.EFTClientAddress}:{_settings.EFTClientPort}");
                        }
                    }

                    // Unlike the transaction path, this request waits for its typed reply in one
                    // call instead of reading messages in a loop.
                    var response = await eftClient.WriteRequestAndWaitAsync<EFTStatusResponse>(new EFTStatusRequest
                        {
                            Merchant = "00",
                            Application = TerminalApplication.Default,
                            StatusType = StatusType.Default
                        }, linkedTokenSource.Token)
                        .ConfigureAwait(false);

                    // A null reply is treated as a cancelled request; the cache is left unchanged,
                    // so the next transaction tries again.
                    if (response != null)
                    {
                        _terminalAcquirer[terminalKey] = new AcquirerInfo(response.BankDescription, DateTime.Now);
                    }
                    else
                    {
                        _log.ErrorEx(tr => tr.Set("Status not received, most likely associated request was cancelled"));
                    }
                }
                catch (OperationCanceledException)
                {
                    // Timeout or disconnect cancellation both land here and are only logged.
                    _log.ErrorEx(tr => tr.Set("Timeout sending status"));
                }
                catch (Exception ex)
                {
                    _log.ErrorEx(tr => tr.Set($"Exception when sending status: {ex.Message}"));
                }
                finally
                {
                    // Disconnects in every outcome; the caller's finally block will also
                    // disconnect the same client.
                    eftClient.Disconnect();
                }
            }
        }

        /// <summary>
        /// Runs one request and reply exchange on a client obtained from the factory for
        /// transaction use, returning the final EFT response from ReadEFTResponse. Connection and
        /// write failures become OracleException with RC22, and a ConnectionException from any step
        /// is converted the same way. The client is disconnected in every outcome and disposed when
        /// the method exits.
        /// </summary>
        private async Task<EFTResponse> ProcessEFTRequest(EFTRequest eftRequest, Model.TransactionResponse response, TransactionRequest originalRequest,
            CancellationToken clientDisconnectToken)
        {
            // Returns early with a cancellation exception if the caller already disconnected,
            // before a client is requested.
            clientDisconnectToken.ThrowIfCancellationRequested();
            _log.LogDebug("Acquiring Client Lock...");
            // The default timeout is passed to the factory together with the disconnect token.
            using var eftClient = _clientFactory.GetClient(TimeSpanUtil.GetDefaultTimeout(), ClientPurpose.Transaction, clientDisconnectToken);
            try
            {
                _log.LogDebug("Connecting to EFT-Client...");

                if (!await eftClient.ConnectAsync(_settings.EFTClientAddress, _settings.EFTClientPort, _settings.EFTClientCloudMode).ConfigureAwait(false))
                {
                    throw new OracleException(ResponseCode.RC22SuspectedMalfunction, $"Error connecting to EFT-Client on {_settings.EFTClientAddress}:{_settings.EFTClientPort}");
                }

                if (!await eftClient.WriteRequestAsync(eftRequest, nameof(ProcessEFTRequest)).ConfigureAwait(false))
                {
                    throw new OracleException(ResponseCode.RC22SuspectedMalfunction,
                        $"Error sending request to EFT-Client on {_settings.EFTClientAddress}:{_settings.EFTClientPort}");
                }

                // Reading shares this connection; the status request after the read loop also uses
                // it.
                return await ReadEFTResponse(eftClient, response, eftRequest, originalRequest, clientDisconnectToken).ConfigureAwait(false);
            }
            catch (ConnectionException ex)
            {
                // The socket error's message is kept as the OracleException text, with RC22 as the
                // code.
                _log.ErrorEx(tr => tr.Set("Socket ConnectionException"));
                throw new OracleException(ResponseCode.RC22SuspectedMalfunction, ex.Message);
            }
            catch (Exception ex)
            {
                _log.LogError($"Unhandled exception: {ex.Message} {ex.InnerException}");
                throw;
            }
            finally
            {
                // Disconnect runs before the using statement disposes the client.
                eftClient?.Disconnect();
            }
        }

        /// <summary>
        /// Reads messages from the EFT client until the final reply paired with the request
        /// arrives, collecting receipt text and display information on the way, then refreshes the
        /// status cache. Each read gets its own default timeout linked to the disconnect token. A
        /// timeout raises OracleException RC21; a client disconnect instead tries to cancel on the
        /// terminal by a key press and returns null.
        /// </summary>
        private async Task<EFTResponse> ReadEFTResponse(IEFTClientIPAsync eftClient, Model.TransactionResponse response, EFTRequest eftRequest, TransactionRequest originalRequest,
            CancellationToken clientDisconnectToken)
        {
            bool waitingForResponse = true;
            bool terminateTransaction = false;
            EFTPOSKey terminateTransactionKey = EFTPOSKey.Key0;
            EFTResponse? eftResponse = null;

            // The paired type decides which final reply ends the loop; a final reply of another
            // type is logged and skipped.
            Type? pairedType = eftRequest.GetPairedResponseType();
            do
            {
                // A new timeout source per iteration means the limit applies to each message, not
                // to the whole exchange.
                using var tokenSource = new CancellationTokenSource(TimeSpanUtil.GetDefaultTimeout());
                using var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(clientDisconnectToken, tokenSource.Token);
                try
                {
                    eftResponse = await eftClient.ReadResponseAsync(linkedTokenSource.Token).ConfigureAwait(false);
                    switch (eftResponse)
                    {
                        case EFTReceiptResponse receipt:
                            _log.LogDebug("Received EFTReceiptResponse");
                            // The receipt is built unless its first line is an empty string; a
                            // null first line still builds it.
                            if (!(receipt.ReceiptText[0]?.Length <= 0))
                            {
                                var eftPrintData = new StringBuilder();
                                foreach (var s in receipt.ReceiptText)
                                {
                                    // Lines are joined with '#' after each one, so lines "A" and
                                    // "B" give "A#B#".
                                    eftPrintData = eftPrintData.Append(s).Append('#');
                                }

                                response.PrintData = eftPrintData.ToString();
                            }

                            break;
                        case EFTTransactionResponse transaction:
                            _log.LogDebug("Received EFTTransactionResponse");
                            // Only this check and the assignment below can end the loop for a
                            // transaction reply.
                            if (!CheckIfExpectedResponseType(pairedType, eftResponse))
                            {
                                break;
                            }

                            // Sale with cash uses the cashback mapper, which also takes the cash
                            // amount from the EFT reply.
                            if (originalRequest.TransType.Equals(OracleTransactionType.SaleAndCash))
                            {
                                EFTCashbackTransactionRespToOracleResp(transaction, originalRequest, ref response);
                            }
                            else
                            {
                                EFTTransactionRespToOracleResp(transaction, originalRequest, ref response);
                            }

                            // The loop ends; the status request below still runs before returning.
                            waitingForResponse = false;
                            break;
                        case EFTSettlementResponse settlement:
                            _log.LogDebug("Received EFTSettlementResponse");
                            if (!CheckIfExpectedResponseType(pairedType, eftResponse))
                            {
                                break;
                            }

                            EFTSettlementRespToOracleResp(settlement, ref response);
                            waitingForResponse = false;
                            break;

                        case EFTDisplayResponse display:
                            _log.LogDebug("Received EFTDisplayResponse");
                            // Remembers which key would end the transaction at the terminal: Clear
                            // when the display says declining is not done with a key flag, else
                            // Key0; the disconnect handler below uses this value.
                            terminateTransactionKey = (display.DeclineNoKeyFlag) ? EFTPOSKey.Clear : EFTPOSKey.Key0;
                            if (terminateTransaction)
                            {
                                _log.LogWarning($"TerminateTransaction enabled. Responding to display event with {terminateTransactionKey} key press");
                                var request = new EFTSendKeyRequest { Key = terminateTransactionKey };
                                await eftClient.WriteRequestAsync(request, nameof(ReadEFTResponse)).ConfigureAwait(false);
                            }

                            break;
                        // Last transaction replies are checked against the paired type like the
                        // other final replies.
                        case EFTGetLastTransactionResponse lastTransactionResponse:
                            _log.LogDebug("Received EFTGetLastTransactionResponse");

                            if (!CheckIfExpectedResponseType(pairedType, eftResponse))
                            {
                                break;
                            }

                            EFTLastTransactionRespToOracleResp(lastTransactionResponse, ref response);
                            waitingForResponse = false;

                            //Last Transaction has no Transaction Request
                            break;
                        // Any other message type is ignored while waiting.
                        default:
                            if (terminateTransaction)
                            {
                                throw new Exception("Cancellation requested. Failed to get proper response from EFT-Client.");
                            }

                            break;
                    }
                }
                catch (TaskCanceledException)
                {
                    // A cancelled read is either a client disconnect, handled by trying to cancel
                    // on the terminal, or the per-read timeout, which becomes RC21.
                    if (clientDisconnectToken.IsCancellationRequested)
                    {
                        _log.LogWarning($"Client disconnect cancellation triggered. Attempting to terminate the transaction with {terminateTransactionKey} key press");
                        waitingForResponse = false;

                        //as the write request token can be unexpectedly cancelled, we're going to create a new
                        //cancellation source of arbitrary length
                        using var cancellationSource = new CancellationTokenSource(TimeSpan.FromSeconds(1));
                        // The original token is already cancelled, so it is replaced by one with a
                        // one second limit; the status request is never reached on this path.
                        clientDisconnectToken = cancellationSource.Token;
                        _log.LogWarning("Reconnecting to client in order to cancel");
                        // The connection may have dropped with the cancelled read, so it is opened
                        // again before sending the key.
                        if (!await eftClient.ConnectAsync(_settings.EFTClientAddress, _settings.EFTClientPort, _settings.EFTClientCloudMode))
                        {
                            _log.LogWarning("Unable to reconnect in order to cancel");
                            return null!;
                        }

                        _log.LogWarning("Writing cancellation request");
                        try
                        {
                            await eftClient.WriteRequestAsync(new EFTSendKeyRequest
                                {
                                    Key = terminateTransactionKey
                                }, nameof(ReadEFTResponse))
                                .WaitAsync(clientDisconnectToken)
                                .ConfigureAwait(false);
                        }
                        catch (OperationCanceledException)
                        {
                            // The message depends on whether the one second source itself had
                            // fired.
                            _log.LogWarning(!cancellationSource.IsCancellationRequested
                                ? "Cancellation occurred when attempting to write cancellation request to eft client"
                                : "Timeout occurred when attempting to write cancellation request to eft client");
                        }

                        // Null is returned both after a failed reconnect and after trying to send
                        // the key; callers get no EFT response object in this case.
                        return null!;
                    }
                    else
                    {
                        // A timeout without client disconnect ends the exchange with RC21 and
                        // leaves the response fields as they were.
                        throw new OracleException(ResponseCode.RC21NoActionTaken, "EFT-Client timeout waiting for response");
                    }
                }
            } while (waitingForResponse);

            // Runs only after the loop ends normally, using the merchant and terminal ids that the
            // mapping just copied from the EFT reply.
            await SendStatusRequestAsync(eftClient, response.MerchantId, response.TerminalId, clientDisconnectToken).ConfigureAwait(false);

            return eftResponse;
        }


        /// <summary>
        /// Compares exact runtime types, so a subclass of the expected reply type is rejected too.
        /// </summary>
        private bool CheckIfExpectedResponseType(Type expected, EFTResponse response)
        {
            var actual = response.GetType();
            if (expected != actual)
            {
                _log.LogWarning("Expected " + expected.Name + " Received " + actual.Name);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends a settlement request and maps the settlement reply's code and text into the
        /// response. OracleExceptions set the response code and are not rethrown, unlike the
        /// transaction path, and other exceptions give RC06 with a generic text. Only a
        /// ConnectionException escapes, as OracleException RC22.
        /// </summary>
        private async Task<Model.TransactionResponse> ProcessSettlementRequestAsync(TransactionRequest request, CancellationToken cancellationToken)
        {
            _log.LogInformation("Performing settlement request.");
            Model.TransactionResponse response = _mapper.Map<Model.TransactionResponse>(request);

            response.RespCode = ResponseCode.RC96SystemError.Code;
            response.RespText = ResponseCode.RC96SystemError.Text;

            try
            {
                _log.LogInformation("Processing Oracle Settlement request....");

                // The settlement type used is the asynchronous default.
                var eftRequest = new EFTSettlementRequest
                {
                    Application = TerminalApplication.Default,
                    SettlementType = SettlementType.DefaultAsync
                };

                await ProcessEFTRequest(eftRequest, response, request, cancellationToken).ConfigureAwait(false);

                // A non-approved result is logged with the POS info but returned normally.
                if (!response.RespCode.Equals(ResponseCode.RC00Approved.Code))
                {
                    _log.LogError($"Error in POS {request.POSInfo}. RespCode: {response.RespCode}, RespText: {response.RespText}");
                }

                return response;
            }
            catch (ConnectionException)
            {
                // The response fields set here are not returned, since an exception is thrown
                // right after.
                _log.ErrorEx(tr => tr.Set("Socket ConnectionException"));

                response.RespCode = ResponseCode.RC06Error.Code;
                response.RespText = "Something went wrong. Check logs for details.";

                throw new OracleException(ResponseCode.RC22SuspectedMalfunction, "Socket closed");
            }
            catch (OracleException ex)
            {
                // The response goes back to the caller with the exception's code and text.
                response.RespCode = ex.Code;
                response.RespText = ex.Text;
                _log.LogError($"Exception: {ex.Message} {ex.InnerException}");
            }
            catch (Exception ex)
            {
                // A generic text is returned; details only go to the log.
                response.RespCode = ResponseCode.RC06Error.Code;
                response.RespText = "Something went wrong. Check logs for details.";
                _log.LogError(ex.Message ?? "");
            }

            return response;
        }

        /// <summary>
        /// Builds the EFT transaction request from an Oracle request. TransAmount is read as cents,
        /// so "1050" becomes 10.50; an unparsable amount or auth code becomes zero. For sale with
        /// cash the same amount is placed in both AmtCash and AmtPurchase.
        /// </summary>
        internal static EFTTransactionRequest OracleToEFTTransactionRequest(TransactionRequest request, TransactionType type = TransactionType.Purchase)
        {
            // decimal.TryParse uses the current culture here.
            decimal.TryParse(request.TransAmount, out decimal amount);
            int.TryParse(request.AuthCode, out int auth);

            // Merchant, application, receipt printing and an empty track 2 are fixed for every
            // request; references fall back to empty strings when null.
            EFTTransactionRequest eftRequest = new()
            {
                Merchant = "00",
                Application = TerminalApplication.Default,
                TxnType = type,
                TxnRef = request.SequenceNo ?? string.Empty,
                DateExpiry = request.ExpiryDate ?? string.Empty,
                AmtCash = request.TransType.Equals(OracleTransactionType.SaleAndCash) ? (amount / 100) : decimal.Zero,
                AmtPurchase = amount / 100,
                AuthCode = auth,
                CurrencyCode = request.TransCurrency ?? string.Empty,
                ReceiptAutoPrint = ReceiptPrintModeType.Off,
                PurchaseAnalysisData = GetPad(),
                Track2 = string.Empty,
                RRN = request.OriginalRRN ?? string.Empty
            };

            // The PAN is sent for every request except a Void mapped to Refund; the token is
            // preferred over the PAN.
            if (!request.TransType.Equals(OracleTransactionType.Void) || type != TransactionType.Refund)
            {
                eftRequest.Pan = request.TransToken ?? request.PAN ?? string.Empty;
                switch (type)
                {
                    case TransactionType.Reversal:
                    case TransactionType.Finalise:
                    case TransactionType.Authorisation:
                        break;
                    default:
                        // For types other than reversal, finalise and authorisation, a token or
                        // PAN means the card data comes from file; without either, it is keyed.
                        if (request.TransToken?.Length > 0 || request.PAN?.Length > 0)
                        {
                            eftRequest.PanSource = PanSource.File;
                        }
                        else
                        {
                            eftRequest.PanSource = PanSource.Key;
                        }

                        break;
                }
            }

            // Reversal, finalise and authorisation carry the alternate reference as an RFN tag
            // when one is given.
            switch (type)
            {
                case TransactionType.Reversal:
                case TransactionType.Finalise:
                case TransactionType.Authorisation:
                {
                    if (!string.IsNullOrEmpty(request.AlternateTransRef))
                    {
                        eftRequest.PurchaseAnalysisData.Add(new PadTag("RFN", request.AlternateTransRef));
                    }

                break;
                }
            }

            return eftRequest;
        }

        /// <summary>
        /// Maps an EFT reply to a sale with cash into the Oracle response. Amounts are turned back
        /// into cent strings with field length limits, Other and Tip amounts are echoed from the
        /// original request, and the code and text come from ResponseCode.Get. Unlike the plain
        /// transaction mapper it never reports a partial approval and does not read the RFN tag.
        /// </summary>
        private void EFTCashbackTransactionRespToOracleResp(EFTTransactionResponse eft, TransactionRequest originalRequest, ref Model.TransactionResponse oracle)
        {
            oracle.TransAmount = ToCentsString(eft.AmtPurchase, OracleRespFieldLens.TransAmount);
            oracle.OtherAmount = originalRequest.OtherAmount;
            oracle.TipAmount = originalRequest.TipAmount;
            oracle.CashbackAmount = ToCentsString(eft.AmtCash, OracleRespFieldLens.CashBackAmount);
            oracle.RRN = ValidateXmlChars(eft.RRN);
            // EFT response code "PO" marks the transaction as offline ("Y"); any other code gives
            // "N".
            oracle.OfflineFlag = eft.ResponseCode.Equals("PO") ? "Y" : "N";
            oracle.TransToken = eft.Pan;
            oracle.IssuerId = IssuerId.Get(eft.CardName, eft.CardType);
            // Masks all but the last four characters; for a 16 digit PAN the length is 12, so only
            // the final four digits stay visible. A null PAN stays null.
            oracle.PAN = Mask(eft.Pan, eft.Pan?.Length - 4, 'X')!;
            oracle.ExpiryDate = eft.DateExpiry;
            oracle.EntryMode = EntryMode.Get(eft.TxnFlags?.CardEntry, eft.ResponseCode == "08");
            oracle.AuthCode = ValidateXmlChars(eft.AuthCode.ToString(CultureInfo.InvariantCulture));
            oracle.Balance = ToCentsString(eft.AvailableBalance, OracleRespFieldLens.Balance);
            oracle.MerchantId = eft.Caid;
            oracle.TerminalId = eft.Catid;
            (string code, string text) = ResponseCode.Get(eft.Success, eft.ResponseCode, eft.ResponseText);
            oracle.RespCode = code;
            oracle.RespText = text;
        }

        /// <summary>
        /// Maps a last transaction reply into the response. The originally requested amount is read
        /// from the response before its fields are overwritten, so that a smaller approved purchase
        /// can be reported as partial. Card and acquirer fields come from the EFT reply, and an RFN
        /// tag becomes AlternateTransRef.
        /// </summary>
        private void EFTLastTransactionRespToOracleResp(EFTGetLastTransactionResponse eft, ref Model.TransactionResponse oracle)
        {
            // Must run before TransAmount is replaced below; an unparsable amount gives zero,
            // which never triggers the partial approval.
            decimal.TryParse(oracle.TransAmount, out decimal originalAmount);
            //general tags
            oracle.TransAmount = ToCentsString(eft.AmtPurchase, OracleRespFieldLens.TransAmount);
            // Both OtherAmount and TipAmount are filled from the EFT tip amount.
            oracle.OtherAmount = ToCentsString(eft.AmtTip, OracleRespFieldLens.OtherAmount);
            oracle.TipAmount = ToCentsString(eft.AmtTip, OracleRespFieldLens.TipAmount);
            oracle.CashbackAmount = ToCentsString(eft.AmtCash, OracleRespFieldLens.CashBackAmount);
            oracle.RRN = ValidateXmlChars(eft.RRN);
            oracle.OfflineFlag = eft.ResponseCode.Equals("PO") ? "Y" : "N";

            //card data
            oracle.TransToken = ValidateXmlChars(eft.Pan); //The response to LastTransaction Inquiry in effect returns the token instead of PAN
            oracle.IssuerId = IssuerId.Get(eft.CardName, eft.CardType);
            // The PAN is trimmed before masking, so padding does not shift the four visible
            // characters.
            oracle.PAN = Mask(eft.Pan?.Trim(), eft.Pan?.Trim()?.Length - 4, 'X')!;

            oracle.ExpiryDate = eft.DateExpiry;
            oracle.EntryMode = EntryMode.Get(eft.TxnFlags?.CardEntry, eft.ResponseCode == "08");

            oracle.AuthCode = ValidateXmlChars(eft.AuthCode.ToString(CultureInfo.InvariantCulture));

            //acquirer data
            oracle.Balance = ToCentsString(eft.AvailableBalance, OracleRespFieldLens.Balance);
            oracle.MerchantId = eft.Caid;
            oracle.TerminalId = eft.Catid;

            // Partial approval applies only to successful purchases: a request of "1000" cents is
            // 10.00, and an approved EFT purchase of 7.50 gives RC10 instead of the EFT code.
            if (eft.Success && oracle.TransType.Equals(OracleTransactionType.Purchase) && eft.AmtPurchase < (originalAmount / 100))
            {
                oracle.RespCode = ResponseCode.RC10ApprovedForPartialAmount.Code;
                oracle.RespText = ResponseCode.RC10ApprovedForPartialAmount.Text;
            }
            else
            {
                (string code, string text) = ResponseCode.Get(eft.Success, eft.ResponseCode, eft.ResponseText);
                oracle.RespCode = code;
                oracle.RespText = text;
            }

            // Copies the RFN tag back when present; otherwise AlternateTransRef keeps its mapped
            // value.
            if (eft.PurchaseAnalysisData.HasTag("RFN"))
            {
                oracle.AlternateTransRef = eft.PurchaseAnalysisData.GetTag("RFN").Data;
            }
        }

        /// <summary>
        /// Maps an EFT transaction reply into the response with the same partial approval rule as
        /// the last transaction mapper, but echoes Other and Tip amounts from the original request.
        /// It also logs a warning when the alternate reference is longer than the Oracle field
        /// allows, without cutting it.
        /// </summary>
        private void EFTTransactionRespToOracleResp(EFTTransactionResponse eft, TransactionRequest originalRequest, ref Model.TransactionResponse oracle)
        {
            decimal.TryParse(oracle.TransAmount, out decimal originalAmount);
            //general tags
            oracle.TransAmount = ToCentsString(eft.AmtPurchase, OracleRespFieldLens.TransAmount);
            oracle.OtherAmount = originalRequest.OtherAmount;
            oracle.TipAmount = originalRequest.TipAmount;
            oracle.CashbackAmount = ToCentsString(eft.AmtCash, OracleRespFieldLens.CashBackAmount);
            oracle.RRN = ValidateXmlChars(eft.RRN);
            oracle.OfflineFlag = eft.ResponseCode.Equals("PO") ? "Y" : "N";

            //card data
            oracle.TransToken = ValidateXmlChars(eft.Pan); //eft token
            oracle.IssuerId = IssuerId.Get(eft.CardName, eft.CardType);
            oracle.PAN = Mask(eft.Pan?.Trim(), eft.Pan?.Trim()?.Length - 4, 'X')!;

            oracle.ExpiryDate = eft.DateExpiry;
            oracle.EntryMode = EntryMode.Get(eft.TxnFlags?.CardEntry, eft.ResponseCode == "08");

            oracle.AuthCode = ValidateXmlChars(eft.AuthCode.ToString(CultureInfo.InvariantCulture));

            //acquirer data
            oracle.Balance = ToCentsString(eft.AvailableBalance, OracleRespFieldLens.Balance);
            oracle.MerchantId = eft.Caid;
            oracle.TerminalId = eft.Catid;

            // The original amount parsed at the start is compared in currency units, so it is
            // divided by 100 first.
            if (eft.Success && oracle.TransType.Equals(OracleTransactionType.Purchase) && eft.AmtPurchase < (originalAmount / 100))
            {
                oracle.RespCode = ResponseCode.RC10ApprovedForPartialAmount.Code;
                oracle.RespText = ResponseCode.RC10ApprovedForPartialAmount.Text;
            }
            else
            {
                (string code, string text) = ResponseCode.Get(eft.Success, eft.ResponseCode, eft.ResponseText);
                oracle.RespCode = code;
                oracle.RespText = text;
            }

            if (eft.PurchaseAnalysisData.HasTag("RFN"))
            {
                oracle.AlternateTransRef = eft.PurchaseAnalysisData.GetTag("RFN").Data;
            }

            // Only warns; the full value is still returned to Oracle.
            if (oracle.AlternateTransRef?.Length > OracleRespFieldLens.AlternateTransRef)
            {
                _log.LogWarning("Alternate trans ref has length of {Len} which exceeds the officially supported OPI spec length of {OracleLen}",
                    oracle.AlternateTransRef.Length, OracleRespFieldLens.AlternateTransRef);
            }
        }

        /// <summary>
        /// Settlement carries only a result, so just the code and text are mapped.
        /// </summary>
        private static void EFTSettlementRespToOracleResp(EFTSettlementResponse eft, ref Model.TransactionResponse oracle)
        {
            (string code, string text) = ResponseCode.Get(eft.Success, eft.ResponseCode, eft.ResponseText);
            oracle.RespCode = code;
            oracle.RespText = text;
        }

        private static PadField GetPad()
        {
            return new PadField();
        }

        /// <summary>
        /// Maps Oracle transaction types to EFT types. Sales completion maps to Reversal, balance
        /// inquiry to Tip, and sale with cash to Purchase; Void becomes Refund when
        /// treatVoidAsRefund is set. Anything else gives Undefined.
        /// </summary>
        protected internal static TransactionType GetEFTTransactionType(string oracleType, bool treatVoidAsRefund)
        {
            return oracleType switch
            {
                OracleTransactionType.PreAuthorization => TransactionType.Authorisation,
                OracleTransactionType.AuthorizationRelease => TransactionType.Finalise,
                OracleTransactionType.SalesCompletion => TransactionType.Reversal,
                OracleTransactionType.Refund => TransactionType.Refund,
                OracleTransactionType.SaleAndCash => TransactionType.Purchase,
                OracleTransactionType.Purchase => TransactionType.Purchase,
                OracleTransactionType.Void when !treatVoidAsRefund => TransactionType.Void,
                OracleTransactionType.Void when treatVoidAsRefund => TransactionType.Refund,
                OracleTransactionType.BalanceInquiry => TransactionType.Tip,
                _ => TransactionType.Undefined
            };
        }

        /// <summary>
        /// Converts an amount to a cents string, for example 12.34 becomes "1234". Convert.ToInt32
        /// rounds half to even and throws OverflowException outside the int range, and a result
        /// longer than maxLength throws ArgumentOutOfRangeException.
        /// </summary>
        private static string ToCentsString(decimal amount, int maxLength)
        {
            string s = (Convert.ToInt32(amount * 100)).ToString(CultureInfo.InvariantCulture);

            if (s.Length > maxLength)
            {
                throw new ArgumentOutOfRangeException(nameof(maxLength), $"The number '{amount}' cannot fit in a string of length:{maxLength}");
            }

            return s;
        }

        /// <summary>
        /// Replaces the first len characters with the mask character and keeps the rest. A null or
        /// negative length returns the string unchanged, so a PAN shorter than four characters is
        /// not masked.
        /// </summary>
        [return: NotNullIfNotNull("str")]
        private static string? Mask(string? str, int? len, char mask = 'X')
        {
            if (len is null or < 0)
            {
                return str;
            }

            var firstPart = string.Empty.PadRight((int) len, mask);
            // The null-forgiving operator relies on callers passing a non-null string whenever len
            // is non-null, which holds because len is derived from the string's own length.
            return firstPart + str![len.Value..];
        }

        /// <summary>
        /// Returns the input when every character is legal in XML; a null input or one with illegal
        /// characters is logged and replaced by an empty string.
        /// </summary>
        private string ValidateXmlChars(string input)
        {
            if (input == null)
            {
                _log.LogError("Null input when validating xml chars");
                return string.Empty;
            }

            try
            {
                XmlConvert.VerifyXmlChars(input);
                return input;
            }
            catch (XmlException ex)
            {
                _log.LogError(ex, "Invalid Xml Characters");
                return string.Empty;
            }
        }

        /// <summary>
        /// Cached result of a status request: the bank description and the local time it was
        /// fetched, which SendStatusRequestAsync compares against AcquirerValidityHours.
        /// </summary>
        internal class AcquirerInfo
        {
            internal AcquirerInfo(string bankDescription, DateTime lastUpdate)
            {
                BankDescription = bankDescription;
                LastUpdate = lastUpdate;
            }

            public string BankDescription { get; set; }
            public DateTime LastUpdate { get; set; }
        }
    }
}
