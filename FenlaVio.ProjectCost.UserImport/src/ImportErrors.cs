/*
 * Collects ImportError records and renders them as a plain-text report. Errors are grouped by
 * error source and row, and the three columns are sized to fit their longest entry.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace FenlaVio.ProjectCost.UserImport
{
  /// <summary>
  /// A collection of <see cref="ImportError"/>'s
  /// </summary>
  public class ImportErrors : Collection<ImportError>
  {
    /// <summary>
    /// Creates and adds an <see cref="ImportError"/> to the collection
    /// </summary>
    /// <param name="errorSource"><see cref="ErrorSource"/></param>
    /// <param name="rowNumber"><see cref="ImportError.RowNumber"/></param>
    /// <param name="propertyName"><see cref="ImportError.PropertyName"/></param>
    /// <param name="propertyValue"><see cref="ImportError.PropertyValue"/></param>
    /// <param name="errorMessage"><see cref="ImportError.ErrorMessage"/></param>
    public void Add(ErrorSource errorSource, int rowNumber, string propertyName, string propertyValue, string errorMessage)
    {
      this.Add(new ImportError(errorSource, rowNumber, propertyName, propertyValue, errorMessage));
    }

    /// <summary>
    /// Formats the <see cref="ImportError"/>'s into an output string
    /// </summary>
    /// <returns>Formated string of all <see cref="ImportError"/>'s</returns>
    public override string ToString()
    {
      var sb = new StringBuilder();

      if (this.Count > 0)
      {
        var propertyNameHeader = "Property Name";
        var propertyValueHeader = "Property Value";
        var errorHeader = "Error";

        // Each width is the longer of the longest value and the header. For example, if the
        // longest property name has 8 characters, the 13-character "Property Name" header sets the
        // width to 13.
        var propertyNameMaxLength = Math.Max(this.Max(c => c.PropertyName.Length), propertyNameHeader.Length);
        var propertyValueMaxLength = Math.Max(this.Max(c => c.PropertyValue.Length), propertyValueHeader.Length);
        var errorMaxLength = Math.Max(this.Max(c => c.ErrorMessage.Length), errorHeader.Length);

        // Doubled braces survive formatting as literal braces. With widths 13, 14 and 20 this
        // gives "  {0,-13}  {1,-14}  {2,-20}", which left-aligns and pads each column.
        var elementFormat = string.Format("  {{0,-{0}}}  {{1,-{1}}}  {{2,-{2}}}", propertyNameMaxLength, propertyValueMaxLength, errorMaxLength);

        // A group is one error source and row. The groups appear in the order each key first
        // occurs, and every group repeats the column headers and the dashed underline.
        foreach (var errorGroup in from g in this group g by new { g.ErrorSource, g.RowNumber })
        {
          sb.AppendFormat("Row: {0}, Error Source: {1}", errorGroup.Key.RowNumber, errorGroup.Key.ErrorSource).AppendLine();

          sb.AppendFormat(elementFormat, propertyNameHeader, propertyValueHeader, errorHeader).AppendLine();
          sb.AppendFormat(elementFormat,
            new string('-', propertyNameMaxLength),
            new string('-', propertyValueMaxLength),
            new string('-', errorMaxLength)).AppendLine();

          foreach (var error in errorGroup)
          {
            sb.AppendFormat(elementFormat, error.PropertyName, error.PropertyValue, error.ErrorMessage).AppendLine();
          }

          sb.AppendLine();
        }
      }
      else
      {
        // An empty collection produces only this line.
        sb.AppendLine("No Errors");
      }

      return sb.ToString();
    }
  }
}
