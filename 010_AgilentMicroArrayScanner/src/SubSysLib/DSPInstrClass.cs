using System;
using System.IO;
using System.Threading;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Lexicon = Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.JTag;
using Agilent.MicroArrayScanner.LogLib;

namespace Agilent.MicroArrayScanner.SubSysLib
{
    /// <summary>
    /// The DSPInstrClass class contains all the logic for interacting with the DSP.
    /// This includes all status reporting and commands.
    /// The general flow is to register for the status update messages for the DSP.
    /// Status update messages are issued automatically by the DSP.  
    /// </summary>
    public class DSPInstrClass : SubSystem, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Without subscribers the event is null, so raising it without this check would throw.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #region CLASS-SCOPE_LOGMSGBUILDER

        /// <summary>
        /// The BuildLogMsgs method registers the various Log Messages that this class can issue.
        /// </summary>
        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildLogMsgs()
        {
            // No need to assign default values for parameters
            LogMsg.LogScope myScope = LogMsg.LogScope.Subsystem;
            // Debug messages carry both the DEBUG and INFO flags.
            LogMsg.LogLevel myLevel = LogMsg.LogLevel.Debug;

            // Debug
            LogMsgs.Add(new LogMsg(myLevel, myScope, (int)Lexicon.DSP.JTag.Info.EnterJTagMode,
                "Enter JTag mode."));
            LogMsgs.Add(new LogMsg(myLevel, myScope, (int)Lexicon.DSP.JTag.Info.ExitJTagMode,
                "Exit JTag mode."));
            LogMsgs.Add(new LogMsg(myLevel, myScope, (int)Lexicon.DSP.JTag.Info.SelectedJTagDeviceUsercode,
                "CPLD Usercode for selected JTag device'{0}': '{1}' [Device type id = '{2}']."));
            LogMsgs.Add(new LogMsg(myLevel, myScope, (int)Lexicon.DSP.JTag.Info.LoadJTagProgFile,
                "Loaded JTag CPLD firmware upgrade file: '{0}' [Total data for transferring: '{1}' bytes]."));
            LogMsgs.Add(new LogMsg(myLevel, myScope, (int)Lexicon.DSP.JTag.Info.TransferJTagProgFileData,
                "Transferring JTag CPLD firmware upgrade file data: Sent {0} bytes, remaining = {1} bytes"));

            // The error messages below keep the same scope as the debug ones.
            myLevel = LogMsg.LogLevel.Error;
            LogMsgs.Add(new LogMsg(myLevel, myScope, (int)Lexicon.DSP.JTag.Errs.JTagTransferDataTimeout,
                "JTag CPLD firmware upgrade failed: Timeout while waiting for transferring program data to DSP. [XsvfErrorCode = {0}]"));
            LogMsgs.Add(new LogMsg(myLevel, myScope, (int)Lexicon.DSP.JTag.Errs.JTagModeErr,
                "JTag CPLD firmware upgrade failed: {0}. [XsvfErrorCode = {1}]"));


        }//method


        #endregion



        #region VARIABLE DECLARATIONS

        /// <summary>
        /// Member variable to hold data from POST and CORE DXL sensors
        /// </summary>
        int m_laserTach;
        // EMod0 = EMod_Red
        int m_emod0Tach;
        // EMod1 = EMod_Green
        int m_emod1Tach;
        int m_systemTach;
        int m_driverTach;

        int m_LastWatchDogKickInterval;

        // JTag status values
        JTagModes m_JTagMode;
        JTagDevice m_JTagTargetDevice;
        JTagExecErrorCodes m_JTagXferErrCode;
        int m_JTagHostSentBytes;
        byte[] XSVFData;

        private int m_PeekData;
        #endregion


        #region PROPERTIES

        public int JTagHostSent
        {
            get { return this.m_JTagHostSentBytes; }
            // Progress is derived from this count, so a change notifies both properties.
            // SendXSVFDataToDSP resets the field directly and raises no notification.
            protected set
            {
                this.m_JTagHostSentBytes = value;
                this.OnPropertyChanged("JTagHostSent");
                this.OnPropertyChanged("JTagXferProgress");
            }
        }

