namespace FenlaVio.ProjectCost.UserImport
{
    /// <summary>
    /// Import User interface.
    /// </summary>
    public interface IImportUser
    {
        /// <summary>
        /// Gets or sets the user identifier.
        /// </summary>
        string UserId { get; set; }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        string UserName { get; set; }

        /// <summary>
        /// Gets or sets the user password.
        /// </summary>
        string UserPassword { get; set; }
    }
}
