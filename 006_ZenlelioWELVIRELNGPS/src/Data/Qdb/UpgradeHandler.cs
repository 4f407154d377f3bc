/*
 * Runs a database action and, if it fails with UpgradeNecessaryException, asks through a callback
 * whether to migrate the database file and retry. HandleUpgradeFor comes in async and sync forms
 * that share the same loop. The GetUpgradeHandler factories build callbacks that ask through a
 * WinForms owner, a WPF window, an IMessenger or the console, and each prompt defaults to No. The
 * callback receives the innermost exception message, and its bool answer drives both migration and
 * retry.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxDefaultButton = System.Windows.Forms.MessageBoxDefaultButton;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
    public static class UpgradeHandler
    {
        /// <summary>
        /// WinForms dialog with the localized upgrade text appended after a blank line; Button2
        /// (No) is the default, so pressing Enter declines.
        /// </summary>
        static bool AskForUpgrade(IWin32Window handle, string msg)
        {
            string message = msg + "\r\n\r\n" + ResourceHelper.Get<DatabaseConnection>("DatabaseUpgradeNecessaryText");
            string caption = ResourceHelper.Get<DatabaseConnection>("DatabaseUpgradeNecessaryCaption");
            DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(handle, message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            return dialogResult == DialogResult.Yes;
        }

        /// <summary>
        /// WPF form of the same prompt, with No as the default result.
        /// </summary>
        static bool AskForUpgrade(Window owner, string msg)
        {
            string message = $"{msg}\r\n\r\n{ResourceHelper.Get<DatabaseConnection>("DatabaseUpgradeNecessaryText")}";
            string caption = ResourceHelper.Get<DatabaseConnection>("DatabaseUpgradeNecessaryCaption");
            MessageBoxResult dialogResult = MessageBox.Show(owner, message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            return dialogResult == MessageBoxResult.Yes;
        }

        static bool AskForUpgrade(IMessenger messenger, string msg)
        {
            string message = $"{msg}\r\n\r\n{ResourceHelper.Get<DatabaseConnection>("DatabaseUpgradeNecessaryText")}";
            string caption = ResourceHelper.Get<DatabaseConnection>("DatabaseUpgradeNecessaryCaption");
            MessageBoxResult dialogResult = messenger.ShowDialog(caption, message, MessageBoxButton.YesNo, MessageBoxImage.Question, System.Windows.MessageBoxOptions.None, MessageBoxResult.No);
            return dialogResult == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Each pass runs the action. On UpgradeNecessaryException with a callback, a true answer
        /// migrates the file at the local path of connection.DatabaseUrl before the next run. A
        /// false answer ends the loop without rethrowing, so the action is left uncompleted. With
        /// no callback, the exception propagates; other exceptions are not caught here.
        /// </summary>
        public static async Task HandleUpgradeFor(Func<Task> action, DatabaseConnection connection, IDatabaseFileHandling databaseFileHandling, UpgradeRequiredCallback callback)
        {
            bool canTryAgain;
            bool forceMigration = false;
            do
            {
                try
                {
                    if (forceMigration)
                    {
                        // new Uri needs an absolute URL and throws UriFormatException otherwise.
                        // Migration sits inside the try, so if it or the rerun raises
                        // UpgradeNecessaryException again, the callback is asked again.
                        databaseFileHandling.MigrateDatabaseFile(new Uri(connection.DatabaseUrl).LocalPath);
                    }
                    await action();
                    canTryAgain = false;
                }
                catch (UpgradeNecessaryException ex)
                {
                    if (callback == null)
                    {
                        throw;
                    }

                    // GetBaseException gives the innermost exception, so a wrapped cause shows its
                    // own text.
                    string msg = ex.GetBaseException().Message;
                    var retVal = callback(msg);
                    // Example: the first run throws and the callback returns true, so the next
                    // pass migrates and reruns; if that succeeds, canTryAgain becomes false and
                    // the loop exits.
                    forceMigration = canTryAgain = retVal;
                }
            } while (canTryAgain);
        }

        /// <summary>
        /// Synchronous twin of the async overload, with the same retry rules.
        /// </summary>
        public static void HandleUpgradeFor(Action action, DatabaseConnection connection, IDatabaseFileHandling databaseFileHandling, UpgradeRequiredCallback callback)
        {

            bool canTryAgain;
            bool forceMigration = false;
            do
            {
                try
                {
                    if (forceMigration)
                    {
                        databaseFileHandling.MigrateDatabaseFile(new Uri(connection.DatabaseUrl).LocalPath);
                    }
                    action();
                    canTryAgain = false;
                }
                catch (UpgradeNecessaryException ex)
                {
                    if (callback == null)
                    {
                        throw;
                    }
                    string msg = ex.GetBaseException().Message;
                    var retVal = callback(msg);
                    forceMigration = canTryAgain = retVal;
                }
            } while (canTryAgain);
        }

        public static UpgradeRequiredCallback GetUpgradeHandler(IWin32Window handle)
        {
            UpgradeRequiredCallback huc = msg =>
            {

                // When the handle is an ISynchronizeInvoke and is called off its thread, the
                // prompt is marshalled through Invoke; otherwise it is shown on the calling
                // thread.
                var invokeRequiredControl = handle as System.ComponentModel.ISynchronizeInvoke;

                bool Func() => AskForUpgrade(handle, msg);
                return (invokeRequiredControl != null && invokeRequiredControl.InvokeRequired) ? (bool)invokeRequiredControl.Invoke(new Func<bool>(Func), null) : Func();
            };
            return huc;
        }

        public static UpgradeRequiredCallback GetUpgradeHandler(Window window)
        {
            UpgradeRequiredCallback huc = msg =>
            {
                bool Func() => AskForUpgrade(window, msg);
                // CheckAccess is false off the window's thread; the prompt then runs synchronously
                // on the window's thread through Dispatcher.Invoke.
                return !window.Dispatcher.CheckAccess() ? (bool)window.Dispatcher.Invoke(new Func<bool>(Func), null) : Func();
            };
            return huc;
        }

        public static UpgradeRequiredCallback GetUpgradeHandlerForMessenger(IMessenger messenger)
        {
            UpgradeRequiredCallback huc = msg =>
            {
                // Calls the messenger on the current thread, with no marshalling.
                bool Func() => AskForUpgrade(messenger, msg);
                return Func();
            };
            return huc;
        }

        public static UpgradeRequiredCallback GetExceptionHandlerForConsole()
        {
            UpgradeRequiredCallback huc = msg =>
            {
                string message = $"{msg}\r\n{ResourceHelper.Get<DatabaseConnection>("DatabaseUpgradeNecessaryText")}";
                Console.Out.WriteLine(message);
                Console.Out.WriteLine("(y/N)");
                // Input is trimmed and lowercased, so " Yes " counts. Closed input gives null, and
                // any answer other than y or yes, including an empty one, means no.
                string s = Console.ReadLine()?.Trim().ToLower();
                return s == "y" || s == "yes";
            };
            return huc;
        }
    }
}
