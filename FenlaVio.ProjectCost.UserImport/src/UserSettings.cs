/*
 * Persists per-user settings, currently a list of window settings, as XML under the local
 * application data folder. Get deserializes the file, or returns fresh defaults when the file is
 * missing or unreadable. Save serializes the whole object and replaces the file. Both methods
 * swallow every exception, so a failed read leaves the program on defaults and a failed write
 * simply saves nothing.
 */
using FenlaVio.ProjectCost.UserImport.Utility;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace FenlaVio.ProjectCost.UserImport
{
  /// <summary>
  /// Used to persist information inbetween program invokes
  /// </summary>
  [XmlRoot]
  public class UserSettings
  {
    private const string CompanyFolderName = "FenlaVio";
    private const string ProductFolderName = "UserImport";
    private const string UserSettingsFilename = "UserSettings.xml";
    /// <summary>
    /// Per-user local application data, ending in FenlaVio\UserImport\UserSettings.xml.
    /// </summary>
    private static readonly string UserSettingsPathname = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
      CompanyFolderName, ProductFolderName, UserSettingsFilename);

    /// <summary>
    /// Constructor
    /// </summary>
    public UserSettings()
    {
      // Ensures a new or deserialized instance never starts with a null list. The serializer runs
      // this constructor before it fills properties.
      this.Windows = new Collection<WindowSetting>();
    }

    /// <summary>
    /// These names fix the file layout as a Windows element holding Window elements. Renaming them
    /// stops existing files from loading into this list.
    /// </summary>
    [XmlArray(ElementName = "Windows")]
    [XmlArrayItem(ElementName = "Window")]
    public Collection<WindowSetting> Windows { get; set; }

    /// <summary>
    /// Gets saved Settings, or if no settings are saved, defaults.
    /// </summary>
    /// <returns>Settings</returns>
    public static UserSettings Get()
    {
      try
      {
        if (File.Exists(UserSettingsPathname))
        {
          var serializer = new XmlSerializer(typeof(UserSettings));
          using (var stream = File.OpenRead(UserSettingsPathname))
          {
            // Malformed or incompatible XML throws here and is caught, so the caller gets defaults
            // instead.
            return (UserSettings)serializer.Deserialize(stream);
          }
        }
      }
      catch
      {
        // ignore
      }

      return new UserSettings();
    }

    /// <summary>
    /// Saves Settings
    /// </summary>
    /// <param name="userSettings">Settings to save</param>
    public static void Save(UserSettings userSettings)
    {
      try
      {
        var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        // If the local application data folder does not exist, the method returns without saving.
        if (!Directory.Exists(folder))
        {
          return;
        }

        // Make sure the product folder exists
        Directory.CreateDirectory(Path.GetDirectoryName(UserSettingsPathname));

        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Encoding = Encoding.UTF8;
        settings.Indent = true;
        settings.IndentChars = "  ";

        XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
        // Mapping the empty prefix to the empty namespace keeps the default xsi and xsd
        // declarations off the root element.
        ns.Add(string.Empty, string.Empty);

        var serializer = new XmlSerializer(typeof(UserSettings));
        // FileMode.Create truncates an existing file, so a shorter document leaves no stale
        // trailing bytes.
        using (var stream = File.Open(UserSettingsPathname, FileMode.Create, FileAccess.Write, FileShare.Write))
        {
          using (var writer = XmlWriter.Create(stream, settings))
          {
            serializer.Serialize(writer, userSettings, ns);
          }
        }
      }
      catch
      {
        // ignore
      }
    }
  }
}