        /// <summary>
        /// Total data size of the XSVF file to be downloaded the CPLD.
        /// </summary>
        public int XSVFDataSize
        {
            get
            {
                // This throws while XSVFData is null, which is the case before SetJTagXSVFile and
                // after SendXSVFDataToDSP finishes.
                return this.XSVFData.Length;
            }
        }
        

        public int LastWatchDogKickInterval
        {
            get
            {
                return (int)(this.m_LastWatchDogKickInterval);
            }
        }

        /// <summary>
        /// Peeked data read from a specified address.
        /// </summary>
        public int PeekData
        {
            get
            {
                //Make sure no write in progress.
                lock (this.m_StatusLock)
                {
                    return this.m_PeekData;
                }
            }
            set
            {
                lock (this.m_StatusLock)
                {
                    this.m_PeekData = value;
                }
            }
        }

        /// <summary>
        /// The current JTag mode.
        /// </summary>
        public JTagModes JTagMode
        {
            get
            {
                lock (this.m_StatusLock)
                {
                    return this.m_JTagMode;
                }
            }
            set
            {
                lock (this.m_StatusLock)
                {
                    this.m_JTagMode = value;
                }
            }
        }

        /// <summary>
        /// The currently selected JTag device
        /// </summary>
        public JTagDevice JTagCurSelDevice
        {
            get
            {
                lock (this.m_StatusLock)
                {
                    return this.m_JTagTargetDevice;
                }
            }
            set
            {
                lock (this.m_StatusLock)
                {
                    this.m_JTagTargetDevice = value;
                }
            }
        }

        /// <summary>
        /// JTag data download XSVF Error code.
        /// </summary>
        public JTagExecErrorCodes JTagXferErrCode
        {
            get
            {
                lock (this.m_StatusLock)
                {
                    return this.m_JTagXferErrCode;
                }
            }
            set
            {
                lock (this.m_StatusLock)
                {
                    this.m_JTagXferErrCode = value;
                }
            }
        }

        /// <summary>
        /// Test if DSP is in JTag mode
        /// </summary>
        public bool IsInJTageMode
        {
            get
            {
                // This is based on the selected device reported in status, not on JTagMode.
                return this.JTagCurSelDevice != JTagDevice.DevNone &&
                    this.JTagCurSelDevice != JTagDevice.DevBase;
            }
        }


        /// <summary>
        /// Progress percentage for the current JTag data transferring.
        /// </summary>
        public uint JTagXferProgress
        {
            get
            {
                if (this.XSVFData == null || this.XSVFData.Length == 0)
                {
                    return 0;
                }

                // Example: 98 bytes sent of 196 gives 50.
                uint percentage = (uint) ((double)this.m_JTagHostSentBytes/this.XSVFData.Length*100.0);

                if (percentage < 0)
                {
                    percentage = 0;
                }
                else if (percentage > 100)
                {
                    percentage = 100;
                }

                return percentage;
            }
        }

        /// <summary>
        /// Test of JTag data transfer OK.
        /// </summary>
        public bool IsJTageXferError
        {
            get
            {
                // The value is only as current as the last status update.
                return this.JTagXferErrCode != JTagExecErrorCodes.NoError;
            }
        }

        #endregion


        #region CONSTRUCTORS

        public DSPInstrClass()
        {
            this.XSVFData = null;
        }

        #endregion



        /// <summary>
        /// Implementation to the SubSystem's virtual function
        /// </summary>
        public override void Init()
        {
            base.Init();
            // This clears any progress left from an earlier transfer before status updates start.
            this.JTagHostSent = 0;
            Command cmd = new Command((int)Lexicon.DSP.Status.PC.PCStatusUpdate);
            cmd.AddParameter((int)Lexicon.DSP.Status.StatusUpdate.StatusPeriod, 1);	//  Interval - 1 minisecond
            this.m_CmdManager.Send(cmd);
        }//method

        /// <summary>
        /// The ShutDown method shuts down the subsystem
        /// </summary>
        public override void ShutDown()
        {
            base.ShutDown();
        }//method

        /// <summary>
        /// Used by the main program to set the Slide Loader settings.
        /// </summary>
        public override void Configure(Config cfg)
        {
        }

