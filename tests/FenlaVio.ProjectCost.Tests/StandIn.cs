using System.Configuration;
using System.Data.SqlClient;

namespace FenlaVio.ProjectCost.Tests
{
    /// <summary>
    /// The SQL Server stand-in that .ci/run starts on the seed (stubs/SqlServer/seed.sql).
    /// </summary>
    internal static class StandIn
    {
        internal const string Login = "importer";
        internal const string Password = "Imp0rt-Users!";
        internal const string ServiceKey = "Session-Key-1";
        internal const string SystemDatabase = "DYNSYS";

        internal static string Server => ConfigurationManager.AppSettings["SqlServer"];

        /// <summary>Runs a query on the stand-in and returns the first column of the first row.</summary>
        internal static object Scalar(string database, string sql, params SqlParameter[] parameters)
        {
            var builder = new SqlConnectionStringBuilder { DataSource = Server, InitialCatalog = database, UserID = Login, Password = Password, Pooling = false };
            using (var connection = new SqlConnection(builder.ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                connection.Open();
                return command.ExecuteScalar();
            }
        }
    }
}
