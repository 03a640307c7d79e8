/*
 * Static helpers over the running WPF application's windows and dispatcher, used to close windows
 * by type, run code on the UI thread and reach the main window.
 */
using System;
using System.Linq;
using System.Windows;

namespace Updater.WPF.Services
{
    public static class WindowService
    {
        public static void CloseWindow(Type i_WindowType)
        {
            // Matches the exact runtime type, so windows of derived types stay open.
            foreach (var window in Application.Current.Windows.Cast<Window>().Where(i_Window => i_Window.GetType() == i_WindowType))
            {
                window.Close();
            }
        }

        /// <summary>
        /// Runs the function on the UI thread and returns its result.
        /// </summary>
        public static T RunOnUi<T>(Func<T> i_Function)
        {
            // Blocks the caller until the function has run on the UI thread.
            return Application.Current.Dispatcher.Invoke(i_Function);
        }

        public static Window GetMainWindow()
        {
            return Application.Current.MainWindow;
        }

        public static void CloseWindowWithResult(Type i_WindowType, bool i_Result)
        {
            foreach (var window in Application.Current.Windows.Cast<Window>().Where(i_Window => i_Window.GetType() == i_WindowType))
            {
                window.DialogResult = i_Result;
                window.Close();
            }
        }
    }
}
