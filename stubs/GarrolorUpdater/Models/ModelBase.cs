// Stand-in for the updater library's change notification on its models (no registry serves it).
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GarrolorUpdater.Models
{
    /// <summary>
    /// Raises PropertyChanged for the model values the UI shows changing.
    /// </summary>
    public abstract class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool Set<T>(ref T i_Field, T i_Value, [CallerMemberName] string i_Name = null)
        {
            if (EqualityComparer<T>.Default.Equals(i_Field, i_Value))
                return false;
            i_Field = i_Value;
            OnPropertyChanged(i_Name);
            return true;
        }

        protected void OnPropertyChanged(string i_Name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(i_Name));
    }
}
