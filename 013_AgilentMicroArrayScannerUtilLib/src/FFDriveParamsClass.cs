/*
 * Wraps two double settings, StartIndex and FFDrive, for data binding: each setter stores the
 * value and then notifies listeners by property name, ShallowCopy duplicates the object, and
 * ToString passes it to a shared formatter.
 */
using System.ComponentModel;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public class FFDriveParamsClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private double m_StartIndex;
        public double StartIndex
        {
            get { return m_StartIndex; }
            set { m_StartIndex = value; OnPropertyChanged("StartIndex"); }
        }

        private double m_FFDrive;
        public double FFDrive
        {
            get { return m_FFDrive; }
            set { m_FFDrive = value; OnPropertyChanged("FFDrive"); }
        }

        public FFDriveParamsClass ShallowCopy()
        {
            // Both fields are doubles, so the copy's values are independent, but the event field
            // is copied too, so the copy starts with the original's subscribers.
            return (FFDriveParamsClass)this.MemberwiseClone();
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public override string ToString()
        {
            return Utils.ParameterObjectToString(this);
        }
    }
}
