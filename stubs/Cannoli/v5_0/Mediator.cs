// Stand-in for Cannoli's mediator (the Cannoli UI framework, which no registry serves).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Cannoli.v5_0.Interfaces;

namespace Cannoli.v5_0
{
    /// <summary>
    /// Hands messages to the handlers registered for an equal message value. A handler's target is
    /// held weakly unless registered with Options.KeepTargetAlive; handlers whose target has been
    /// collected are dropped.
    /// </summary>
    public class Mediator : IMediator
    {
        private readonly List<(object Message, Func<Action<object>> Handler)> _registrations = new List<(object, Func<Action<object>>)>();

        public void Register<T>(T i_Message, Action<object> i_Callback, Options i_Options = Options.None)
        {
            var handler = i_Callback.Target == null || i_Options == Options.KeepTargetAlive ? () => i_Callback : WeakHandler(i_Callback);
            lock (_registrations)
                _registrations.Add((i_Message, handler));
        }

        /// <summary>
        /// Gives the callback while its target lives, then null; holds only the target weakly.
        /// </summary>
        private static Func<Action<object>> WeakHandler(Action<object> i_Callback)
        {
            var target = new WeakReference(i_Callback.Target);
            var method = i_Callback.Method;
            return () => target.Target is object alive ? (Action<object>)Delegate.CreateDelegate(typeof(Action<object>), alive, method) : null;
        }

        public void TriggerColleagues<T>(T i_Message, object i_Args = null)
        {
            var handlers = new List<Action<object>>();
            lock (_registrations)
            {
                for (var i = _registrations.Count - 1; i >= 0; i--)
                {
                    if (!Equals(_registrations[i].Message, i_Message))
                        continue;
                    var handler = _registrations[i].Handler();
                    if (handler == null)
                        _registrations.RemoveAt(i);
                    else
                        handlers.Insert(0, handler);
                }
            }
            foreach (var handler in handlers)
                handler(i_Args);
        }

        /// <summary>
        /// Runs the handlers on the WPF application's dispatcher when there is one, else on the
        /// calling thread; completes when they have run. WPF is touched only once it is loaded.
        /// </summary>
        public Task NotifyColleagues<T>(T i_Message, object i_Args = null)
        {
            Action trigger = () => TriggerColleagues(i_Message, i_Args);
            var onApplication = AppDomain.CurrentDomain.GetAssemblies().Any(i_A => i_A.GetName().Name == "PresentationFramework") ? OnApplication(trigger) : null;
            if (onApplication != null)
                return onApplication;
            trigger();
            return Task.CompletedTask;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Task OnApplication(Action i_Trigger) => Application.Current?.Dispatcher.InvokeAsync(i_Trigger).Task;
    }
}
