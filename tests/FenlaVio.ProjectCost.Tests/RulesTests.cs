/*
 * Checks the rules of the CreateUsers and UserImport code that need no database: table checksum
 * validation, decimal place counting, the text of import responses and error reports, parsing
 * strings into request properties, and the CSV writer. Every test builds its inputs from literals
 * and checks the exact result.
 */
using System;
using System.IO;
using FenlaVio.ProjectCost.CreateUsers;
using FenlaVio.ProjectCost.CreateUsers.Extensions;
using FenlaVio.ProjectCost.UserImport;
using Xunit;
using ImportCreateUserError = FenlaVio.ProjectCost.CreateUsers.UserImport.CreateUserError;
using ImportCreateUserRequest = FenlaVio.ProjectCost.CreateUsers.UserImport.CreateUserRequest;
using ImportCreateUserResponse = FenlaVio.ProjectCost.CreateUsers.UserImport.CreateUserResponse;

namespace FenlaVio.ProjectCost.Tests
{
    /// <summary>
    /// The rules that need no server.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void TableChecksumsPassOnlyWhenEveryTableIsKnown()
        {
            // ValidateTables takes five checksums. The first two lines show two different first
            // values that are both accepted with the same other four. The last two show that one
            // unknown value, in the first or the last position, is enough to fail.
            Assert.True(TableChecksums.ValidateTables(4040696428M, 3317594860M, 42089445M, 572431271M, 3482482428M));
            Assert.True(TableChecksums.ValidateTables(1433110261M, 3317594860M, 42089445M, 572431271M, 3482482428M));
            Assert.False(TableChecksums.ValidateTables(1M, 3317594860M, 42089445M, 572431271M, 3482482428M));
            Assert.False(TableChecksums.ValidateTables(4040696428M, 3317594860M, 42089445M, 572431271M, 1M));
        }

        [Fact]
        public void DecimalPlacesCountsDigitsAfterThePointOnly()
        {
            // The sign and the digits before the point do not count, and trailing zeros after it
            // are dropped: 1.50m gives 1. Leading zeros after the point do count, so 0.0001m gives
            // 4.
            Assert.Equal(3, (-12.345m).DecimalPlaces());
            Assert.Equal(0, 7m.DecimalPlaces());
            Assert.Equal(1, 1.50m.DecimalPlaces());
            Assert.Equal(4, 0.0001m.DecimalPlaces());
        }

        [Fact]
        public void TheImportResponseListsFieldErrorsInATable()
        {
            // The second error has a null value, which prints as blank space in the Value column.
            var response = new ImportCreateUserResponse(new[]
            {
                new ImportCreateUserError("DepartmentId", "NOWHERE", "Invalid"),
                new ImportCreateUserError("UserId", null, "Missing"),
            });

            Assert.False(response.Success);
            // Each column is as wide as its longest entry or header, with two spaces between
            // columns: Property is 12 wide for DepartmentId, Value 7 for NOWHERE, and Error 7 for
            // Invalid. The dashes follow those widths, and the last column gets no padding.
            Assert.Equal(
                "Validate failed" + Environment.NewLine + Environment.NewLine +
                "Property      Value    Error" + Environment.NewLine +
                "------------  -------  -------" + Environment.NewLine +
                "DepartmentId  NOWHERE  Invalid" + Environment.NewLine +
                "UserId                 Missing" + Environment.NewLine,
                response.Message);
            // A response built with no errors counts as a success.
            Assert.True(new ImportCreateUserResponse().Success);
        }

        [Fact]
        public void ImportErrorsGroupByRowAndSource()
        {
            // With no errors, the report is a single No Errors line.
            Assert.Equal("No Errors" + Environment.NewLine, new ImportErrors().ToString());

            var errors = new ImportErrors();
            errors.Add(ErrorSource.ImportRow, 2, "UserId", "x", "Conversion failed");
            errors.Add(ErrorSource.CreateUser, 3, "n/a", "n/a", "Login failed");
            errors.Add(ErrorSource.ImportRow, 2, "Email", "y", "Bad");

            // Errors are printed in blocks by row and source, so the second row-2 ImportRow error
            // joins the first block even though a CreateUser error was added between them. Unlike
            // the response table, every column here, the last included, is padded to its widest
            // entry: Error is padded to the 17 characters of Conversion failed.
            var lines = errors.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal("Row: 2, Error Source: ImportRow", lines[0]);
            Assert.Equal("  Property Name  Property Value  Error            ", lines[1]);
            Assert.Equal("  UserId         x               Conversion failed", lines[3]);
            Assert.Equal("  Email          y               Bad              ", lines[4]);
            Assert.Equal("Row: 3, Error Source: CreateUser", lines[6]);
        }

        [Fact]
        public void SetPropertyParsesEachTypeAndReportsWhatItCannot()
        {
            // SetProperty acts on the object made by CreateNew, so calling it before CreateNew
            // throws InvalidOperationException; every later call changes user.
            var helper = new PropertyHelper(typeof(ImportCreateUserRequest));
            Assert.Throws<InvalidOperationException>(() => helper.SetProperty("UserId", "a"));
            var user = (ImportCreateUserRequest)helper.CreateNew();

            // A boolean takes Yes as true and blank as false, and returns false, without throwing,
            // for text such as maybe. A blank decimal becomes 0 and a null string becomes empty,
            // while an unparsable decimal or date returns false.
            Assert.True(helper.SetProperty("AllowExpenseEntry", "Yes"));
            Assert.True(user.AllowExpenseEntry);
            Assert.True(helper.SetProperty("AllowExpenseEntry", " "));
            Assert.False(user.AllowExpenseEntry);
            Assert.False(helper.SetProperty("AllowExpenseEntry", "maybe"));
            Assert.False(helper.SetProperty("DefaultTimePayCodeCostRate", "12,x"));
            Assert.True(helper.SetProperty("DefaultTimePayCodeCostRate", string.Empty));
            Assert.Equal(0m, user.DefaultTimePayCodeCostRate);
            Assert.False(helper.SetProperty("DefaultTimePayCodeRateEffectiveDate", "not a date"));
            Assert.True(helper.SetProperty("UserName", null));
            Assert.Equal(string.Empty, user.UserName);
        }

        [Fact]
        public void CsvWriter2WritesTheHeaderOnceThenRowsAndCountsThem()
        {
            var text = new StringWriter();
            // The header must come before any row and can be written only once. Row counts the
            // header as row 1, so one data row makes it 2, and a field that holds a comma is
            // quoted.
            using (var writer = new CsvWriter2(text))
            {
                Assert.Throws<InvalidOperationException>(() => writer.WriteFields(new[] { "a" }));
                writer.WriteHeaderFields(new[] { "UserId", "UserName" });
                Assert.Throws<InvalidOperationException>(() => writer.WriteHeaderFields(new[] { "UserId" }));
                writer.WriteFields(new[] { "A1", "Smith, Ann" });
                Assert.Equal(2, writer.Row);
                Assert.True(writer.HeaderWritten);
            }

            Assert.Equal("UserId,UserName" + Environment.NewLine + "A1,\"Smith, Ann\"" + Environment.NewLine, text.ToString());
        }
    }
}
