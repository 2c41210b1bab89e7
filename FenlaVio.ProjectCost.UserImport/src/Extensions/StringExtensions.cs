using System.Linq;

namespace FenlaVio.ProjectCost.UserImport.Extensions
{
  /// <summary>
  /// String helpers.
  /// </summary>
  internal static class StringExtensions
  {
    /// <summary>
    /// Joins the values that are not null or empty with the separator.
    /// </summary>
    internal static string JoinIgnoreEmtpy(string separator, params string[] values)
    {
      return string.Join(separator, values.Where(v => !string.IsNullOrEmpty(v)));
    }
  }
}
