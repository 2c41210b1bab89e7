namespace FenlaVio.ProjectCost.UserImport
{
    /// <summary>
    /// Assembly version information (assist with Build Number.ps1).
    /// </summary>
    public static class AssemblyVersionInfo
    {
        #region Public constants

        /// <summary>
        /// Company for this assembly.
        /// </summary>
        public const string Company = "FenlaVio, Inc.";

        /// <summary>
        /// Copyright for this assembly.
        /// </summary>
        public const string Copyright = "Copyright © FenlaVio, Inc. 1999-2022";

        /// <summary>
        /// File version for this assembly.
        /// </summary>
        public const string FileVersion = "2.1.0.0";

        /// <summary>
        /// Product name for this assembly.
        /// </summary>
        public const string Product = "User Import";

        /// <summary>
        /// Product version for this assembly (does not include revision).
        /// </summary>
        public const string ProductVersion = "2.1.0";

        /// <summary>
        /// Release date for this assembly (yyyy-mm-dd).
        /// </summary>
        public const string ReleaseDate = "2022-03-18";

        /// <summary>
        /// Window title for this assembly.
        /// </summary>
        public const string Title = "Project Cost - User Import";

        /// <summary>
        /// Version for this assembly.
        /// </summary>
        public const string Version = "2.1.0.0";
        #endregion Public constants
    }
}
