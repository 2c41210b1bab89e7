namespace FenlaVio.ProjectCost.UserImport
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Data Access interface.
    /// </summary>
    public interface IDataAccess : System.IDisposable
    {
        /// <summary>
        /// Gets the Product Version.
        /// </summary>
        string ProductVersion { get; }

        /// <summary>
        /// Connect to the database.
        /// </summary>
        /// <param name="sqlServer">Sql server to use.</param>
        /// <param name="sqlLoginId">Sql login id to use.</param>
        /// <param name="sqlPassword">Sql Password to use.</param>
        /// <param name="systemDatabaseName">System database for login to SQL server.</param>
        /// <param name="useDatabaseName">Database to connect to.</param>
        /// <returns>A value indicating if we connected or not.</returns>
        bool Connect(string sqlServer, string sqlLoginId, string sqlPassword, string systemDatabaseName, string useDatabaseName);

        /// <summary>
        /// Create the user.
        /// </summary>
        /// <param name="createUser">Create User.</param>
        /// <returns>A Response, with success and messages.</returns>
        ICreateUserResponse CreateUser(IImportUser createUser);

        /// <summary>
        /// Get the companies.
        /// </summary>
        /// <returns>Collection of Companies.</returns>
        Collection<ICompany> GetCompanies();
    }
}
