/*
 * Stand-in for the Oracle managed client (Oracle.ManagedDataAccess.Client), which has no net48
 * build here. It takes the Oracle descriptor string that ConnectionUtils builds and hands the work
 * on to Npgsql against the local PostgreSQL: HOST, PORT and SERVICE_NAME/SID become host, port and
 * database.
 */
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleConnection : DbConnection
    {
        private readonly NpgsqlConnection _inner;

        public OracleConnection(string connectionString)
        {
            // Unlike the Oracle client, which talks to an Oracle server, this stub opens an Npgsql
            // connection to PostgreSQL. That connection is built from the descriptor's host, port
            // and service name or SID, so commands and transactions are Npgsql ones.
            _inner = new NpgsqlConnection(ToNpgsql(connectionString));
        }

        internal static string ToNpgsql(string oracle)
        {
            var given = new DbConnectionStringBuilder { ConnectionString = oracle ?? "" };
            string Value(string keyword) => given.TryGetValue(keyword, out object value) ? (string)value : "";
            string Part(string pattern) => Regex.Match(Value("Data Source"), pattern, RegexOptions.IgnoreCase).Groups[1].Value.Trim();
            var builder = new NpgsqlConnectionStringBuilder
            {
                Host = Part(@"\(HOST=([^)]*)\)"),
                Port = int.TryParse(Part(@"\(PORT=(\d+)\)"), out int port) ? port : 1521,
                Username = Value("User Id"),
                Password = Value("Password")
            };
            string database = Part(@"\((?:SERVICE_NAME|SID)=([^)]*)\)");
            if (database.Length > 0) builder.Database = database;
            return builder.ConnectionString;
        }

        public override string ConnectionString { get => _inner.ConnectionString; set => _inner.ConnectionString = ToNpgsql(value); }
        public override string Database => _inner.Database;
        public override string DataSource => _inner.DataSource;
        public override string ServerVersion => _inner.ServerVersion;
        public override ConnectionState State => _inner.State;
        public override void ChangeDatabase(string databaseName) => _inner.ChangeDatabase(databaseName);
        public override void Close() => _inner.Close();
        public override void Open() => _inner.Open();
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => _inner.BeginTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => _inner.CreateCommand();

        protected override void Dispose(bool disposing)
        {
            if (disposing) _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
