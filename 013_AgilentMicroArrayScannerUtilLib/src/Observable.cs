using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Agilent.MicroArrayScanner.UtilLib
{
    /// <summary>
    /// Base of the scan-configuration data objects: change notification for bindings, and
    /// Clone/Copy so that managers can hand out copies of their cached objects.
    /// </summary>
    [Serializable]
    public abstract class Observable : INotifyPropertyChanged, ICloneable
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and raises the notification only when it differs from the stored one.
        /// </summary>
        protected void Set<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(propertyName);
        }

        public abstract object Clone();

        public abstract void Copy(object source);
    }
}
