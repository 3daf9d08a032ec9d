/*
 * Holds one set of motion-axis parameters as plain numeric values and reports each change through
 * INotifyPropertyChanged. Every property setter first writes its backing field and then calls
 * OnPropertyChanged with a name string, which raises PropertyChanged to any attached handlers. No
 * setter checks the value or compares it with the old one, so assigning an equal value still
 * raises the event. ShallowCopy produces a second object with the same values, and ToString passes
 * the object to a shared formatting helper.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public class GeneralParamsClass : INotifyPropertyChanged
    {
        #region Member vars
        /// <summary>
        /// There is no constructor, so every field starts at 0 until its setter is called. Setters
        /// accept any double, including negative, NaN or infinite values.
        /// </summary>
        private double m_EncoderResolution;
        private double m_StepResolution;
        private double m_LowMotionLimit;
        private double m_HighMotionLimit;
        private double m_TravelRange;
        private double m_HomeFlagPosition;
        private double m_AltHomeFlagPosition;
        private double m_EncoderZeroPosition;
        private double m_FollowingErrorTolerance;
        private double m_FollowingErrorTimeConstant;
        private double m_MotorPowerLimit;
        private double m_MotorPowerTimeConstant;
        private double m_ElmoGain;
        /// <summary>
        /// This is the only integer field. Its property is declared as Int32, which is the same
        /// type as int.
        /// </summary>
        private int m_HLDelayCount;
        private double m_LoaderClear;
        #endregion

        #region Public member vars
        public double EncoderResolution
        {
            get { return m_EncoderResolution; }
            set 
            { 
                m_EncoderResolution = value; 
                OnPropertyChanged("EncoderResolution");
            }
        }
        public double StepResolution
        {
            get { return m_StepResolution; }
            set 
            { 
                m_StepResolution = value; 
                OnPropertyChanged("StepResolution");
            }
        }
        public double LowMotionLimit
        {
            get { return m_LowMotionLimit; }
            set 
            { 
                m_LowMotionLimit = value; 
                OnPropertyChanged("LowMotionLimit");
            }
        }
        public double HighMotionLimit
        {
            get { return m_HighMotionLimit; }
            set 
            { 
                m_HighMotionLimit = value; 
                OnPropertyChanged("HighMotionLimit");
            }
        }
        public double TravelRange
        {
            get { return m_TravelRange; }
            set 
            { 
                m_TravelRange = value; 
                OnPropertyChanged("TravelRange");
            }
        }
        public double HomeFlagPosition
        {
            get { return m_HomeFlagPosition; }
            set 
            { 
                m_HomeFlagPosition = value; 
                OnPropertyChanged("HomeFlagPosition");
            }
        }
        public double AlternateHomeFlagPosition
        {
            get { return m_AltHomeFlagPosition; }
            set 
            { 
                m_AltHomeFlagPosition = value; 
                OnPropertyChanged("AlternateHomeFlagPosition");
            }
        }
        public double EncoderZeroPosition
        {
            get { return m_EncoderZeroPosition; }
            set 
            { 
                m_EncoderZeroPosition = value; 
                OnPropertyChanged("EncoderZeroPosition");
            }
        }
        public double FollowingErrorTolerance
        {
            get { return m_FollowingErrorTolerance; }
            set
            {
                m_FollowingErrorTolerance = value;
                OnPropertyChanged("FollowingErrorTolerance");
            }
        }
        public double FollowingErrorTimeConstant
        {
            get { return m_FollowingErrorTimeConstant; }
            set
            {
                m_FollowingErrorTimeConstant = value;
                OnPropertyChanged("FollowingErrorTimeConstant");
            }
        }
        public double MotorPowerLimit
        {
            get { return m_MotorPowerLimit; }
            set
            {
                m_MotorPowerLimit = value;
                OnPropertyChanged("MotorPowerLimit");
            }
        }
        public double MotorPowerTimeConstant
        {
            get { return m_MotorPowerTimeConstant; }
            set
            {
                m_MotorPowerTimeConstant = value;
                OnPropertyChanged("MotorPowerTimeConstant");
            }
        }
        public double ElmoGainRatio
        {
            get { return m_ElmoGain; }
            set
            {
                m_ElmoGain = value;
                OnPropertyChanged("ElmoGain");
            }
        }
        public Int32 HLDelayCount
        {
            get { return m_HLDelayCount; }
            set
            {
                m_HLDelayCount = value;
                OnPropertyChanged("HLDelayCount");

            }
        }
        public double LoaderClear
        {
            get { return m_LoaderClear; }
            set {
                m_LoaderClear = value;
                OnPropertyChanged("LoaderClear");
            }
        }
        // Implement INotifyPropertyChanged interface
        public event PropertyChangedEventHandler PropertyChanged;

        public GeneralParamsClass ShallowCopy()
        {
            // MemberwiseClone copies every field. All the values are numbers, so the copy can
            // change them without affecting the original. The PropertyChanged delegate is copied
            // too, so handlers attached before the copy also receive the copy's notifications. A
            // later += or -= on either object replaces only that object's delegate.
            return (GeneralParamsClass)this.MemberwiseClone();
        }

        /// <summary>
        /// Notifies objects who are listening to the NotifyPropertyChanged event
        /// </summary>
        /// <param name="name">Name of the Property that changed</param>
        protected void OnPropertyChanged(string name)
        {
            // The event is read once into a local. If the last handler unsubscribes between the
            // null check and the call, the local still holds the old delegate, which avoids a
            // NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public override string ToString()
        {
            // The text layout comes from Utils.ParameterObjectToString, not from this class.
            return Utils.ParameterObjectToString(this);
        }
        #endregion
    }
}
