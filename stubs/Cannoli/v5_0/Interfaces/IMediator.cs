// Stand-in for Cannoli's mediator interface (the Cannoli UI framework, which no registry serves).
using System;
using System.Threading.Tasks;

namespace Cannoli.v5_0.Interfaces
{
    public enum Options
    {
        None,
        /// <summary>
        /// Hold the handler's target strongly instead of weakly.
        /// </summary>
        KeepTargetAlive
    }

    /// <summary>
    /// Messages between parts that do not know each other, keyed by the message value.
    /// </summary>
    public interface IMediator
    {
        void Register<T>(T i_Message, Action<object> i_Callback, Options i_Options = Options.None);

        /// <summary>
        /// Runs the message's handlers on the calling thread.
        /// </summary>
        void TriggerColleagues<T>(T i_Message, object i_Args = null);

        /// <summary>
        /// Runs the message's handlers on the UI thread; the task completes when they have run.
        /// </summary>
        Task NotifyColleagues<T>(T i_Message, object i_Args = null);
    }
}
