using System.Windows;

namespace FenlaVio.ProjectCost.UserImport
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  partial class App : Application
  {
    /// <summary>
    /// Empty; the first window comes from StartupUri in App.xaml.
    /// </summary>
    public App()
    {
    }
  }
}
