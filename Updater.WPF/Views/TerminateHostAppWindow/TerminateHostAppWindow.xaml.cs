/*
 * Lets the user kill a given host process, then reports whether they did. The button calls
 * Process.Kill, and a kill that does not throw marks the close as proper. On Closed, WasCanceled
 * becomes the opposite of that mark. Show and Close are also reachable through the
 * IProcessTerminateWindow interface.
 */
using System;
using System.Diagnostics;
using System.Windows;
using Cannoli.v5_0.Base.Views;
using GarrolorUpdater.DAL.Interfaces;
using NLog;

namespace Updater.WPF.Views.TerminateHostAppWindow
{
    public partial class TerminateHostAppWindow 
        : WindowViewBase
        , IProcessTerminateWindow
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public TerminateHostAppWindow() 
            : base(false)
        {
            this.InitializeComponent();
        }

        public override Type GetViewModelType() => typeof(TerminateHostAppWindowViewModel);

        public Process ProcessToTerminate { get; set; }
        public bool WasCanceled { get; set; }
        private bool ProperClose { get; set; }

        private void ButtonBase_OnClick(object i_Sender, RoutedEventArgs i_E)
        {
            // ProcessToTerminate must be set before the button is clicked, because this line reads
            // it outside the try.
            Logger.Trace("Sending Kill host application command:" + ProcessToTerminate.ProcessName);
            try
            {
                ProcessToTerminate.Kill();
                // Reached only when Kill did not throw, so a failed kill still counts as cancelled
                // when the window closes.
                ProperClose = true;
            }
            catch (Exception exc)
            {
                // The host may have exited on its own already; the installer goes on once it has.
                Logger.Warn(exc);
            }
        }

        private void TerminateHostAppWindow_OnClosed(object i_Sender, EventArgs i_E)
        {
            WasCanceled = !ProperClose;
        }

        void IProcessTerminateWindow.Show() => base.Show();
        void IProcessTerminateWindow.Close() => base.Close();
    }
}
