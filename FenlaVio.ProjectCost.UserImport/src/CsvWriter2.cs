using CsvHelper;
using System;
using System.IO;

namespace FenlaVio.ProjectCost.UserImport
{
  /// <summary>
  /// This class implements some of the CsvHelper.CsvWriter methods to write headers and fields into a csv file
  /// so it can be used as a template csv/excel file for writing data.
  /// </summary>
  internal class CsvWriter2 : CsvHelper.CsvWriter
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="writer"><see cref="TextWriter"/></param>
    public CsvWriter2(TextWriter writer) : base(writer)
    {
      // Row counts rows written through this class, header included; it ignores rows written by
      // calling base methods directly.
      this.Row = 0;
    }

    /// <summary>
    /// Gets whether the Header has been written.
    /// </summary>
    public bool HeaderWritten { get; private set; }

    /// <summary>
    /// Gets current row number (0-based) (NOTE: not Excel row number)
    /// </summary>
    public int Row { get; private set; }

    /// <summary>
    /// Writes the Header Fields, then goes to the Next line.
    /// </summary>
    /// <param name="fields">Header fields</param>
    public void WriteHeaderFields(string[] fields)
    {
      // The header must be written first and only once.
      if (this.HeaderWritten)
      {
        throw new InvalidOperationException("Header has already been written");
      }
      else if (fields == null)
      {
        throw new ArgumentNullException("fields");
      }

      // Set before writing, so a failed header write still blocks a second attempt.
      this.HeaderWritten = true;
      this.WriteRow(fields);
    }

    /// <summary>
    /// Writes a set of fields, then goes to the Next line.
    /// </summary>
    /// <param name="fields">A set of fields</param>
    public void WriteFields(string[] fields)
    {
      // Data rows are refused until the header row exists, keeping the template's columns first.
      if (!this.HeaderWritten)
      {
        throw new InvalidOperationException("Header has not been written yet");
      }
      else if (fields == null)
      {
        throw new ArgumentNullException("fields");
      }

      this.WriteRow(fields);
    }

    private void WriteRow(string[] fields)
    {
      foreach (var field in fields)
      {
        this.WriteField(field);
      }

      // After the header and two data rows, Row is 3.
      this.Row++;
      this.NextRecord();
    }
  }
}
