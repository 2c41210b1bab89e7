/*
 * Holds one company's databases, id, name, version and site as values fixed at construction, so
 * the import tool can use it as an ICompany.
 */
using FenlaVio.ProjectCost.UserImport;

namespace FenlaVio.ProjectCost.CreateUsers.UserImport
{
    /// <summary>
    /// A company as the import tool lists it.
    /// </summary>
    public class Company : ICompany
    {
        public Company(string companyDatabase, short companyId, string companyName, string companyVersion, string siteName, string systemDatabase)
        {
            CompanyDatabase = companyDatabase;
            CompanyId = companyId;
            CompanyName = companyName;
            CompanyVersion = companyVersion;
            SiteName = siteName;
            SystemDatabase = systemDatabase;
        }

        /// <summary>
        /// The setters are private, so the constructor is the only place where these values are
        /// set.
        /// </summary>
        public string CompanyDatabase { get; private set; }

        public short CompanyId { get; private set; }

        public string CompanyName { get; private set; }

        public string CompanyVersion { get; private set; }

        public string SiteName { get; private set; }

        public string SystemDatabase { get; private set; }
    }
}
