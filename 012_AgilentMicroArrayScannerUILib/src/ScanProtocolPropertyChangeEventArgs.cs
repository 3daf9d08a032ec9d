using System;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Data of the ScanProtocolParamCtrl.ScanProtocolPropertyChanged event: the name of the
    /// ScanProtocolClass property the user changed, with its new and its previous value.
    /// </summary>
    public class ScanProtocolPropertyChangeEventArgs : EventArgs
    {
        public ScanProtocolPropertyChangeEventArgs(string propertyName, object newValue, object oldValue)
        {
            PropertyName = propertyName;
            NewValue = newValue;
            OldValue = oldValue;
        }

        public string PropertyName { get; private set; }

        public object NewValue { get; private set; }

        public object OldValue { get; private set; }
    }
}
