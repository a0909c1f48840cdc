/*
 * Pins down the exact connection strings ConnectionUtils builds for Oracle and SQL Server,
 * including the default port, the credentials and Windows authentication. It also checks the error
 * for an empty server instance and which connection class each provider value yields.
 */
using System;
using Talnelio.Common.DbHandler;
using Xunit;

namespace Talnelio.Tests
{
    public class ConnectionUtilsTests
    {
        [Fact]
        public void OracleDescriptorCarriesHostPortServiceAndDefaultsThePort()
        {
            // Port 5432 goes into the descriptor as given. The next two calls pass no port and no
            // credentials, so the port falls back to 1521 and Windows authentication ends the
            // string with OSAuthent=1 instead of User Id and Password.
            string withPort = ConnectionUtils.CreateDbConnectionString("localhost", "db", "", "SERVICE_NAME", "docushare",
                DbProviders.Oracle, AuthenticationType.SQL, "u", "p", 5432);
            Assert.Equal("Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=localhost)(PORT=5432))(CONNECT_DATA=(SERVICE_NAME=docushare)));User Id=u;Password=p;", withPort);
            Assert.Contains("(PORT=1521)", ConnectionUtils.CreateDbConnectionString("h", "db", "", "SID", "x", DbProviders.Oracle, AuthenticationType.Windows));
            Assert.EndsWith("OSAuthent=1;", ConnectionUtils.CreateDbConnectionString("h", "db", "", "SID", "x", DbProviders.Oracle, AuthenticationType.Windows));
        }

        [Fact]
        public void SqlServerStringLeavesThePortOutAndUsesIntegratedSecurityForWindows()
        {
            // Port 9999 must not appear: the SQL Server form has only Data Source, Initial Catalog
            // and either SSPI or the credentials.
            Assert.Equal("Data Source=srv;Initial Catalog=db;Integrated Security=SSPI;",
                ConnectionUtils.CreateDbConnectionString("srv", "db", "", "", "", DbProviders.MicrosoftSqlServer, AuthenticationType.Windows, port: 9999));
            Assert.Equal("Data Source=srv;User Id=u;Password=p;",
                ConnectionUtils.CreateServerConnectionString("srv", 1, AuthenticationType.SQL, "u", "p"));
            // A password holding a semicolon must parse back whole, so the builder has to quote it
            // rather than let it start a new keyword.
            var parsed = new System.Data.Common.DbConnectionStringBuilder { ConnectionString =
                ConnectionUtils.CreateDbConnectionString("srv", "db", "", "", "", DbProviders.MicrosoftSqlServer, AuthenticationType.SQL, "u", "p;w=1") };
            Assert.Equal("p;w=1", parsed["Password"]);
        }

        [Fact]
        public void ServerStringRejectsAnEmptyInstanceAndTargetsTheListenerForOracle()
        {
            var error = Assert.Throws<ArgumentException>(() => ConnectionUtils.CreateServerConnectionString("", 0, AuthenticationType.SQL));
            Assert.Equal("DBServerInstance", error.Message);
            // With 7 as the second argument, the result is a descriptor with only the ADDRESS, no
            // CONNECT_DATA, on port 1521.
            Assert.Equal("Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=h)(PORT=1521)));OSAuthent=1;",
                ConnectionUtils.CreateServerConnectionString("h", 7, AuthenticationType.Windows));
        }

        [Fact]
        public void ProviderChoosesTheConnectionClass()
        {
            Assert.IsType<System.Data.SqlClient.SqlConnection>(ConnectionUtils.GetDbConnection("Data Source=x", DbProviders.MicrosoftSqlServer));
            Assert.IsType<Oracle.ManagedDataAccess.Client.OracleConnection>(ConnectionUtils.GetDbConnection(
                ConnectionUtils.CreateDbConnectionString("localhost", "", "", "SERVICE_NAME", "db", (DbProviders)5, AuthenticationType.SQL, "u", "p", 5432), (DbProviders)5));
        }
    }
}
