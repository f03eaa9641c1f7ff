/*
 * Stores bridge transactions in a SQLite table through Dapper and reads them back. Each public
 * method takes its own connection from the injected factory, opens it, and releases it when the
 * method ends, so no connection is shared between calls. Saves and deletes both turn the
 * transaction into one anonymous parameter object. Saves replace the RRN with a salted SHA-256
 * hash first, while deletes pass it unchanged. A delete therefore matches rows by the value
 * already stored, as carried by objects read back from the table.
 */
using Dapper;
using Oracle.Bridge.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Oracle.Bridge.Data
{
	public class BridgeDataStoreSQLite : IBridgeDataStore
	{
		/// <summary>
		/// Used for every call, and each call opens and disposes its own connection.
		/// </summary>
		private readonly IDbFactory _dbFactory;

		public BridgeDataStoreSQLite(IDbFactory dbFactory)
		{
			_dbFactory = dbFactory;
		}

		/// <summary>
		/// Works as an upsert. The update by Id runs only when Id is set, and the insert runs
		/// whenever the update changed no rows. Example: Id 5 with no row 5 makes the update return
		/// 0, so a new row is inserted and Id is overwritten with the new rowid, say 12. The passed
		/// object is changed in place on insert. The final select returns the row as stored, so its
		/// RRN is the hash rather than the input value.
		/// </summary>
		public async Task<StoredTransactionResponse> AddUpdateTransactionAsync(StoredTransactionResponse transaction)
		{
			using var db = _dbFactory.CreateWriteDb();

            db.Open();
            
            var parameters = ConvertTransactionToDbParams(transaction, true);
            int total = 0;
			if (transaction.Id != null)
			{
				total = await db
					.ExecuteAsync(Queries.UpdateTxn, parameters);
			}

			if (total == 0)
			{
				var response = await db
                    .QueryAsync<int>(Queries.InsertTxn, parameters);
				// The insert text ends with a rowid select, which reads the last insert on this
				// same connection. If no row comes back, FirstOrDefault yields 0.
				transaction.Id = response?.FirstOrDefault();
			}

			var result = await db.QueryAsync<StoredTransactionResponse>(Queries.SelectTxnById, new { transaction.Id });
			return result?.FirstOrDefault();
		}

		/// <summary>
		/// Returns every row with no ORDER BY, so callers get whatever order SQLite returns; an
		/// empty table gives an empty list.
		/// </summary>
		public async Task<List<StoredTransactionResponse>> GetAllTransactionsAsync()
		{
			using var db = _dbFactory.CreateReadDb();

			db.Open();
            var results = await db.QueryAsync<StoredTransactionResponse>(Queries.SelectAllTransactions);
			
            return results.AsList();
		}

		/// <summary>
		/// Returns the number of rows deleted. Rows are matched on every column value rather than
		/// on Id, so identical rows are removed together, and an object differing in any column
		/// deletes nothing.
		/// </summary>
		public async Task<int> DeleteTransactionAsync(StoredTransactionResponse transaction)
		{
			using var db = _dbFactory.CreateWriteDb();
			
			db.Open();
			// The RRN is not hashed here. Objects read from the table already carry the stored
			// hash, and hashing it again would keep the row from matching.
			return await db.ExecuteAsync(Queries.DeleteTxn, ConvertTransactionToDbParams(transaction, false));
		}

		/// <summary>
		/// Throws on a null transaction before any SQL runs. The hashInput flag affects only RRN.
		/// EFTTransType is passed as its string form, so it is compared and stored as text.
		/// </summary>
		private static object ConvertTransactionToDbParams(StoredTransactionResponse transaction, bool hashInput = false)
		{
			if (transaction == null)
			{
				throw new ArgumentNullException(nameof(transaction));
			}

			return new
			{
				transaction.Id,
				transaction.State,
				transaction.SequenceNo,
				transaction.TransType,
				EFTTransType = transaction.EFTTransType.ToString(),
				transaction.TransAmount,
				transaction.TipAmount,
				transaction.RespCode,
				transaction.RespText,
				RRN = hashInput ? GetHash(transaction.RRN) : transaction.RRN,
				transaction.OfflineFlag,
				transaction.IssuerId,
				transaction.ExpiryDate,
				transaction.AuthCode,
				transaction.EntryMode,
				transaction.TerminalId,
				transaction.MerchantId,
				transaction.IndustryCode,
				transaction.BankDescription,
				transaction.TransactionDateTime,
				transaction.BridgeId,
				transaction.TransactionId,
				transaction.TerminalType
			};
		}
        
		/// <summary>
		/// Null or empty input returns an empty string, and so does any failure while hashing.
		/// Otherwise the value and salt are joined and encoded as ASCII, which turns non-ASCII
		/// characters into '?'. The bytes are hashed with SHA-256 and Base64-encoded, giving a
		/// 44-character string for any input length.
		/// </summary>
		private static string GetHash(string value)
		{
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            // this salt value should be the same for EFT-POS and Soltevan
            string salt = "<HASH_SALT>";
            try
            {
                using (var sha256 = System.Security.Cryptography.SHA256.Create())
                {
                    byte[] valueBytes = System.Text.Encoding.ASCII.GetBytes(value + salt);
                    byte[] hash = sha256.ComputeHash(valueBytes);
                    return Convert.ToBase64String(hash);
                }
            }
            catch
            {
                return string.Empty;
            }
        }

		private static class Queries
		{
			public const string SelectTxnById = @"select * from [Txn] where [Id] = @Id";
			public const string SelectAllTransactions = @"select * from [Txn]";
			/// <summary>
			/// Id appears only in the WHERE clause, so an update never changes a row's key.
			/// </summary>
			public const string UpdateTxn = @"update [Txn] set 
                    [State] = @State, 
                    [SequenceNo] = @SequenceNo,
                    [TransType] = @TransType,
                    [EFTTransType] = @EFTTransType,
                    [TransAmount] = @TransAmount,
                    [TipAmount] = @TipAmount,
                    [RespCode] = @RespCode,
                    [RespText] = @RespText,
                    [RRN] = @RRN,
                    [OfflineFlag] = @OfflineFlag,
                    [IssuerId] = @IssuerId,
                    [ExpiryDate] = @ExpiryDate,
                    [AuthCode] = @AuthCode,
                    [EntryMode] = @EntryMode,
                    [TerminalId] = @TerminalId,
                    [MerchantId] = @MerchantId,
                    [IndustryCode] = @IndustryCode,
                    [BankDescription] = @BankDescription,
                    [TransactionDateTime] = @TransactionDateTime,
                    [BridgeId] = @BridgeId,
                    [TransactionId] = @TransactionId,
                    [TerminalType] = @TerminalType
                where [Id] = @Id";
			public const string InsertTxn = @"insert into [Txn] 
                    ([State], 
                    [SequenceNo],
                    [TransType],
                    [EFTTransType],
                    [TransAmount],
                    [TipAmount],
                    [RespCode],
                    [RespText],
                    [RRN],
                    [OfflineFlag],
                    [IssuerId],
                    [ExpiryDate],
                    [AuthCode],
                    [EntryMode],
                    [TerminalId],
                    [MerchantId],
                    [IndustryCode],
                    [BankDescription],
                    [TransactionDateTime],
                    [BridgeId],
                    [TransactionId],
                    [TerminalType])
                values 
                    (@State, 
                    @SequenceNo,
                    @TransType,
                    @EFTTransType,
                    @TransAmount,
                    @TipAmount,
                    @RespCode,
                    @RespText,
                    @RRN,
                    @OfflineFlag,
                    @IssuerId,
                    @ExpiryDate,
                    @AuthCode,
                    @EntryMode,
                    @TerminalId,
                    @MerchantId,
                    @IndustryCode,
                    @BankDescription,
                    @TransactionDateTime,
                    @BridgeId,
                    @TransactionId,
                    @TerminalType);                    
                SELECT last_insert_rowid()";

            /// <summary>
            /// Uses IS instead of = so that a NULL column matches a NULL parameter. With =, any
            /// null field would leave the row impossible to delete.
            /// </summary>
            public const string DeleteTxn = @"delete from [Txn] where 
                    [State] is @State and 
                    [SequenceNo] is @SequenceNo and 
                    [TransType] is @TransType and 
                    [EFTTransType] is @EFTTransType and 
                    [TransAmount] is @TransAmount and 
                    [TipAmount] is @TipAmount and 
                    [RespCode] is @RespCode and 
                    [RespText] is @RespText and 
                    [RRN] is @RRN and 
                    [OfflineFlag] is @OfflineFlag and 
                    [IssuerId] is @IssuerId and 
                    [ExpiryDate] is @ExpiryDate and 
                    [AuthCode] is @AuthCode and 
                    [EntryMode] is @EntryMode and 
                    [TerminalId] is @TerminalId and 
                    [MerchantId] is @MerchantId and
                    [IndustryCode] is @IndustryCode and 
                    [BankDescription] is @BankDescription and 
                    [TransactionDateTime] is @TransactionDateTime and 
                    [BridgeId] is @BridgeId and 
                    [TransactionId] is @TransactionId and 
                    [TerminalType] is @TerminalType";
		}
	}
}
