using Cannoli.v5_0;
using Cannoli.v5_0.Base.Utilities;
using Cannoli.v5_0.Base.ViewModels.Simple;
using Cannoli.v5_0.Interfaces;

namespace Updater.WPF.Core
{
    /// <summary>
    /// Base of the program's view models: Get/Set with change notices, Load/UnLoad from the view,
    /// the designer flag and the shared mediator. Holds no WPF type.
    /// </summary>
    public class ViewModelBase : SimpleViewModelBase
    {
        public bool IsInDesignMode => Designer.IsInDesignModeStatic;

        public IMediator Mediator => IoC.Current.Container.GetInstance<IMediator>();
    }
}
