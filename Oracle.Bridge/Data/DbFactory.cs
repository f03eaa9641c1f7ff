/*
 * Creates SQLite connections to the database file named in the settings, and builds the file and
 * its Txn table the first time any connection is requested. Connections are returned unopened;
 * callers open and dispose them.
 */
using Microsoft.Extensions.Options;
using Oracle.Bridge.Util;
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace Oracle.Bridge.Data
{
    public class DbFactory : IDbFactory
    {
        private readonly AppSettings _settings;

        public DbFactory(IOptions<AppSettings> settings)
        {
            _settings = settings?.Value ?? throw new ArgumentNullException(nameof(settings));
        }

        /// <summary>
        /// Checks only whether the file exists, so an existing file is assumed to already hold the
        /// table. The file must be created before CreateWriteDb is called here. That method calls
        /// back into this one, and the existence check is what stops the recursion.
        /// </summary>
        public void CreateDbFile()
        {
            if (!File.Exists(_settings.DatabasePath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_settings.DatabasePath) ?? string.Empty);
                SQLiteConnection.CreateFile(_settings.DatabasePath);
                using (IDbConnection connection = CreateWriteDb())
                {
                    connection.Open();
                    using (var command = new
                           SQLiteCommand(Queries.CreateTxnTable, (SQLiteConnection)connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Reads and writes use the same connection settings.
        /// </summary>
        public IDbConnection CreateReadDb()
        {
            return CreateWriteDb();
        }

        public IDbConnection CreateWriteDb()
        {
            CreateDbFile();

            // DateTimeKind Utc makes the provider treat date-times read from the file as UTC.
            var connectionString = new SQLiteConnectionStringBuilder
            {
                Uri = @"file:" + _settings.DatabasePath,
                DateTimeKind = DateTimeKind.Utc
            };
            return new SQLiteConnection(connectionString.ToString());
        }

        private static class Queries
        {
            /// <summary>
            /// AUTOINCREMENT keeps SQLite from reusing the Id of a deleted row, so ids only grow.
            /// IndustryCode is the only INTEGER column besides Id; the rest are TEXT.
            /// </summary>
            public const string CreateTxnTable = @"CREATE TABLE ""Txn"" (
	            ""Id""	            INTEGER NOT NULL UNIQUE,
	            ""State""	        TEXT,
	            ""SequenceNo""	    TEXT,
	            ""TransType""	    TEXT,
	            ""EFTTransType""	TEXT,
	            ""TransAmount""	    TEXT,
	            ""TipAmount""	    TEXT,
	            ""RespCode""	    TEXT,
	            ""RespText""	    TEXT,
	            ""RRN""	            TEXT,
	            ""OfflineFlag""	    TEXT,
	            ""IssuerId""	    TEXT,
	            ""ExpiryDate""	    TEXT,
	            ""AuthCode""	    TEXT,
	            ""EntryMode""	    TEXT,
	            ""TerminalId""	    TEXT,
	            ""MerchantId""	    TEXT,
	            ""IndustryCode""	INTEGER,
	            ""BankDescription""	TEXT,
	            ""TransactionDateTime""	TEXT,
	            ""BridgeID""	    TEXT,
	            ""TransactionId""	TEXT,
	            ""TerminalType""	TEXT,
	            PRIMARY KEY(""Id"" AUTOINCREMENT));";
        }
    }
}
