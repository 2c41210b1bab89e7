using System;
using System.Linq;

namespace FenlaVio.ProjectCost.UserImport
{
  /// <summary>
  /// Stores the ImportUser type and DataAccess type in support of importing users.
  /// </summary>
  public class CreateUserApp
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="dataAccessType">DataAccess type (derived from DataAccessBase)</param>
    /// <param name="importUserType">ImportUser type (derived from UserBase)</param>
    /// <param name="name">Name of user type to be imported</param>
    /// <param name="productVersion">ProductVersion</param>
    public CreateUserApp(Type dataAccessType, Type importUserType, string name, string productVersion)
    {
      // The types are stored as given; nothing here checks that they derive from the documented
      // base types.
      this.DataAccessType = dataAccessType;
      this.ImportUserType = importUserType;
      this.Name = name;
      this.ProductVersion = productVersion;
    }

    /// <summary>
    /// Gets the DataAccess type (derived from DataAccessBase)
    /// </summary>
    public Type DataAccessType { get; private set; }

    /// <summary>
    /// Gets the ImportUser type (derived from UserBase)
    /// </summary>
    public Type ImportUserType { get; private set; }

    /// <summary>
    /// Gets name of user type to be imported
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    /// Gets the ProductVersion
    /// </summary>
    public string ProductVersion { get; private set; }

    /// <summary>
    /// Display text for a list entry; Name "Staff" and version "2.1" give "Staff  (2.1)", with two
    /// spaces.
    /// </summary>
    public override string ToString()
    {
      return this.Name + "  (" + this.ProductVersion + ")";
    }
  }
}
