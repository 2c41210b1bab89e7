/*
 * Adds attached properties that let a WPF PasswordBox's Password take part in data binding and
 * select its contents on focus. Setting BindPassword to true hooks PasswordChanged, so each edit
 * copies Password into BoundPassword. A change to BoundPassword from the binding source is written
 * back into Password. The private UpdatingPassword flag, raised while the box writes BoundPassword
 * itself, stops that write from being pushed back into the box. BindPassword must already be true
 * when BoundPassword changes, because values arriving earlier are not copied into the box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FenlaVio.ProjectCost.UserImport
   {
   /// <summary>
   /// Adds the ability to bind to the Password property and 
   /// automatically select all when the control is focused using WPF PasswordBox.
   /// </summary>
   static class PasswordBoxService
      {
      /// <summary>
      /// Whether or not the password property is bound.
      /// </summary>
      public static readonly DependencyProperty BindPasswordProperty =
          DependencyProperty.RegisterAttached("BindPassword", typeof(bool), typeof(PasswordBoxService),
          new PropertyMetadata(false, OnBindPasswordChanged));

      /// <summary>
      /// Returns whether or not the user wants to bind the password property.
      /// </summary>
      public static bool GetBindPassword(DependencyObject dependencyObject)
         {
         // Every public accessor rejects a null target with ArgumentNullException.
         if (dependencyObject == null)
            throw new ArgumentNullException("dependencyObject");

         return (bool)dependencyObject.GetValue(BindPasswordProperty);
         }

      /// <summary>
      /// Sets whether or not the user wants to bind the password property.
      /// </summary>
      public static void SetBindPassword(DependencyObject dependencyObject, bool value)
         {
         if (dependencyObject == null)
            throw new ArgumentNullException("dependencyObject");

         dependencyObject.SetValue(BindPasswordProperty, value);
         }

      /// <summary>
      /// The bindable password property.
      /// </summary>
      public static readonly DependencyProperty BoundPasswordProperty =
          DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxService),
          new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

      /// <summary>
      /// Gets the bindable password for the password box.
      /// </summary>
      public static string GetBoundPassword(DependencyObject dependencyObject)
         {
         if (dependencyObject == null)
            throw new ArgumentNullException("dependencyObject");

         return (string)dependencyObject.GetValue(BoundPasswordProperty);
         }

      /// <summary>
      /// Sets the bindable password for the password box.
      /// </summary>
      public static void SetBoundPassword(DependencyObject dependencyObject, string value)
         {
         if (dependencyObject == null)
            throw new ArgumentNullException("dependencyObject");

         dependencyObject.SetValue(BoundPasswordProperty, value);
         }

      /// <summary>
      /// This flag is private and is true only while HandlePasswordChanged copies the box's own
      /// text outward.
      /// </summary>
      static readonly DependencyProperty UpdatingPasswordProperty =
          DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool), typeof(PasswordBoxService),
          new PropertyMetadata(false));

      /// <summary>
      /// When true, focusing the box selects all of its text, and the first click into an unfocused
      /// box focuses it instead of placing the caret.
      /// </summary>
      public static readonly DependencyProperty SelectAllProperty =
         DependencyProperty.RegisterAttached("SelectAll", typeof(bool), typeof(PasswordBoxService),
         new PropertyMetadata(false, OnSelectAllChanged));

      /// <summary>
      /// Gets whether or not to select all when the control is focused.
      /// </summary>
      public static bool GetSelectAll(DependencyObject dependencyObject)
         {
         if (dependencyObject == null)
            throw new ArgumentNullException("dependencyObject");

         return (bool)dependencyObject.GetValue(SelectAllProperty);
         }

      /// <summary>
      /// Sets whether or not to select all when the control is focused.
      /// </summary>
      public static void SetSelectAll(DependencyObject dependencyObject, bool selectAll)
         {
         if (dependencyObject == null)
            throw new ArgumentNullException("dependencyObject");

         dependencyObject.SetValue(SelectAllProperty, selectAll);
         }

      static bool GetUpdatingPassword(DependencyObject dependencyObject)
         {
         if (dependencyObject == null)
            throw new ArgumentNullException("dependencyObject");

         return (bool)dependencyObject.GetValue(UpdatingPasswordProperty);
         }

      /// <summary>
      /// Raising the flag around the write lets OnBoundPasswordChanged recognise the change as
      /// coming from the box and skip setting Password again; the flag is lowered afterwards.
      /// </summary>
      static void HandlePasswordChanged(object sender, RoutedEventArgs e)
         {
         var passwordBox = sender as PasswordBox;

         SetUpdatingPassword(passwordBox, true);
         SetBoundPassword(passwordBox, passwordBox.Password);
         SetUpdatingPassword(passwordBox, false);
         }

      /// <summary>
      /// Targets that are not a PasswordBox are ignored. The callback runs only on a real change,
      /// so true unsubscribes the handler, false subscribes it, and the two never repeat.
      /// </summary>
      static void OnBindPasswordChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
         {
         var passwordBox = dependencyObject as PasswordBox;

         if (passwordBox == null)
            return;

         var oldValue = (bool)e.OldValue;
         var newValue = (bool)e.NewValue;

         if (oldValue)
            passwordBox.PasswordChanged -= HandlePasswordChanged;

         if (newValue)
            passwordBox.PasswordChanged += HandlePasswordChanged;
         }

      /// <summary>
      /// Does nothing unless BindPassword is true. The handler is detached while Password is
      /// assigned so that the programmatic change does not raise HandlePasswordChanged and feed
      /// back into BoundPassword. Removing and then re-adding leaves a single subscription.
      /// </summary>
      static void OnBoundPasswordChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
      {
      var passwordBox = dependencyObject as PasswordBox;
      if (dependencyObject == null || !GetBindPassword(dependencyObject))
         return;

      passwordBox.PasswordChanged -= HandlePasswordChanged;

      var newValue = (string)e.NewValue;

      // When the flag is set, the new value came from this box's own typing, so Password already
      // holds it.
      if (!GetUpdatingPassword(passwordBox))
         passwordBox.Password = newValue;

      passwordBox.PasswordChanged += HandlePasswordChanged;
      }

      static void OnSelectAllChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
         {
         var passwordBox = dependencyObject as PasswordBox;

         var oldValue = (bool)e.OldValue;
         var newValue = (bool)e.NewValue;

         if (oldValue)
            {
            passwordBox.GotFocus -= PasswordBox_GotFocus;
            passwordBox.PreviewMouseLeftButtonDown -= PasswordBox_PreviewMouseLeftButtonDown;
            }

         if (newValue)
            {
            passwordBox.GotFocus += PasswordBox_GotFocus;
            passwordBox.PreviewMouseLeftButtonDown += PasswordBox_PreviewMouseLeftButtonDown;
            }
         }

      /// <summary>
      /// The selection is queued on the dispatcher, so it runs after the current focus event has
      /// finished rather than inside it.
      /// </summary>
      static void PasswordBox_GotFocus(object sender, RoutedEventArgs e)
         {
         var passwordBox = sender as PasswordBox;

         if (passwordBox != null)
            {
            Action action = () => { passwordBox.SelectAll(); };
            Application.Current.Dispatcher.BeginInvoke(action);
            }
         }

      /// <summary>
      /// On a click into an unfocused box, the box takes focus and the event is marked handled. The
      /// box's own mouse-down handling then does not move the caret and undo the select-all queued
      /// by GotFocus. Clicks on an already focused box pass through unchanged.
      /// </summary>
      static void PasswordBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
         {
         var passwordBox = sender as PasswordBox;

         if (passwordBox != null)
            {
            if (!passwordBox.IsKeyboardFocused)
               {
               passwordBox.Focus();

               e.Handled = true;
               }
            }
         }

      /// <summary>
      /// Unlike the public accessors this has no null check; its only callers are in
      /// HandlePasswordChanged.
      /// </summary>
      static void SetUpdatingPassword(DependencyObject dependencyObject, bool value)
         {
         dependencyObject.SetValue(UpdatingPasswordProperty, value);
         }
      }
   }
