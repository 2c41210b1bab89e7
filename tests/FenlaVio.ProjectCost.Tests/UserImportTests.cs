/*
 * Checks, outside WPF, the plug-in discovery and the settings store that the UserImport program
 * rests on. The discovery test loads the CreateUsers assembly into a separately named AppDomain
 * and filters its exported types by interface name. It unloads that domain before confirming the
 * current domain never loaded the assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FenlaVio.ProjectCost.CreateUsers.UserImport;
using FenlaVio.ProjectCost.UserImport;
using Xunit;

namespace FenlaVio.ProjectCost.Tests
{
    /// <summary>
    /// What the UserImport program rests on outside WPF.
    /// </summary>
    public class UserImportTests
    {
        [Fact]
        public void PlugInDiscoveryFindsTheOneDataAccessAndTheOneImportUserTypeOfTheCreateUsersDll()
        {
            var path = typeof(ImportDataAccess).Assembly.Location;
            using (var helper = new AssemblyReflectionManager())
            {
                Assert.True(helper.LoadAssembly(path, "CreateUsersAppDomain"));
                // GetInterface matches on the interface's name string, so the filter needs no
                // reference to the interface type itself.
                Func<Assembly, List<TypeData>> dataAccess = assembly => assembly.GetExportedTypes().Where(t => t.GetInterface("IDataAccess") != null).Select(t => new TypeData(t.Assembly.Location, t.FullName)).ToList();
                Func<Assembly, List<TypeData>> importUser = assembly => assembly.GetExportedTypes().Where(t => t.GetInterface("IImportUser") != null).Select(t => new TypeData(t.Assembly.Location, t.FullName)).ToList();

                Assert.Equal(new[] { typeof(ImportDataAccess).FullName }, helper.Reflect(path, dataAccess).Select(t => t.ClassName));
                Assert.Equal(new[] { typeof(CreateUserRequest).FullName }, helper.Reflect(path, importUser).Select(t => t.ClassName));
                Assert.True(helper.UnloadDomain("CreateUsersAppDomain"));
            }

            // the plug-in's types were only looked at in the other domain
            Assert.DoesNotContain(AppDomain.CurrentDomain.ReflectionOnlyGetAssemblies(), a => a.Location == path);
        }

        [Fact]
        public void ApplicationSettingsSavesAValueAndReadsItBack()
        {
            // This must run before ApplicationSettings is touched, so that a request for
            // PresentationFramework resolves to this test assembly.
            WpfAbsent.Register();
            // File.Delete does not throw when the file is absent, so this gives an empty starting
            // value whether or not a previous run left a file behind.
            File.Delete(Program.SettingsFile);
            Assert.Equal(string.Empty, ApplicationSettings.SqlServer);

            ApplicationSettings.SqlServer = "sqlhost,1433";
            ApplicationSettings.SqlLoginId = "importer";

            Assert.Equal("sqlhost,1433", ApplicationSettings.SqlServer);
            Assert.Equal("importer", ApplicationSettings.SqlLoginId);
            File.Delete(Program.SettingsFile);
        }
    }
}
