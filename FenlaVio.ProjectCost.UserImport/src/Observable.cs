using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;

namespace FenlaVio.ProjectCost.UserImport
   {
   /// <summary>
   /// Base for view models: property change notification plus per-property validation errors, where
   /// a null property name is stored under the empty key and means the object as a whole.
   /// </summary>
   [DebuggerStepThrough]
   abstract class Observable : INotifyPropertyChanged, INotifyDataErrorInfo
      {
      /// <summary>
      /// Maps property names to error messages
      /// </summary>
      Dictionary<string, List<string>> errors;

      #region INotifyDataErrorInfo
      public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

      /// <summary>
      /// Gets whether or not the current object has validation errors
      /// </summary>
      public virtual bool HasErrors
         {
         // The dictionary is created on the first AddError, so a null dictionary means no errors.
         get { return ( errors != null ) && errors.Count > 0; }
         }

      /// <summary>
      /// Returns all errors
      /// </summary>
      public IEnumerable<KeyValuePair<String, String>> AllErrors
         {
         get
            {
            List<KeyValuePair<String, String>> allerrors = new List<KeyValuePair<String, String>>();

            if (errors == null)
               return allerrors;

            foreach (string name in errors.Keys)
               {
               foreach (string message in errors[name])
                  allerrors.Add(new KeyValuePair<string, string>(name, message));
               }
            return allerrors;
            }
         }

      public virtual IEnumerable GetErrors(string propertyName)
         {
         string key = propertyName ?? string.Empty;
         if ((errors != null) && (errors.ContainsKey(key)))
            return errors[key];
         // Returns null, not an empty list, when the property has no errors.
         return null;
         }

      /// <summary>
      /// Adds an error to the dictionary of error messages
      /// </summary>
      /// <param name="propertyName">Property that is in error</param>
      /// <param name="errorValue">Error description</param>
      protected void AddError(string propertyName, string errorValue)
         {
         // A blank message is refused because RemoveError treats a blank message as "remove all
         // for this property".
         if (string.IsNullOrWhiteSpace(errorValue))
            {
            throw new ArgumentOutOfRangeException("errorValue");
            }
         string key = propertyName ?? string.Empty;

         if (errors == null)
            errors = new Dictionary<string, List<string>>();

         if (!errors.ContainsKey(key))
            errors[key] = new List<string>();

         // Duplicate messages are dropped and raise no event.
         if (!errors[key].Contains(errorValue))
            {
            errors[key].Add(errorValue);
            OnErrorsChanged(propertyName);
            }
         }

      protected virtual void OnErrorsChanged(string propertyName)
         {
         if (ErrorsChanged != null)
            ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));

         // HasErrors is computed, so its change has to be announced by hand after every error
         // change.
         OnPropertyChanged("HasErrors");
         }
      #endregion
      #region INotifyPropertyChanged
      /// <summary>
      /// A property changed event that can be set within properties on the view model to update
      /// the view with 2 way binding.
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged;
      #endregion

      /// <summary>
      /// Raises the property changed event that will notify the UI of a change where
      /// an object either way (not collection changes)
      /// </summary>
      /// <example> OnPropertyChanged("Name");</example>
      protected void OnPropertyChanged(string propertyName)
         {
         OnPropertyChanged(propertyName ?? string.Empty, false);
         }

      /// <summary>
      /// Raises the property changed event that will notify the UI of a change where
      /// an object either way (not collection changes)
      /// </summary>
      /// <example> OnPropertyChanged("Name");</example>
      protected void OnPropertyChanged(string propertyName, bool forceUseDispatcher)
         {
         PropertyChangedEventHandler handler = PropertyChanged;
         if (handler != null)
            {
            Action action = () => handler(this, new PropertyChangedEventArgs(propertyName));
            // When forced, the event goes through the dispatcher queue even on the UI thread, so
            // it fires after the current work finishes.
            if (Application.Current.Dispatcher.CheckAccess() && forceUseDispatcher == false)
               action();
            else
               {
               Application.Current.Dispatcher.BeginInvoke(action);
               }
            }
         }

      protected void RemoveError(string propertyName, string errorValue)
         {
         string key = propertyName ?? string.Empty;
         string value = errorValue ?? string.Empty;

         // A null or blank message clears every error of the property at once.
         if (errors != null && errors.ContainsKey(key) && string.IsNullOrWhiteSpace(value))
            {
            errors.Remove(key);
            OnErrorsChanged(propertyName);
            }
         else
            {
            if (errors != null && errors.ContainsKey(key) && (errors[key].Contains(value)))
               {
               errors[key].Remove(value);
               // An empty list is removed so that HasErrors, which counts keys, goes false.
               if (errors[key].Count == 0)
                  {
                  errors.Remove(key);
                  }
               OnErrorsChanged(propertyName);
               }
            }
         }

      /// <summary>
      /// This clears the errors of all properties and fires applicable property changed events.
      /// </summary>
      protected void RemoveErrors()
         {
         if (errors != null)
            {
            // Lists are emptied and the dictionary cleared before the events fire, so handlers
            // already see no errors and HasErrors reads false; the loop runs over a copy.
            var cleared = new Dictionary<string, List<string>>(errors);
            errors.Clear();
            foreach (var errorKeyValue in cleared)
               {
               errorKeyValue.Value.Clear();
               OnErrorsChanged(errorKeyValue.Key);
               // Errors stored under the empty key are also announced with a null name, which WPF
               // takes to mean object-level errors.
               if (string.IsNullOrWhiteSpace(errorKeyValue.Key))
                  {
                  OnErrorsChanged(null);
                  }
               }
            }
         }
      }
   }
