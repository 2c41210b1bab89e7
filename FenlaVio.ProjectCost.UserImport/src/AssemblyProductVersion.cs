using System;

namespace FenlaVio.ProjectCost.UserImport
{
  /// <summary>
  /// Stores the ProductVersion passed in for the Assembly.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly)]
  public sealed class AssemblyProductVersion : Attribute
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="productVersion">Product version</param>
    public AssemblyProductVersion(string productVersion)
    {
      // Kept as passed, with no null or format check, so whatever text the attribute carries is
      // reported unchanged.
      this.ProductVersion = productVersion;
    }

    /// <summary>
    /// Gets the ProductVersion
    /// </summary>
    public string ProductVersion { get; private set; }
  }
}
