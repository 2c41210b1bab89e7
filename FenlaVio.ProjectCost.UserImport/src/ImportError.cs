using System.Linq;

namespace FenlaVio.ProjectCost.UserImport
{
  /// <summary>
  /// Stores all information related to an Import Error.
  /// </summary>
  public class ImportError
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="errorSource"><see cref="ErrorSource"/></param>
    /// <param name="rowNumber">Data row number</param>
    /// <param name="propertyName">Name of property with value</param>
    /// <param name="propertyValue">Value of property in error</param>
    /// <param name="errorMessage">Message explaining the error</param>
    public ImportError(ErrorSource errorSource, int rowNumber, string propertyName, string propertyValue, string errorMessage)
    {
      // No null checks here, but ImportErrors.ToString reads the lengths of PropertyName,
      // PropertyValue and ErrorMessage, so those must not be null when it runs.
      this.ErrorMessage = errorMessage;
      this.ErrorSource = errorSource;
      this.PropertyName = propertyName;
      this.PropertyValue = propertyValue;
      // Together with ErrorSource, this decides which report group the error appears in.
      this.RowNumber = rowNumber;
    }

    /// <summary>
    /// Gets message explaining the error
    /// </summary>
    public string ErrorMessage { get; private set; }

    /// <summary>
    /// Gets whether the error occurred when parsing (creating output from input) or writing (creating a file from output)
    /// </summary>
    public ErrorSource ErrorSource { get; private set; }

    /// <summary>
    /// Gets name of property with error
    /// </summary>
    public string PropertyName { get; private set; }

    /// <summary>
    /// Gets the value of property in error
    /// </summary>
    public string PropertyValue { get; private set; }

    /// <summary>
    /// Gets data row number
    /// </summary>
    public int RowNumber { get; private set; }
  }
}
