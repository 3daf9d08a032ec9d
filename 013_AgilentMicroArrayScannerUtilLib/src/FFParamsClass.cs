/*
 * Bundles seven double settings and one int count as a bindable object. Writing any property
 * stores the value first and only then raises PropertyChanged with that property's name, so a
 * listener that reads the property back sees the new value. ShallowCopy yields a separate instance
 * with the same values, and ToString defers to a shared formatter that receives the whole object.
 */
using System.ComponentModel;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public class FFParamsClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private double m_SurfaceSlope;
        public double SurfaceSlope
        {
            get { return m_SurfaceSlope; }
            // No equality check is made, so assigning the value the property already holds still
            // notifies every listener.
            set { m_SurfaceSlope = value; OnPropertyChanged("SurfaceSlope"); }
        }

        private double m_TargetAmp;
        public double TargetAmp
        {
            get { return m_TargetAmp; }
            set { m_TargetAmp = value; OnPropertyChanged("TargetAmp"); }
        }

        private double m_DriveAmp;
        public double DriveAmp
        {
            get { return m_DriveAmp; }
            set { m_DriveAmp = value; OnPropertyChanged("DriveAmp"); }
        }

        private double m_DrivePhase;
        public double DrivePhase
        {
            get { return m_DrivePhase; }
            set { m_DrivePhase = value; OnPropertyChanged("DrivePhase"); }
        }

        private double m_FocusErrorTolerance;
        public double FocusErrorTolerance
        {
            get { return m_FocusErrorTolerance; }
            set { m_FocusErrorTolerance = value; OnPropertyChanged("FocusErrorTolerance"); }
        }

        private double m_AllowedHoldPercentage;
        public double AllowedHoldPercentage
        {
            get { return m_AllowedHoldPercentage; }
            set { m_AllowedHoldPercentage = value; OnPropertyChanged("AllowedHoldPercentage"); }
        }

        private double m_TransitionCorrectionSpec;
        public double TransitionCorrectionSpec
        {
            get { return m_TransitionCorrectionSpec; }
            set { m_TransitionCorrectionSpec = value; OnPropertyChanged("TransitionCorrectionSpec"); }
        }

        private int m_SkippedLines;
        public int SkippedLines
        {
            get { return m_SkippedLines; }
            set { m_SkippedLines = value; OnPropertyChanged("SkippedLines"); }
        }

        public FFParamsClass ShallowCopy()
        {
            // MemberwiseClone copies the backing fields and the event's delegate list, so handlers
            // attached before the copy also receive the copy's change notifications, with the copy
            // as sender.
            return (FFParamsClass)this.MemberwiseClone();
        }

        protected void OnPropertyChanged(string name)
        {
            // The handler is read into a local once, so a listener removed between the null check
            // and the call cannot make the call hit null.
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
