using System;

namespace FenlaVio.ProjectCost.UserImport
{
  /// <summary>
  /// Used to pass Assembly pathname and Class name across AppDomain boundaries.
  /// </summary>
  [Serializable]
  public class TypeData
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="assemblyPath">Assembly pathname</param>
    /// <param name="className">class name</param>
    public TypeData(string assemblyPath, string className)
    {
      // The class is Serializable, so instances are copied by value into another AppDomain, and
      // both property backing fields travel with the copy.
      this.AssemblyPath = assemblyPath;
      this.ClassName = className;
    }

    /// <summary>
    /// Gets the Assembly pathname
    /// </summary>
    public string AssemblyPath { get; private set; }

    /// <summary>
    /// Gets the class name
    /// </summary>
    public string ClassName { get; private set; }
  }
}
