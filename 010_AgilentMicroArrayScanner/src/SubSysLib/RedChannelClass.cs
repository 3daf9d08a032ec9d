/*
 * Red channel counterpart of the green class. It loads its own calibration and voltage keys after
 * the shared ones and falls back to the config default for an out-of-range multiplier factor. User
 * and service parameters are written back by separate methods. SetPMTVoltage enforces the switch,
 * the lock and the voltage limits before it commands the new voltage and waits for it to settle.
 */
using LogLib = Agilent.MicroArrayScanner.LogLib;
using Util = Agilent.MicroArrayScanner.UtilLib;
using Comm = Agilent.MicroArrayScanner.CommLib;
using DAQ = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon;
using RedLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.RedChannel;

namespace Agilent.MicroArrayScanner.SubSysLib
{
    // uses red Luminiscense. means needs red Filter  (dyechannel)

    public class RedChannelClass : AnalogChannelClass
    {
        public RedChannelClass()
        {
            // Resets the selection shared by every channel; ChannelName labels this channel's logs
            // and exceptions.
            SelectedForAnalysis = null;
            ChannelName = "Red";
            AnalogChannel = DAQClass.AnalogChannel.Red;
        }

        //----------------CONFIG functions ------------------
        public override void Configure(Util.Config cfg)
        {
            base.Configure(cfg);
            // Only a stored value of exactly 1 makes a flag true.
            HasBeenCalibrated = (cfg.GetInt((int)RedLex.Flash.HasBeenCalibrated) == 0x01);
            CalibrationError = (cfg.GetInt((int)RedLex.Flash.CalibrationError) == 0x01);
            ReferenceLightSignal = cfg.GetDouble((int)RedLex.Flash.ReferenceLightSignal);
            MfgDefaultVoltage = cfg.GetDouble((int)RedLex.Flash.MfgDefaultVoltage);
            LastCalibratedVoltage = cfg.GetDouble((int)RedLex.Flash.LastCalibratedVoltage);
            LastGoodVoltage = cfg.GetDouble((int)RedLex.Flash.LastGoodVoltage);
            TargetFUPerNanoWt = (uint)cfg.GetInt((int)RedLex.Flash.TargetFUPerNanoWt);
            ActualFUPerNanoWt = (uint)cfg.GetInt((int)RedLex.Flash.ActualFUPerNanoWt);
            PMTMultiplierFactor = cfg.GetDouble((int)RedLex.Flash.PMTMultiplierFactor);
            MaxPMTMultiplierFactor = cfg.GetDouble((int)RedLex.Flash.MaxPMTMultiplierFactor);
            MinPMTMultiplierFactor = cfg.GetDouble((int)RedLex.Flash.MinPMTMultiplierFactor);
            // An out-of-range value is replaced by the config default, logged alongside the
            // rejected value and written back to cfg; the limits themselves come from cfg
            // unchecked.
            if (PMTMultiplierFactor < MinPMTMultiplierFactor || PMTMultiplierFactor > MaxPMTMultiplierFactor)
            {
                double PMTMulFactor = cfg.GetDefaultDouble((int)RedLex.Flash.PMTMultiplierFactor);
                LogLib.Logger.Instance.Log((int)DAQ.Errs.PMTMultiplierFactorOutsideLimits, ChannelName, PMTMultiplierFactor, PMTMulFactor);
                PMTMultiplierFactor = PMTMulFactor;
                cfg.SetDouble((int)RedLex.Flash.PMTMultiplierFactor, PMTMulFactor);
            }

            // Bounds the voltages SetPMTVoltage will accept.
            MaxPMTVoltage = cfg.GetDouble((int)RedLex.PMTVoltages.MaximumVoltage);
            m_IsConfigured = true;
        }
        public override void UpdateUserConfigParams(Util.Config cfg)
        {
            // Only these three values are saved on the user side; the flags are written as 1 or 0
            // so that Configure reads them back unchanged.
            cfg.SetDouble((int)RedLex.Flash.LastGoodVoltage, LastGoodVoltage);

            cfg.SetInt((int)RedLex.Flash.HasBeenCalibrated, (HasBeenCalibrated) ? 1:0);
            cfg.SetInt((int)RedLex.Flash.CalibrationError, (CalibrationError) ? 1 : 0);
        }
        public override void UpdateServiceConfigParams(Util.Config cfg)
        {
            // ActualFUPerNanoWt is passed to SetDouble after an implicit uint-to-double
            // conversion.
            cfg.SetDouble((int)RedLex.Flash.LastCalibratedVoltage, LastCalibratedVoltage);
            cfg.SetDouble((int)RedLex.Flash.ReferenceLightSignal, ReferenceLightSignal);
            cfg.SetDouble((int)RedLex.Flash.ActualFUPerNanoWt, ActualFUPerNanoWt);
            cfg.SetDouble((int)RedLex.Flash.PMTMultiplierFactor, PMTMultiplierFactor);
        }
        
        //----------------Instrument Control functions ------------------

        /// <summary>
        /// Set PMT Voltage of Red Channel Only.
        /// We need to track PMT voltage until PMT has stabilized.
        /// </summary>
        /// <param name="voltage">New PMT Voltage</param>
        public override void SetPMTVoltage(double voltage)
        {
            // Rejected before any logging or command is issued.
            if (PMTSwitchStatus != (int)DAQ.PMTSwitchPositions.PMTSwitchOn)
            {
                throw new Util.ScannerException((int)DAQ.Errs.PMTSwitchNotOn, ChannelName);
            }
            LogLib.Logger.Instance.Log((int)DAQ.Info.SetPMTVoltage, ChannelName, voltage);

            CheckLock();
            // Rejects values above MaxPMTVoltage or below 0; both ends themselves are allowed.
            if (voltage > MaxPMTVoltage || voltage < 0)
            {
                throw new Util.ScannerException((int)DAQ.Errs.RequestedVoltageOutsideLimits, ChannelName, voltage);
            }
            Comm.Command RedVoltCmd = new Comm.Command((int)RedLex.PC.PCPMTVoltages);
            // Narrowed to float for the command parameter.
            RedVoltCmd.AddParameter((int)RedLex.PMTVoltages.TargetVoltage, (float)voltage);
            m_CmdManager.Send(RedVoltCmd);
            // Holds the calling thread through the stability loop and the dwell.
            WaitForVoltageStable(voltage);          
        }

        public override Lex.SS GetID() { return Lex.SS.SSRedChannel; }

        protected override void GetStatusUpdate()
        {
            base.GetStatusUpdate();
            // Refreshes the reading that the wait loop compares with the target.
            PMTVoltage = m_MyStatus.GetFloatValue((int)RedLex.PMTVoltages.ActualVoltage);
    	}
    }
}