        /// <summary>
        /// SetStatusLedState
        /// </summary>
        public void SetStatusLedState(Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Display.StatusLEDStates ledState)
        {
            bool bRedOnOff = false;				
            bool bGreenOnOff = false;				
            bool bBlueOnOff = false;				

            // A state not listed here leaves all three colours off.
            switch(ledState) {
                case Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Display.StatusLEDStates.ErrorLedState:
                    bRedOnOff = true;
                    bGreenOnOff = false;
                    bBlueOnOff = false;
                    break;
                // Yellow is shown by turning on red and green together.
                case Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Display.StatusLEDStates.InitializingLedState:
                    bRedOnOff = true;
                    bGreenOnOff = true;
                    bBlueOnOff = false;
                    break;
                case Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Display.StatusLEDStates.ScanningLedState:
                    bRedOnOff = false;
                    bGreenOnOff = true;
                    bBlueOnOff = false;
                    break;
                case Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Display.StatusLEDStates.OffLedState:
                    bRedOnOff = false;
                    bGreenOnOff = false;
                    bBlueOnOff = false;
                    break;
            }

            this.SetStatusLed(bRedOnOff, bGreenOnOff, bBlueOnOff);
        }
        /// <summary>
        /// SetStatusLed
        /// </summary>
        public void SetStatusLed(bool bRedOnOff, bool bGreenOnOff, bool bBlueOnOff)
        {
            Command cmd = new Command((int)Lexicon.DSP.Display.PC.PCLEDStatusCommands);
            int redOnOff = (bRedOnOff == true) ? 1 : 0;
            cmd.AddParameter((int)Lexicon.DSP.Display.LEDStatusCommands.RedLedState, redOnOff);

            int greenOnOff = (bGreenOnOff == true) ? 1 : 0;
            cmd.AddParameter((int)Lexicon.DSP.Display.LEDStatusCommands.GreenLedState, greenOnOff);

            int blueOnOff = (bBlueOnOff == true) ? 1 : 0;
            cmd.AddParameter((int)Lexicon.DSP.Display.LEDStatusCommands.BlueLedState, blueOnOff);

            this.m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// Poke a location in DSP memory
        /// </summary>
        /// <param name="Address">Location to poke</param>
        /// <param name="Data">Data to poke</param>
        public void Poke(int Address, int Data)
        {
            Command cmd = new Command((int)Lexicon.DSP.PeekPoke.PC.PCPeekPoke);
            cmd.AddParameter((int)Lexicon.DSP.PeekPoke.PeekPoke.PeekPokeCommand, (int)Lexicon.DSP.PeekPoke.PeekPokeCommands.CommandPoke);
            cmd.AddParameter((int)Lexicon.DSP.PeekPoke.PeekPoke.PeekPokeAddress, Address);
            cmd.AddParameter((int)Lexicon.DSP.PeekPoke.PeekPoke.PeekPokeData, Data);
            this.m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// Peek a location in DSP memory
        /// </summary>
        /// <param name="Address">Location to peek</param>
        public void Peek(int Address)
        {
            Command cmd = new Command((int)Lexicon.DSP.PeekPoke.PC.PCPeekPoke);
            cmd.AddParameter((int)Lexicon.DSP.PeekPoke.PeekPoke.PeekPokeCommand, (int)Lexicon.DSP.PeekPoke.PeekPokeCommands.CommandPeek);
            cmd.AddParameter((int)Lexicon.DSP.PeekPoke.PeekPoke.PeekPokeAddress, Address);
            // Peek only sends the request. The value arrives later through GetStatusUpdate into
            // PeekData.
            this.m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// Turn On/Off bit clocks in DSP memory
        /// </summary>
        /// <param name="Address">Address of Clock to turn on</param>
        /// <param name="bClkOnOff">Clock on/off selector</param>
        public void SetClocks(int Address, bool bClkOnOff)
        {
            // Can only turn Bit clocks on and off
            if (Address < 6 || Address > 9)
                return;
            
            Command cmd = new Command((int)Lexicon.DSP.PeekPoke.PC.PCPeekPoke);
            cmd.AddParameter((int)Lexicon.DSP.PeekPoke.PeekPoke.PeekPokeCommand, (int)Lexicon.DSP.PeekPoke.PeekPokeCommands.CommandSetClock);
            cmd.AddParameter((int)Lexicon.DSP.PeekPoke.PeekPoke.PeekPokeAddress, Address);
            cmd.AddParameter((int)Lexicon.DSP.PeekPoke.PeekPoke.PeekPokeData, bClkOnOff ? 0 : 1);
            this.m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// Implementation to the SubSystem's virtual function
        /// </summary>
        public override SS GetID()
        {
            return Lexicon.SS.SSDSPInstr;
        }

        /// <summary>
        /// Implementation to the SubSystem's virtual function.
        /// This function must be implemented if the subsystem supports StatusUpdates
        /// </summary>
        protected override SSC GetClass()
        {
            return Lexicon.SSC.SSCDSP;
        }

        /// <summary>
        /// Implementation to the SubSystem's virtual function
        /// </summary>
        protected override void GetStatusUpdate()
        {
            // Call the base class status 
            base.GetStatusUpdate();

            // These values come from the status message the base class has just taken in. The enum
            // casts are not range-checked.
            Status MyStatus = this.m_MyStatus;

            this.PeekData = MyStatus.GetIntValue((int)Lexicon.DSP.PeekPoke.PeekPoke.PeekPokeData);

            this.JTagMode = (JTagModes)MyStatus.GetIntValue((int)Lexicon.DSP.JTag.JTagMode.DspJTagMode);
            this.JTagCurSelDevice = (JTagDevice)MyStatus.GetIntValue((int)Lexicon.DSP.JTag.JTagParams.JTagCurSelDevice);
            this.JTagXferErrCode = (JTagExecErrorCodes)MyStatus.GetIntValue((int)Lexicon.DSP.JTag.JTagExecErrors.XsvfErrorCode);

            int endpos, startpos;

            // First 16 Bits (Laser)
            UInt32 Bits = MyStatus.GetUInt32Value((int)Lexicon.DSP.Status.Tachometers.LaserFan);

            // The bit positions come from the lexicon attributes rather than constants, so the
            // field layout is defined there.
            endpos = (int)m_Lex[(int)Lexicon.DSP.Status.Tachometers.LaserFan].Attr.HighBitPos;
            startpos = (int)m_Lex[(int)Lexicon.DSP.Status.Tachometers.LaserFan].Attr.LowBitPos;
            m_laserTach = (int)(Status.GetUInt16Value(Bits, endpos, startpos));

            // Second 16 Bits (EMod0 = EMod_Red)
            endpos = (int)m_Lex[(int)Lexicon.DSP.Status.Tachometers.EmodFan0].Attr.HighBitPos;
            startpos = (int)m_Lex[(int)Lexicon.DSP.Status.Tachometers.EmodFan0].Attr.LowBitPos;
            m_emod0Tach = (int)(Status.GetUInt16Value(Bits, endpos, startpos));

            // Third 16 Bits (EMod1 = EMod_Green)
            endpos = (int)m_Lex[(int)Lexicon.DSP.Status.Tachometers.EmodFan1].Attr.HighBitPos;
            startpos = (int)m_Lex[(int)Lexicon.DSP.Status.Tachometers.EmodFan1].Attr.LowBitPos;
            m_emod1Tach = (int)(Status.GetUInt16Value(Bits, endpos, startpos));

            // Fourth 16 Bits (Core)
            endpos = (int)m_Lex[(int)Lexicon.DSP.Status.Tachometers.SystemFan].Attr.HighBitPos;
            startpos = (int)m_Lex[(int)Lexicon.DSP.Status.Tachometers.SystemFan].Attr.LowBitPos;
            m_systemTach = (int)(Status.GetUInt16Value(Bits, endpos, startpos));

            m_driverTach = (int)(this.m_MyStatus.GetIntValue((int)Lexicon.DSP.Status.Tachometers.DriverFan));

            this.m_LastWatchDogKickInterval = MyStatus.GetIntValue((int)Lexicon.DSP.Status.WatchdogTimer.WatchdogKickInterval);

        }//method

        public static string CPLDUserCodeToString(int code)
        {
            // The four bytes are turned into characters, most significant first. For example,
            // 0x41424344 gives "ABCD".
            return string.Format("{0}{1}{2}{3}", (char)((code>>24)&0xff), (char)((code>>16)&0xff),(char)((code>>8)&0xff),(char)((code>>0)&0xff));
        }

        public static string CPLDIdCodeToString(int code)
        {
            // Only the low 28 bits are compared. The top 4 bits of a JTAG IDCODE are the version
            // field, so any silicon revision of a part maps to the same name.
            int code2 = code & 0xfffffff;
            switch (code2)
            {
                case 0x09602093:
                    return "XC9536XL";
                case 0x09604093:
                    return "XC9572XL";
                case 0x09608093:
                    return "XC95144XL";
                default:
                    return "Unknown CPLD device Id";
            }
        }

        /// <summary>
        /// Put the system into JTAG mode, in preparation to download
        /// the XSVF data to CPLD or FLASH.
        /// </summary>
        public void SelectJTagDevice(JTagDevice device)
        {
            //Select a FPGA image in the FLASH for loading
            Command cmd = new Command((int)Lexicon.DSP.JTag.PC.PCJTagCtrl);
            cmd.AddParameter((int)Lexicon.DSP.JTag.JTagCtrl.JTagSelect, (int)device);

            this.m_CmdManager.Send(cmd, false);
        }

        /// <summary>
        /// Puts the DSP system into Jtag mode.  This will reset the the entire system.
        /// </summary>
        public string StartJTag(JTagDevice device)
        {
            // Selecting no device first takes the board out of any earlier JTag session before the
            // requested device is selected.
            this.SelectJTagDevice(JTagDevice.DevNone);
            this.JTagHostSent = 0;
            Logger.Instance.Log((int)Lexicon.DSP.JTag.Info.EnterJTagMode);

            this.SelectJTagDevice(device);

            string cpldUserCode = string.Empty;
           
            const int retryCount = 2;
            //Prevent fatal error caused by messages buffered.
            for (int retry = 0; retry < retryCount; retry++)
            {
                this.SelectJTagDevice(device);
                int count = 0;

                // Each attempt polls every 200 ms and throws after the sixth poll, about 1.2 s.
                // Reaching Error also ends the wait without an exception.
                while (this.JTagMode != JTagModes.ModeRdyForBlock &&
                    this.JTagMode != JTagModes.ModeIdle &&
                    this.JTagMode != JTagModes.ModeError)
                {
                    Thread.Sleep(200);
                    count++;

                    //wait 1s;
                    if (count > 5)
                    {
                        //IMPORTANT!
                        //DO NOT THROW A WARNING HERE!
                        //generic USB driver will always prefer to throw this previous JTag warning
                        //when the connection is terminated by someone, somehow
                        throw new ScannerException(
                                (int)Lexicon.DSP.JTag.Errs.JTagTransferDataTimeout,
                                this.JTagXferErrCode);
                    }
                }
                // This pause runs after every attempt, so the status read below comes from at
                // least one later status update.
                Thread.Sleep(200);
            }

            // The ID and usercode are taken from the latest status. This method does not check
            // that the board is in Error mode.
            string deviceIdCode = CPLDIdCodeToString(this.m_MyStatus.GetIntValue((int)Lexicon.DSP.JTag.JTagParams.JTagTargetDevice));

            cpldUserCode = CPLDUserCodeToString(this.m_MyStatus.GetIntValue((int)Lexicon.DSP.JTag.JTagParams.JTagTargetCPLDUserCode));

            Logger.Instance.Log((int)Lexicon.DSP.JTag.Info.SelectedJTagDeviceUsercode, device, cpldUserCode, deviceIdCode);
               
            return cpldUserCode;

        }

        /// <summary>
        /// Exit from JTag mode
        /// </summary>
        public void ExitJTag()
        {
            if (!this.IsInJTageMode)
            {
                return;
            }

            try
            {
                Logger.Instance.Log((int)Lexicon.DSP.JTag.Info.ExitJTagMode);

                //The exit from JTag might need up to 2 rounds of operation.
                for(int i=0; i<5 && this.IsInJTageMode; i++)
                {
                    this.SelectJTagDevice(JTagDevice.DevNone);
                    Thread.Sleep(200);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Query the specified in-system-programmable device's Usercode.
        /// </summary>
        public string GetJTagDeviceUsercode(JTagDevice device)
        {
            Logger.Instance.Log((int)Lexicon.DSP.JTag.Info.EnterJTagMode);
            this.JTagHostSent = 0;

            //No XSVF data to load - This function is for Usercode query.
            string cpldUserCode = string.Empty;

            //BIG ISSUE THAT MIGHT CAUSE THE DSP TO CRASH--CAN BE TRIGGERED BY CHANGING BAUD RATE HOW QUICKLY?
            //Command expects a response however the DSP hasn't yet finished processing the Command from
            //the Defer or has an issue with concurrency.
            const int retryCount = 2;
            //Prevent fatal error caused by messages buffered.
            for (int retry = 0; retry < retryCount; retry++)
            {
                Command cmd = new Command((int)Lexicon.DSP.JTag.PC.PCJTagCtrl);
                cmd.AddParameter((int)Lexicon.DSP.JTag.JTagCtrl.JTagReadUsercode, (int)device);
                this.m_CmdManager.Send(cmd, false);
                int count = 0;

                // A query finishes in Idle or Error. Receive is not accepted here, unlike in
                // StartJTag.
                while (this.JTagMode != JTagModes.ModeError &&
                    this.JTagMode != JTagModes.ModeIdle)
                {
                    Thread.Sleep(200);
                    count++;

                    //wait 1s;
                    if (count > 5)
                    {
                        //IMPORTANT!
                        //DO NOT THROW A WARNING HERE!
                        //generic USB driver will always prefer to throw this previous JTag warning
                        //when the connection is terminated by someone, somehow
                        throw new ScannerException(
                                (int)Lexicon.DSP.JTag.Errs.JTagTransferDataTimeout,
                                this.JTagXferErrCode);
                    }
                }
                Thread.Sleep(200);
            }

            string deviceIdCode = CPLDIdCodeToString(this.m_MyStatus.GetIntValue((int)Lexicon.DSP.JTag.JTagParams.JTagTargetDevice));

            cpldUserCode = CPLDUserCodeToString(this.m_MyStatus.GetIntValue((int)Lexicon.DSP.JTag.JTagParams.JTagTargetCPLDUserCode));

            Logger.Instance.Log((int)Lexicon.DSP.JTag.Info.SelectedJTagDeviceUsercode, device, cpldUserCode, deviceIdCode);

            // This only logs the exit. No device deselect command is sent.
            Logger.Instance.Log((int)Lexicon.DSP.JTag.Info.ExitJTagMode);
               
            return cpldUserCode;
        }

        /// <summary>
        /// Load the specified XSVF firmware upgrade file.
        /// </summary>
        public void SetJTagXSVFile(string filename)
        {
            this.JTagHostSent = 0;

            using (FileStream stream = File.OpenRead(filename))
            {
                int paddingLen = 0;
                //Padding the XSVF to n * 32bits for DSP, if needed.
                //No need to send them down through TCPIP, since it's not a necessory part of
                //the XSVF file...
                if (stream.Length % 4 > 0)
                {
                    // Example: a 10-byte file gets 2 padding bytes, giving a 12-byte array that
                    // packs into 3 words.
                    paddingLen = 4 - (int)(stream.Length % 4);
                }
                this.XSVFData = new byte[stream.Length + paddingLen];
                int Offset = 0;

                int Length = (int)stream.Length;
                while (Length > 0)
                {
                    // Stream.Read may return fewer bytes than requested, so reading repeats until
                    // the file length is filled. A zero return before that throws.
                    int read = stream.Read(this.XSVFData, Offset, Length);
                    if (read <= 0)
                        throw new EndOfStreamException(String.Format("End of stream reached with {0} bytes left to read", Length));
                    Length -= read;
                    Offset += read;
                }

                //We have to add the padding after actual data, since the bytes are big-endian to little-endian
                //. If add paddings before actual data.  The BI-E to LI-E will throw off by the padding extra bytes.
                for (int i = 0; i < paddingLen; i++)
                {
                    this.XSVFData[stream.Length + i] = 0;
                }

                // The logged size includes the padding bytes.
                Logger.Instance.Log((int)Lexicon.DSP.JTag.Info.LoadJTagProgFile, filename, XSVFData.Length);
            }

        }

        /// <summary>
        /// Download the XSVF data bytes stream to CPLD
        /// </summary>
        public void SendXSVFDataToDSP()
        {
            const int CheckTimeout = 100;
            const int XferBlockLen = 196;
            const int CheckInterval = 50;           // ms

            // Without a prior SetJTagXSVFile, this returns without sending anything.
            if (this.XSVFData == null)
            {
                //do nothing if XSVF data is not loaded
                return;
            }

            try
            {
                this.m_JTagHostSentBytes = 0;
                int totalLen = this.XSVFData.Length;
                
                int MaxLen = XferBlockLen;

                int timeOutCounter = 0;
                int AccuInterval = 0;


                while (totalLen > 0)
                {
                    // An error reported by the board ends the transfer without an exception.
                    // Callers need to check IsJTageXferError afterwards.
                    if (this.JTagMode == JTagModes.ModeError)
                    {
                        break;
                    }

                    // The counter is reset only when the board is in Receive mode. About 100
                    // checks of 50 ms each, roughly 5 s with no Receive, raise the timeout.
                    if (timeOutCounter > CheckTimeout)
                    {
                        throw new ScannerException((int)Lexicon.DSP.JTag.Errs.JTagTransferDataTimeout,
                            this.JTagXferErrCode);
                    }

                    if (this.JTagMode == JTagModes.ModeRdyForBlock)
                    {
                        timeOutCounter = 0;

                        // The block is trimmed to what remains. MaxLen is never raised again, so
                        // once a short final block appears it stays short. It stays a multiple of
                        // 4 for PackData.
                        MaxLen = MaxLen < totalLen ? MaxLen : totalLen;

                        // PackData may add 4 to MaxLen, so the byte count sent and counted can be
                        // larger than what remains.
                        int[] JTagData = this.PackData(this.m_JTagHostSentBytes, ref MaxLen);

                        // The block length goes to the board before the block data that it
                        // describes.
                        this.SetDataJTagDatablockLength(MaxLen);
                        
                        Command cmd = new Command((int)Lexicon.DSP.JTag.PC.PCJTagCtrl);
                        cmd.AddParameter((int)Lexicon.DSP.JTag.JTagCtrl.JTagDataBlock, JTagData);
                        this.m_CmdManager.Send(cmd, false);

                        totalLen -= MaxLen;
                        // After PackData adds its extra word, MaxLen can exceed what remains. This
                        // clamp stops totalLen from going negative.
                        if (totalLen < 0)
                        {
                            totalLen = 0;
                        }

                        // Accumulate bytes sent
                        this.JTagHostSent += MaxLen;

                        AccuInterval += MaxLen;
                        
                        // A progress line is logged each time at least 5% of the file has gone
                        // since the last log, and once at the end. For example, a 200000-byte file
                        // logs about every 52 blocks of 196 bytes, which is 10192 bytes.
                        if ((int)(((double)AccuInterval/(double)this.XSVFData.Length)*100) >= 5 || 
                            totalLen == 0)
                        {
                            Logger.Instance.Log((int)Lexicon.DSP.JTag.Info.TransferJTagProgFileData,
                                AccuInterval, totalLen); 
                            AccuInterval = 0;
                        }
                    }
                    

                    Thread.Sleep(CheckInterval);
                    timeOutCounter++;
                }

                // The board returns to Idle or Error once it has processed the last block. This
                // wait has the same limit as the wait for each block, about 5 s.
                timeOutCounter = 0;
                while (this.JTagMode != JTagModes.ModeIdle && this.JTagMode != JTagModes.ModeError)
                {
                    if (timeOutCounter > CheckTimeout)
                    {
                        throw new ScannerException((int)Lexicon.DSP.JTag.Errs.JTagTransferDataTimeout,
                            this.JTagXferErrCode);
                    }
                    Thread.Sleep(CheckInterval);
                    timeOutCounter++;
                }
            }
            finally
            {
                // The loaded data is dropped on every exit, including errors. Another transfer
                // needs SetJTagXSVFile again first.
                this.XSVFData = null;
            }
        }



        /// <summary>
        /// Set the byte length of the data to be transferred for current block data.
        /// The length values can be different for various tax segments.
        /// The last segment in a XSVF can be different in size compared with a normal
        /// segment.
        /// </summary>
        public void SetDataJTagDatablockLength(int len)
        {
            Command cmd = null;
            cmd = new Command((int)Lexicon.DSP.JTag.PC.PCJTagCtrl);
            cmd.AddParameter((int)Lexicon.DSP.JTag.JTagCtrl.JTagDataBlockLength, len);

            this.m_CmdManager.Send(cmd, false);
        }

        /// <summary>
        /// Pack 4-bytes data into 32bit words
        /// </summary>
        private int[] PackData(int offset, ref int length)
        {
            // Callers must pass a multiple of 4. This holds because XSVFData is padded to a
            // multiple of 4 and the 196-byte block size is also a multiple of 4.
            if (length%4 > 0)
            {
                throw new Exception("JTag data packing error.");
            }

            int dataLen = length/4;
            int arrayLen = dataLen;
            //Send out even length blocks (32-bit wide), even if it's extra.  The DSP will not
            //sample the over-heading data if it's odd length block.
            if ((arrayLen%2) == 0)
            {
                arrayLen++;
                length = length + 4;
            }
            int[] JTagData = new int[arrayLen];
            int i = offset;
            for (int j = 0; j < dataLen; j++ )
            {
                // Bytes are packed little-endian, so the first byte of each group of four becomes
                // the low byte. For example, bytes 01 02 03 04 give the word 0x04030201.
                JTagData[j] = XSVFData[i] | ((XSVFData[i + 1] & 0x000000ff) << 8) |
                    ((XSVFData[i + 2] & 0x000000ff) << 16) | (XSVFData[i + 3] << 24);
                i += 4;
            }

            // Only the appended word is touched here; a new int array already holds zeros.
            for (int k = dataLen; k < arrayLen; k++)
            {
                JTagData[k] = 0;
            }

            return JTagData;
        }

        /// <summary>
        /// Query the hardware revision from the CPLD device
        /// </summary>
        public int GetCPLDDeviceHardwareRevision(JTagDevice device)
        {
            int revision = -1;
            try
            {
                int tagRev = 0;
                int revisionMask = 0;
                switch (device)
                {
                    case JTagDevice.DevAutoloader:
                        tagRev = (int)Lexicon.Monitor.ALBoardsStatus.ALBoardsStatusMonitors.AL_HardwareRevisionDriver;
                        revisionMask = (int)Lexicon.Monitor.ALBoardsStatus.ALBoardsStatusMonitors.AL_HardwareRevisionDriver;
                        break;
                    case JTagDevice.DevDriver:
                        tagRev = (int)Lexicon.Monitor.DriverBoardStatus.DriverBoardStatusMonitors.Driver_HardwareRevision;
                        revisionMask = (int)Lexicon.Monitor.DriverBoardStatus.DriverBoardStatusMonitors.Driver_HardwareRevision;
                        break;
                    case JTagDevice.DevPSD:
                        tagRev = (int)Lexicon.Monitor.PSDBoardStatus.PSDBoardStatusMonitors.PSD_HardwareRevision;
                        revisionMask = (int)Lexicon.Monitor.PSDBoardStatus.PSDBoardStatusMonitors.PSD_HardwareRevision;
                        break;
                    case JTagDevice.DevLaser:
                        tagRev = (int)Lexicon.Monitor.LaserBoardStatus.LaserBoardStatusMonitors.Laser_HardwareRevision;
                        revisionMask = (int)Lexicon.Monitor.LaserBoardStatus.LaserBoardStatusMonitors.Laser_HardwareRevision;
                        break;
                    case JTagDevice.DevNone:
                    // An unrecognised device returns -1 without reading status.
                    default:
                        return -1;
                }

                // Any exception while reading or extracting the field is swallowed, so -1 also
                // means the read failed.
                UInt32 bits = this.m_MyStatus.GetUInt32Value(tagRev);
                int endpos = (int)this.m_Lex[revisionMask].Attr.HighBitPos;
                int startpos = (int)this.m_Lex[revisionMask].Attr.LowBitPos;
                revision = (int)Status.GetUInt16Value(bits, endpos, startpos);
            }
            catch
            {
             }

            return revision;
        }

    }//CLASS
}//NAMESPACE
