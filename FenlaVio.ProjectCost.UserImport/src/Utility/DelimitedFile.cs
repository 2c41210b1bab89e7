using System.IO;
using System.Linq;

namespace FenlaVio.ProjectCost.UserImport.Utility
{
  /// <summary>
  /// Works out how a delimited text file separates its fields.
  /// </summary>
  internal static class DelimitedFile
  {
    /// <summary>
    /// Looks at the first lines of the file and returns the candidate found most often that
    /// appears the same number of times on each of them, or null when none does.
    /// </summary>
    /// <param name="pathname">File to look at</param>
    /// <param name="linesToCheck">Number of lines to look at</param>
    /// <param name="candidates">Delimiters to choose from</param>
    /// <returns>The delimiter, or null</returns>
    internal static char? DetectDelimiter(string pathname, int linesToCheck, char[] candidates)
    {
      var lines = File.ReadLines(pathname).Take(linesToCheck).ToList();
      char? delimiter = null;
      int delimiterCount = 0;
      foreach (var candidate in candidates)
      {
        var counts = lines.Select(l => l.Count(c => c == candidate)).Distinct().ToList();
        if (counts.Count == 1 && counts[0] > delimiterCount)
        {
          delimiter = candidate;
          delimiterCount = counts[0];
        }
      }

      return delimiter;
    }
  }
}
