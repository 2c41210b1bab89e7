/*
 * WPF value converter that uses the bound value's string form as a key into a ResourceDictionary
 * passed as the ConverterParameter. If the key is absent, it falls back to the dictionary's
 * "default" entry.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace FenlaVio.ProjectCost.UserImport
{
  /// <summary>
  /// Converter to convert a key to a reference in a <see cref="ResourceDictionary"/>
  /// </summary>
  [DebuggerStepThrough()]
  internal class ResourceDictionaryConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value != null)
      {
        var key = value.ToString();
        var resourceDictionary = parameter as ResourceDictionary;
        if (resourceDictionary != null)
        {
          if (resourceDictionary.Contains(key))
          {
            var item = resourceDictionary[key];
            // IsSubclassOf does not cover interfaces, so an item that only implements an interface
            // targetType is rejected. When the key exists but its type mismatches, the default
            // entry is not tried.
            if (item.GetType() == targetType || item.GetType().IsSubclassOf(targetType))
            {
              return item;
            }
          }
          else if (resourceDictionary.Contains("default"))
          {
            var item = resourceDictionary["default"];
            if (item.GetType() == targetType || item.GetType().IsSubclassOf(targetType))
            {
              return item;
            }
          }
        }
      }

      // UnsetValue makes the binding use its fallback value, which covers a null value, a missing
      // dictionary or no usable entry.
      return DependencyProperty.UnsetValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Only one-way binding is supported.
      throw new NotImplementedException();
    }
  }
}
