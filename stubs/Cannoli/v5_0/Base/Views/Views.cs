// Stand-in for Cannoli's view bases (the Cannoli UI framework, which no registry serves).
using System;
using System.Windows;
using System.Windows.Controls;
using Cannoli.v5_0.Base.Utilities;
using Cannoli.v5_0.Base.ViewModels.Simple;

namespace Cannoli.v5_0.Base.Views
{
    /// <summary>
    /// A user control whose DataContext, from construction on, is the container's instance of
    /// GetViewModelType(); the view model's Load and UnLoad follow Loaded and Unloaded.
    /// </summary>
    public class ViewBase : UserControl
    {
        public ViewBase()
        {
            if (!Designer.IsInDesignModeStatic && GetViewModelType() is Type type)
                DataContext = IoC.Current.Container.GetInstance(type);
            Loaded += (i_Sender, i_Args) => (DataContext as SimpleViewModelBase)?.Load();
            Unloaded += (i_Sender, i_Args) => (DataContext as SimpleViewModelBase)?.UnLoad();
        }

        public virtual Type GetViewModelType() => null;
    }

    /// <summary>
    /// A window whose DataContext, from construction on, is the container's instance of
    /// GetViewModelType(); the view model's Load and UnLoad follow Loaded and Closed.
    /// </summary>
    public class WindowViewBase : Window
    {
        /// <param name="i_Topmost">Keep the window above all others (false: the usual stacking).</param>
        public WindowViewBase(bool i_Topmost)
        {
            Topmost = i_Topmost;
            if (!Designer.IsInDesignModeStatic && GetViewModelType() is Type type)
                DataContext = IoC.Current.Container.GetInstance(type);
            Loaded += (i_Sender, i_Args) => (DataContext as SimpleViewModelBase)?.Load();
            Closed += (i_Sender, i_Args) => (DataContext as SimpleViewModelBase)?.UnLoad();
        }

        public virtual Type GetViewModelType() => null;
    }
}
