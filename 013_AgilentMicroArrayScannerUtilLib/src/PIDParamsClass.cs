/*
 * Groups ten double settings as a bindable object in the same pattern as the other parameter
 * classes here: setters store and then notify by name, ShallowCopy clones, and ToString delegates
 * to a shared formatter.
 */
using System.ComponentModel;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public class PIDParamsClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private double m_DACLimit;
        public double DACLimit
        {
            get { return m_DACLimit; }
            // Each property raises PropertyChanged with its own name as a string literal; bound
            // listeners match on that string, so a renamed property needs its literal renamed with
            // it or its changes go unnoticed.
            set { m_DACLimit = value; OnPropertyChanged("DACLimit"); }
        }

        private double m_KP;
        public double KP
        {
            get { return m_KP; }
            set { m_KP = value; OnPropertyChanged("KP"); }
        }

        private double m_KD;
        public double KD
        {
            get { return m_KD; }
            set { m_KD = value; OnPropertyChanged("KD"); }
        }

        private double m_KI;
        public double KI
        {
            get { return m_KI; }
            set { m_KI = value; OnPropertyChanged("KI"); }
        }

        private double m_KILimit;
        public double KILimit
        {
            get { return m_KILimit; }
            set { m_KILimit = value; OnPropertyChanged("KILimit"); }
        }

        private double m_C;
        public double C
        {
            get { return m_C; }
            set { m_C = value; OnPropertyChanged("C"); }
        }

        private double m_VF;
        public double VF
        {
            get { return m_VF; }
            set { m_VF = value; OnPropertyChanged("VF"); }
        }

        private double m_AF;
        public double AF
        {
            get { return m_AF; }
            set { m_AF = value; OnPropertyChanged("AF"); }
        }

        private double m_KPScan;
        public double KPScan
        {
            get { return m_KPScan; }
            set { m_KPScan = value; OnPropertyChanged("KPScan"); }
        }

        private double m_KDScan;
        public double KDScan
        {
            get { return m_KDScan; }
            set { m_KDScan = value; OnPropertyChanged("KDScan"); }
        }

        public PIDParamsClass ShallowCopy()
        {
            // All ten fields are doubles, so later edits to the copy or the original never affect
            // each other's values; only the subscribers held in the event field carry over.
            return (PIDParamsClass)this.MemberwiseClone();
        }

        protected void OnPropertyChanged(string name)
        {
            // With no subscribers the event field is null, and the method returns without creating
            // any event arguments.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public override string ToString()
        {
            // The text is whatever the shared helper builds from this instance; the class adds
            // nothing of its own.
            return Utils.ParameterObjectToString(this);
        }
    }
}
