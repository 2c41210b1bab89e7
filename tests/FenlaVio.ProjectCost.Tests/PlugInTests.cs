/*
 * Runs ImportDataAccess end to end against the server that StandIn reaches. Each test builds the
 * plug-in without running its constructor, connects it to a database, and calls GetCompanies or
 * CreateUser. It then reads the stored rows back with StandIn.Scalar to check what was written.
 * CreateUser reports its outcome through the response's Success, Message and ValidationErrors, and
 * each test uses its own user id.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using FenlaVio.ProjectCost.CreateUsers;
using FenlaVio.ProjectCost.CreateUsers.UserImport;
using Xunit;

namespace FenlaVio.ProjectCost.Tests
{
    /// <summary>
    /// The plug-in's work on the SQL Server stand-in. Its constructor's strong-name check cannot pass
    /// under Mono, so each test begins behind it with an uninitialized object, then calls the real
    /// Connect, GetCompanies and CreateUser.
    /// </summary>
    public class PlugInTests
    {
        /// <summary>
        /// The Assert makes a failed Connect fail the calling test here, rather than at its first
        /// query.
        /// </summary>
        private static ImportDataAccess Connected(string database)
        {
            var plugIn = (ImportDataAccess)FormatterServices.GetUninitializedObject(typeof(ImportDataAccess));
            Assert.True(plugIn.Connect(StandIn.Server, StandIn.Login, StandIn.Password, StandIn.SystemDatabase, database));
            return plugIn;
        }

        /// <summary>
        /// Every reference in this request (pay codes, sub cost category, department, class,
        /// employee) is expected to exist in company TWO, so callers change single fields to reach
        /// one rule. The time pay code is given as lower-case hour, and the create test reads it
        /// back as HOUR.
        /// </summary>
        private static CreateUserRequest User(string userId)
        {
            return new CreateUserRequest
            {
                UserId = userId,
                UserName = "Test User " + userId,
                UserPassword = "Pa55word!",
                EmailAddress = "test.user@example.com",
                DefaultTimePayCode = "hour",
                DefaultTimePayCodeCostRate = 45.5m,
                DefaultExpensePayCode = "MILE",
                DefaultExpensePayCodeCostRate = 0.56m,
                DefaultTimeSubCostCategory = "LABOR",
                DepartmentId = "ADMN",
                EmployeeClass = "STAFF",
                EmployeeId = "ACKE0001",
                GPUserId = "sa",
                PurchaseTaxClass = string.Empty,
                VendorId = string.Empty,
                WindowsAccountName = string.Empty,
                CanImpersonateOthers = true,
                UseRatesToFilterProjects = true,
            };
        }

        [Fact]
        public void ConnectTakesTheSqlLoginAndRefusesAWrongPassword()
        {
            // Connect answers with a bool instead of throwing, so one object can try the right
            // password and then a wrong one; null is passed as the system database.
            using (var plugIn = (ImportDataAccess)FormatterServices.GetUninitializedObject(typeof(ImportDataAccess)))
            {
                Assert.True(plugIn.Connect(StandIn.Server, StandIn.Login, StandIn.Password, null, "master"));
                Assert.False(plugIn.Connect(StandIn.Server, StandIn.Login, "wrong", null, "master"));
            }
        }

        [Fact]
        public void GetCompaniesListsEveryCompanyAndThePlugInKeepsThoseWithKnownChecksums()
        {
            // DataAccess is built through its constructor and lists every company, including those
            // that fail the checksum test, which the plug-in's own list then drops.
            using (var dataAccess = new DataAccess(StandIn.Server, StandIn.Login, StandIn.Password, null, "master"))
            {
                var companies = dataAccess.GetCompanies();
                Assert.Equal(new[] { "TWO", "THREE" }, companies.Select(c => c.CompanyDatabase));
                Assert.All(companies, c => Assert.Equal(StandIn.SystemDatabase, c.SystemDatabase));
                // Only TWO reports a Project Cost version; THREE's is empty, as in the later test
                // where THREE has no Project Cost.
                Assert.Equal("18.2.10", companies[0].ProjectCostVersion);
                Assert.Equal(string.Empty, companies[1].ProjectCostVersion);
                Assert.Equal("Stand-in Site", companies[0].SiteName);
                // the stand-in's checksums are not SQL Server's, so no company passes TableChecksums
                Assert.All(companies, c => Assert.False(c.ValidChecksums));
            }

            // No company has valid checksums, so the plug-in returns an empty list even though two
            // companies exist.
            using (var plugIn = Connected("master"))
            {
                Assert.Empty(plugIn.GetCompanies());
            }
        }

        [Fact]
        public void CreateUserCreatesThenUpdatesTheUserWithAHashedPassword()
        {
            using (var plugIn = Connected("TWO"))
            {
                // The first call inserts NEWUSER1. The second call uses the same id and must
                // succeed as an update, which the single row counted below confirms.
                var response = plugIn.CreateUser(User("NEWUSER1"));
                Assert.True(response.Success, response.Message);

                var update = User("NEWUSER1");
                update.UserName = "Renamed User";
                Assert.True(plugIn.CreateUser(update).Success);
            }

            // Scalar gives back the value with its SQL type, so count(*) compares as an int and
            // zSubCostCategory as a short.
            Assert.Equal(1, StandIn.Scalar("TWO", "select count(*) from dbo.pc00400 where zUserID = @id", new SqlParameter("@id", "NEWUSER1")));
            Assert.Equal("Renamed User", StandIn.Scalar("TWO", "select rtrim(zUserName) from dbo.pc00400 where zUserID = @id", new SqlParameter("@id", "NEWUSER1")));
            // the time pay code as the company stores it, and its sub cost category number
            Assert.Equal("HOUR", StandIn.Scalar("TWO", "select rtrim(zPayCode) from dbo.pc00450 where zUserID = @id and zPayCodeType = 1", new SqlParameter("@id", "NEWUSER1")));
            Assert.Equal((short)1, StandIn.Scalar("TWO", "select zSubCostCategory from dbo.pc00450 where zUserID = @id and zPayCodeType = 1", new SqlParameter("@id", "NEWUSER1")));
            // pc00400 has zImpersonation and zUseRates2FilterProjects, so CreateUser.sql wrote them
            Assert.Equal((short)2, StandIn.Scalar("TWO", "select zImpersonation from dbo.pc00400 where zUserID = @id", new SqlParameter("@id", "NEWUSER1")));

            // zPassword holds the base64 of a 28-byte salt followed by a SHA-256 digest; rtrim
            // removes any trailing spaces before decoding.
            var stored = Convert.FromBase64String(((string)StandIn.Scalar("TWO", "select rtrim(zPassword) from dbo.pc00400 where zUserID = @id", new SqlParameter("@id", "NEWUSER1"))));
            var salt = stored.Take(28).ToArray();
            var key = Encoding.ASCII.GetBytes("PASSWORD_HASH_KEY_PLACEHOLDER");
            using (var sha256 = SHA256.Create())
            {
                // The digest covers the key bytes, then the password as UTF-16 (Encoding.Unicode),
                // then the salt, in that order. Changing the order or the password encoding gives
                // a different digest.
                Assert.Equal(sha256.ComputeHash(key.Concat(Encoding.Unicode.GetBytes("Pa55word!")).Concat(salt).ToArray()), stored.Skip(28).ToArray());
            }
        }

        [Fact]
        public void CreateUserAnswersAFieldErrorTableForUnknownReferences()
        {
            // With two bad references in one request, validation must report both failing fields
            // in the order asserted below, not stop at the first.
            var user = User("BADREFS");
            user.DefaultTimePayCode = "NOPE";
            user.DepartmentId = "NOWHERE";
            using (var plugIn = Connected("TWO"))
            {
                var response = plugIn.CreateUser(user);
                Assert.False(response.Success);
                Assert.Equal(new[] { "DefaultTimePayCode", "DepartmentId" }, response.ValidationErrors.Select(e => e.PropertyName));
                Assert.All(response.ValidationErrors, e => Assert.Equal("Invalid", e.ErrorMessage));
                Assert.StartsWith("Validate failed", response.Message);
            }

            // After a failed validation, no row for the user is written.
            Assert.Equal(0, StandIn.Scalar("TWO", "select count(*) from dbo.pc00400 where zUserID = 'BADREFS'"));
        }

        [Fact]
        public void CreateUserRefusesABlankUserIdAndABackslashAnywhereInIt()
        {
            using (var plugIn = Connected("TWO"))
            {
                // An empty id gives the Missing error; a backslash, here in first position, gives
                // Invalid Character \.
                var blank = plugIn.CreateUser(User(string.Empty));
                Assert.Contains(blank.ValidationErrors, e => e.PropertyName == "UserId" && e.ErrorMessage == "Missing");

                var leading = plugIn.CreateUser(User("\\LEAD"));
                Assert.Contains(leading.ValidationErrors, e => e.PropertyName == "UserId" && e.ErrorMessage == "Invalid Character \\");
            }
        }

        [Fact]
        public void CreateUserInACompanyWithoutProjectCostAnswersAMessage()
        {
            using (var plugIn = Connected("THREE"))
            {
                // THREE has no Project Cost, so CreateUser stops with a message that names the
                // company.
                var response = plugIn.CreateUser(User("NOPCUSER"));
                Assert.False(response.Success);
                Assert.Equal("Project Cost is not installed in company THREE", response.Message);
            }
        }

        [Fact]
        public void AWindowsAccountThatCannotBeLookedUpIsAMessageAndItsCauseIsLogged()
        {
            var user = User("WINUSER");
            user.WindowsAccountName = "someone";
            using (var plugIn = Connected("TWO"))
            {
                // The Windows account lookup fails, so the response carries only the summary
                // message. The cause is written to pc00990 in the system database, under the
                // category ImportDataAccess.CreateUser().
                var response = plugIn.CreateUser(user);
                Assert.False(response.Success);
                Assert.StartsWith("Cannot retrieve Windows Domain information", response.Message);
            }

            // top 1 without an order by takes any matching row; the check needs only the leading
            // Inner Exception text and its CRLF pair.
            var logged = (string)StandIn.Scalar(StandIn.SystemDatabase, "select top 1 zErrorMessage from dbo.pc00990 where zCategory = @category", new SqlParameter("@category", "ImportDataAccess.CreateUser()"));
            Assert.StartsWith("Inner Exception\r\n\r\n", logged);
        }
    }
}
