using System;
using System.Windows;

namespace FenlaVio.ProjectCost.UserImport
{
  /// <summary>
  /// Stores information regarding a request to show a message (message box)
  /// </summary>
  public class ShowMessageEventArgs : EventArgs
  {
    /// <summary>
    /// Records which constructor ran, 1 to 6 by argument count, so ShowMessage calls the
    /// MessageBox.Show overload taking the same arguments; fields a constructor did not set are
    /// never passed.
    /// </summary>
    private int showType;
    private string message;
    private string caption;
    private MessageBoxButton button;
    private MessageBoxImage image;
    private MessageBoxResult defaultResult;
    private MessageBoxOptions options;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="message">Message text</param>
    public ShowMessageEventArgs(string message)
    {
      // Whitespace-only text is rejected as well, still reported as ArgumentNullException.
      if (string.IsNullOrWhiteSpace(message))
      {
        throw new ArgumentNullException("message");
      }

      this.showType = 1;
      this.message = message;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="message">Message text</param>
    /// <param name="caption">Caption (title) text</param>
    public ShowMessageEventArgs(string message, string caption)
    {
      if (string.IsNullOrWhiteSpace(message))
      {
        throw new ArgumentNullException("message");
      }

      // Every constructor that takes a caption requires it to be non-blank.
      if (string.IsNullOrWhiteSpace(caption))
      {
        throw new ArgumentNullException("caption");
      }

      this.showType = 2;
      this.message = message;
      this.caption = caption;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="message">Message text</param>
    /// <param name="caption">Caption (title) text</param>
    /// <param name="button"><see cref="MessageBoxButton"/></param>
    public ShowMessageEventArgs(string message, string caption, MessageBoxButton button)
    {
      if (string.IsNullOrWhiteSpace(message))
      {
        throw new ArgumentNullException("message");
      }

      if (string.IsNullOrWhiteSpace(caption))
      {
        throw new ArgumentNullException("caption");
      }

      this.showType = 3;
      this.message = message;
      this.caption = caption;
      this.button = button;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="message">Message text</param>
    /// <param name="caption">Caption (title) text</param>
    /// <param name="button"><see cref="MessageBoxButton"/></param>
    /// <param name="image"><see cref="MessageBoxImage"/></param>
    public ShowMessageEventArgs(string message, string caption, MessageBoxButton button, MessageBoxImage image)
    {
      if (string.IsNullOrWhiteSpace(message))
      {
        throw new ArgumentNullException("message");
      }

      if (string.IsNullOrWhiteSpace(caption))
      {
        throw new ArgumentNullException("caption");
      }

      this.showType = 4;
      this.message = message;
      this.caption = caption;
      this.button = button;
      this.image = image;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="message">Message text</param>
    /// <param name="caption">Caption (title) text</param>
    /// <param name="button"><see cref="MessageBoxButton"/></param>
    /// <param name="image"><see cref="MessageBoxImage"/></param>
    /// <param name="defaultResult"><see cref="MessageBoxResult"/></param>
    public ShowMessageEventArgs(string message, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult)
    {
      if (string.IsNullOrWhiteSpace(message))
      {
        throw new ArgumentNullException("message");
      }

      if (string.IsNullOrWhiteSpace(caption))
      {
        throw new ArgumentNullException("caption");
      }

      this.showType = 5;
      this.message = message;
      this.caption = caption;
      this.button = button;
      this.image = image;
      this.defaultResult = defaultResult;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="message">Message text</param>
    /// <param name="caption">Caption (title) text</param>
    /// <param name="button"><see cref="MessageBoxButton"/></param>
    /// <param name="image"><see cref="MessageBoxImage"/></param>
    /// <param name="defaultResult"><see cref="MessageBoxResult"/></param>
    /// <param name="options"><see cref="MessageBoxOptions"/></param>
    public ShowMessageEventArgs(string message, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult, MessageBoxOptions options)
    {
      if (string.IsNullOrWhiteSpace(message))
      {
        throw new ArgumentNullException("message");
      }

      if (string.IsNullOrWhiteSpace(caption))
      {
        throw new ArgumentNullException("caption");
      }

      this.showType = 6;
      this.message = message;
      this.caption = caption;
      this.button = button;
      this.image = image;
      this.defaultResult = defaultResult;
      this.options = options;
    }

    /// <summary>
    /// Gets the message box result
    /// </summary>
    public MessageBoxResult Result { get; private set; }

    /// <summary>
    /// Shows the message box
    /// </summary>
    /// <param name="owner">Window that owns the message box when shown</param>
    public void ShowMessage(Window owner)
    {
      if (owner == null)
      {
        throw new ArgumentNullException("owner");
      }

      // Wrapped in a delegate so it can run on the owner's UI thread.
      Action showMessage = () =>
      {
        switch (this.showType)
        {
          case 1:
            // Passing owner makes the box modal to that window.
            this.Result = MessageBox.Show(owner, this.message);
            break;
          case 2:
            this.Result = MessageBox.Show(owner, this.message, this.caption);
            break;
          case 3:
            this.Result = MessageBox.Show(owner, this.message, this.caption, this.button);
            break;
          case 4:
            this.Result = MessageBox.Show(owner, this.message, this.caption, this.button, this.image);
            break;
          case 5:
            this.Result = MessageBox.Show(owner, this.message, this.caption, this.button, this.image, this.defaultResult);
            break;
          case 6:
            this.Result = MessageBox.Show(owner, this.message, this.caption, this.button, this.image, this.defaultResult, this.options);
            break;
          default:
            // Every constructor sets a value from 1 to 6, so this is reached only if a new
            // constructor does not set showType.
            throw new InvalidOperationException("showType is invalid");
        }
      };

      // Invoke is synchronous, so the calling thread waits until the box is closed and Result is
      // set when this returns.
      owner.Dispatcher.Invoke(showMessage);
    }
  }
}
