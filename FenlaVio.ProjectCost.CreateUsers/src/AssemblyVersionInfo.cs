using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

[assembly: AssemblyCompany("FenlaVio, Inc.")]
[assembly: AssemblyCopyright("Copyright © FenlaVio, Inc. 1999-2022")]
[assembly: AssemblyProduct("Project Cost")]
[assembly: AssemblyTitle("Project Cost - Create Users")]

[assembly: AssemblyFileVersion("2.1.0.0")]
[assembly: AssemblyVersion("2.1.0.0")]
[assembly: InternalsVisibleTo("FenlaVio.ProjectCost.Tests")]

namespace FenlaVio.ProjectCost.CreateUsers
{
    public static class AssemblyVersionInfo
    {
        /// <summary>
        /// Constants are compiled into the code that uses them, so each one must be kept in step
        /// with its attribute above by hand.
        /// </summary>
        public const string Company = "FenlaVio, Inc.";
        public const string Copyright = "Copyright © FenlaVio, Inc. 1999-2022";
        public const string FileVersion = "2.1.0.0";
        public const string Product = "Project Cost";
        /// <summary>
        /// Keeps three of the four version parts; ImportDataAccess.ProductVersion returns it.
        /// </summary>
        public const string ProductVersion = "2.1.0";
        public const string ReleaseDate = "2022-03-18";
        public const string Title = "Project Cost - Create Users";
        public const string Version = "2.1.0.0";
    }
}
