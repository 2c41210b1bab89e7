using System;
using System.IO;
using System.Text;

namespace FenlaVio.ProjectCost.UserImport
{
  internal static class Log
  {
    internal static void Delete()
    {
      // No error when the log file is absent.
      if (File.Exists(Program.LogFile))
      {
        File.Delete(Program.LogFile);
      }
    }

    internal static void Write(string logEntryText)
    {
      // note: always Open an existing log file or create a new log file; never overwrite an existing log file.
      using (var sw = new StreamWriter(Program.LogFile, true, Encoding.UTF8))
      {
        sw.WriteLine(string.Format("======== {0:yyyy-MM-dd HH:mm:ss} ========", DateTime.Now));
        using (var sr = new StringReader(logEntryText))
        {
          string line;
          while ((line = sr.ReadLine()) != null)
          {
            // Each entry is a local-time header, then lines indented two spaces, then a blank
            // line.
            sw.WriteLine("  " + line);
          }
        }

        sw.WriteLine();
      }
    }
  }
}
