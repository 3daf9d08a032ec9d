/*
 * Base class for the two PMT analog channels. It holds the PMT settings that Configure loads from
 * config, along with status values guarded by m_StatusLock. It also computes a new PMT voltage
 * from a signal ratio and blocks until a commanded voltage settles. Each derived channel's
 * SetPMTVoltage sends the command and then calls WaitForVoltageStable, whose loop only exits once
 * GetStatusUpdate has refreshed PMTVoltage into the tolerance band. Configure must run first,
 * because the tolerances and the time constant used for the wait come from it.
 */
using System;
using System.Threading;
using LogLib = Agilent.MicroArrayScanner.LogLib;
using Util = Agilent.MicroArrayScanner.UtilLib;
using Comm = Agilent.MicroArrayScanner.CommLib;
using DAQ = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon;
using System.Text;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.SubSysLib
{
    public abstract class AnalogChannelClass : SubSystem
    {
        /// <summary>
        /// Static, so a single selection is shared by every channel instance; the Green and Red
        /// constructors both reset it to null, so creating either channel clears the selection.
        /// </summary>
        public static AnalogChannelClass SelectedForAnalysis { get; set; }
        public string ChannelName { get; protected set; }
        public DAQClass.AnalogChannel AnalogChannel { get; protected set; }

        /// <summary>
        /// Only Configure sets this; CalculatePMTVoltage divides by it, so a zero value yields an
        /// infinite or NaN voltage.
        /// </summary>
        public double PMTGainExponent { get; private set; }        
        /// <summary>
        /// WaitForVoltageStable accepts a reading that is inside either this relative tolerance or
        /// the absolute one below; it does not need both.
        /// </summary>
        public double PMTVoltageRelativeTolerance { get; set; }
        public double PMTVoltageAbsTolerance { get; set; }
        /// <summary>
        /// Treated as seconds: the dwell after stabilising is five of these, converted to
        /// milliseconds.
        /// </summary>
        public double PMTVoltageTimeConstant { get; set; }
        public double DACFullScaleVoltage { get; private set; }
        public double ReferenceLightSignal { get; set; }

        public double PMTMultiplierFactor { get; set; }
        public double MaxPMTMultiplierFactor { get; set; }
        public double MinPMTMultiplierFactor { get; set; }

        public double MfgDefaultVoltage { get; protected set; }
        public double LastCalibratedVoltage { get; set; }
        public double LastGoodVoltage { get; set; }
        public bool HasBeenCalibrated { get; set; }
        public bool CalibrationError { get; set; }

        // -------------- STATUS Variables ------------------
        /// <summary>
        /// **STATUS VARIABLE**
        /// Status: Get the status of PMT voltage
        /// </summary>
        private double m_PMTVoltage;
        /// <summary>
        /// Written by the derived GetStatusUpdate from the reported actual voltage and read
        /// repeatedly by WaitForVoltageStable; every status value takes the same lock.
        /// </summary>
        public double PMTVoltage { 
            get
            {
                lock (m_StatusLock)
                {
                    return m_PMTVoltage;
                } 
            }
            protected set
            {
                lock (m_StatusLock)
                {
                    m_PMTVoltage = value;
                }
            }
        }

        /// <summary>
        /// **STATUS VARIABLE**
        /// Switch: Get the status of PMT switch
        /// </summary>
        private double m_PMTSwitch;
        public double PMTSwitch
        { 
            get
            {
                lock (m_StatusLock)
                {
                    return m_PMTSwitch;
                }
            }
            protected set
            {
                lock (m_StatusLock)
                {
                    m_PMTSwitch = value;
                }
            }
        }

        /// <summary>
        /// **STATUS VARIABLE**
        /// MaxVoltage: Get the max voltage that can be set to PMT
        /// </summary>
        private double m_PMTMaxVoltage;
        public double MaxPMTVoltage
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_PMTMaxVoltage;
                }
            }
            protected set
            {
                lock (m_StatusLock)
                {
                    m_PMTMaxVoltage = value;
                }
            }
        }

        /// <summary>
        /// **STATUS VARIABLE**
        /// SwitchStatus: Get the PMT status
        /// </summary>
        private int m_PMTSwitchStatus;
        /// <summary>
        /// Only GetStatusUpdate writes this; the derived SetPMTVoltage methods refuse to act unless
        /// it equals PMTSwitchOn.
        /// </summary>
        public int PMTSwitchStatus
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_PMTSwitchStatus;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_PMTSwitchStatus = value;
                }
            }
        }

        public uint TargetFUPerNanoWt { get; set; }
        public uint ActualFUPerNanoWt { get; set; }

        //----------------CONFIG functions ------------------

        public override void Configure(Util.Config cfg)
        {
            // Reads only the settings shared by both channels; the derived Configure calls this
            // first and then reads its own channel keys.
            PMTGainExponent = cfg.GetDouble((int)DAQ.Flash.PMTGainExponent);
            PMTVoltageRelativeTolerance = cfg.GetDouble((int)DAQ.Flash.PMTVoltageRelativeTolerance);
            PMTVoltageAbsTolerance = cfg.GetDouble((int)DAQ.Flash.PMTVoltageAbsTolerance);
            PMTVoltageTimeConstant = cfg.GetDouble((int)DAQ.Flash.PMTVoltageTimeConstant);
            DACFullScaleVoltage = cfg.GetDouble((int)DAQ.ConversionFactors.DACFullScaleVoltage);
            m_IsConfigured = true;
        }
        public override void Init()
        {
            // The base is initialised before the flag is raised, and ShutDown clears the flag
            // after the base shuts down.
            base.Init();
            m_IsInitialized = true;
        }
        /// <summary>
        /// Called when Emergency Stop or Shutdown happens
        /// </summary>
        public override void ShutDown()
        {
            base.ShutDown();
            m_IsInitialized = false;
        }
        /// <summary>
        /// Calculate the new PMT Voltage from the old one
        /// </summary>
        /// <param name="signalRatio"></param>
        /// <returns></returns>
        public double CalculatePMTVoltage(double signalRatio, double currentVoltage)
        {
            // Algebraically the result equals currentVoltage times signalRatio raised to
            // 1/PMTGainExponent; for example ratio 4, voltage 500 and exponent 2 give log10(4 ×
            // 250000) / 2 = 3, so 1000 is returned.
            double NewGainExp = Math.Log10(signalRatio * (
                   Math.Exp(
                     PMTGainExponent * Math.Log(currentVoltage) //PMT
                       )
                       )
                  ) / PMTGainExponent;
            // With a positive ratio and exponent, a currentVoltage of 0 returns 0; a negative
            // voltage or ratio returns NaN.
            return Math.Pow(10, NewGainExp);  //since VDT algo returns Log10(VoltageRequired)
        }

        /// <summary>
        /// Set PMT Voltage of this channel.
        /// </summary>
        /// <param name="voltage">New PMT Voltage</param>
        public abstract void SetPMTVoltage(double voltage);

        #region ToString

        public override string ToString()
        {
            // Produces one comma-separated "InternalParams,name,value" line per setting, followed
            // by a single "Status" line with the live voltage.
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("InternalParams,HasBeenCalibrated," + HasBeenCalibrated.ToString());
            sb.AppendLine("InternalParams,CalibrationError," + CalibrationError.ToString());
            sb.AppendLine("InternalParams,ReferenceLightSignal," + ReferenceLightSignal.ToString());
            sb.AppendLine("InternalParams,MfgDefaultVoltage," + MfgDefaultVoltage.ToString());
            sb.AppendLine("InternalParams,LastCalibratedVoltage," + LastCalibratedVoltage.ToString());
            sb.AppendLine("InternalParams,LastGoodVoltage ," + LastGoodVoltage.ToString());
            sb.AppendLine("InternalParams,PMTGainExponent," + PMTGainExponent.ToString());
            sb.AppendLine("InternalParams,PMTVoltageRelativeTolerance," + PMTVoltageRelativeTolerance.ToString());
            sb.AppendLine("InternalParams,PMTVoltageAbsTolerance," + PMTVoltageAbsTolerance.ToString());
            sb.AppendLine("InternalParams,PMTVoltageTimeConstant," + PMTVoltageTimeConstant.ToString());
            sb.AppendLine("InternalParams,DACFullScaleVoltage," + DACFullScaleVoltage.ToString());
            sb.AppendLine("InternalParams,PMTSwitch ," + PMTSwitch.ToString());
            
            sb.AppendLine("Status,PMTVoltage," + PMTVoltage.ToString());
                       
            // TrimEnd with an empty array removes trailing white space, which drops the newline
            // left by the last AppendLine.
            return sb.ToString().TrimEnd(new char[] { });
        }
        #endregion        

        #region Instrument Control functions

        /// <summary>
        /// Checks wether the voltage has been updated.
        /// </summary>
        /// <param name="targetVoltage"></param>
        /// <returns></returns>
        protected void WaitForVoltageStable(double targetVoltage)
        {
            // The timeout combines PMTStableVoltageTimeOut with the VoltageStableTimedOut error
            // code and the channel name.
            Comm.HWTimeOut st = new Comm.HWTimeOut(m_ScannerTimeOut.PMTStableVoltageTimeOut, (int)DAQ.Errs.VoltageStableTimedOut, ChannelName);

            do
            {
                // Waits up to one second per pass for the status update event, returning sooner if
                // it is signalled; the body runs at least once even if the voltage is already in
                // range.
                m_StatusUpdEvt.WaitOne(1000);
                st.CheckTimeOut();
                //   enter loop when value out of range for target
            } while (!(Stats.InRelativeRange(PMTVoltage, targetVoltage, PMTVoltageRelativeTolerance) || Stats.InRange(PMTVoltage, targetVoltage, PMTVoltageAbsTolerance)));

            // For example, a time constant of 0.2 gives 5 × 0.2 × 1000 = 1000 ms of blocking after
            // the band is reached.
            System.Threading.Thread.Sleep((int)(5 * PMTVoltageTimeConstant * 1000)); // wait for dwell period to pass
        }

        protected override void GetStatusUpdate()
        {
            base.GetStatusUpdate();
            // Refreshes the switch status after the base update; it is the value SetPMTVoltage
            // checks.
            PMTSwitchStatus = m_MyStatus.GetIntValue((int)DAQ.PMTSwitch.PMTSwitchStatus);
        }
        #endregion
    }
}
