/*
 * Opens a SQL Server connection for either a company database or the system database, validates a
 * user definition against that database, and inserts it. There are two ways to open a connection.
 * One constructor takes an explicit login. The other takes a session context, logs on as a service
 * login derived from the system database name and then switches to the target database. CreateUser
 * is the main path. It resolves a Windows account, runs a validation query that normalises codes
 * and reports per-field errors, and applies local business rules. If nothing fails, it hashes the
 * password, turns the rate choices into option codes and picks the current or legacy insert
 * statement after probing the pc00400 table layout. Every command is built through
 * CreateSqlCommand, so it shares the one open connection and the configured timeout.
 */
using FenlaVio.Common;
using FenlaVio.ProjectCost.CreateUsers.Extensions;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace FenlaVio.ProjectCost.CreateUsers
{
    /// <summary>
    /// Owns a single SqlConnection for its whole lifetime; Dispose closes it, so one instance
    /// should serve one unit of work and then be disposed.
    /// </summary>
    public class DataAccess : IDisposable
    {
        /// <summary>
        /// Name of the database the connection is switched to; it is used for logging and as the
        /// target of ChangeDatabase.
        /// </summary>
        private string currentDatabaseName;
        /// <summary>
        /// Substituted for every "[DYNAMICS]" placeholder in SQL text and used to build the service
        /// login name, so it must be set before either of those is used.
        /// </summary>
        private string systemDatabaseName;
        private string sqlServer;
        private bool sqlConnectionTcpOnly;

        /// <summary>
        /// Created eagerly so both constructors can configure it; Connect reuses this same instance
        /// rather than creating another.
        /// </summary>
        private SqlConnection sqlConnection = new SqlConnection();

        /// <summary>
        /// Seconds applied to every command from CreateSqlCommand; the explicit-login constructor
        /// keeps this default of 30, while the context constructor overwrites it from AppSettings.
        /// </summary>
        private int sqlCommandTimeout = 30;

        /// <summary>
        /// Logs on with the given SQL login, so it does not use the service login that the context
        /// constructor uses.
        /// </summary>
        internal DataAccess(string sqlServer, string sqlLoginId, string sqlPassword, string systemDatabaseName, string useDatabaseName)
        {
            this.sqlServer = sqlServer;
            this.systemDatabaseName = systemDatabaseName;
            this.currentDatabaseName = useDatabaseName;

            Log.Write(string.Concat("SqlServer: ", this.sqlServer, ", Database: ", this.currentDatabaseName, ", User: ", sqlLoginId));

            SqlConnectionStringBuilder sqlConnectionBuilder = new SqlConnectionStringBuilder();
            sqlConnectionBuilder.DataSource = sqlServer;
            // With no database name the connection lands in master, so later statements must
            // qualify their tables or rely on the [DYNAMICS] substitution.
            sqlConnectionBuilder.InitialCatalog = string.IsNullOrWhiteSpace(this.currentDatabaseName) ? "master" : this.currentDatabaseName;
            sqlConnectionBuilder.Password = sqlPassword;
            sqlConnectionBuilder.UserID = sqlLoginId;

            if (sqlConnectionTcpOnly)
            {
                sqlConnectionBuilder.NetworkLibrary = "dbmssocn";
            }

            sqlConnection.ConnectionString = sqlConnectionBuilder.ConnectionString;

            // Open throws on most failures; the state check below is a second guard that turns any
            // non-open result into LogOnFailedException.
            sqlConnection.Open();
            if (sqlConnection?.State != ConnectionState.Open)
            {
                throw new LogOnFailedException();
            }
        }

        /// <summary>
        /// Convenience overload that targets the company database named by context.CompanyId.
        /// </summary>
        internal DataAccess(DataContracts.SessionContext context) : this(context, false)
        {
        }

        /// <summary>
        /// Settings are read first because CreateUsersServiceUserId and Connect both depend on
        /// systemDatabaseName, sqlServer and sqlConnectionTcpOnly being in place.
        /// </summary>
        internal DataAccess(DataContracts.SessionContext context, bool useSystemDatabase)
        {
            this.sqlServer = AppSettings.SqlServer;
            this.systemDatabaseName = AppSettings.SystemDatabase;
            this.sqlCommandTimeout = AppSettings.SqlCommandTimeout;
            this.sqlConnectionTcpOnly = AppSettings.SqlConnectionTcpOnly;

            string databaseName;
            // With useSystemDatabase the connection goes to the system database; otherwise the
            // company id is used directly as the database name.
            if (useSystemDatabase)
            {
                databaseName = this.systemDatabaseName;
            }
            else
            {
                databaseName = context.CompanyId;
            }

            this.currentDatabaseName = databaseName;

            // When the setting is on, the log line gets a masked marker appended; the context key
            // itself is never written to the log.
            string password = string.Empty;
            if (AppSettings.ShowSqlPasswordInTrace)
            {
                password = ", Password: ********";
            }
            Log.Write(
                $"SqlServer: {this.sqlServer}, Database: {databaseName}, User: {CreateUsersServiceUserId}{password}"
                );

            // context.Key serves as the password for the service login; Connect returns null
            // rather than throwing for most logon failures, so the null check below is what
            // reports them.
            this.sqlConnection = this.Connect(this.currentDatabaseName, CreateUsersServiceUserId, context.Key);

            // A null here also leaves the field null, so Connected reports false and Dispose skips
            // the close.
            if (this.sqlConnection == null || this.sqlConnection.State != ConnectionState.Open)
            {
                throw new LogOnFailedException();
            }
        }

        /// <summary>
        /// Reflects the live connection state, so it turns false if the server drops the connection
        /// after construction.
        /// </summary>
        public bool Connected
        {
            get
            {
                return this.sqlConnection != null && this.sqlConnection.State == ConnectionState.Open;
            }
        }

        internal SqlConnection Connection
        {
            get
            {
                return this.sqlConnection;
            }
        }

        /// <summary>
        /// Derived from the system database name; for example, a system database called DYNAMICS
        /// gives the login ProjectCostCreateUsers_DYNAMICS.
        /// </summary>
        internal string CreateUsersServiceUserId
        {
            get
            {
                return $"ProjectCostCreateUsers_{this.systemDatabaseName}";
            }
        }

        internal int SqlCommandTimeout
        {
            get
            {
                return this.sqlCommandTimeout;
            }
        }

        /// <summary>
        /// Returns an empty collection on success and a list of field errors when validation fails,
        /// in which case nothing is inserted. Failures that cannot be tied to a field, such as a
        /// missing domain, an error message from the database or a missing pc00400 table, throw
        /// CreateUserException instead. The user object is modified in place: the validation query
        /// overwrites codes with their stored forms, and the option logic zeroes rates or markups.
        /// </summary>
        public Collection<UserError> CreateUser(IUser user)
        {
            Collection<UserError> errors = new Collection<UserError>();

            short defaultExpensePayCodeBillingRateOption;
            short defaultExpensePayCodeCostRateOption;
            short defaultExpensePayCodeSource = 0;
            short defaultExpenseSubCostCategoryNumber = 0;
            short defaultTimePayCodeBillingRateOption;

            short defaultTimePayCodeCostRateOption;
            short defaultTimePayCodeSource = 0;
            short defaultTimeSubCostCategoryNumber = 0;

            // Stays empty unless a Windows account name is given and resolves, so an empty
            // WindowsID is what the SQL receives for users without a Windows login.
            string computedWindowsId = string.Empty;

            if (!string.IsNullOrWhiteSpace(user.WindowsAccountName))
            {
                // The domain comes from a system-wide default row in pc00490 of the system
                // database, which is why the [DYNAMICS] placeholder is substituted here.
                using (SqlCommand sqlCommand = this.CreateSqlCommand("select rtrim(zUserDefaultValue) from [DYNAMICS]..pc00490 where zUserID = '\\SYSTEM\\' and zUserDefaultType = 'WebSuite.Domain';", true))
                {
                    string webSuiteDomain = (string)sqlCommand.ExecuteScalar();

                    WindowsUsers windowsUsers;
                    try
                    {
                        // A failure to reach the domain stops the whole creation, because no
                        // field-level error can describe it.
                        windowsUsers = new WindowsUsers(webSuiteDomain);
                    }
                    catch (Exception e)
                    {
                        throw new CreateUserException("Cannot retrieve Windows Domain information at this time.  You will not be able to assign a Windows User until the Windows Domain information can be retrieved.", e);
                    }

                    // A domain mismatch is recorded as a field error and processing carries on, so
                    // the validation query and later rules still report their own errors in the
                    // same pass.
                    if (windowsUsers.IsCorrectDomain)
                    {
                        WindowsUser windowsUser = windowsUsers.GetUserByAccountName(user.WindowsAccountName);
                        if (windowsUser != null && !string.IsNullOrWhiteSpace(windowsUser.WindowsId))
                        {
                            computedWindowsId = windowsUser.WindowsId;
                        }
                        else
                        {
                            errors.Add(new UserError(nameof(user.WindowsAccountName), user.WindowsAccountName, "Invalid"));
                        }
                    }
                    else
                    {
                        errors.Add(new UserError(nameof(user.WindowsAccountName), user.WindowsAccountName, "Unable to validate WindowsAccountName, Computer Domain does not match WebSuite Domain"));
                    }
                }
            }

            // The validation statement receives the raw input codes and returns one row of
            // normalised values, numeric sources and per-field error texts, plus an output error
            // message for failures that are not tied to a field.
            using (SqlCommand sqlCommand = this.CreateSqlCommand(Sql.Validate, true))
            {
                sqlCommand.AddString("@DefaultExpensePayCode", 6, user.DefaultExpensePayCode);
                sqlCommand.AddString("@DefaultExpenseSubCostCategory", 15, user.DefaultExpenseSubCostCategory);
                sqlCommand.AddString("@DefaultTimePayCode", 6, user.DefaultTimePayCode);
                sqlCommand.AddString("@DefaultTimeSubCostCategory", 15, user.DefaultTimeSubCostCategory);
                sqlCommand.AddString("@DepartmentID", 15, user.DepartmentId);
                sqlCommand.AddString("@EmployeeClass", 15, user.EmployeeClass);
                sqlCommand.AddString("@EmployeeID", 15, user.EmployeeId);
                sqlCommand.AddString("@GPUserID", 15, user.GPUserId);
                sqlCommand.AddString("@PurchaseTaxClass", 15, user.PurchaseTaxClass);
                sqlCommand.AddString("@UserID", 15, user.UserId);
                sqlCommand.AddString("@VendorID", 15, user.VendorId);
                // Sends the resolved Windows id, not the account name, so the database checks the
                // identifier that will actually be stored.
                sqlCommand.AddString("@WindowsID", 128, computedWindowsId);
                // Output parameter with no input value; it is read after the reader is closed, as
                // noted below.
                sqlCommand.AddString("@ErrorMessage", 255);

                using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                {
                    // If no row comes back, the user fields stay as supplied and the four numeric
                    // values below stay zero, which later makes the UPR rule fail unless that flag
                    // is off.
                    if (sqlDataReader.Read())
                    {
                        // Overwrites the input with the values the database returns, so the insert
                        // further down uses those values.
                        user.DefaultExpensePayCode = sqlDataReader.GetString("DefaultExpensePayCode");
                        user.DefaultExpenseSubCostCategory = sqlDataReader.GetString("DefaultExpenseSubCostCategory");
                        user.DefaultTimePayCode = sqlDataReader.GetString("DefaultTimePayCode");
                        user.DefaultTimeSubCostCategory = sqlDataReader.GetString("DefaultTimeSubCostCategory");
                        user.DepartmentId = sqlDataReader.GetString("DepartmentID");
                        user.EmployeeClass = sqlDataReader.GetString("EmployeeClass");
                        user.EmployeeId = sqlDataReader.GetString("EmployeeID");
                        user.GPUserId = sqlDataReader.GetString("GPUserID");
                        user.PurchaseTaxClass = sqlDataReader.GetString("PurchaseTaxClass");
                        user.VendorId = sqlDataReader.GetString("VendorID");

                        // The source and sub-cost-category numbers are not part of IUser; they
                        // flow only through these locals into the insert parameters.
                        defaultExpensePayCodeSource = sqlDataReader.GetShort("DefaultExpensePayCodeSource");
                        defaultExpenseSubCostCategoryNumber = sqlDataReader.GetShort("DefaultExpenseSubCostCategoryNumber");
                        defaultTimePayCodeSource = sqlDataReader.GetShort("DefaultTimePayCodeSource");
                        defaultTimeSubCostCategoryNumber = sqlDataReader.GetShort("DefaultTimeSubCostCategoryNumber");

                        // Each error column is either blank or a message, and every non-blank one
                        // becomes a UserError on the matching field.
                        string defaultExpensePayCodeError = sqlDataReader.GetString("DefaultExpensePayCodeError");
                        string defaultExpenseSubCostCategoryError = sqlDataReader.GetString("DefaultExpenseSubCostCategoryError");
                        string defaultTimePayCodeError = sqlDataReader.GetString("DefaultTimePayCodeError");
                        string defaultTimeSubCostCategoryError = sqlDataReader.GetString("DefaultTimeSubCostCategoryError");
                        string departmentIdError = sqlDataReader.GetString("DepartmentIDError");
                        string employeeClassError = sqlDataReader.GetString("EmployeeClassError");
                        string employeeIdError = sqlDataReader.GetString("EmployeeIDError");
                        string gpUserIdError = sqlDataReader.GetString("GPUserIDError");
                        string purchaseTaxClassError = sqlDataReader.GetString("PurchaseTaxClassError");
                        string vendorIdError = sqlDataReader.GetString("VendorIDError");
                        string windowsIdError = sqlDataReader.GetString("WindowsIDError");

                        if (!string.IsNullOrWhiteSpace(defaultExpensePayCodeError))
                        {
                            errors.Add(new UserError(nameof(user.DefaultExpensePayCode), user.DefaultExpensePayCode, defaultExpensePayCodeError));
                        }
                        if (!string.IsNullOrWhiteSpace(defaultExpenseSubCostCategoryError))
                        {
                            errors.Add(new UserError(nameof(user.DefaultExpenseSubCostCategory), user.DefaultExpenseSubCostCategory, defaultExpenseSubCostCategoryError));
                        }
                        if (!string.IsNullOrWhiteSpace(defaultTimePayCodeError))
                        {
                            errors.Add(new UserError(nameof(user.DefaultTimePayCode), user.DefaultTimePayCode, defaultTimePayCodeError));
                        }
                        if (!string.IsNullOrWhiteSpace(defaultTimeSubCostCategoryError))
                        {
                            errors.Add(new UserError(nameof(user.DefaultTimeSubCostCategory), user.DefaultTimeSubCostCategory, defaultTimeSubCostCategoryError));
                        }
                        if (!string.IsNullOrWhiteSpace(departmentIdError))
                        {
                            errors.Add(new UserError(nameof(user.DepartmentId), user.DepartmentId, departmentIdError));
                        }
                        if (!string.IsNullOrWhiteSpace(employeeClassError))
                        {
                            errors.Add(new UserError(nameof(user.EmployeeClass), user.EmployeeClass, employeeClassError));
                        }
                        if (!string.IsNullOrWhiteSpace(employeeIdError))
                        {
                            errors.Add(new UserError(nameof(user.EmployeeId), user.EmployeeId, employeeIdError));
                        }
                        if (!string.IsNullOrWhiteSpace(gpUserIdError))
                        {
                            errors.Add(new UserError(nameof(user.GPUserId), user.GPUserId, gpUserIdError));
                        }
                        if (!string.IsNullOrWhiteSpace(purchaseTaxClassError))
                        {
                            errors.Add(new UserError(nameof(user.PurchaseTaxClass), user.PurchaseTaxClass, purchaseTaxClassError));
                        }
                        if (!string.IsNullOrWhiteSpace(vendorIdError))
                        {
                            errors.Add(new UserError(nameof(user.VendorId), user.VendorId, vendorIdError));
                        }
                        if (!string.IsNullOrWhiteSpace(windowsIdError))
                        {
                            // The Windows id error is reported against WindowsAccountName, because
                            // that is the field the caller supplied.
                            errors.Add(new UserError(nameof(user.WindowsAccountName), user.WindowsAccountName, windowsIdError));
                        }
                    }
                }

                // The output parameter is filled only once the reader is closed; an error message
                // there stops creation with an exception instead of returning per-field errors.
                string errorMessage = sqlCommand.GetString("@ErrorMessage");
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    throw new CreateUserException(errorMessage);
                }
            }

            // check business rules
            if (user.DefaultExpensePayCodeRateEffectiveDate.TimeOfDay != TimeSpan.Zero)
            {
                errors.Add(new UserError(nameof(user.DefaultExpensePayCodeRateEffectiveDate), $"{user.DefaultExpensePayCodeRateEffectiveDate}", "Cannot contain time of day"));
            }

            // Dates must be pure dates, since they are converted by ToGpDate before being sent;
            // for example, 2.30 pm on a given day is rejected while midnight passes.
            if (user.DefaultTimePayCodeRateEffectiveDate.TimeOfDay != TimeSpan.Zero)
            {
                errors.Add(new UserError(nameof(user.DefaultTimePayCodeRateEffectiveDate), $"{user.DefaultTimePayCodeRateEffectiveDate}", "Cannot contain time of day"));
            }

            // A zero expense cost rate is allowed only when users may edit the rates themselves.
            if (user.DefaultExpensePayCodeCostRate == 0 && !user.DefaultExpensePayCodeRatesEditable)
            {
                errors.Add(new UserError(nameof(user.DefaultExpensePayCodeCostRate), $"{user.DefaultExpensePayCodeCostRate}", "Cannot be zero when DefaultExpensePayCodeRatesEditable is false"));
            }

            // Expense billing and cost rates allow up to 3 decimal places, while time rates and
            // both markup percents allow only 2; the #.########## format shows up to ten decimals
            // so that the rejected digits are visible in the message.
            if (user.DefaultExpensePayCodeBillingRate < 0)
            {
                errors.Add(new UserError(nameof(user.DefaultExpensePayCodeBillingRate), $"{user.DefaultExpensePayCodeBillingRate:#.##########}", "Cannot be negative"));
            }

            if (user.DefaultExpensePayCodeBillingRate.DecimalPlaces() > 3)
            {
                errors.Add(new UserError(nameof(user.DefaultExpensePayCodeBillingRate), $"{user.DefaultExpensePayCodeBillingRate:#.##########}", "More than 3 decimal places"));
            }

            if (user.DefaultExpensePayCodeCostRate < 0)
            {
                errors.Add(new UserError(nameof(user.DefaultExpensePayCodeCostRate), $"{user.DefaultExpensePayCodeCostRate:#.##########}", "Cannot be negative"));
            }

            if (user.DefaultExpensePayCodeCostRate.DecimalPlaces() > 3)
            {
                errors.Add(new UserError(nameof(user.DefaultExpensePayCodeCostRate), $"{user.DefaultExpensePayCodeCostRate:#.##########}", "More than 3 decimal places"));
            }

            if (user.DefaultTimePayCodeBillingRate < 0)
            {
                errors.Add(new UserError(nameof(user.DefaultTimePayCodeBillingRate), $"{user.DefaultTimePayCodeBillingRate:#.##########}", "Cannot be negative"));
            }

            if (user.DefaultTimePayCodeBillingRate.DecimalPlaces() > 2)
            {
                errors.Add(new UserError(nameof(user.DefaultTimePayCodeBillingRate), $"{user.DefaultTimePayCodeBillingRate:#.##########}", "More than 2 decimal places"));
            }

            // The time cost rate can only come from UPR when the time pay code source returned by
            // validation is 2, which the inline comment labels Payroll; any other value, including
            // the 0 default, adds an error.
            if (user.DefaultTimePayCodeCostRateDefaultFromUPR && defaultTimePayCodeSource != 2) // Payroll
            {
                errors.Add(new UserError(nameof(user.DefaultTimePayCodeCostRateDefaultFromUPR), $"{user.DefaultTimePayCodeCostRateDefaultFromUPR}", "Cannot default from UPR when Pay Group Timesheet Process Option is not 'Payroll'"));
            }

            if (user.DefaultTimePayCodeCostRate < 0)
            {
                errors.Add(new UserError(nameof(user.DefaultTimePayCodeCostRate), $"{user.DefaultTimePayCodeCostRate:#.##########}", "Cannot be negative"));
            }

            if (user.DefaultTimePayCodeCostRate.DecimalPlaces() > 2)
            {
                errors.Add(new UserError(nameof(user.DefaultTimePayCodeCostRate), $"{user.DefaultTimePayCodeCostRate:#.##########}", "More than 2 decimal places"));
            }

            if (user.DefaultExpensePayCodeMarkupPercent.DecimalPlaces() > 2)
            {
                errors.Add(new UserError(nameof(user.DefaultExpensePayCodeMarkupPercent), $"{user.DefaultExpensePayCodeMarkupPercent:#.##########}", "More than 2 decimal places"));
            }

            if (user.DefaultTimePayCodeMarkupPercent.DecimalPlaces() > 2)
            {
                errors.Add(new UserError(nameof(user.DefaultTimePayCodeMarkupPercent), $"{user.DefaultTimePayCodeMarkupPercent:#.##########}", "More than 2 decimal places"));
            }

            // The 80-character limit matches the size of the @EmailAddress parameter in the
            // insert.
            if (user.EmailAddress.Length > 80)
            {
                errors.Add(new UserError(nameof(user.EmailAddress), user.EmailAddress, "Maximum length is 80"));
            }

            if (!string.IsNullOrWhiteSpace(user.EmailAddress) && !EmailAddress.IsValid(user.EmailAddress))
            {
                errors.Add(new UserError(nameof(user.EmailAddress), user.EmailAddress, "Invalid"));
            }

            // The user id checks are independent, so one bad id can produce several errors at
            // once, for example both a backslash error and a length error.
            if (string.IsNullOrWhiteSpace(user.UserId))
            {
                errors.Add(new UserError(nameof(user.UserId), user.UserId, "Missing"));
            }

            if (user.UserId.IndexOf("\\") >= 0)
            {
                errors.Add(new UserError(nameof(user.UserId), user.UserId, "Invalid Character \\"));
            }

            if (user.UserId.Length > 15)
            {
                errors.Add(new UserError(nameof(user.UserId), user.UserId, "Maximum length is 15"));
            }

            if (string.IsNullOrWhiteSpace(user.UserName))
            {
                errors.Add(new UserError(nameof(user.UserName), user.UserName, "Missing"));
            }

            if (user.UserName.Length > 30)
            {
                errors.Add(new UserError(nameof(user.UserName), user.UserName, "Maximum length is 30"));
            }

            // Only presence is checked here; the password is never length-limited because only its
            // hash is stored.
            if (string.IsNullOrWhiteSpace(user.UserPassword))
            {
                errors.Add(new UserError(nameof(user.UserPassword), user.UserPassword, "Missing"));
            }

            // do not proceed if we have errors
            if (errors.Count > 0)
            {
                // Rules are checked in full before returning, so the caller gets every failing
                // field in a single response.
                return errors;
            }

            // hash password
            byte[] salt = new byte[28];
            // The key is a fixed prefix mixed into every hash; changing it would stop previously
            // stored passwords from matching.
            byte[] key = System.Text.Encoding.ASCII.GetBytes("PASSWORD_HASH_KEY_PLACEHOLDER");

            // The password is hashed as UTF-16 bytes, so any verifier must use the same encoding,
            // the same key and the same order of key, password and salt.
            byte[] passwordBytes = System.Text.Encoding.Unicode.GetBytes(user.UserPassword);

            // A fresh random 28-byte salt is drawn for each user creation.
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider()) { rng.GetBytes(salt); }

            string encryptedUserPassword;
            using (SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider())
            {
                // The stored value is the salt followed by SHA-256 of key, password and salt; 28
                // plus 32 bytes gives 60 bytes, which is 80 Base64 characters and fits the
                // 100-character parameter.
                encryptedUserPassword = System.Convert.ToBase64String(salt.Concat(sha256.ComputeHash(key.Concat(passwordBytes).Concat(salt).ToArray())).ToArray());
            }

            // absorb goofy SQL stored procedure ideas
            if (user.DefaultExpensePayCodeBillingRateUseMarkup)
            {
                // Billing option 4 means markup is used and the rate is cleared; 2 means an
                // explicit non-zero rate with the markup cleared; 3 means a zero rate with the
                // markup cleared. For example, a rate of 12.5 without markup gives option 2 and
                // sets the markup to 0.
                user.DefaultExpensePayCodeBillingRate = 0m;
                defaultExpensePayCodeBillingRateOption = 4;
            }
            else if (user.DefaultExpensePayCodeBillingRate != 0)
            {
                user.DefaultExpensePayCodeMarkupPercent = 0;
                defaultExpensePayCodeBillingRateOption = 2;
            }
            else
            {
                user.DefaultExpensePayCodeMarkupPercent = 0;
                defaultExpensePayCodeBillingRateOption = 3;
            }

            // The same three-way mapping applies to the time billing rate, independently of the
            // expense choice.
            if (user.DefaultTimePayCodeBillingRateUseMarkup)
            {
                user.DefaultTimePayCodeBillingRate = 0;
                defaultTimePayCodeBillingRateOption = 4;
            }
            else if (user.DefaultTimePayCodeBillingRate != 0)
            {
                user.DefaultTimePayCodeMarkupPercent = 0;
                defaultTimePayCodeBillingRateOption = 2;
            }
            else
            {
                user.DefaultTimePayCodeMarkupPercent = 0;
                defaultTimePayCodeBillingRateOption = 3;
            }

            // The expense cost option has no UPR branch: it is 3 for a zero rate and 2 otherwise.
            if (user.DefaultExpensePayCodeCostRate == 0)
            {
                defaultExpensePayCodeCostRateOption = 3;
            }
            else
            {
                defaultExpensePayCodeCostRateOption = 2;
            }

            // Drawing the time cost from UPR takes precedence over any entered rate: the option
            // becomes 1 and the rate is zeroed; otherwise a non-zero rate gives 2 and zero gives
            // 3.
            if (user.DefaultTimePayCodeCostRateDefaultFromUPR)
            {
                defaultTimePayCodeCostRateOption = 1;
                user.DefaultTimePayCodeCostRate = 0;
            }
            else if (user.DefaultTimePayCodeCostRate != 0)
            {
                defaultTimePayCodeCostRateOption = 2;
            }
            else
            {
                defaultTimePayCodeCostRateOption = 3;
            }

            // Set only by the probe below; when the table is missing the probe throws instead of
            // falling back to either statement.
            bool legacy = false;

            // Returns null when pc00400 does not exist, 1 when both zImpersonation and
            // zUseRates2FilterProjects columns are present, and 0 otherwise; 0 is the legacy
            // structure that CreateUserLegacy is written for.
            using (SqlCommand sqlCommand = this.CreateSqlCommand("select case when object_id('pc00400', 'U') is null then null when col_length('pc00400', 'zImpersonation') > 0 and col_length('pc00400', 'zUseRates2FilterProjects') > 0 then 1 else 0 end;", true))
            {
                { // evaluate legacy version
                    object evaluatePC00400Structure = sqlCommand.ExecuteScalar();

                    // A SQL null comes back as DBNull, so it fails the int pattern and is reported
                    // as a missing pc00400 table.
                    if (evaluatePC00400Structure is int evaluatePC00400StructureResult)
                    {
                        legacy = evaluatePC00400StructureResult == 0;
                    }
                    else
                    {
                        throw new CreateUserException("pc00400 table missing");
                    }
                }
            }

            // Both statements receive the same parameter set, so any parameter added here must be
            // accepted by both of them.
            using (SqlCommand sqlCommand = this.CreateSqlCommand(legacy ? Sql.CreateUserLegacy : Sql.CreateUser, true))
            {
                sqlCommand.AddBoolean("@AllowExpenseEntry", user.AllowExpenseEntry);
                sqlCommand.AddBoolean("@AllowLaborRateEdit", user.AllowLaborRateEdit);
                sqlCommand.AddBoolean("@ApprovalAllowed", user.ApprovalAllowed);
                sqlCommand.AddBoolean("@ApprovalInvoiceAllowed", user.ApprovalInvoiceAllowed);
                sqlCommand.AddBoolean("@ApproverAllowRateEdit", user.ApproverAllowRateEdit);
                sqlCommand.AddBoolean("@ApproverBillingViewable", user.ApproverBillingViewable);
                sqlCommand.AddBoolean("@ApproverCostViewable", user.ApproverCostViewable);
                sqlCommand.AddString("@DefaultExpensePayCode", 6, user.DefaultExpensePayCode);
                sqlCommand.AddDecimal("@DefaultExpensePayCodeBillingRate", user.DefaultExpensePayCodeBillingRate);
                sqlCommand.AddShort("@DefaultExpensePayCodeBillingRateOption", defaultExpensePayCodeBillingRateOption);
                sqlCommand.AddDecimal("@DefaultExpensePayCodeCostRate", user.DefaultExpensePayCodeCostRate);
                sqlCommand.AddShort("@DefaultExpensePayCodeCostRateOption", defaultExpensePayCodeCostRateOption);
                sqlCommand.AddDecimal("@DefaultExpensePayCodeMarkupPercent", user.DefaultExpensePayCodeMarkupPercent);
                // Dates go through ToGpDate before being sent, which is why the time-of-day rule
                // above rejects values that carry a time.
                sqlCommand.AddDateTime("@DefaultExpensePayCodeRateEffectiveDate", user.DefaultExpensePayCodeRateEffectiveDate.ToGpDate());
                sqlCommand.AddBoolean("@DefaultExpensePayCodeRatesEditable", user.DefaultExpensePayCodeRatesEditable);
                sqlCommand.AddShort("@DefaultExpensePayCodeSource", defaultExpensePayCodeSource);
                // The numeric sub-cost category from validation is sent under this name, not the
                // text code the caller supplied.
                sqlCommand.AddShort("@DefaultExpenseSubCostCategory", defaultExpenseSubCostCategoryNumber);

                sqlCommand.AddString("@DefaultTimePayCode", 6, user.DefaultTimePayCode);
                sqlCommand.AddDecimal("@DefaultTimePayCodeBillingRate", user.DefaultTimePayCodeBillingRate);
                sqlCommand.AddShort("@DefaultTimePayCodeBillingRateOption", defaultTimePayCodeBillingRateOption);
                sqlCommand.AddDecimal("@DefaultTimePayCodeCostRate", user.DefaultTimePayCodeCostRate);
                sqlCommand.AddShort("@DefaultTimePayCodeCostRateOption", defaultTimePayCodeCostRateOption);
                sqlCommand.AddDecimal("@DefaultTimePayCodeMarkupPercent", user.DefaultTimePayCodeMarkupPercent);
                sqlCommand.AddDateTime("@DefaultTimePayCodeRateEffectiveDate", user.DefaultTimePayCodeRateEffectiveDate.ToGpDate());
                sqlCommand.AddBoolean("@DefaultTimePayCodeRatesEditable", user.DefaultTimePayCodeRatesEditable);
                sqlCommand.AddShort("@DefaultTimePayCodeSource", defaultTimePayCodeSource);
                sqlCommand.AddShort("@DefaultTimeSubCostCategory", defaultTimeSubCostCategoryNumber);
                sqlCommand.AddString("@DepartmentID", 15, user.DepartmentId);
                sqlCommand.AddString("@EmailAddress", 80, user.EmailAddress);
                sqlCommand.AddString("@EmployeeClass", 15, user.EmployeeClass);
                sqlCommand.AddString("@EmployeeID", 15, user.EmployeeId);
                sqlCommand.AddBoolean("@ExcludeUserFromPAL", user.ExcludeUserFromPal);
                sqlCommand.AddString("@GPUserID", 15, user.GPUserId);
                // Two flags become one code: 3 when both are set, 2 when the user can impersonate
                // others, 1 when the user can be impersonated, and 0 when neither is set.
                sqlCommand.AddShort("@Impersonation",
                    (short)(user.CanBeImpersonated && user.CanImpersonateOthers ? 3 : // both
                    user.CanImpersonateOthers ? 2 : // target
                    user.CanBeImpersonated ? 1 : // source
                    0 // neither
                    ));
                sqlCommand.AddString("@PurchaseTaxClass", 15, user.PurchaseTaxClass);
                sqlCommand.AddBoolean("@RateBillingUserViewable", user.RateBillingUserViewable);
                sqlCommand.AddBoolean("@RateCostUserViewable", user.RateCostUserViewable);
                sqlCommand.AddBoolean("@UseClassLaborRates", user.UseClassLaborRates);
                sqlCommand.AddBoolean("@UseRatesToFilterProjects", user.UseRatesToFilterProjects);
                sqlCommand.AddString("@UserID", 128, user.UserId);
                sqlCommand.AddString("@UserName", 30, user.UserName);
                // This is the Base64 salt-and-hash string built above; the plain password is never
                // sent.
                sqlCommand.AddString("@UserPassword", 100, encryptedUserPassword);
                sqlCommand.AddString("@VendorID", 15, user.VendorId);
                sqlCommand.AddString("@WindowsID", 100, computedWindowsId);

                // The statement returns a single error text; any non-blank value throws, so no
                // field errors are returned at this stage.
                string errorMessage = (string)sqlCommand.ExecuteScalar();
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    throw new CreateUserException(errorMessage);
                }
            }

            // Errors is necessarily empty here, because a non-empty list returned earlier.
            return errors;
        }

        /// <summary>
        /// Standard dispose pattern; with no finalizer defined, SuppressFinalize has no further
        /// effect.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Binds the command to the shared connection. When substitution is on, every [DYNAMICS]
        /// placeholder is replaced with the system database name, so one SQL text works against any
        /// configured system database.
        /// </summary>
        internal SqlCommand CreateSqlCommand(string sqlStatement, bool updateSystemDatabaseName = true)
        {
            if (updateSystemDatabaseName)
            {
                // Substitution with no system database name would produce empty brackets, so it
                // fails early with a clear message.
                if (string.IsNullOrWhiteSpace(this.systemDatabaseName))
                {
                    throw new InvalidOperationException("SystemDatabaseName is missing");
                }

                // A closing bracket inside the name is doubled to keep the identifier quoted; for
                // example, a name of AB]C becomes [AB]]C].
                sqlStatement = sqlStatement.Replace("[DYNAMICS]", $"[{this.systemDatabaseName.Replace("]", "]]")}]");
            }

            // Throws if the connection is null, which can only happen when construction had
            // already failed.
            SqlCommand sqlCommand = this.Connection.CreateCommand();
            sqlCommand.CommandText = sqlStatement;
            sqlCommand.CommandTimeout = this.sqlCommandTimeout;
            sqlCommand.CommandType = CommandType.Text;

            return sqlCommand;
        }

        /// <summary>
        /// Returns null instead of an empty list when logon fails, so callers must tell the two
        /// apart. Substitution is off, so the GetCompanies SQL is sent exactly as written.
        /// </summary>
        internal Collection<Company> GetCompanies()
        {
            try
            {
                using (SqlCommand sqlCommand = this.CreateSqlCommand(Sql.GetCompanies, false))
                using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                {
                    Collection<Company> companies = new Collection<Company>();

                    while (sqlDataReader.Read())
                    {
                        // The validated flag comes from the five table checksums returned for each
                        // company and is stored on the Company rather than causing the row to be
                        // dropped.
                        bool companyDatabaseValidated = TableChecksums.ValidateTables(
                                sqlDataReader.GetDecimal("Checksum_pc00400"),
                                sqlDataReader.GetDecimal("Checksum_pc00450"),
                                sqlDataReader.GetDecimal("Checksum_pc00920"),
                                sqlDataReader.GetDecimal("Checksum_pc01400"),
                                sqlDataReader.GetDecimal("Checksum_pc01410")
                            );

                        // Each row becomes one Company, in the order the query returns them.
                        companies.Add(new Company(
                            sqlDataReader.GetString("CompanyDatabase"),
                            sqlDataReader.GetShort("CompanyId"),
                            sqlDataReader.GetString("CompanyName"),
                            sqlDataReader.GetString("ProjectCostVersion"),
                            sqlDataReader.GetString("SiteName"),
                            sqlDataReader.GetString("SystemDatabase"),
                            companyDatabaseValidated
                            )
                        );
                    }

                    return companies;
                }
            }
            catch (LogOnFailedException)
            {
                return null;
            }
        }

        /// <summary>
        /// Dispose(false) does nothing, because the connection is a managed object that must not be
        /// touched from a finalizer path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && this.sqlConnection != null)
            {
                this.sqlConnection.Close();
            }
        }

        /// <summary>
        /// Mutates and returns the shared connection field. It returns null on the caught failures
        /// after closing the connection, and rethrows only SqlException numbers 923 and 924.
        /// </summary>
        private SqlConnection Connect(string databaseName, string logOnUserId, string logOnUserPassword)
        {
            // The connection string carries only the server and network library; credentials are
            // handed to DynamicsGPSqlConnection.Connect, and the database is selected afterwards.
            SqlConnectionStringBuilder sqlConnectionBuilder = new SqlConnectionStringBuilder();
            sqlConnectionBuilder.DataSource = this.sqlServer;

            if (this.sqlConnectionTcpOnly)
            {
                sqlConnectionBuilder.NetworkLibrary = "dbmssocn";
            }

            try
            {
                this.sqlConnection.ConnectionString = sqlConnectionBuilder.ConnectionString;
                DynamicsGPSqlConnection.Connect(this.sqlConnection, logOnUserId, logOnUserPassword);
                if (this.sqlConnection.State == ConnectionState.Open)
                {
                    // The database is chosen only after a successful open, so a failed logon never
                    // attempts the switch.
                    this.sqlConnection.ChangeDatabase(databaseName);
                }
            }
            catch (ArgumentException e)
            {
                // Each caught failure is logged as a warning and closes the connection, so the
                // caller sees null and converts it into LogOnFailedException.
                Log.Warn("SqlConnection.ConnectionString argument exception", e);
                this.sqlConnection.Close();
                return null;
            }
            catch (InvalidOperationException e)
            {
                Log.Warn("SqlConnection.Open() invalid operation exception", e);
                this.sqlConnection.Close();
                return null;
            }
            catch (SqlException e)
            {
                Log.Warn("SqlConnection.Open() Sql exception", e);
                this.sqlConnection.Close();
                // These two error numbers bypass the null return and reach the caller as
                // SqlException instead of LogOnFailedException.
                if (e.Number == 923 || e.Number == 924)
                {
                    throw;
                }
                return null;
            }

            // Even without an exception, a connection that is not open is reported as null, and
            // its state is logged below.
            if (this.sqlConnection.State == ConnectionState.Open)
            {
                return this.sqlConnection;
            }

            Log.Warn($"SqlConnection.State: {this.sqlConnection.State}");
            return null;
        }
    }
}
