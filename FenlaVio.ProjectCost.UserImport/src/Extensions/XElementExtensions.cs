using System;
using System.Linq;
using System.Xml.Linq;

namespace FenlaVio.ProjectCost.UserImport.Extensions
{
  /// <summary>
  /// XElement helpers.
  /// </summary>
  internal static class XElementExtensions
  {
    /// <summary>
    /// Gets the text of the first child element with the given name, or null when there is none.
    /// </summary>
    internal static string GetChildTextValue(this XElement element, string name, bool caseSensitive)
    {
      var comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
      return element.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, name, comparison))?.Value;
    }
  }
}
