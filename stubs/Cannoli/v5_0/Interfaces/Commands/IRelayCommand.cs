// Stand-in for Cannoli's command interfaces (the Cannoli UI framework, which no registry serves).
using System.Windows.Input;

namespace Cannoli.v5_0.Interfaces.Commands
{
    public interface IRelayCommand : ICommand
    {
    }

    public interface IRelayCommand<T> : ICommand
    {
    }
}
