using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WelviMex.Basic
{
    /// <summary>
    /// Serializable base with property change notification. The event is not serialized, so
    /// subscribers (view models, bindings) stay out of saved documents and deep copies.
    /// </summary>
    [Serializable]
    public class INPCBase : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets field to value and raises PropertyChanged for the calling property; returns false
        /// and raises nothing when the value is equal.
        /// </summary>
        protected bool changeProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
