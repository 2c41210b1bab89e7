using FenlaVio.ProjectCost.UserImport.Utility;
using System.Xml.Serialization;

namespace FenlaVio.ProjectCost.UserImport
{
  /// <summary>
  /// The placement of one window, kept in <see cref="UserSettings"/> under the window's name.
  /// </summary>
  public class WindowSetting
  {
    /// <summary>
    /// Gets or sets the window's name.
    /// </summary>
    [XmlAttribute]
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the window's placement.
    /// </summary>
    public WindowPlacement Placement { get; set; }
  }
}
