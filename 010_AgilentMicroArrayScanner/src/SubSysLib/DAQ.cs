/*
 * Drives the scanner's data acquisition subsystem by sending commands through the shared command
 * manager and mirroring the instrument's reported status. Configure loads calibration, conversion
 * and PMT safety values from the config. Init then pushes them to the instrument and moves the DAQ
 * into idle mode with the PMT switched off. Calibration and scan runs go through ChangeMode, which
 * checks the requested mode against the last status-reported mode. GetStatusUpdate writes the
 * status-backed properties under m_StatusLock, and each of their getters reads under the same
 * lock.
 */
using System;
using System.Collections; using System.Collections.Generic;
using System.Linq; 
using System.Threading;
using System.IO;
using System.Text;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition;
using Agilent.MicroArrayScanner.LogLib;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Me = Agilent.MicroArrayScanner.UtilLib.LogMsg;
using DAQ = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;

namespace Agilent.MicroArrayScanner.SubSysLib
{
    /// <summary>
    /// The funnel that connects the DAQ to the processor for trace configuration and
    /// starting data acquisition.
    /// </summary>
    
    public class DAQClass : SubSysLib.SubSystem
    {
        #region data Members

        /// <summary>
        /// Shared singleton whose calibration data atom fills the caller's calibration buffer and
        /// signals an event when data arrives from the instrument.
        /// </summary>
        private AtomHandler m_CalibAtomHandler = AtomHandler.Instance;
        /// <summary>
        /// Held locally and sent to the instrument only by SetSafetyParams and SetSafety. Changing
        /// these values has no effect on the instrument until one of those runs.
        /// </summary>
        private DAQSafetyParamsClass m_DAQSafetyParams = new DAQSafetyParamsClass();
        private CalibBufferParamsClass m_CalibBufferParams = new CalibBufferParamsClass();
        private DAQScanParamsClass m_DAQScanParams = new DAQScanParamsClass();
        /// <summary>
        /// The status-backed fields below change only through their private setters in
        /// GetStatusUpdate, so they show what the instrument last reported rather than what was
        /// last commanded.
        /// </summary>
        private int m_InputSwitchPosition;
        private int m_MaxPMTCounts;
        /// <summary>
        /// Stays Dummy until the first status update replaces it with the reported last error code.
        /// </summary>
        private DAQ.ErrorCodes m_DSPExecError = DAQ.ErrorCodes.Dummy;
        private DAQ.RefLightStates m_ReferenceLightPosition;
        /// <summary>
        /// Starting intensity in counts. Configure overwrites it from the config.
        /// </summary>
        private int m_refLightIntensity = 32767;
        private BitArray m_ADCStatus;
        private DAQ.Modes m_Mode;
        private int m_EnablePMTs;
        #endregion

        #region public properties

