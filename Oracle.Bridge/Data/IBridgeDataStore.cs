using System.Collections.Generic;
using System.Threading.Tasks;
using Oracle.Bridge.Model;

namespace Oracle.Bridge.Data
{
    /// <summary>
    /// Stores the bridge's transaction records until the monitoring upload has delivered them.
    /// </summary>
    public interface IBridgeDataStore
    {
        Task<StoredTransactionResponse> AddUpdateTransactionAsync(StoredTransactionResponse transaction);

        Task<List<StoredTransactionResponse>> GetAllTransactionsAsync();

        Task<int> DeleteTransactionAsync(StoredTransactionResponse transaction);
    }
}
