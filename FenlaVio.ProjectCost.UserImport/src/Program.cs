/*
 * Entry point that checks for required libraries and finds plugin DLLs next to the executable
 * before starting the WPF App. Each DLL is first inspected reflection-only in a separate app
 * domain through AssemblyReflectionManager. A DLL that exports exactly one IDataAccess type and
 * exactly one IImportUser type is then loaded for real, and an IDataAccess instance is created to
 * read ProductVersion. The accepted pair is recorded in CreateUserApps. Startup ends with exit
 * code 1 and a message listing the problems when a library is missing or no plugin qualifies.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace FenlaVio.ProjectCost.UserImport
   {
   class Program
      {
       /// <summary>
       /// Filled by VerifyComponents before the application runs; the private setter means other
       /// classes can only read it.
       /// </summary>
       internal static Collection<CreateUserApp> CreateUserApps { get; private set; }

      [STAThread]
      static int Main(string[] args)
         {
         // Registered before VerifyComponents, so a reflection-only load that asks for this
         // executable's own assembly can be resolved from its file.
         AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += new ResolveEventHandler(CurrentDomain_ReflectionOnlyAssemblyResolve1);

         CreateUserApps = new Collection<CreateUserApp>();

         if (!VerifyComponents())
            {
            return 1;
            }
         try
            {
            App application = new App();
            application.InitializeComponent();
            // This handler does not set Handled, so a UI-thread exception is still rethrown out of
            // Run after its message box. It then reaches the catch below, and Main still returns
            // 0.
            application.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Dispatcher_UnhandledException);
            application.Run();
            }
         catch (Exception exception)
            {
            MessageBox.Show(exception.ToString());
            }
         return 0;
         }

      /// <summary>
      /// The module path with its extension replaced, so Tool.exe gives Tool.log.
      /// </summary>
      static internal string LogFile
         {
         get
            {
            return Path.ChangeExtension(typeof(Program).Module.FullyQualifiedName, "log");
            }
         }

      /// <summary>
      /// Uses an .ini extension, but ApplicationSettings reads and writes XML in this file.
      /// </summary>
      static internal string SettingsFile
         {
         get
            {
            return Path.ChangeExtension(typeof(Program).Module.FullyQualifiedName, "ini");
            }
         }

      static private Assembly CurrentDomain_TypeResolve(object sender, ResolveEventArgs args)
         {
         return null;
         }

      static private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
         {
         return null;
         }

      static private Assembly CurrentDomain_ReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args)
         {
         return null;
         }

      static void AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
         {
         MessageBox.Show(args.ExceptionObject.ToString());
         }

      private static void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
         {
         MessageBox.Show(args.Exception.ToString());
         }

      private static bool VerifyComponents()
         {
         // Each library is loaded reflection-only by simple name. Only FileNotFoundException is
         // collected as an error; any other load exception escapes VerifyComponents.
         string[] assemblies ={ "CsvHelper", "Xceed.Wpf.Toolkit" };

         StringBuilder errors = new StringBuilder();

         foreach (var assemblyName in assemblies)
            {
            try
               {
               Assembly.ReflectionOnlyLoad(assemblyName);
               }
            catch (FileNotFoundException)
               {
               errors.AppendLine(assemblyName + " assembly not found");
               }
            }

            // Every DLL in the executable's directory is examined, including the libraries listed
            // above; those are simply skipped unless they pass the test below.
            foreach (var fileInfo in new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).GetFiles("*.dll"))
               {
               using (var helper = new AssemblyReflectionManager())
                  {
                  // A file that cannot be loaded into the inspection domain is skipped without a
                  // message.
                  if (helper.LoadAssembly(fileInfo.FullName, "CreateUsersAppDomain") == false)
                     continue;
                  Func<Assembly, List<TypeData>> findDataAccessTypes = (assembly) =>
                  {
                     var types = assembly.GetExportedTypes();
                     var customTypes = new List<TypeData>();
                     // GetInterface matches by simple name, so an interface called IDataAccess in
                     // any namespace qualifies.
                     foreach (Type type in types.Where((t) => { return (t.GetInterface("IDataAccess") != null); }))
                        customTypes.Add(new TypeData(type.Assembly.Location, type.FullName));
                     return customTypes;
                  };
                  Func<Assembly, List<TypeData>> findImportUserTypes = (assembly) =>
                  {
                     var types = assembly.GetExportedTypes();
                     var customTypes = new List<TypeData>();
                     foreach (Type type in types.Where((t) => { return (t.GetInterface("IImportUser") != null); }))
                        customTypes.Add(new TypeData(type.Assembly.Location, type.FullName));
                     return customTypes;
                  };

                  try
                     {
                     var dataAccessList = helper.Reflect(fileInfo.FullName, findDataAccessTypes);
                     var importerList = helper.Reflect(fileInfo.FullName, findImportUserTypes);

                     // Zero or several matches of either kind skip the DLL silently.
                     if (dataAccessList.Count == 1 && importerList.Count == 1)
                        {
                        // The DLL is loaded into the main domain so that its types can be
                        // instantiated, and it stays loaded there.
                        Assembly assembly = Assembly.LoadFile(fileInfo.FullName);
                        var dataAccessType = assembly.ExportedTypes.First((a) => { return a.FullName == dataAccessList[0].ClassName; });
                        var importUserType = assembly.ExportedTypes.First((a) => { return a.FullName == importerList[0].ClassName; });

                        string productVersion;
                        // The instance exists only to read ProductVersion and is disposed at once.
                        // Activator.CreateInstance needs a public parameterless constructor.
                        using (var dataAccess = (IDataAccess)Activator.CreateInstance(dataAccessType))
                           {
                           productVersion = dataAccess.ProductVersion;
                           }
                        // The plugin's name is the file name without its extension, so Import.dll
                        // gives "Import". A blank ProductVersion excludes the DLL.
                        if (dataAccessType != null && importUserType != null && !String.IsNullOrWhiteSpace(productVersion))
                           CreateUserApps.Add(new CreateUserApp(dataAccessType, importUserType, Path.GetFileNameWithoutExtension(fileInfo.Name), productVersion));
                        }
                     }
                  catch (Exception)
                     {
                     }
                  // The inspection assembly and domain are released after each file, before the
                  // next DLL is examined.
                  helper.UnloadAssembly(fileInfo.FullName);
                  helper.UnloadDomain("CreateUsersAppDomain");
                  }
               }

            // Finding no qualifying plugin counts as an error, even when both libraries were
            // found.
            if (CreateUserApps.Count == 0)
               {
               errors.AppendLine("No Create User Apps found");
               }

         string errorsString = errors.ToString();
         // Startup continues only when no messages were collected.
         if (String.IsNullOrWhiteSpace(errorsString))
            return true;
         MessageBox.Show(errorsString, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
         return false;
         }

      /// <summary>
      /// Supplies this executable's assembly, in the reflection-only context, when asked for by its
      /// full name. Any other request returns null and fails to resolve.
      /// </summary>
      static private Assembly CurrentDomain_ReflectionOnlyAssemblyResolve1(object sender, ResolveEventArgs args)
         {
         if (args.Name == Assembly.GetExecutingAssembly().FullName)
            {
            return Assembly.ReflectionOnlyLoadFrom(Assembly.GetExecutingAssembly().Location);
            }
         return null;
         }

      }
   }
