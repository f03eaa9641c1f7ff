/*
 * Runs as a hosted background service that, on a fixed interval, reads stored transactions and
 * sends each one through an EFT client as a monitoring request. Transactions the other end
 * approves are then deleted. A timer drives OnTimerTick. A one-slot semaphore keeps ticks from
 * overlapping, and each tick creates and later disposes the cancellation source that CancelUpload
 * signals. Whenever the client factory hands out a client for any other purpose, the event handler
 * cancels the running upload so that it yields to normal bridge work. Transactions that are not
 * approved, or not reached, stay in the store and are retried on later ticks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Oracle.Bridge.Data;
using Oracle.Bridge.Model;
using Oracle.Bridge.Util;
using LANTARIX.EFTClient.IPInterface;
using LANTARIX.WebAPI.Logging;

namespace Oracle.Bridge.Services
{
    public class MonitoringService : IHostedService, IDisposable
    {

        private readonly ILogger _log;
        private readonly AppSettings _settings;
        private readonly IBridgeDataStore _dataStore;
        private readonly IEFTClientIPAsyncFactory _clientFactory;

        /// <summary>
        /// Holds one slot. A tick takes it with Wait(0) and releases it in its finally block, so a
        /// count of 0 means an upload is running.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);
        private Timer _timer;
        /// <summary>
        /// Exists only while a tick runs and is null between ticks.
        /// </summary>
        private CancellationTokenSource _ctSource;

        private bool isDisposed = false;

        /// <summary>
        /// Also makes sure a bridge id exists in the registry. A missing or empty value is replaced
        /// with a new GUID. A failed write is only logged, so construction still succeeds.
        /// </summary>
        public MonitoringService(ILogger<MonitoringService> log,
            IOptions<AppSettings> settings,
            IBridgeDataStore dataStore,
            IEFTClientIPAsyncFactory clientFactory,
            IRegistryWrapper registryWrapper)
        {
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _settings = settings?.Value ?? throw new ArgumentNullException(nameof(settings));
            _dataStore = dataStore ?? throw new ArgumentNullException(nameof(dataStore));
            _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
            _clientFactory.ClientRequested += HandleClientRequestedEvent;

            // Setup bridge id
            var registry = registryWrapper ?? throw new ArgumentNullException(nameof(registryWrapper));

            string bridgeId = registry.GetValue<string>(WindowsRegistry.KEY_BRIDGEID, string.Empty);
            if (string.IsNullOrEmpty(bridgeId))
            {
                var result = registry.SetValue(WindowsRegistry.KEY_BRIDGEID, Guid.NewGuid().ToString(), out string error);
                if (!result)
                    _log.LogError("Failed to write registry value BridgeId, " + error);
            }
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _log.LogInformation("Starting monitoring service.");
            // A due time of zero runs the first tick at once; later ticks follow every
            // MonitoringIntervalSeconds.
            _timer = new Timer(OnTimerTick, null, TimeSpan.Zero,
                TimeSpan.FromSeconds(_settings.MonitoringIntervalSeconds));
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            // Stops further ticks only; a tick already running goes on to its end.
            _timer?.Dispose();
            _timer = null;
            _log.LogInformation("Stopping monitoring service.");
            return Task.CompletedTask;
        }

        public void CancelUpload()
        {
            // The token source is disposed and set to null in the tick's finally block, which
            // owns it. Canceling after that point hits a null and does nothing.
            _ctSource?.Cancel();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeat calls do nothing.
            if (isDisposed)
                return;

            if (disposing)
            {
                _timer?.Dispose();
                CancelUpload();
                _semaphore.Dispose();
            }

            isDisposed = true;
        }

        /// <summary>
        /// Opens one client for the whole batch and sends the transactions one at a time in list
        /// order, so responses line up with the input by index. On cancellation it returns the
        /// responses gathered so far, which can be fewer than the transactions. A failed connect
        /// throws inside the try, so it reaches the general catch and is logged and rethrown.
        /// Socket ConnectionExceptions are wrapped as suspected malfunctions. The client is
        /// disconnected in the finally block.
        /// </summary>
        internal async Task<List<EFTMonitoringResponse>> GenerateMonitoringRequestAsync(List<StoredTransactionResponse> transactions, CancellationToken cancellationToken)
        {
            List<EFTMonitoringResponse> responses = new List<EFTMonitoringResponse>();

            // The Monitoring purpose matters because HandleClientRequestedEvent ignores it, so
            // this request does not cancel its own upload.
            using (var eftClient = _clientFactory.GetClient(TimeSpanUtil.GetDefaultTimeout(), ClientPurpose.Monitoring, cancellationToken))
            {
                try
                {
                    _log.LogDebug("Connecting to EFT-Client...");

                    var connected = await eftClient.ConnectAsync(_settings.EFTClientAddress, _settings.EFTClientPort, _settings.EFTClientCloudMode);
                    if (!connected)
                    {
                        throw new OracleException(ResponseCode.RC22SuspectedMalfunction, $"Error connecting to EFT-Client on {_settings.EFTClientAddress}:{_settings.EFTClientPort}");
                    }

                    foreach (StoredTransactionResponse transaction in transactions)
                    {
                        if (cancellationToken.IsCancellationRequested) // If the tasks was cancelled, just return what we have for now.
                            break;

                        // Every request carries the same fixed header values. Only Data varies: it
                        // holds the whole stored transaction as JSON, including its hashed RRN.
                        var monitoringRequest = new EFTMonitoringRequest()
                        {
                            Merchant = "98",
                            MonitoringType = '3',
                            Application = TerminalApplication.SoltevanCloud,
                            ProductCode = "00",
                            Version = Assembly.GetExecutingAssembly().GetName().Version,
                            Data = JsonConvert.SerializeObject(transaction)
                        };

                        var response = await eftClient.WriteRequestAndWaitAsync<EFTMonitoringResponse>(monitoringRequest, cancellationToken);
                        responses.Add(response);
                    }
                    return responses;
                }
                catch (ConnectionException ce)
                {
                    _log.ErrorEx(tr => tr.Set("Socket ConnectionException"));
                    throw new OracleException(ResponseCode.RC22SuspectedMalfunction, ce.Message);
                }
                catch (TaskCanceledException)
                {
                    _log.LogWarning("Monitoring Upload cancelled");
                    return responses;
                }
                catch (Exception ex)
                {
                    _log.LogError($"Unhandled exception: {ex.Message} {ex.InnerException}");
                    throw;
                }
                finally
                {
                    eftClient?.Disconnect();
                }
            }
        }

        /// <summary>
        /// This timer will triger uploading transactions to Soltevan
        /// </summary>
        /// <param name="state"></param>
        private void OnTimerTick(object state)
        {
            // Wait(0) does not block. If a previous tick still holds the semaphore, this tick is
            // skipped entirely rather than queued.
            if (_semaphore.Wait(0))
            {
                try
                {
                    _ctSource = new CancellationTokenSource();

                    // The timer callback is synchronous, so the async store and upload calls are
                    // waited on here, which blocks the timer thread for the whole upload.
                    var taskGetTransactions = _dataStore.GetAllTransactionsAsync();
                    Task.WaitAll(taskGetTransactions);
                    List<StoredTransactionResponse> transactions = taskGetTransactions.Result;

                    _log.LogDebug($"Total transactions in local SQLite database: {transactions.Count}.");

                    // Example: with 250 stored rows and a maximum batch of 100, the first 100 rows
                    // in store order are sent, and the rest wait for later ticks.
                    if (transactions.Count > _settings.MonitoringMaxBatchSize)
                        transactions = transactions.GetRange(0, _settings.MonitoringMaxBatchSize);

                    if (transactions.Count > 0)
                    {
                        _log.LogDebug($"About to upload {transactions.Count} to Soltevan");

                        var taskUploadTransactions = GenerateMonitoringRequestAsync(transactions, _ctSource.Token);
                        Task.WaitAll(taskUploadTransactions);
                        List<EFTMonitoringResponse> responses = taskUploadTransactions.Result;

                        if (_ctSource.IsCancellationRequested)
                        {
                            _log.LogDebug("Monitoring upload cancelled before all transactions were uploaded");
                        }

                        int successfulUploads = HandleResponses(transactions, responses);
                        _log.LogDebug($"Successfully uploaded {successfulUploads} transactions to Soltevan");
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged and swallowed so the timer keeps firing. Nothing is
                    // deleted when the upload fails before HandleResponses runs.
                    _log.LogError("Monitoring service error: " + e.Message);
                }
                finally
                {
                    _ctSource?.Dispose();
                    _ctSource = null;
                    _semaphore.Release();
                }
            }
        }

        /// <summary>
        /// Pairs responses with transactions by index and stops at the shorter list. Example: 10
        /// transactions cancelled after 4 sends give 4 responses, so only the first 4 are examined
        /// and the other 6 stay stored. Only approved responses cause a delete; null and
        /// non-approved responses are logged and the row is kept. Returns the count of approved
        /// responses, whether or not their deletes have finished.
        /// </summary>
        private int HandleResponses(IList<StoredTransactionResponse> transactions, IList<EFTMonitoringResponse> responses)
        {
            int successfulUploads = 0;
            for (int i = 0; i < responses.Count && i < transactions.Count; i++)
            {
                var response = responses[i];
                var transactionResponse = transactions[i];
                if (response == null) // check for null in case of timeout
                {
                    _log.LogError("Error uploading StoredTransactionResponse to Soltevan with TransactionId=" + transactionResponse.TransactionId + ", no response.");
                    continue;
                }
                if (response.ResponseCode == ResponseCode.RC00Approved.Code)
                {
                    // we don't have to wait for this to be deleted
                    _dataStore.DeleteTransactionAsync(transactionResponse);
                    // The delete task is not awaited, so a delete that fails goes unnoticed here,
                    // and that row would be sent again on a later tick.
                    successfulUploads ++;
                }
                else
                {
                    _log.LogError(
                        "Error uploading StoredTransactionResponse to Soltevan with TransactionId=" + transactionResponse.TransactionId +
                        ", ResponseCode=" + response.ResponseCode +
                        ", ResponseText=" + response.ResponseText);
                }
            }
            return successfulUploads;
        }

        /// <summary>
        /// A CurrentCount of 0 means a tick holds the semaphore, so the log line marks a real
        /// interruption. The cancel runs either way and does nothing when no tick is active.
        /// </summary>
        private void HandleClientRequestedEvent(object sender, ClientRequestEventArgs e)
        {
            if (e.Purpose == ClientPurpose.Monitoring)
                return;

            if (_semaphore.CurrentCount == 0)
                _log.LogDebug("ClientRequestEvent raised during monitoring upload");

            // this will cancel the upload if one is in progress so that 
            // the normal bridge operation is not disrupted.
            CancelUpload();
        }
    }
}
