/*
 * Runs CreateUsersService.CreateUser through a shared Call helper that fixes every user field and
 * varies only the session context. It then checks the Success flag and the Message text of each
 * response.
 */
using FenlaVio.ProjectCost.CreateUsers;
using FenlaVio.ProjectCost.CreateUsers.DataContracts;
using Xunit;

namespace FenlaVio.ProjectCost.Tests
{
    /// <summary>
    /// The service's work on the SQL Server stand-in, with the settings of this project's App.config.
    /// </summary>
    public class ServiceTests
    {
        private static CreateUserResponse Call(SessionContext sessionContext)
        {
            return new CreateUsersService().CreateUser(new CreateUserRequest { SessionContext = sessionContext, UserId = "SVCUSER", UserName = "Service User", UserPassword = "Pa55word!", EmailAddress = string.Empty });
        }

        [Fact]
        public void TheServiceLogsOnWithTheSessionKeyAndTheRegistrationCheckRefuses()
        {
            // With the matching session key the log-on succeeds, so the refusal has to come from
            // the registration check and not from the log-on.
            var response = Call(new SessionContext { CompanyId = "TWO", Key = StandIn.ServiceKey });
            Assert.False(response.Success);
            Assert.Equal("Not Registered", response.Message);

            var wrongKey = Call(new SessionContext { CompanyId = "TWO", Key = "not the key" });
            Assert.False(wrongKey.Success);
            Assert.Equal("Log On Failed", wrongKey.Message);
        }

        [Fact]
        public void ARequestWithoutASessionContextAnswersTheErrorMessageWithoutItsStackTrace()
        {
            var response = Call(null);
            Assert.False(response.Success);
            // Comparing against a fresh ArgumentNullException's Message shows that the response
            // carries only the exception message, with no stack trace.
            Assert.Equal(new System.ArgumentNullException("sessionContext").Message, response.Message);
        }
    }
}
