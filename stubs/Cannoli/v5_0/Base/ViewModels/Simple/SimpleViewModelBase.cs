// Stand-in for Cannoli's simple view-model base (the Cannoli UI framework, which no registry
// serves). Holds no WPF type.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Cannoli.v5_0.Base.Utilities;

namespace Cannoli.v5_0.Base.ViewModels.Simple
{
    /// <summary>
    /// Property values stored by name with change notices; a property marked [DependsUpon(name)]
    /// is announced as changed whenever that name changes.
    /// </summary>
    public class SimpleViewModelBase : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when the view showing this view model is loaded.
        /// </summary>
        public virtual void Load()
        {
        }

        /// <summary>
        /// Called when the view showing this view model is unloaded or closed.
        /// </summary>
        public virtual void UnLoad()
        {
        }

        /// <summary>
        /// The value stored under the name, or default(T) when there is none of type T.
        /// </summary>
        protected T Get<T>([CallerMemberName] string i_PropertyName = null)
        {
            lock (_values)
                return _values.TryGetValue(i_PropertyName, out var value) && value is T typed ? typed : default(T);
        }

        /// <summary>
        /// Stores the value; true when it differs from the previous one, which is then announced.
        /// </summary>
        protected bool Set<T>(T i_Value, [CallerMemberName] string i_PropertyName = null)
        {
            lock (_values)
            {
                if (Equals(_values.TryGetValue(i_PropertyName, out var old) ? old : default(T), i_Value))
                    return false;
                _values[i_PropertyName] = i_Value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(i_PropertyName));
            foreach (var property in GetType().GetProperties().Where(i_P => i_P.GetCustomAttributes<DependsUponAttribute>().Any(i_A => i_A.PropertyName == i_PropertyName)))
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property.Name));
            return true;
        }
    }
}
