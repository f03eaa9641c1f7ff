/*
 * Transaction states: pending on EFT client or OPI, complete, or failed.
 */
namespace Oracle.Bridge.Model
{
	public enum TransactionState
	{
		PendingEFTClient,
		PendingOPI,
		Complete,
		Failed
	}
}
