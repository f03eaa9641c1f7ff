/*
 * Checks the bridge's licence and refreshes the licence and the server certificate, each refresh
 * reporting through its own result enum.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Oracle.Bridge
{
    public interface ILicenseService
    {
        /// <summary>
        /// HomeController answers UNLICENSED when this is false and logs licStatus.
        /// </summary>
        bool IsCurrentlyLicensed(CancellationToken ct, out LicenseStatus licStatus);

        Task<LicenseUpdateResult> UpdateLicenseAsync(CancellationToken clientDisconnectToken);

        Task<CertificateUpdateResult> UpdateCertificateAsync(CancellationToken clientDisconnectToken);
    }

    public enum LicenseStatus
    {
        /// <summary>
        /// Undefined is the enum's default value, zero.
        /// </summary>
        Undefined,
        Licensed,
        LicensedNeedsUpdate,
        LogonRequired,
        InvalidServerCert,
        ExpiredServerCert,
        InvalidLicense,
        ExpiredLicense,
        Error
    }

    public enum LicenseUpdateResult
    {
        Licensed,
        Unlicensed,
        LogonRequired,
        InvalidCert,
        ConnectionError,
        ServerError,
        Error
    }

    public enum CertificateUpdateResult
    {
        Updated,
        ConnectionError,
        ServerError,
        Error
    }
}
