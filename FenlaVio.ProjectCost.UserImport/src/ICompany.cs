namespace FenlaVio.ProjectCost.UserImport
{
    /// <summary>
    /// Company interface.
    /// </summary>
    public interface ICompany
    {
        /// <summary>
        /// Gets the Company database name.
        /// </summary>
        string CompanyDatabase { get; }

        /// <summary>
        /// Gets the Company identifier.
        /// </summary>
        short CompanyId { get; }

        /// <summary>
        /// Gets the Company name.
        /// </summary>
        string CompanyName { get; }

        /// <summary>
        /// Gets the Company version.
        /// </summary>
        string CompanyVersion { get; }

        /// <summary>
        /// Gets the Site name.
        /// </summary>
        string SiteName { get; }

        /// <summary>
        /// Gets the System database name.
        /// </summary>
        string SystemDatabase { get; }
    }
}
