using System.Threading;
using System.Threading.Tasks;
using Oracle.Bridge.Model;

namespace Oracle.Bridge.Data
{
    public interface IOracleRepository
    {
        /// <summary>
        /// Runs a POS request; an OracleException carries the response code of a request that
        /// could not be run.
        /// </summary>
        Task<TransactionResponse> ProcessOracleRequestAsync(TransactionRequest request, CancellationToken cancellationToken);
    }
}
