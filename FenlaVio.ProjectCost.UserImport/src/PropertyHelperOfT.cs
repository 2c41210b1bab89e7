using CsvHelper;
using CsvHelper.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FenlaVio.ProjectCost.UserImport
{
  /// <summary>
  /// Provides easy access to the read/write (e.g. "set") properties of a class, where read/write means public and not static, and not indexed.
  /// Used by the <see cref="UserBase"/>.<see cref="UserBase.Aggregator"/> method to implement
  /// the <see cref="ClassMap"/>'s ConfigKey and accessors HeaderNames, ReadingConvertingFunc and WritingConvertingFunc. It could also be used
  /// by the parse and export methods derived classes based on the imported data type (Classes or DataSets) to build an object
  /// from the data (CSV or Excel).
  /// </summary>
  /// <typeparam name="T">Class of property to manage</typeparam>
  internal class PropertyHelper<T> where T : class
  {
    private Dictionary<string, PropertyInfo> propertiesField;
    private T obj;

    /// <summary>
    /// Constructor. Initializes an instance of the PropertyHelper class for class of type T.
    /// </summary>
    public PropertyHelper()
    {
      this.propertiesField = new Dictionary<string, PropertyInfo>();
      // Selects public, non-static, writable, non-indexed properties declared on T itself whose
      // type is a value type or string; inherited properties are excluded.
      foreach (var propertyInfo in (from property in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)
                                    where (property.PropertyType.IsValueType || property.PropertyType == typeof(string)) && property.CanWrite && property.GetIndexParameters().Length == 0
                                    orderby property.Name.ToLowerInvariant()
                                    select property))
      {
        this.propertiesField.Add(propertyInfo.Name, propertyInfo);
      }
    }

    /// <summary>
    /// Gets the Properties of the class to set or use to determine how to set
    /// </summary>
    public IEnumerable<string> Properties
    { get { return this.propertiesField.Select(p => p.Key); } }

    /// <summary>
    /// Gets the PropertyInfo for the property in the class of type, T, named propertyName
    /// </summary>
    /// <param name="propertyName">Property name</param>
    /// <returns>Property for the class</returns>
    public PropertyInfo this[string propertyName]
    { get { return this.propertiesField[propertyName]; } }

    /// <summary>
    /// Create an Instance of class T
    /// </summary>
    /// <returns>An instance of the class</returns>
    public T CreateNew()
    {
      // T must have a public parameterless constructor, otherwise this throws; each call replaces
      // the target of SetProperty.
      this.obj = Activator.CreateInstance<T>();
      return this.obj;
    }

    /// <summary>
    /// Sets the appropriate property in this class instance, based on PropertyInfo.PropertyType, to the value parsed from the string value.
    /// </summary>
    /// <param name="propertyName">Property Name</param>
    /// <param name="value">String value of property</param>
    /// <returns>True if property was set, otherwise false</returns>
    public bool SetProperty(string propertyName, string value)
    {
      // CreateNew has to run first, since values are written to the instance it made.
      if (this.obj == null)
      {
        throw new InvalidOperationException("obj is null");
      }

      // Asking for a name that is not in the dictionary throws KeyNotFoundException.
      var property = this.propertiesField[propertyName];
      if (property == null)
      {
        throw new ArgumentException("Property not found", "propertyName");
      }
      else if (property.PropertyType == typeof(bool))
      {
        // Whitespace-only counts as false for bool only; numeric and date types reject it as
        // unparseable.
        if (string.IsNullOrWhiteSpace(value))
        {
          property.SetValue(this.obj, false);
          return true;
        }
        else
        {
          // Matching is case-insensitive but untrimmed, so "Yes " is not recognised and false is
          // returned.
          if (falseValues.Contains(value.ToLowerInvariant()))
          {
            property.SetValue(this.obj, false);
            return true;
          }
          else if (trueValues.Contains(value.ToLowerInvariant()))
          {
            property.SetValue(this.obj, true);
            return true;
          }
        }
      }
      else if (property.PropertyType == typeof(DateTime))
      {
        if (string.IsNullOrEmpty(value))
        {
          property.SetValue(this.obj, default(DateTime));
          return true;
        }
        else
        {
          DateTime dt;
          // Current-culture parsing: "03/04/2020" is read as March or April depending on the
          // machine.
          if (DateTime.TryParse(value, out dt))
          {
            property.SetValue(this.obj, dt);
            return true;
          }
        }
      }
      else if (property.PropertyType == typeof(decimal))
      {
        if (string.IsNullOrEmpty(value))
        {
          property.SetValue(this.obj, 0M);
          return true;
        }
        else
        {
          decimal d;
          // Current culture decides whether "." or "," is the decimal separator.
          if (decimal.TryParse(value, out d))
          {
            property.SetValue(this.obj, d);
            return true;
          }
        }
      }
      else if (property.PropertyType == typeof(int))
      {
        if (string.IsNullOrEmpty(value))
        {
          property.SetValue(this.obj, 0);
          return true;
        }
        else
        {
          int i;
          if (int.TryParse(value, out i))
          {
            property.SetValue(this.obj, i);
            return true;
          }
        }
      }
      else if (property.PropertyType == typeof(short))
      {
        if (string.IsNullOrEmpty(value))
        {
          property.SetValue(this.obj, (short)0);
          return true;
        }
        else
        {
          short s;
          if (short.TryParse(value, out s))
          {
            property.SetValue(this.obj, s);
            return true;
          }
        }
      }
      else if (property.PropertyType == typeof(string))
      {
        // Null is stored as an empty string.
        property.SetValue(this.obj, value ?? string.Empty);
        return true;
      }
      else
      {
        // Types that pass the constructor's filter but lack a branch here, such as long or
        // Nullable<int>, throw.
        throw new NotSupportedException("Conversion to " + property.PropertyType.Name + " datatype not supported");
      }

      // Reached only when non-empty text failed to parse; the property is left unchanged.
      return false;
    }

    /// <summary>
    /// These must stay lower case because input is lowered before lookup.
    /// </summary>
    private static string[] falseValues = new string[] { "false", "no", "0" };
    private static string[] trueValues = new string[] { "true", "yes", "1" };
  }
}
