// Stand-in for the Xceed WPF Toolkit, which no registry here serves: only the BusyIndicator that
// UserImportWindow uses. While busy it disables its content, shows the wait cursor and gives the
// busy content as the tool tip.
namespace Xceed.Wpf.Toolkit
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
            nameof(IsBusy), typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false, OnIsBusyChanged));

        public static readonly DependencyProperty BusyContentProperty = DependencyProperty.Register(
            nameof(BusyContent), typeof(object), typeof(BusyIndicator), new PropertyMetadata("Please wait..."));

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public object BusyContent
        {
            get { return GetValue(BusyContentProperty); }
            set { SetValue(BusyContentProperty, value); }
        }

        private static void OnIsBusyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var indicator = (BusyIndicator)d;
            bool busy = (bool)e.NewValue;
            if (indicator.Content is UIElement content)
                content.IsEnabled = !busy;
            indicator.Cursor = busy ? Cursors.Wait : null;
            indicator.ToolTip = busy ? indicator.BusyContent : null;
        }
    }
}
