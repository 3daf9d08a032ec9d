/*
 * Green channel of the PMT base class. It reads its own calibration and voltage keys after the
 * shared ones, and replaces a PMT multiplier factor that lies outside its limits with the config
 * default. The channel also writes user and service parameters back through separate methods.
 * SetPMTVoltage checks the switch, the lock and the voltage range before sending the target
 * voltage and blocking until the reading settles.
 */
using LogLib = Agilent.MicroArrayScanner.LogLib;
using Util = Agilent.MicroArrayScanner.UtilLib;
using Comm = Agilent.MicroArrayScanner.CommLib;
using DAQ = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon;
using GreenLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.GreenChannel;

namespace Agilent.MicroArrayScanner.SubSysLib
{
    // uses green Luminiscense. means needs green Filter (dyechannel)

    public class GreenChannelClass : AnalogChannelClass
    {
        public GreenChannelClass()
        {
            // Clears the selection shared by all channels; ChannelName feeds every log entry and
            // exception this channel raises.
            SelectedForAnalysis = null;
            ChannelName = "Green";
            AnalogChannel = DAQClass.AnalogChannel.Green;
        }
        //----------------CONFIG functions ------------------
        public override void Configure(Util.Config cfg)
        {
            base.Configure(cfg);
            // Flags are stored as integers, and only exactly 1 reads as true; 0, 2 or any other
            // value reads as false.
            HasBeenCalibrated = (cfg.GetInt((int)GreenLex.Flash.HasBeenCalibrated) == 0x01);      
            CalibrationError = (cfg.GetInt((int)GreenLex.Flash.CalibrationError) == 0x01);    
            ReferenceLightSignal = cfg.GetDouble((int)GreenLex.Flash.ReferenceLightSignal);
            MfgDefaultVoltage = cfg.GetDouble((int)GreenLex.Flash.MfgDefaultVoltage);
            LastCalibratedVoltage = cfg.GetDouble((int)GreenLex.Flash.LastCalibratedVoltage);
            LastGoodVoltage = cfg.GetDouble((int)GreenLex.Flash.LastGoodVoltage);
            TargetFUPerNanoWt = (uint)cfg.GetInt((int)GreenLex.Flash.TargetFUPerNanoWt);
            ActualFUPerNanoWt = (uint)cfg.GetInt((int)GreenLex.Flash.ActualFUPerNanoWt);
            PMTMultiplierFactor = cfg.GetDouble((int)GreenLex.Flash.PMTMultiplierFactor);
            MaxPMTMultiplierFactor = cfg.GetDouble((int)GreenLex.Flash.MaxPMTMultiplierFactor);
            MinPMTMultiplierFactor = cfg.GetDouble((int)GreenLex.Flash.MinPMTMultiplierFactor);
            // If, for example, min is 0.5, max is 2 and the stored value is 3, the default
            // replaces it, both values are logged and the corrected value is written back to cfg;
            // the default itself is not checked against the limits.
            if (PMTMultiplierFactor < MinPMTMultiplierFactor || PMTMultiplierFactor > MaxPMTMultiplierFactor)
            {
                double PMTMulFactor = cfg.GetDefaultDouble((int)GreenLex.Flash.PMTMultiplierFactor);
                LogLib.Logger.Instance.Log((int)DAQ.Errs.PMTMultiplierFactorOutsideLimits, ChannelName, PMTMultiplierFactor, PMTMulFactor);
                PMTMultiplierFactor = PMTMulFactor;
                cfg.SetDouble((int)GreenLex.Flash.PMTMultiplierFactor, PMTMulFactor);
            }

            // This is the upper bound SetPMTVoltage enforces.
            MaxPMTVoltage = cfg.GetDouble((int)GreenLex.PMTVoltages.MaximumVoltage);
            m_IsConfigured = true;
        }
        public override void UpdateUserConfigParams(Util.Config cfg)
        {
            // Saves only the last good voltage and the two flags, written as 1 or 0 to match the
            // "== 1" read in Configure.
            cfg.SetDouble((int)GreenLex.Flash.LastGoodVoltage, LastGoodVoltage);

            cfg.SetInt((int)GreenLex.Flash.HasBeenCalibrated, (HasBeenCalibrated) ? 1:0);
            cfg.SetInt((int)GreenLex.Flash.CalibrationError, (CalibrationError) ? 1:0);
        }
        public override void UpdateServiceConfigParams(Util.Config cfg)
        {
            // Writes calibration results, including the multiplier factor, which Configure may
            // have replaced.
            cfg.SetDouble((int)GreenLex.Flash.LastCalibratedVoltage, LastCalibratedVoltage);
            cfg.SetDouble((int)GreenLex.Flash.ReferenceLightSignal, ReferenceLightSignal);
            cfg.SetDouble((int)GreenLex.Flash.ActualFUPerNanoWt, (double)ActualFUPerNanoWt);
            cfg.SetDouble((int)GreenLex.Flash.PMTMultiplierFactor, PMTMultiplierFactor);
        }
        //----------------Instrument Control functions ------------------

        /// <summary>
        /// Set PMT Voltage of Green Channel Only.
        /// We need to track PMT voltage until PMT has stabilized.
        /// </summary>
        /// <param name="voltage">New PMT Voltage</param>
        public override void SetPMTVoltage(double voltage)
        {
            // Runs before logging, so a request made with the switch off is neither logged nor
            // sent.
            if (PMTSwitchStatus != (int)DAQ.PMTSwitchPositions.PMTSwitchOn)
            {
                throw new Util.ScannerException((int)DAQ.Errs.PMTSwitchNotOn, ChannelName);
            }
            LogLib.Logger.Instance.Log((int)DAQ.Info.SetPMTVoltage, ChannelName, voltage);

            CheckLock();

            // The accepted range is 0 to MaxPMTVoltage inclusive; with a maximum of 800, 800
            // passes and 800.1 or -1 throws, after the request has already been logged.
            if (voltage > MaxPMTVoltage || voltage < 0)
            {
                throw new Util.ScannerException((int)DAQ.Errs.RequestedVoltageOutsideLimits, ChannelName, voltage);
            }

            Comm.Command GreenVoltCmd = new Comm.Command((int)GreenLex.PC.PCPMTVoltages);
            // The target goes to the hardware as a float, while the stability check compares
            // readings against the double value.
            GreenVoltCmd.AddParameter((int)GreenLex.PMTVoltages.TargetVoltage, (float)voltage);
            m_CmdManager.Send(GreenVoltCmd);
            // Blocks the caller until the reading is inside tolerance and the dwell period has
            // passed.
            WaitForVoltageStable(voltage); 
        }

        public override Lex.SS GetID() { return Lex.SS.SSGreenChannel; }

        protected override void GetStatusUpdate()
        {
            base.GetStatusUpdate();
            // Supplies the value that WaitForVoltageStable polls after this channel's command.
            PMTVoltage = m_MyStatus.GetFloatValue((int)GreenLex.PMTVoltages.ActualVoltage);
    	}
    }
}
