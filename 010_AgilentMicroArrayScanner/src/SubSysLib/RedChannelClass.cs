using LogLib = Agilent.MicroArrayScanner.LogLib;
using Util = Agilent.MicroArrayScanner.UtilLib;
using Comm = Agilent.MicroArrayScanner.CommLib;
using Core = Agilent.MicroArrayScanner.Core;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.SubSysLib
{
    // uses red Luminiscense. means needs red Filter  (dyechannel)

    public class RedChannelClass : AnalogChannelClass
    {
        public RedChannelClass()
        {
            SelectedForAnalysis = null;
            ChannelName = "Red";
            AnalogChannel = DAQClass.AnalogChannel.Red;
        }

        //----------------CONFIG functions ------------------
        public override void Configure(Util.Config cfg)
        {
            base.Configure(cfg);
            // Only a stored 1 counts as true; any other value is false.
            HasBeenCalibrated = (cfg.GetInt(Lex.CM.VPMT_HBCL) == 0x01);
            CalibrationError = (cfg.GetInt(Lex.CM.VPMT_CERR) == 0x01);
            ReferenceLightSignal = cfg.GetDouble(Lex.CM.VPMT_RFSL);
            MfgDefaultVoltage = cfg.GetDouble(Lex.CM.VPMT_DFLV);
            LastCalibratedVoltage = cfg.GetDouble(Lex.CM.VPMT_LCVL);
            LastGoodVoltage = cfg.GetDouble(Lex.CM.VPMT_LGVL);
            TargetFUPerNanoWt = (uint)cfg.GetInt(Lex.CM.VPMT_ANWT);
            ActualFUPerNanoWt = (uint)cfg.GetInt(Lex.CM.VPMT_NWFU);
            PMTMultiplierFactor = cfg.GetDouble(Lex.CM.VPMT_PMMF);
            MaxPMTMultiplierFactor = cfg.GetDouble(Lex.CM.VPMT_PMMX);
            MinPMTMultiplierFactor = cfg.GetDouble(Lex.CM.VPMT_PMIN);
            // A multiplier outside its min to max range is replaced by the default, logged, and
            // written back to the config.
            if (PMTMultiplierFactor < MinPMTMultiplierFactor || PMTMultiplierFactor > MaxPMTMultiplierFactor)
            {
                double PMTMulFactor = cfg.GetDefaultDouble(Lex.CM.VPMT_PMMF);
                LogLib.Logger.Instance.Log(Core.ErrorCode.DEVICE_CONFDESIGNLIMITERROR, ChannelName, PMTMultiplierFactor, PMTMulFactor);
                PMTMultiplierFactor = PMTMulFactor;
                cfg.SetDouble(Lex.CM.VPMT_PMMF, PMTMulFactor);
            }

            MaxPMTVoltage = cfg.GetDouble(Lex.CM.VPMT_MAXA);
            m_IsConfigured = true;
        }
        /// <summary>
        /// Only last good voltage and the two calibration flags go to the user config; calibration
        /// values go to the service config.
        /// </summary>
        public override void UpdateUserConfigParams(Util.Config cfg)
        {
            cfg.SetDouble(Lex.CM.VPMT_LGVL, LastGoodVoltage);

            cfg.SetInt(Lex.CM.VPMT_HBCL, (HasBeenCalibrated) ? 1:0);
            cfg.SetInt(Lex.CM.VPMT_CERR, (CalibrationError) ? 1 : 0);
        }
        public override void UpdateServiceConfigParams(Util.Config cfg)
        {
            cfg.SetDouble(Lex.CM.VPMT_LCVL, LastCalibratedVoltage);
            cfg.SetDouble(Lex.CM.VPMT_RFSL, ReferenceLightSignal);
            // The value is written as a double though it is read back through GetInt.
            cfg.SetDouble(Lex.CM.VPMT_NWFU, ActualFUPerNanoWt);
            cfg.SetDouble(Lex.CM.VPMT_PMMF, PMTMultiplierFactor);
        }
        
        //----------------Instrument Control functions ------------------

        /// <summary>
        /// Set PMT Voltage of Red Channel Only.
        /// We need to track PMT voltage until PMT has stabilized.
        /// </summary>
        /// <param name="voltage">New PMT Voltage</param>
        public override void SetPMTVoltage(double voltage)
        {
            // Voltage is only set while the switch reports on; otherwise a state error is thrown
            // before anything is sent.
            if (PMTSwitchStatus != Core.Def.PMTSWITCH_ON)
            {
                throw new Util.ScannerException(Core.ErrorCode.TEC_STATE_ERROR, ChannelName);
            }
            LogLib.Logger.Instance.Log(Core.ErrorCode.TRACE_INF_CHMN_SETPMT, ChannelName, voltage);

            CheckLock();
            // The voltage must lie from 0 to MaxPMTVoltage inclusive; outside that an error is
            // thrown and no command is sent.
            if (voltage > MaxPMTVoltage || voltage < 0)
            {
                throw new Util.ScannerException(Core.ErrorCode.ILLEGAL_PMTVOLTAGE, ChannelName, voltage);
            }
            Comm.Command RedVoltCmd = new Comm.Command(Lex.RedPMTVoltageCMD);
            // The command carries the voltage as a float, so some precision is lost.
            RedVoltCmd.AddParameter(Lex.CM.PMT_VLTA, (float)voltage);
            m_CmdManager.Send(RedVoltCmd);
            // Blocks until the reading settles plus the dwell time, or throws on timeout.
            WaitForVoltageStable(voltage);          
        }

        public override Lex.SS GetID() { return Lex.SS.REDPMT; }

        protected override void GetStatusUpdate()
        {
            base.GetStatusUpdate();
            // The red channel reads its voltage from status field PM1IPMTVCMD.
            PMTVoltage = m_MyStatus.GetFloatValue(Lex.GEO.PM1IPMTVCMD);
    	}
    }
}
