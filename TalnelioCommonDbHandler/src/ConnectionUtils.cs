/*
 * Builds connection strings for SQL Server or Oracle and creates the matching ADO.NET connection
 * object. CreateDbConnectionString targets one database (an SQL Server catalog or an Oracle
 * CONNECT_DATA entry), while CreateServerConnectionString names only the server. Both choose
 * integrated security or a user and password pair by AuthenticationType, and route credentials
 * through EscapedKeyValue. GetDbConnection then wraps a finished string in SqlConnection or
 * OracleConnection; it only constructs the object and does not open it.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.Common;
using Talnelio.Common.DbHandler;

namespace Talnelio.Common.DbHandler
{
    public static class ConnectionUtils
    {
        public static DbConnection GetDbConnection(string connectionString, DbProviders provider)
        {
            DbConnection result = null;

            // Any provider other than MicrosoftSqlServer, including an undefined enum value, gets
            // an OracleConnection.
            if (provider == DbProviders.MicrosoftSqlServer)
            {
                result = new System.Data.SqlClient.SqlConnection(connectionString);
            }
            else
            {
                result = new Oracle.ManagedDataAccess.Client.OracleConnection(connectionString);
            }

            return result;
        }

        public static string CreateDbConnectionString(string serverInstance, string databaseName,
            string schema, string serviceName, string serviceValue, DbProviders provider,
            AuthenticationType authType, string username = "", string password = "", int port = 0)
        {
            StringBuilder connectionString = new StringBuilder();

            // A zero or negative port falls back to the default listener port, 1433 for SQL Server
            // or 1521 for Oracle. Only the Oracle branch puts the port into the string.
            if (port <= 0)
            {
                port = provider == DbProviders.MicrosoftSqlServer ? 1433: 1521;
            }



            if (provider == DbProviders.MicrosoftSqlServer)
            {
                // The server and database names are joined as given; the user name and password
                // are escaped.
                connectionString.Append("Data Source=" + serverInstance + ";" +
                            "Initial Catalog=" + databaseName + ";");

                connectionString.Append(authType == AuthenticationType.SQL ?
                              EscapedKeyValue("User Id", username) + EscapedKeyValue("Password", password) :
                              "Integrated Security=SSPI;");
            }
            else
            {
                // serviceName becomes the CONNECT_DATA keyword and serviceValue its value. For
                // example, host db1 with port 0, SERVICE_NAME and orcl gives
                // (HOST=db1)(PORT=1521)(CONNECT_DATA=(SERVICE_NAME=orcl)).
                connectionString.Append(string.Format("Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)" +
                                                      "(HOST={0})(PORT={1}))(CONNECT_DATA=({2}={3})));",
                                                      serverInstance, port, serviceName, serviceValue));

                // With Windows authentication, Oracle gets OSAuthent=1 in place of credentials.
                connectionString.Append(authType == AuthenticationType.SQL ?
                              EscapedKeyValue("User Id", username) + EscapedKeyValue("Password", password) :
                              "OSAuthent=1;");
            }

            return connectionString.ToString();
        }

        public static string CreateServerConnectionString(string serverInstance, int dbProvider,
                                                         AuthenticationType authType, string username = "",
                                                         string password = "", int port = 0)
        {

            // The int is cast without a range check, so any value other than 1 takes the Oracle
            // branch below.
            DbProviders provider = (DbProviders)dbProvider;
            StringBuilder connectionString = new StringBuilder();

            // A null or empty server throws before anything is built; a string of blanks still
            // passes.
            if (string.IsNullOrEmpty(serverInstance))
            {
                throw new ArgumentException(@"DBServerInstance");
            }

            // For example, port 0 with Oracle gives 1521, while port 1600 is kept as given.
            int tempPort = (port <= 0) ? ((provider == DbProviders.MicrosoftSqlServer) ? 1433 : 1521) : port;

            if (provider == DbProviders.MicrosoftSqlServer)
            {
                connectionString.Append("Data Source=" + serverInstance + ";");
                connectionString.Append(authType == AuthenticationType.SQL
                     ? EscapedKeyValue("User Id", username) + EscapedKeyValue("Password", password)
                     : "Integrated Security=SSPI;");

            }
            else
            {
                // The descriptor has no CONNECT_DATA section, so it names only host and port and
                // reaches the server rather than one service.
                connectionString.Append(
                                    string.Format(
                                        "Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)" +
                                        "(HOST={0})(PORT={1})));",
                                        serverInstance, tempPort));
                connectionString.Append(authType == AuthenticationType.SQL
                    ? EscapedKeyValue("User Id", username) + EscapedKeyValue("Password", password)
                    : "OSAuthent=1;");
            }
            return connectionString.ToString();
        }

        /// <summary>
        /// Gives "keyword=value;" with the value quoted where it holds a semicolon, quote, equals
        /// sign or surrounding blanks, so it can't split into extra keywords.
        /// </summary>
        public static string EscapedKeyValue(string keyword, string value)
        {
            StringBuilder pair = new StringBuilder();
            // The library call writes only keyword=value, so the semicolon is appended afterwards
            // to let callers chain pairs directly.
            DbConnectionStringBuilder.AppendKeyValuePair(pair, keyword, value);
            return pair.Append(';').ToString();
        }
    }
}
