using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Security;
using FenlaVio.ProjectCost.UserImport;

namespace FenlaVio.ProjectCost.CreateUsers.UserImport
{
    public class ImportDataAccess : IDataAccess, IDisposable
    {
        public ImportDataAccess()
        {
            // Only callers whose assembly passes the strong-name key check may construct this
            // class; any other caller gets a SecurityException.
            if (!StrongName.ValidatePublicKey(Assembly.GetCallingAssembly()))
            {
                throw new SecurityException("Not Authorized");
            }
        }

        private bool isDisposed = false;             // To detect redundant calls

        private DataAccess dataAccess;

        public string ProductVersion
        {
            get { return AssemblyVersionInfo.ProductVersion; }
        }

        /// <summary>
        /// Any exception while opening is caught and reported as false, so callers see no reason
        /// for the failure. CreateUser and GetCompanies use the connection, so call this first.
        /// </summary>
        public bool Connect(string sqlServer, string sqlLoginId, string sqlPassword, string systemDatabaseName, string useDatabaseName)
        {
            try
            {
                dataAccess?.Dispose();
                dataAccess = new DataAccess(sqlServer, sqlLoginId, sqlPassword, systemDatabaseName, useDatabaseName);
                return dataAccess.Connection.State == ConnectionState.Open;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Create a user.
        /// </summary>
        /// <param name="createUser"></param>
        /// <returns>
        /// Returns a new instance of <see cref="CreateUserResponse"/> that has the <see cref="Response.Success"/> property to true if the user, has been successfully created in
        /// or updated the specified company.
        ///
        /// Returns a new instance of <see cref="CreateUserResponse"/> that has the <see cref="Response.Success"/> property to false with a message if the user, has been
        /// not been created or updated in the specified company.
        /// </returns>
        public ICreateUserResponse CreateUser(IImportUser createUser)
        {
            if (createUser == null)
            {
                // A null request returns a failed response carrying a message rather than
                // throwing.
                return new CreateUserResponse("createUser is null");
            }

            // Only the concrete CreateUserRequest is accepted; other IImportUser implementations
            // are rejected with a message.
            if (createUser is CreateUserRequest user)
            {
                try
                {
                    Collection<UserError> errors = dataAccess.CreateUser(user);

                    // An empty error collection means the user was created or updated.
                    if (errors.Count == 0)
                    {
                        return new CreateUserResponse();
                    }

                    // The error list is never empty at this point, as the table-building
                    // constructor requires.
                    var createUserErrors = new Collection<CreateUserError>();

                    foreach (UserError error in errors)
                    {
                        createUserErrors.Add(new CreateUserError(error.PropertyName, error.PropertyValue, error.ErrorMessage));
                    }

                    return new CreateUserResponse(createUserErrors);
                }
                catch (CreateUserException ex)
                {
                    // The inner exception is logged here because only the outer message goes back
                    // to the caller.
                    if (ex.InnerException != null)
                    {
                        Log.Warn("Inner Exception", ex.InnerException, dataAccess);
                    }

                    return new CreateUserResponse(ex.Message);
                }
            }
            else
            {
                return new CreateUserResponse("Argument createUser cannot be cast to CreateUserRequest");
            }
        }

        /// <summary>
        ///     Call this to dispose the instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        ///     This code added to correctly implement the disposable pattern.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls harmless.
            if (!isDisposed)
            {
                if (disposing)
                {
                    dataAccess?.Dispose();
                }

                isDisposed = true;
            }
        }

        /// <summary>
        /// Returns only companies whose checksums are valid, and null instead of a list when logon
        /// fails.
        /// </summary>
        public Collection<ICompany> GetCompanies()
        {
            try
            {
                var list = new Collection<ICompany>();

                foreach (CreateUsers.Company company in dataAccess.GetCompanies())
                {
                    if (company.ValidChecksums)
                    {
                        list.Add(new Company(company.CompanyDatabase, company.CompanyId, company.CompanyName, company.ProjectCostVersion, company.SiteName, company.SystemDatabase));
                    }
                }

                return list;
            }
            catch (LogOnFailedException)
            {
                return null;
            }
        }
    }
}
