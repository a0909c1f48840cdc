/*
 * Declares the provider choice that ConnectionUtils branches on, plus a separate connection-type
 * enum with Database and Client values.
 */
#region [ using ]

using System.Data.Common;
using Oracle.ManagedDataAccess.Client;
using System.Data.SqlClient;
using Talnelio.Common.DbHandler;

#endregion [ using ]
namespace Talnelio.Common.DbHandler
{
    public enum ECMConnectionType
    {
        Database = 0,
        Client = 1
    }

    /// <summary>
    /// The integer values matter because CreateServerConnectionString casts a plain int to this
    /// type.
    /// </summary>
    public enum DbProviders
    {
        [System.ComponentModel.Description("Oracle")]
        Oracle = 0,

        [System.ComponentModel.Description("Microsoft SQL Server")]
        MicrosoftSqlServer = 1
    }
}
