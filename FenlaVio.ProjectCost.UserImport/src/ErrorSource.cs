namespace FenlaVio.ProjectCost.UserImport
{
    /// <summary>
    /// Error source enumeration.
    /// </summary>
    public enum ErrorSource
    {
        /// <summary>
        /// Error importing a row.
        /// </summary>
        ImportRow,

        /// <summary>
        /// Error creating user.
        /// </summary>
        CreateUser,
    }
}
