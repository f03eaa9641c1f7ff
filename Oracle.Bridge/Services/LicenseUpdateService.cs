/*
 * Background service that periodically checks the license and tries to renew it. StartAsync starts
 * a timer that fires at once and then every UpdateLicenseIntervalMinutes. Each tick reads the
 * current status and, when it is not Licensed, may refresh the server certificate, update the
 * license, and retry the certificate once if the license update still reports it invalid.
 * StopAsync and Dispose both tear down the timer.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Oracle.Bridge.Util;

namespace Oracle.Bridge.Services
{
    public class LicenseUpdateService : IHostedService, IDisposable
    {
        private readonly ILogger _log;
        private readonly AppSettings _settings;
        private readonly ILicenseService _licenseService;
        private Timer _timer;
        private bool isDisposed;

        public LicenseUpdateService(ILogger<LicenseUpdateService> log, IOptions<AppSettings> settings, ILicenseService licenseService)
        {
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _settings = settings?.Value ?? throw new ArgumentNullException(nameof(settings));
            _licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                _timer?.Dispose();
            }

            isDisposed = true;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _log.LogDebug($"Starting license update service.");
            // TimeSpan.Zero runs the first check immediately on start. The period comes from
            // settings, whose setter keeps it at no less than 10 minutes.
            _timer = new Timer(OnTimerTick, null, TimeSpan.Zero, TimeSpan.FromMinutes(_settings.UpdateLicenseIntervalMinutes));
            return Task.CompletedTask;
        }

        
        public async Task StopAsync(CancellationToken cancellationToken)
        {
            if (_timer != null)
                await _timer.DisposeAsync();
            _timer = null;

            _log.LogDebug($"Stopping license update service.");
        }

        /// <summary>
        /// async void is required because the Timer callback returns void. The try/catch wraps the
        /// whole body so an exception is logged instead of escaping the callback, and the next tick
        /// starts again from the status check.
        /// </summary>
        private async void OnTimerTick(object state)
        {
            try
            {
                _log.LogDebug("LicenseUpdateService checking current license status");
                // The boolean result is ignored; only the out status drives the decisions below.
                _licenseService.IsCurrentlyLicensed(CancellationToken.None, out var licStatus);
                _log.LogDebug("Current license status: {Status}", licStatus);

                // retry if license is not valid
                if (licStatus != LicenseStatus.Licensed)
                {
                    // update cert if it's invalid or expired
                    if (licStatus == LicenseStatus.ExpiredServerCert ||
                        licStatus == LicenseStatus.InvalidServerCert ||
                        licStatus == LicenseStatus.Undefined)
                    {
                        var certUpdateResult = await _licenseService.UpdateCertificateAsync(CancellationToken.None);
                        _log.LogDebug("Cert update result: {CertUpdateResult}", certUpdateResult);

                        // if attempted to update cert but failed - that's the second try so will sleep again
                        if (certUpdateResult != CertificateUpdateResult.Updated)
                        {
                            // For example, with status ExpiredServerCert and a certificate result
                            // other than Updated, this tick ends without trying the license.
                            return;
                        }
                    }

                    LicenseUpdateResult licUpdateResult = await _licenseService.UpdateLicenseAsync(CancellationToken.None);

                    // if cert is still bad, try cert update again
                    if (licUpdateResult == LicenseUpdateResult.InvalidCert)
                    {
                        _log.LogDebug("Cert needs updating");

                        var certUpdateResult = await _licenseService.UpdateCertificateAsync(CancellationToken.None);
                        // There is at most one certificate retry per tick. If it fails,
                        // licUpdateResult stays InvalidCert and is logged as the final result.
                        if (certUpdateResult == CertificateUpdateResult.Updated)
                        {
                            licUpdateResult = await _licenseService.UpdateLicenseAsync(CancellationToken.None);
                        }
                    }

                    _log.LogDebug("Final license update result: {LicUpdateResult}", licUpdateResult);
                }
            }
            catch (Exception ex)
            {
                _log.LogError($"LicenseUpdateService error: " + ex.Message);
            }
        }
    }
}
