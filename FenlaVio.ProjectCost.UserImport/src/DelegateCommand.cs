/*
 * Wraps a parameterless action and an optional predicate as a WPF ICommand that view models can
 * bind to; any command parameter is ignored. CanExecuteChanged fires only when OnCanExecuteChanged
 * is called, and the call is marshalled to the UI thread when needed.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace FenlaVio.ProjectCost.UserImport
   {
   [DebuggerStepThrough]
   class DelegateCommand : ICommand
      {
      readonly Action executeMethod = null;
      readonly Func<bool> canExecuteMethod = null;

      public DelegateCommand(Action executeMethod)
         {
         if (executeMethod == null)
            throw new ArgumentNullException("executeMethod");

         this.executeMethod = executeMethod;
         this.canExecuteMethod = null;
         }

      /// <summary>
      /// Rejects a null predicate; use the one-argument constructor for a command that is always
      /// enabled.
      /// </summary>
      public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
         {
         if (executeMethod == null)
            throw new ArgumentNullException("executeMethod");
         if (canExecuteMethod == null)
            throw new ArgumentNullException("canExecuteMethod");

         this.executeMethod = executeMethod;
         this.canExecuteMethod = canExecuteMethod;
         }

      public event EventHandler CanExecuteChanged;

      #region ICommand members

      bool ICommand.CanExecute(object parameter)
         {
         return CanExecute();
         }

      void ICommand.Execute(object parameter)
         {
         Execute();
         }
      #endregion

      #region Commands

      public bool CanExecute()
         {
         // With no predicate the command is always executable.
         return canExecuteMethod == null || canExecuteMethod();
         }

      public void Execute()
         {
         if (executeMethod != null)
            executeMethod();
         }
      #endregion

      /// <summary>
      /// Callers must invoke this whenever an input of the predicate changes. The handler is copied
      /// to a local first, so an unsubscribe between the check and the call cannot leave it null.
      /// Off the UI thread, the call is queued with BeginInvoke and returns before the handlers
      /// run.
      /// </summary>
      public virtual void OnCanExecuteChanged()
         {
         EventHandler handler = CanExecuteChanged;
         if (handler != null)
            {
            if (Application.Current.Dispatcher.CheckAccess())
               handler(this, EventArgs.Empty);
            else
               {
               Action action = () => { handler(this, EventArgs.Empty); };
               Application.Current.Dispatcher.BeginInvoke(action);
               }
            }
         }
      }
   }
