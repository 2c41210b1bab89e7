namespace FenlaVio.ProjectCost.CreateUsers
{
  using System;
  using System.CodeDom.Compiler;
  using System.Collections;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Reflection;
  using System.Runtime.Serialization;
  using System.ServiceModel;
  using System.ServiceModel.Activation;
  using System.Web.Configuration;
  using FenlaVio.ProjectCost.CreateUsers.Extensions;

  // App.cs

  /// <summary>
  /// Provides application wide services.
  /// </summary>
  public static class App
  {
    /// <summary>
    /// Gets the version number for the executing assembly.
    /// </summary>
    /// <value>
    /// The assembly file <see cref="Version">version</see> if available, <c>null</c> otherwise.
    /// </value>
    public static Version AssemblyFileVersion
    {
      get
      {
        Version fileVersion = null;
        try
        {
          FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
          fileVersion = new Version(fileVersionInfo.FileVersion);
        }
        catch
        {
        }
        return fileVersion;
      }
    }

    /// <summary>
    /// Gets the release date.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The release date is stored in an <see cref="AssemblyInformationalVersionAttribute" />. It is not available at
    /// compile time and should not be used for anything other than informative information.
    /// </para>
    /// </remarks>
    /// <value>
    /// The release date if the attribute was found, <c>string.Empty</c> otherwise.
    /// </value>
    public static string AssemblyReleaseDate
    {
      get
      {
        Assembly executingAssembly = Assembly.GetExecutingAssembly();
        if (executingAssembly != null)
        {
          var infoVersionAttributes = executingAssembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false) as AssemblyInformationalVersionAttribute[];
          if (infoVersionAttributes != null && infoVersionAttributes.Length > 0)
          {
            return infoVersionAttributes[0].InformationalVersion;
          }
        }
        return string.Empty;
      }
    }
  }

  // AppSettings.cs

  /// <summary>
  /// Provides methods to access application settings.
  /// </summary>
  internal static class AppSettings
  {
    #region Settings

    private const string ShowSqlPasswordInTraceSettingKey = "ShowPasswordInTrace";
    private const string SqlCommandTimeoutKey             = "SqlCommandTimeout";
    private const string SqlConnectionTcpOnlyKey          = "SqlConnectionTcpOnly";
    private const string SqlServerKey                     = "SqlServer";
    private const string SystemDatabaseKey                = "SystemDatabase";

    #endregion
    #region Setting Properties

    /// <summary>
    /// Gets whether the SQL password is shown in the trace.
    /// </summary>
    /// <value><c>true</c> if the SQL password is to be shown in the trace; <c>false</c> otherwise</value>
    public static bool ShowSqlPasswordInTrace
    {
      get
      {
        return WebConfigurationManager.AppSettings[ShowSqlPasswordInTraceSettingKey].ToBoolean(false);
      }
    }

    /// <summary>
    /// Gets the SQL timeout.
    /// </summary>
    /// <value>SQL timeout.</value>
    public static int SqlCommandTimeout
    {
      get
      {
        return WebConfigurationManager.AppSettings[SqlCommandTimeoutKey].ToInt(30);
      }
    }

    /// <summary>
    /// Gets whether the connection protocol is restricted to TCP.
    /// </summary>
    /// <value><c>true</c> if TCP is used for all SQL connections; <c>false</c> otherwise</value>
    public static bool SqlConnectionTcpOnly
    {
      get
      {
        return WebConfigurationManager.AppSettings[SqlConnectionTcpOnlyKey].ToBoolean(false);
      }
    }

    /// <summary>
    /// Gets the SQL server.
    /// </summary>
    /// <value>
    /// SQL server.
    /// </value>
    public static string SqlServer
    {
      get
      {
        string sqlServer = WebConfigurationManager.AppSettings[SqlServerKey];
        return sqlServer == null ? null : sqlServer.Trim();
      }
    }

    /// <summary>
    /// Gets the system database.
    /// </summary>
    /// <value>
    /// System database.
    /// </value>
    public static string SystemDatabase
    {
      get
      {
        string systemDatabase = WebConfigurationManager.AppSettings[SystemDatabaseKey];
        return systemDatabase == null ? null : systemDatabase.Trim();
      }
    }

    #endregion
  }

  // AssemblyProductVersion.cs

  /// <summary>
  /// An attribute for recording the Project Cost release that an assembly was built for.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly)]
  public sealed class AssemblyProductVersion : Attribute
  {
    #region Constructors

    /// <summary>
    /// This constructor takes the product (Project Cost) version: major, minor, build numbers and a beta specifier.
    /// </summary>
    /// <param name="productVersion"> The product (Project Cost) release version.</param>
    /// <remarks>
    /// <para>
    /// Unfortunately the Project Cost version uses major.minor.build allow a string based version.
    /// </para>
    /// </remarks>
    public AssemblyProductVersion(string productVersion)
    {
      ProductVersion = productVersion;
    }

    #endregion
    #region Properties

    /// <summary>
    /// Gets the <see cref="ProductVersion" />.
    /// </summary>
    /// <value>
    /// The Project Cost product version (release) that this assembly is built for. This value is not meant to be used for
    /// version comparison.
    /// </value>
    public string ProductVersion { get; private set; }

    #endregion
  }

  // Company.cs

  internal class Company
  {
    public Company(string companyDatabase, short companyId, string companyName, string projectCostVersion, string siteName, string systemDatabase, bool validChecksums)
    {
      CompanyDatabase = companyDatabase;
      CompanyId = companyId;
      CompanyName = companyName;
      ProjectCostVersion = projectCostVersion;
      SiteName = siteName;
      SystemDatabase = systemDatabase;
      ValidChecksums = validChecksums;
    }

    public string CompanyDatabase { get; private set; }
    
    public short CompanyId { get; private set; }
    
    public string CompanyName { get; private set; }
    
    public string ProjectCostVersion { get; private set; }
    
    public string SiteName { get; private set; }
    
    public string SystemDatabase { get; private set; }

    public bool ValidChecksums { get; private set; }
  }


  // CreateUserException.cs

  [Serializable]
  public class CreateUserException : Exception
  {
    #region Constructors

    public CreateUserException()
    {
    }

    public CreateUserException(string message)
      : base(message)
    {
    }

    public CreateUserException(string message, Exception innerException)
      : base(message, innerException)
    {
    }

    protected CreateUserException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    #endregion
  }

  
  // Sql.cs

  /// <summary>
  ///   A strongly-typed resource class, for looking up localized strings, etc.
  /// </summary>
  [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "16.0")]
  [DebuggerNonUserCode]
  internal static class Sql
  {
    // The cached Assembly.
    private static Assembly embeddedResourcesAssembly;

    // The cached ResourceManager.
    private static Hashtable embeddedResourcesTable;

    // The optional override directory.
    private static string overrideDirectory;

    /// <summary>
    ///   Gets the CreateUser SQL script.
    /// </summary>
    internal static string CreateUser
    {
      get
      {
        return GetString("CreateUser");
      }
    }

    /// <summary>
    ///   Gets the CreateUserLegacy SQL script.
    /// </summary>
    internal static string CreateUserLegacy
    {
      get
      {
        return GetString("CreateUserLegacy");
      }
    }

    /// <summary>
    ///   Gets the GetCommonRegistrationInfo SQL script.
    /// </summary>
    internal static string GetCommonRegistrationInfo
    {
      get
      {
        return GetString("GetCommonRegistrationInfo");
      }
    }

    /// <summary>
    ///   Gets the GetCompanies SQL script.
    /// </summary>
    internal static string GetCompanies
    {
      get
      {
        return GetString("GetCompanies");
      }
    }

    /// <summary>
    ///   Gets the GetDynamicsRegistration SQL script.
    /// </summary>
    internal static string GetDynamicsRegistration
    {
      get
      {
        return GetString("GetDynamicsRegistration");
      }
    }

    /// <summary>
    ///   Gets the GetProjectCostRegistration SQL script.
    /// </summary>
    internal static string GetProjectCostRegistration
    {
      get
      {
        return GetString("GetProjectCostRegistration");
      }
    }

    /// <summary>
    ///   Gets the SaveErrorLog SQL script.
    /// </summary>
    internal static string SaveErrorLog
    {
      get
      {
        return GetString("SaveErrorLog");
      }
    }

    /// <summary>
    ///   Gets the Validate SQL script.
    /// </summary>
    internal static string Validate
    {
      get
      {
        return GetString("Validate");
      }
    }

    /// <summary>
    ///   Determines whether the specified resource exists.
    /// </summary>
    /// <param name="resourceName">Name of the resource.</param>
    /// <returns>
    ///   <c>true</c> if the resource exists; otherwise, <c>false</c>.
    /// </returns>
    internal static bool Contains(string resourceName)
    {
      return EmbeddedResourcesTable().ContainsKey(resourceName);
    }

    /// <summary>
    ///   Gets the object of the specified resource name.
    /// </summary>
    /// <param name="resourceName">Name of the resource.</param>
    /// <returns>An object or <c>null</c> if the resource does not exist.</returns>
    internal static object GetObject(string resourceName)
    {
      string[] resourceInformation = EmbeddedResourcesTable()[resourceName] as string[];
      if (resourceInformation != null && resourceInformation.Length == 2)
      {
        if (resourceInformation[1] == "string")
        {
          return GetString(resourceName);
        }
        else
        {
          using (Stream resourceStream = GetStream(resourceInformation[0]))
          {
            if (resourceStream != null && resourceStream.Length > 0 && resourceStream.Length < int.MaxValue)
            {
              var buffer = new byte[resourceStream.Length];
              resourceStream.Read(buffer, 0, (int) resourceStream.Length);
              return buffer;
            }
          }
        }
      }
      return null;
    }

    /// <summary>
    ///   Gets a list of the resource names.
    /// </summary>
    /// <returns>A list of resources names.</returns>
    internal static IEnumerable<string> GetResourceNames()
    {
      foreach (string resourceName in EmbeddedResourcesTable().Keys)
      {
        yield return resourceName;
      }
    }

    /// <summary>
    ///   Gets a list of the embedded resource names and their value.
    /// </summary>
    /// <returns>A list of resources names and their object values.</returns>
    internal static IEnumerable<KeyValuePair<string, object>> GetResources()
    {
      foreach (string resourceName in GetResourceNames())
      {
        yield return new KeyValuePair<string, object>(resourceName, GetObject(resourceName));
      }
    }

    /// <summary>
    ///   Gets the string value of the specified resource.
    /// </summary>
    /// <param name="resourceName">Name of the resource.</param>
    /// <returns>A string or <c>null</c> if the resource does not exist.</returns>
    /// <exception cref="InvalidOperationException">
    ///   <paramref name="resourceName" /> was not found as a string.
    /// </exception>
    internal static string GetString(string resourceName)
    {
      string[] resourceInformation = EmbeddedResourcesTable()[resourceName] as string[];
      if (resourceInformation != null && resourceInformation.Length == 2)
      {
        if (resourceInformation[1] == "string")
        {
          using (Stream resourceStream = GetStream(resourceInformation[0]))
          {
            if (resourceStream != null)
            {
              using (var reader = new StreamReader(resourceStream))
              {
                return reader.ReadToEnd();
              }
            }
          }
        }
        else
        {
          throw new InvalidOperationException("Resource was of type '" + resourceInformation[1] + "' instead of String - call GetObject instead.");
        }
      }
      return null;
    }

    /// <summary>
    ///   Gets an enumeration of the lines of the resource specified.
    /// </summary>
    /// <param name="resourceName">Name of the resource.</param>
    /// <returns>An enumerable of lines in the resource or null if the resource name is not found.</returns>
    internal static IEnumerable<string> ReadLines(string resourceName)
    {
      string[] resourceInformation = EmbeddedResourcesTable()[resourceName] as string[];
      if (resourceInformation != null && resourceInformation.Length == 2)
      {
        using (Stream stream = GetStream(resourceInformation[0]))
        {
          if (stream != null)
          {
            using (var reader = new StreamReader(stream))
            {
              string line;
              while ((line = reader.ReadLine()) != null)
              {
                yield return line;
              }
            }
          }
        }
      }
    }

    /// <summary>
    ///   Sets the override directory for loading resources.
    /// </summary>
    /// <param name="directory">The override directory to scan first for resources.</param>
    /// <remarks>
    ///   If the specified directory exists, the resource manager will prefer files
    ///   in the directory over the files within this assembly.
    /// </remarks>
    internal static void SetOverrideDirectory(string directory)
    {
      overrideDirectory = directory;
    }

    /// <summary>
    ///   Returns the executing assembly and caches it.
    /// </summary>
    /// <returns>Assembly information.</returns>
    private static Assembly EmbeddedResourcesAssembly()
    {
      if (embeddedResourcesAssembly == null)
      {
        embeddedResourcesAssembly = Assembly.GetExecutingAssembly();
      }
      return embeddedResourcesAssembly;
    }

    /// <summary>
    ///   Returns a Hashtable that contains references to embedded resources and their types.
    /// </summary>
    /// <returns>An instance of Hashtable.</returns>
    private static Hashtable EmbeddedResourcesTable()
    {
      if (embeddedResourcesTable == null)
      {
        var v = new Hashtable();
        v.Add("CreateUser", new[] { "CreateUser.sql", "string" });
        v.Add("CreateUserLegacy", new[] { "CreateUserLegacy.sql", "string" });
        v.Add("GetCommonRegistrationInfo", new[] { "GetCommonRegistrationInfo.sql", "string" });
        v.Add("GetCompanies", new[] { "GetCompanies.sql", "string" });
        v.Add("GetDynamicsRegistration", new[] { "GetDynamicsRegistration.sql", "string" });
        v.Add("GetProjectCostRegistration", new[] { "GetProjectCostRegistration.sql", "string" });
        v.Add("SaveErrorLog", new[] { "SaveErrorLog.sql", "string" });
        v.Add("Validate", new[] { "Validate.sql", "string" });
        embeddedResourcesTable = v;
      }
      return embeddedResourcesTable;
    }

    /// <summary>
    ///   Returns a Stream of the file in the specified name.
    /// </summary>
    /// <param name="fileName">The name of the file.</param>
    /// <returns>A Stream object.</returns>
    private static Stream GetStream(string fileName)
    {
      if (!string.IsNullOrWhiteSpace(overrideDirectory) && Directory.Exists(overrideDirectory))
      {
        string fullPath = Path.Combine(overrideDirectory, fileName);
        if (File.Exists(fullPath))
        {
          return File.OpenRead(fullPath);
        }
      }
      return EmbeddedResourcesAssembly().GetManifestResourceStream("FenlaVio.ProjectCost.CreateUsers.Sql." + fileName);
    }
  }

  // TableChecksums.cs

  internal static class TableChecksums
  {
    #region Checksums

    private static readonly decimal[] Checksums00400 = new[]
                                                         {
                                                           4040696428M,
                                                           1433110261M
                                                         };

    private static readonly decimal[] Checksums00450 = new[]
                                                         {
                                                           3317594860M
                                                         };

    private static readonly decimal[] Checksums00920 = new[]
                                                         {
                                                           42089445M
                                                         };

    private static readonly decimal[] Checksums01400 = new[]
                                                         {
                                                           572431271M
                                                         };

    private static readonly decimal[] Checksums01410 = new[]
                                                         {
                                                           3482482428M
                                                         };

    #endregion
    #region Methods

    /// <summary>
    /// Validates the tables.
    /// </summary>
    /// <remarks>
    /// Checks the checksums for the tables specified against the known checksum values.
    /// </remarks>
    /// <param name="checksum00400">The 00400 table checksum.</param>
    /// <param name="checksum00450">The 00450 table checksum.</param>
    /// <param name="checksum00920">The 00920 table checksum.</param>
    /// <param name="checksum01400">The 01400 table checksum.</param>
    /// <param name="checksum01410">The 01410 table checksum.</param>
    /// <returns>
    /// <c>true</c> if the checksum for all tables was checked and all tables pass the checksum test, <c>false</c>
    /// otherwise.
    /// </returns>
    internal static bool ValidateTables(decimal checksum00400, decimal checksum00450, decimal checksum00920, decimal checksum01400, decimal checksum01410)
    {
      if (!Checksums00400.Contains(checksum00400))
      {
        return false;
      }
      if (!Checksums00450.Contains(checksum00450))
      {
        return false;
      }
      if (!Checksums00920.Contains(checksum00920))
      {
        return false;
      }
      if (!Checksums01400.Contains(checksum01400))
      {
        return false;
      }
      if (!Checksums01410.Contains(checksum01410))
      {
        return false;
      }
      return true;
    }

    #endregion
  }

  // UserError.cs

  public class UserError
  {
    public UserError(string propertyName, string propertyValue, string errorMessage)
    {
      ErrorMessage = errorMessage;
      PropertyName = propertyName;
      PropertyValue = propertyValue;
    }

    public string ErrorMessage { get; private set; }

    public string PropertyName { get; private set; }

    public string PropertyValue { get; private set; }
  }

  // CreateUsersService.cs

  [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
  [ServiceBehavior(Namespace = WcfNamespaces.ServiceNamespace)]
  [DesignerCategory("Code")]
  [ToolboxItem(false)]
  public class CreateUsersService : ICreateUsersService
  {
    #region ICreateUsersService Implementation

    public DataContracts.CreateUserResponse CreateUser(DataContracts.CreateUserRequest createUserRequest)
    {
      Log.Write("Start");

      if (createUserRequest == null)
      {
        throw new ArgumentNullException("createUserRequest");
      }

      try
      {
        var registration = new Registration(createUserRequest.SessionContext);
        if (registration.CreateUsersServiceRegistered)
        {
          using (var da = new DataAccess(createUserRequest.SessionContext))
          {
            try
            {
              Company company = da.GetCompanies()?.FirstOrDefault(c => string.Equals(c.CompanyDatabase, createUserRequest.SessionContext.CompanyId, StringComparison.OrdinalIgnoreCase));
              if (company == null)
              {
                return new DataContracts.CreateUserResponse("Company not found, unavailable or incorrect state");
              }
              if (!company.ValidChecksums)
              {
                return new DataContracts.CreateUserResponse("One or more tables fail checksum validation");
              }
              Collection<UserError> createUserErrors = da.CreateUser(createUserRequest);
              if (createUserErrors.Count == 0)
              {
                return new DataContracts.CreateUserResponse();
              }
              var errors = new Collection<DataContracts.CreateUserError>();
              foreach (UserError createUserError in createUserErrors)
              {
                errors.Add(new DataContracts.CreateUserError(createUserError.PropertyName, createUserError.PropertyValue, createUserError.ErrorMessage));
              }
              return new DataContracts.CreateUserResponse(errors);
            }
            catch (CreateUserException ex)
            {
              if (ex.InnerException != null)
              {
                Log.Warn("Inner Exception", ex.InnerException, da);
              }
              return new DataContracts.CreateUserResponse(ex.Message);
            }
          }
        }
        else
        {
          return new DataContracts.CreateUserResponse("Not Registered");
        }
      }
      catch (LogOnFailedException)
      {
        return new DataContracts.CreateUserResponse("Log On Failed");
      }
      catch (Exception ex)
      {
        Log.Warn("Unexpected Exception", ex);
        return new DataContracts.CreateUserResponse(ex.Message);
      }
      finally
      {
        Log.Write("End");
      }
    }

    #endregion
    #region Constructors

    public CreateUsersService()
    {
      Log.WriteAssemblyInfo();
    }

    #endregion
  }
}
