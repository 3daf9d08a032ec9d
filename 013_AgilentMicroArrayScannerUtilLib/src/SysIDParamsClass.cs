/*
 * Carries five double settings and one int, SysIDType, as a bindable object whose setters store
 * each value and then raise PropertyChanged under the property's name; ShallowCopy and ToString
 * work as in the sibling parameter classes.
 */
using System.ComponentModel;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public class SysIDParamsClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private double m_Amp;
        public double Amp
        {
            get { return m_Amp; }
            set { m_Amp = value; OnPropertyChanged("Amp"); }
        }

        private double m_FStart;
        public double FStart
        {
            get { return m_FStart; }
            set { m_FStart = value; OnPropertyChanged("FStart"); }
        }

        private double m_FStop;
        public double FStop
        {
            get { return m_FStop; }
            set { m_FStop = value; OnPropertyChanged("FStop"); }
        }

        private double m_SweepTime;
        public double SweepTime
        {
            get { return m_SweepTime; }
            set { m_SweepTime = value; OnPropertyChanged("SweepTime"); }
        }

        private int m_SysIDType;
        /// <summary>
        /// A plain int with no range check, so any integer is stored and announced.
        /// </summary>
        public int SysIDType
        {
            get { return m_SysIDType; }
            set { m_SysIDType = value; OnPropertyChanged("SysIDType"); }
        }

        private double m_SysIDZero;
        public double SysIDZero
        {
            get { return m_SysIDZero; }
            set { m_SysIDZero = value; OnPropertyChanged("SysIDZero"); }
        }

        public SysIDParamsClass ShallowCopy()
        {
            // The clone copies all six values and the current event subscribers, so later changes
            // to either instance leave the other's values untouched.
            return (SysIDParamsClass)this.MemberwiseClone();
        }

        protected void OnPropertyChanged(string name)
        {
            // Reading the event once into a local keeps the null check and the call on the same
            // delegate even if listeners change in between.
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
