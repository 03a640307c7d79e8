// Stand-in for Cannoli's dynamic view-model base (the Cannoli UI framework, which no registry
// serves); only its dispatcher is used.
using System.Windows;
using System.Windows.Threading;

namespace Cannoli.v5_0.Base.ViewModels.Dynamic
{
    public class DynamicViewModelBase
    {
        /// <summary>
        /// The application's dispatcher, or the current thread's when there is no application.
        /// </summary>
        public static Dispatcher Dispatcher => Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
    }
}
