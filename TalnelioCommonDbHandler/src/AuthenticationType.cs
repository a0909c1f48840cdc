/*
 * Names the two sign-in choices for a connection, Windows integrated login or a SQL Server user
 * and password, each with a display description.
 */
#region [ using ]

using System.Data.Common;

#endregion [ using ]


namespace Talnelio.Common.DbHandler
{
    /// <summary>
    /// enum - sql authentication types
    /// </summary>
    public enum AuthenticationType
    {
        [System.ComponentModel.Description("Windows Authentication")]
        Windows = 0,
        [System.ComponentModel.Description("SQL Server Authentication")]
        SQL = 1
    };
}
