// Stand-in for the maker's FenlaVio.Common library, which cannot be had: only what CreateUsers calls.
namespace FenlaVio.Common
{
    using System.Data.SqlClient;

    /// <summary>
    /// Logs a connection on to the accounting system's SQL Server.
    /// </summary>
    public static class DynamicsGPSqlConnection
    {
        /// <summary>
        /// Opens the connection with the given login and password.
        /// </summary>
        public static void Connect(SqlConnection sqlConnection, string logOnUserId, string logOnUserPassword)
        {
            var builder = new SqlConnectionStringBuilder(sqlConnection.ConnectionString);
            builder.UserID = logOnUserId;
            builder.Password = logOnUserPassword;
            builder.IntegratedSecurity = false;
            sqlConnection.ConnectionString = builder.ConnectionString;
            sqlConnection.Open();
        }
    }
}
