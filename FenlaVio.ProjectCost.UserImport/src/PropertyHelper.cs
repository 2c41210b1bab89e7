using CsvHelper.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FenlaVio.ProjectCost.UserImport
{
  /// <summary>
  /// Provides access to the properties of a class.
  /// Used by the <see cref="DataAccessBase"/>.<see cref="DataAccessBase.GetHelper"/> method to implement
  /// the <see cref="ClassMap"/>'s property HeaderNames and accessors ReadingConvertingFunc and WritingConvertingFunc
  /// </summary>
  internal class PropertyHelper
  {
    private Dictionary<string, PropertyInfo> propertiesField;
    private Type type;
    private object obj;

    /// <summary>
    /// Constructor. Initializes an instance of the PropertyHelper class for a class of the given type.
    /// </summary>
    public PropertyHelper(Type type)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }

      this.type = type;

      this.propertiesField = new Dictionary<string, PropertyInfo>();
      // Only public instance properties declared on the type itself, writable, not indexed, and of
      // a value type or string; inherited ones are left out.
      foreach (var propertyInfo in (from property in this.type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)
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
    /// Gets the PropertyInfo for the property in the class named propertyName
    /// </summary>
    /// <param name="propertyName">Property name</param>
    /// <returns>Property for the class</returns>
    public PropertyInfo this[string propertyName]
    { get { return this.propertiesField[propertyName]; } }

    /// <summary>
    /// Create an Instance of the class
    /// </summary>
    /// <returns>An instance of the class</returns>
    public object CreateNew()
    {
      // Needs a public parameterless constructor; replaces the instance that SetProperty writes
      // to.
      this.obj = Activator.CreateInstance(this.type);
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
      // CreateNew must be called before any property is set.
      if (this.obj == null)
      {
        throw new InvalidOperationException("obj is null");
      }

      // An unknown name throws KeyNotFoundException from the dictionary.
      var property = this.propertiesField[propertyName];
      if (property == null)
      {
        throw new ArgumentException("Property not found", "propertyName");
      }
      else if (property.PropertyType == typeof(bool))
      {
        // Blank or whitespace-only text means false; the other types treat whitespace-only text as
        // a failed parse.
        if (string.IsNullOrWhiteSpace(value))
        {
          property.SetValue(this.obj, false);
          return true;
        }
        else
        {
          // Input is lowered but not trimmed, so " yes" matches neither list and the method
          // returns false.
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
          // Parsed with the current culture, so the same text can give different dates on
          // different machines.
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
          // Uses the current culture's decimal separator; "1,5" parses differently by culture.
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
        // Null becomes an empty string; whitespace is kept as given.
        property.SetValue(this.obj, value ?? string.Empty);
        return true;
      }
      else
      {
        // Any other value type, including enums and nullable types, throws here instead of
        // returning false.
        throw new NotSupportedException("Conversion to " + property.PropertyType.Name + " datatype not supported");
      }

      // False means text was given but could not be parsed; the property keeps its earlier value.
      return false;
    }

    /// <summary>
    /// Compared against lowered input, so entries must stay lower case.
    /// </summary>
    private static string[] falseValues = new string[] { "false", "no", "0" };
    private static string[] trueValues = new string[] { "true", "yes", "1" };
  }
}