        /// <summary>
        /// The setter replaces the whole object. The new values reach the instrument only on the
        /// next SetSafetyParams or SetSafety(true).
        /// </summary>
        public DAQSafetyParamsClass DAQSafetyParams
        {
            get { return m_DAQSafetyParams; }
            set { m_DAQSafetyParams = value; }
        }
        public CalibBufferParamsClass CalibBufferParams
        {
            get { return m_CalibBufferParams; }
        }
        public DAQScanParamsClass DAQScanParams
        {
            get { return m_DAQScanParams; }
        }
        /// <summary>
        /// Each status property locks only its own read or write. Values read one after another can
        /// therefore come from different status updates.
        /// </summary>
        public int InputSwitchPosition
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_InputSwitchPosition;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_InputSwitchPosition = value;
                }
            }
        }
        public int MaxPMTCounts
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_MaxPMTCounts;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_MaxPMTCounts = value;
                }
            }
        }
        public DAQ.RefLightStates ReferenceLight
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_ReferenceLightPosition;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_ReferenceLightPosition = value;
                }
            }
        }
        /// <summary>
        /// The lock guards only the reference. The BitArray returned is the stored instance, not a
        /// snapshot.
        /// </summary>
        public BitArray ADCStatus
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_ADCStatus;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_ADCStatus = value;
                }
            }
        }
        public DAQ.Modes Mode
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_Mode;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_Mode = value;
                }
            }
        }
        public DAQ.ErrorCodes DSPExecError
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_DSPExecError;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_DSPExecError = value;
                }
            }
        }
        /// <summary>
        /// These three are set only by Configure and stay 0 until it runs. SetConversionFactors
        /// sends the two voltages as they stand.
        /// </summary>
        public double CalibratedSensitivity { get; private set; }
        public double DACFullScaleVoltage{  get; private set; }
        public double ADCFullScaleVoltage{ get; private set; }
        public int EnablePMT
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_EnablePMTs;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_EnablePMTs = value;
                }
            }
        }
        /// <summary>
        /// True only when the last reported switch status equals PMTSwitchOn. A just-sent
        /// SetPMTSwitchPos is not reflected until a status update arrives.
        /// </summary>
        public bool IsPMTEnabled { get { return EnablePMT == (int)DAQ.PMTSwitchPositions.PMTSwitchOn; } }
        /// <summary>
        /// Not locked, unlike the status properties. The one-argument SetReferenceLight uses this
        /// value, and UpdateServiceConfigParams writes it back to the config.
        /// </summary>
        public int ReferenceLightIntensity { get { return m_refLightIntensity; } set { m_refLightIntensity = value; } }

        

        #endregion


        #region public methods

        /// <summary>
        /// Must run before Init, because Init sends the DAC/ADC voltages and safety limits read
        /// here. Every value comes from a config key named by a DAQ lexicon id.
        /// </summary>
        public override void Configure(Config cfg)
        {
            CalibratedSensitivity = cfg.GetDouble((int)DAQ.Flash.CalibratedSensitivity);
            CalibBufferParams.BufferSize = cfg.GetInt((int)DAQ.CalibrationModeParams.NumCalibSamples);
            CalibBufferParams.DecimationRate = cfg.GetInt((int)DAQ.CalibrationModeParams.DecimationRate);
            ReferenceLightIntensity = cfg.GetInt((int)DAQ.RefLightControl.RLSLightIntensity);
            DACFullScaleVoltage = cfg.GetDouble((int)DAQ.ConversionFactors.DACFullScaleVoltage);
            ADCFullScaleVoltage = cfg.GetDouble((int)DAQ.ConversionFactors.ADCFullScaleVoltage);
            DAQSafetyParams.Enable = cfg.GetBool((int)DAQ.Flash.PMTSafety);
            DAQSafetyParams.PMTMaxSignal = cfg.GetDouble((int)DAQ.Flash.PMTMaxSignal);
            DAQSafetyParams.PMTMaxSignalTimeConstant = cfg.GetDouble((int)DAQ.Flash.PMTMaxSignalTimeConstant);
            DAQSafetyParams.PMTMaxMaxSignal = cfg.GetDouble((int)DAQ.Flash.PMTMaxMaxSignal);
            DAQSafetyParams.PMTMaxMaxSignalTimeConstant = cfg.GetDouble((int)DAQ.Flash.PMTMaxMaxSignalTimeConstant);
            m_IsConfigured = true;
        }
        /// <summary>
        /// Order matters. m_IsInitialized is set before ChangeMode, because CheckStateTransition
        /// throws ModeChangeWhenNotConfigured while it is false. Safety limits are sent and
        /// monitoring is turned off, but the configured Enable flag is kept for later use.
        /// </summary>
        public override void Init()
        {
            base.Init();
            SetConversionFactors();
            m_IsInitialized = true;
            ChangeMode(DAQ.Modes.ModeIdle);
            SetPMTSwitchPos(DAQ.PMTSwitchPositions.PMTSwitchOff);
            SetSafetyParams();
            var l_safetyEnabled = DAQSafetyParams.Enable;
            // SetSafety overwrites DAQSafetyParams.Enable with false. The saved value is put back
            // on the next line so the configured setting survives Init.
            SetSafety(false);

            //Revert to original state.
            DAQSafetyParams.Enable = l_safetyEnabled;
        }

        /// <summary>
        /// Update config params for service mode. 
        /// </summary>
        public override void UpdateServiceConfigParams(Config cfg)
        {
            // Only the reference light intensity is written back. Every other configured value is
            // left as it is in cfg.
            cfg.SetInt((int)DAQ.RefLightControl.RLSLightIntensity, ReferenceLightIntensity);
        }

        public override void ShutDown()
        {
            base.ShutDown();
            // Once this is false, any later ChangeMode, BeginScan or EndScan throws until Init
            // runs again.
            m_IsInitialized = false;
        }

        public void SetInputSwitch(DAQ.InputSwitchPositions inputSwitchPosition)
        {
            this.CheckLock();
            // The lexicon is indexed by the enum's integer value to get a readable name for the
            // log.
            Logger.Instance.Log((int)DAQ.Info.SetInputSwitch, m_Lex[(int)inputSwitchPosition].ParamName);
            Command cmd = new Command((int)DAQ.PC.PCInputSwitchControl);
            cmd.AddParameter((int)DAQ.InputSwitchControl.ISCControl, (int)inputSwitchPosition);
            m_CmdManager.Send(cmd);
        }

        public void SetReferenceLight(DAQ.RefLightStates refLightPosition)
        {
            // Uses the stored ReferenceLightIntensity, which is set by Configure or by the
            // property setter.
            this.SetReferenceLight(refLightPosition, this.ReferenceLightIntensity );
        }

        /// <summary>
        /// Set the reference light position.
        /// This functions sets both the light intensity and the position.
        /// </summary>
        /// <param name="refLightPosition"></param>
        /// <param name="intensityCts">If the light is switching to the 'On' position, 
        /// this sets the intensity of the light to the value given (in counts [0 = 0V ; 65535 = fs*2^31V]. 
        /// Otherwise, this parameter has no effect.</param>
        public void SetReferenceLight(DAQ.RefLightStates refLightPosition, int intensityCts)
        {
            this.CheckLock();

            Logger.Instance.Log((int)DAQ.Info.SetReferenceLightState, 
                m_Lex[(int)refLightPosition].ParamName,
                refLightPosition == DAQ.RefLightStates.RLSLightOn ? string.Format(" [with specified intensity count '{0}']", intensityCts) : string.Empty);
            Command cmd = new Command((int)DAQ.PC.PCRefLightControl);

            // The intensity is sent even when the light is being switched off. The 100 ms sleep
            // after sending delays the return to the caller.
            cmd.AddParameter((int)DAQ.RefLightControl.RLSLightIntensity, intensityCts);
            cmd.AddParameter((int)DAQ.RefLightControl.RLCControl, (int)refLightPosition);

            m_CmdManager.Send(cmd);
            Thread.Sleep(100);
        }

        /// <summary>
        /// Changes only the intensity: it resends the last status-reported light state, so the
        /// position is unchanged as long as status is current.
        /// </summary>
        public void SetReferenceLightIntensity(int intensityCts)
        {
            this.CheckLock();

            Logger.Instance.Log((int)DAQ.Info.SetReferenceLightIntensity, intensityCts);
            
            Command cmd = new Command((int)DAQ.PC.PCRefLightControl);            
            cmd.AddParameter((int)DAQ.RefLightControl.RLSLightIntensity, intensityCts);
            cmd.AddParameter((int)DAQ.RefLightControl.RLCControl, (int)this.ReferenceLight);
            m_CmdManager.Send(cmd);
            Thread.Sleep(100);
            
        }

        /// <summary>
        /// EnablePMT and IsPMTEnabled change only when the next status update reports the new
        /// switch position.
        /// </summary>
        public void SetPMTSwitchPos(DAQ.PMTSwitchPositions posState)
        {
            this.CheckLock();

            Logger.Instance.Log((int)DAQ.Info.EnablePMT, m_Lex[(int)posState].ParamName);
            Command cmd = new Command((int)DAQ.PC.PCPMTSwitch);
            cmd.AddParameter((int)DAQ.PMTSwitch.PMTSwitchControl, (int)posState);
            m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// Sends the buffer parameters, sizes the local buffers and arms the receive before
        /// entering calibration mode, so data the instrument sends at once has somewhere to go.
        /// ChangeMode throws unless the reported mode is idle. In that case the finally block still
        /// clears the atom and the buffers.
        /// </summary>
        public void AcquireCalibration(DAQDataClass data)
        {
            this.CheckLock();

            this.SetCalibrationBufferParams();

            data.SetUpBuffers(CalibBufferParams);

            ManualResetEvent mEvent = m_CalibAtomHandler.CalibDataAtom.SetupForReceiving(data.CalibBuffer);
            try
            {
                this.ChangeMode(DAQ.Modes.ModeCalibration);
                // ScannerTimeOut.Instance.CalData is in seconds and is converted to milliseconds.
                // For example, 2.5 s gives a wait of 2500 ms. If the wait times out,
                // ScannerException is thrown; the clean-up below runs on that exit too.
                if (mEvent.WaitOne((int)(ScannerTimeOut.Instance.CalData * 1000.0), true))
                {
                    // The event is reset before processing so it does not stay signalled for a
                    // later wait.
                    mEvent.Reset();
                    // The payload must be unpacked into samples before ComputeStats can run on
                    // them.
                    data.ProcessPayload();
                    data.ComputeStats();
                }
                else
                {
                    throw new ScannerException((int)DAQ.Errs.CalibrationDataTimedOut);
                }
            }
            finally
            {
                mEvent = null;
                // Releasing the atom and the buffers on every exit leaves the handler ready for
                // the next acquisition.
                m_CalibAtomHandler.CalibDataAtom.CleanUp();
                data.ClearBuffers();
            }
        }

        #region AVP
        /// <summary>
        /// Fills the calibration buffer from a binary file instead of the instrument. It uses the
        /// current CalibBufferParams for sizing, sends nothing and changes no mode. At most
        /// CalibBuffer.Length bytes are read into the buffer.
        /// </summary>
        public void AcquireCalibration(DAQDataClass data, string filePath)
        {
            this.CheckLock();

            data.SetUpBuffers(CalibBufferParams);

            System.IO.BinaryReader reader = new System.IO.BinaryReader(System.IO.File.Open(filePath, System.IO.FileMode.Open));
            reader.Read(data.CalibBuffer, 0, data.CalibBuffer.Length);
            reader.Close();

            data.ProcessPayload();
            data.ComputeStats();

            data.ClearBuffers();
        }
        #endregion
        /// <summary>
        /// Sends all four limits as floats in one flash command. It does not change the Enable flag
        /// or turn monitoring on or off.
        /// </summary>
        public void SetSafetyParams()
        {
            Logger.Instance.Log((int)DAQ.Info.SetSafetyParams);
            Command cmd = new Command((int)DAQ.PC.PCFlash );
            cmd.AddParameter((int)DAQ.Flash.PMTMaxSignal, (float)DAQSafetyParams.PMTMaxSignal);
            cmd.AddParameter((int)DAQ.Flash.PMTMaxSignalTimeConstant, (float)DAQSafetyParams.PMTMaxSignalTimeConstant);
            cmd.AddParameter((int)DAQ.Flash.PMTMaxMaxSignal, (float)DAQSafetyParams.PMTMaxMaxSignal);
            cmd.AddParameter((int)DAQ.Flash.PMTMaxMaxSignalTimeConstant, (float)DAQSafetyParams.PMTMaxMaxSignalTimeConstant);
            m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// Turning safety on resends the limits first and waits 200 ms before the enable command.
        /// Turning it off sends only the disable flag. Enable is updated after the send, so it
        /// matches what was last commanded.
        /// </summary>
        public void SetSafety(bool SafetyOn)
        {
            if (SafetyOn == true)
            {
                SetSafetyParams(); //Just in case...
                Thread.Sleep(200);
            }
            Logger.Instance.Log((int)DAQ.Info.SetSafety, SafetyOn);
            Command cmd = new Command((int)DAQ.PC.PCFlash);
            // Maps the bool onto the SafetyEnable values the instrument expects.
            cmd.AddParameter((int)DAQ.Flash.PMTSafety, SafetyOn ? (int)DAQ.SafetyEnable.Enable : (int)DAQ.SafetyEnable.Disable);
            m_CmdManager.Send(cmd);
            DAQSafetyParams.Enable = SafetyOn;
        }

        public override void SetScanParams(SlotClass slot)
        {
            Logger.Instance.Log((int)DAQ.Info.SetCalibrationBufferParams, CalibBufferParams.BufferSize, CalibBufferParams.DecimationRate);
            // Copies the pixels per line (the protocol's Y pixel count) and the line count from
            // the slot's scan protocol before sending them.
            DAQScanParams.NumPixelsPerLine = slot.ScanProtocol.NumPixelsY;
            DAQScanParams.NumScanLines = slot.ScanProtocol.NumScanLines;
            SetScanParams();
        }

        /// <summary>
        /// Sends whatever DAQScanParams currently holds, so callers can change those values and
        /// resend without a slot.
        /// </summary>
        public override void SetScanParams()
        {
            Command cmd = new Command((int)DAQ.PC.PCScanParams);
            cmd.AddParameter((int)DAQ.ScanParams.NumPixelsPerLine, DAQScanParams.NumPixelsPerLine );
            cmd.AddParameter((int)DAQ.ScanParams.NumScanLines, DAQScanParams.NumScanLines);
            m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// Sends the buffer size and decimation rate loaded by Configure unless CalibBufferParams
        /// has since been changed. AcquireCalibration calls this before every instrument run.
        /// </summary>
        public void SetCalibrationBufferParams()
        {
            Logger.Instance.Log((int)DAQ.Info.SetCalibrationBufferParams, CalibBufferParams.BufferSize, CalibBufferParams.DecimationRate);

            Command cmd = new Command((int)DAQ.PC.PCCalibrationModeParams);
            cmd.AddParameter((int)DAQ.CalibrationModeParams.NumCalibSamples, CalibBufferParams.BufferSize);
            cmd.AddParameter((int)DAQ.CalibrationModeParams.DecimationRate, CalibBufferParams.DecimationRate);
            m_CmdManager.Send(cmd);
        }

        public override Lex.SS GetID()
        {
            return Lex.SS.SSDAQ;
        }

        /// <summary>
        /// Allowed only from idle mode. Otherwise CheckStateTransition throws IllegalModeChange.
        /// </summary>
        public void BeginScan()
        {
            this.CheckLock();
            this.ChangeMode(DAQ.Modes.ModeScan);
        }

        /// <summary>
        /// Returning to idle is allowed from any mode once the subsystem is initialized.
        /// </summary>
        public void EndScan()
        {
            this.CheckLock();
            this.ChangeMode(DAQ.Modes.ModeIdle);
        }

        /// <summary>
        /// Parameter blocks are prefixed by Utils.Prepend, and status rows use the form
        /// "Status,Name,Value". TrimEnd drops the trailing newline left by the last AppendLine.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(Utils.Prepend("CalibBufferParams", CalibBufferParams.ToString()));
            sb.AppendLine(Utils.Prepend("DAQSafetyParams", DAQSafetyParams.ToString()));
            sb.AppendLine(Utils.Prepend("DAQScanParams", DAQScanParams.ToString()));

            sb.AppendLine("Status," + "Mode," + Mode.ToString());
            sb.AppendLine("Status," + "InputSwitchPosition," + InputSwitchPosition.ToString());
            sb.AppendLine("Status," + "ReferenceLightPosition," + ReferenceLight.ToString());
            sb.AppendLine("Status," + "ReferenceLightIntensity," + ReferenceLightIntensity.ToString());
            sb.AppendLine("Status," + "EnablePMT," + EnablePMT.ToString());
            return sb.ToString().TrimEnd();
        }

        #endregion
        #region static members

        /// <summary>
        /// Registers the message templates used with Logger.Instance.Log, keyed by DAQ.Info or
        /// DAQ.Errs id. The Log arguments fill the placeholders. For example,
        /// SetReferenceLightState gets the position name as {0} and either the intensity suffix or
        /// an empty string as {1}.
        /// </summary>
        [ScannerMethodAttribute(LogMsgBuilder = true)]
        public static void BuildLogMsgs()
        {
            const Me.LogLevel LogInfo = Me.LogLevel.Info;
            const Me.LogScope LogSc = Me.LogScope.Instrument;

            #region Info

            LogMsgs.Add(new Me(LogInfo, LogSc, (int)DAQ.Info.SetPMTVoltage, "Setting '{0}' PMT voltage to '{1:F2}' V."));
            LogMsgs.Add(new Me(LogInfo, LogSc, (int)DAQ.Info.SetInputSwitch, "Setting input switch to position '{0}'."));
            LogMsgs.Add(new Me(LogInfo, LogSc, (int)DAQ.Info.SetReferenceLightState, "Setting reference light switch to position '{0}'{1}."));
            LogMsgs.Add(new Me(LogInfo, LogSc, (int)DAQ.Info.SetReferenceLightIntensity, "Setting reference light intensity count to '{0}'."));
            LogMsgs.Add(new Me(LogInfo, LogSc, (int)DAQ.Info.SetSafetyParams, "Setting PMT safety parameters."));
            LogMsgs.Add(new Me(LogInfo, LogSc, (int)DAQ.Info.SetSafety, "Setting PMT safety monitoring to '{0}'."));
            LogMsgs.Add(new Me(LogInfo, LogSc, (int)DAQ.Info.SetCalibrationBufferParams, "Setting calibration buffer params: NumSamples='{0}'; DecimationRate='{1}'."));
            LogMsgs.Add(new Me(LogInfo, LogSc, (int)DAQ.Info.ChangeMode, "Placing DAQ into mode '{0}'."));
            LogMsgs.Add(new Me(LogInfo, LogSc, (int)DAQ.Info.SetADCMode, "Placing ADC into mode '{0}'."));
            LogMsgs.Add(new Me(LogInfo, LogSc, (int)DAQ.Info.EnablePMT, "Setting PMT switch to position '{0}'."));
            LogMsgs.Add(new Me(LogInfo, LogSc, (int)DAQ.Info.PRBSStatus, "Analyzed PRBS channel '{0}': Good counts='{1}'; Bad counts='{2}'."));

            #endregion
            #region Warn

            // The error ids below are registered at warning level and are also the ids passed to
            // ScannerException in this class, such as CalibrationDataTimedOut and
            // IllegalModeChange.
            const Me.LogLevel LogWarn = Me.LogLevel.Warning;

            LogMsgs.Add(new Me(LogWarn, LogSc, (int)DAQ.Errs.PixelsPerLineNotSet, "The number of pixels per scan line has not been set. The scan will be aborted."));
            LogMsgs.Add(new Me(LogWarn, LogSc, (int)DAQ.Errs.CalibrationDataTimedOut, "Calibration data acquisition failed: Instrument did not respond within the timeout period."));
            LogMsgs.Add(new Me(LogWarn, LogSc, (int)DAQ.Errs.ModeChangeWhenNotConfigured, "DAQ mode change failed: DAQ is not initialized."));
            LogMsgs.Add(new Me(LogWarn, LogSc, (int)DAQ.Errs.IllegalModeChange, "DAQ mode change failed: Cannot change from mode '{0}' to mode '{1}'."));
            LogMsgs.Add(new Me(LogWarn, LogSc, (int)DAQ.Errs.IllegalADCModeChange, "ADC mode change failed: Cannot set ADCMode='{0}' when DAQMode='{1}'."));
            LogMsgs.Add(new Me(LogWarn, LogSc, (int)DAQ.Errs.PRBSDataTimedOut, "PRBS data acquisition failed: Instrument did not respond within the timeout period."));
            LogMsgs.Add(new Me(LogWarn, LogSc, (int)DAQ.Errs.RequestedVoltageOutsideLimits, 
                "Set {0} PMT voltage failed: Requested voltage '{1:F2}' V is outside power supply limits."));

            LogMsgs.Add(new Me(LogWarn, LogSc, (int)DAQ.Errs.PMTMultiplierFactorOutsideLimits, 
                "{0} PMT multiplier factor value '{1}' is not within allowed range, the default value '{2}' will be used."));

            LogMsgs.Add(new Me(LogWarn, LogSc, (int)DAQ.Errs.VoltageStableTimedOut, "Set {0} PMT voltage failed: Voltage did not stabilize within the timeout period."));
            LogMsgs.Add(new Me(LogWarn, LogSc, (int)DAQ.Errs.PMTSwitchNotOn, "Set {0} PMT voltage failed: PMT must be enabled to set voltage."));
            

            #endregion
        }

        #endregion
        #region private methods

        /// <summary>
        /// Runs after the base update and copies each value from m_MyStatus through its locked
        /// setter. Each field is consistent on its own, but the group is not updated atomically.
        /// </summary>
        protected override void GetStatusUpdate()
        {
            base.GetStatusUpdate();
            InputSwitchPosition = m_MyStatus.GetIntValue((int)DAQ.InputSwitchControl.ISCStatus);
            ReferenceLight = (DAQ.RefLightStates) m_MyStatus.GetIntValue((int)DAQ.RefLightControl.RLCStatus);
            // Integer status codes are cast to enums without range checks, so an unknown code is
            // stored as an undefined enum value.
            Mode = (DAQ.Modes)m_MyStatus.GetIntValue((int)DAQ.Mode.Mode);
            EnablePMT = m_MyStatus.GetIntValue((int)DAQ.PMTSwitch.PMTSwitchStatus);
            MaxPMTCounts = m_MyStatus.GetIntValue((int)DAQ.PMTSwitch.MaxPMTCounts);
            DSPExecError = (DAQ.ErrorCodes)m_MyStatus.GetIntValue((int)DAQ.Errors.LastErrorCode);
        }


        /// <summary>
        /// The transition check runs before logging and sending, so a rejected change sends
        /// nothing. The check uses the last reported Mode, which may lag a command sent just
        /// before.
        /// </summary>
        private void ChangeMode(DAQ.Modes newMode)
        {
            CheckStateTransition(newMode);
            Logger.Instance.Log((int)DAQ.Info.ChangeMode, m_Lex[(int)newMode].ParamName);
            Command cmd = new Command((int)DAQ.PC.PCMode);
            cmd.AddParameter((int)DAQ.Mode.Mode, (int)newMode);
            m_CmdManager.Send(cmd);
        }


        /// <summary>
        /// Both voltages are sent as floats from the values Configure loaded, or 0 if Configure has
        /// not run.
        /// </summary>
        private void SetConversionFactors()
        {
            this.CheckLock();
            //Full Scale voltage loaded via config file as 'DACFullScaleVoltage'.

            Command cmd = new Command((int)DAQ.PC.PCConversionFactors);
            cmd.AddParameter((int)DAQ.ConversionFactors.DACFullScaleVoltage, (float)this.DACFullScaleVoltage);
            cmd.AddParameter((int)DAQ.ConversionFactors.ADCFullScaleVoltage, (float)this.ADCFullScaleVoltage);
            m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// Rules: nothing is allowed before Init. Calibration and scan can be entered only from
        /// idle. Idle and any other mode pass. For example, a reported Mode of ModeScan with a
        /// request for ModeCalibration throws IllegalModeChange with (ModeScan, ModeCalibration) as
        /// message arguments.
        /// </summary>
        private void CheckStateTransition(DAQ.Modes newMode)
        {
            bool l_valid = true;
            if (m_IsInitialized == false)
            {
                throw new ScannerException((int)DAQ.Errs.ModeChangeWhenNotConfigured);
            }
            switch (newMode)
            {
                case DAQ.Modes.ModeCalibration: if (Mode != DAQ.Modes.ModeIdle) l_valid = false; break;
                case DAQ.Modes.ModeScan: if (Mode != DAQ.Modes.ModeIdle) l_valid = false; break;
                case DAQ.Modes.ModeIdle: break;
            }
            if (l_valid == false)
            {
                throw new Agilent.MicroArrayScanner.UtilLib.ScannerException((int)DAQ.Errs.IllegalModeChange, Mode, newMode);
            }
        }


        #endregion

        #region enums
        public enum AnalogChannel
        {
            Red = 1,
            Green = 2,
        }

        #endregion
    }


    /// <summary>
    /// Plain holder for three trace settings, with no validation on any of its setters.
    /// </summary>
    public class DSPTraceParamsClass
    {
        public int PreTriggerSize { get; set; }
        public int PostTriggerSize { get; set; }
        public int TraceRate { get; set; }
    }


}
