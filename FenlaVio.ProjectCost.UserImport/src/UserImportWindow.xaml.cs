/*
 * Wires the view model to file dialogs and message boxes at construction. Once the window has a
 * handle, it restores the saved Win32 window placement, and it writes the placement back on any
 * close that is not cancelled. The placement is read and written through user32 and stored by the
 * window's Name, so each named window keeps its own entry in UserSettings.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using FenlaVio.ProjectCost.UserImport.Utility;
using Microsoft.Win32;

namespace FenlaVio.ProjectCost.UserImport
{
  /// <summary>
  /// The program's window: shows the <see cref="UserImportViewModel"/>, answers its requests for
  /// file names, messages and closing, and keeps its placement between runs.
  /// </summary>
  public partial class UserImportWindow : Window
  {
    private readonly UserImportViewModel viewModel;

    /// <summary>
    /// Constructor
    /// </summary>
    public UserImportWindow()
    {
      // InitializeComponent runs first so that the XAML elements exist before the view model
      // becomes their data context at the end.
      this.InitializeComponent();
      this.viewModel = new UserImportViewModel();
      this.viewModel.GetImportPathname = this.GetImportPathname;
      this.viewModel.GetSavePathName = this.GetSavePathName;
      // Messages are shown with this window as owner. A close request from the view model goes
      // through the normal Close, so OnClosing still saves the placement.
      this.viewModel.ShowMessage += (sender, args) => args.ShowMessage(this);
      this.viewModel.RequestCloseWindow += (sender, args) => this.Close();
      this.DataContext = this.viewModel;
    }

    /// <summary>
    /// Restores the placement saved by the last run.
    /// </summary>
    protected override void OnSourceInitialized(EventArgs e)
    {
      base.OnSourceInitialized(e);
      var setting = UserSettings.Get().Windows.FirstOrDefault(w => w.Name == this.Name);
      if (setting != null)
      {
        var placement = setting.Placement;
        // SetWindowPlacement needs Length set to the structure's size. Flags is cleared so that no
        // saved flag carries over.
        placement.Length = Marshal.SizeOf(typeof(WindowPlacement));
        placement.Flags = 0;
        // never come back minimized
        placement.ShowCommand = placement.ShowCommand == 2 ? 1 : placement.ShowCommand;
        SetWindowPlacement(new WindowInteropHelper(this).Handle, ref placement);
      }
    }

    /// <summary>
    /// Saves the placement for the next run.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
      base.OnClosing(e);
      WindowPlacement placement;
      // A close cancelled by a handler that ran in base.OnClosing saves nothing. A failed
      // GetWindowPlacement call also leaves the stored entry as it was.
      if (!e.Cancel && GetWindowPlacement(new WindowInteropHelper(this).Handle, out placement))
      {
        var settings = UserSettings.Get();
        var setting = settings.Windows.FirstOrDefault(w => w.Name == this.Name);
        if (setting == null)
        {
          setting = new WindowSetting { Name = this.Name };
          settings.Windows.Add(setting);
        }

        setting.Placement = placement;
        UserSettings.Save(settings);
      }
    }

    [DllImport("user32.dll")]
    private static extern bool GetWindowPlacement(IntPtr windowHandle, out WindowPlacement placement);

    [DllImport("user32.dll")]
    private static extern bool SetWindowPlacement(IntPtr windowHandle, [In] ref WindowPlacement placement);

    private string GetImportPathname()
    {
      var dialog = new OpenFileDialog
      {
        Filter = "User files (*.csv;*.xml)|*.csv;*.xml|CSV files (*.csv)|*.csv|XML files (*.xml)|*.xml",
        FileName = this.viewModel.ImportPathname,
      };
      // ShowDialog returns a nullable bool; only true, from OK, gives a path, while cancel gives
      // null.
      return dialog.ShowDialog(this) == true ? dialog.FileName : null;
    }

    private string GetSavePathName(string question)
    {
      if (MessageBox.Show(this, question, this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
      {
        return null;
      }

      var dialog = new SaveFileDialog { Filter = "CSV files (*.csv)|*.csv", DefaultExt = ".csv" };
      return dialog.ShowDialog(this) == true ? dialog.FileName : null;
    }
  }
}
