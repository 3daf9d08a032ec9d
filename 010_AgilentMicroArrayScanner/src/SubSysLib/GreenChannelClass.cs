using LogLib = Agilent.MicroArrayScanner.LogLib;
using Util = Agilent.MicroArrayScanner.UtilLib;
using Comm = Agilent.MicroArrayScanner.CommLib;
using Core = Agilent.MicroArrayScanner.Core;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.SubSysLib
{
    // uses green Luminiscense. means needs green Filter (dyechannel)

    public class GreenChannelClass : AnalogChannelClass
    {
        public GreenChannelClass()
        {
            SelectedForAnalysis = null;
            ChannelName = "Green";
            AnalogChannel = DAQClass.AnalogChannel.Green;
        }
        //----------------CONFIG functions ------------------
        public override void Configure(Util.Config cfg)
        {
            base.Configure(cfg);
            // Only a stored 1 counts as true; any other value is false.
            HasBeenCalibrated = (cfg.GetInt(Lex.CM.GPMT_HBCL) == 0x01);      
            CalibrationError = (cfg.GetInt(Lex.CM.GPMT_CERR) == 0x01);    
            ReferenceLightSignal = cfg.GetDouble(Lex.CM.GPMT_RFSL);
            MfgDefaultVoltage = cfg.GetDouble(Lex.CM.GPMT_DFLV);
            LastCalibratedVoltage = cfg.GetDouble(Lex.CM.GPMT_LCVL);
            LastGoodVoltage = cfg.GetDouble(Lex.CM.GPMT_LGVL);
            TargetFUPerNanoWt = (uint)cfg.GetInt(Lex.CM.GPMT_ANWT);
            ActualFUPerNanoWt = (uint)cfg.GetInt(Lex.CM.GPMT_NWFU);
            PMTMultiplierFactor = cfg.GetDouble(Lex.CM.GPMT_PMMF);
            MaxPMTMultiplierFactor = cfg.GetDouble(Lex.CM.GPMT_PMMX);
            MinPMTMultiplierFactor = cfg.GetDouble(Lex.CM.GPMT_PMIN);
            // A multiplier outside its min to max range is replaced by the default, logged, and
            // written back to the config.
            if (PMTMultiplierFactor < MinPMTMultiplierFactor || PMTMultiplierFactor > MaxPMTMultiplierFactor)
            {
                double PMTMulFactor = cfg.GetDefaultDouble(Lex.CM.GPMT_PMMF);
                LogLib.Logger.Instance.Log(Core.ErrorCode.DEVICE_CONFDESIGNLIMITERROR, ChannelName, PMTMultiplierFactor, PMTMulFactor);
                PMTMultiplierFactor = PMTMulFactor;
                cfg.SetDouble(Lex.CM.GPMT_PMMF, PMTMulFactor);
            }

            MaxPMTVoltage = cfg.GetDouble(Lex.CM.GPMT_MAXA);
            m_IsConfigured = true;
        }
        /// <summary>
        /// Only last good voltage and the two calibration flags go to the user config; calibration
        /// values go to the service config.
        /// </summary>
        public override void UpdateUserConfigParams(Util.Config cfg)
        {
            cfg.SetDouble(Lex.CM.GPMT_LGVL, LastGoodVoltage);

            cfg.SetInt(Lex.CM.GPMT_HBCL, (HasBeenCalibrated) ? 1:0);
            cfg.SetInt(Lex.CM.GPMT_CERR, (CalibrationError) ? 1:0);
        }
        public override void UpdateServiceConfigParams(Util.Config cfg)
        {
            cfg.SetDouble(Lex.CM.GPMT_LCVL, LastCalibratedVoltage);
            cfg.SetDouble(Lex.CM.GPMT_RFSL, ReferenceLightSignal);
            // The value is written as a double though it is read back through GetInt.
            cfg.SetDouble(Lex.CM.GPMT_NWFU, (double)ActualFUPerNanoWt);
            cfg.SetDouble(Lex.CM.GPMT_PMMF, PMTMultiplierFactor);
        }
        //----------------Instrument Control functions ------------------

        /// <summary>
        /// Set PMT Voltage of Green Channel Only.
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

            Comm.Command GreenVoltCmd = new Comm.Command(Lex.GreenPMTVoltageCMD);
            // The command carries the voltage as a float, so some precision is lost.
            GreenVoltCmd.AddParameter(Lex.CM.PMT_VLTA, (float)voltage);
            m_CmdManager.Send(GreenVoltCmd);
            // Blocks until the reading settles plus the dwell time, or throws on timeout.
            WaitForVoltageStable(voltage); 
        }

        public override Lex.SS GetID() { return Lex.SS.GREENPMT; }

        protected override void GetStatusUpdate()
        {
            base.GetStatusUpdate();
            // The green channel reads its voltage from status field PM2IPMTVCMD.
            PMTVoltage = m_MyStatus.GetFloatValue(Lex.GEO.PM2IPMTVCMD);
    	}
    }
}
