using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.ExtDataLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Display;
using SubmitScan = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.SubmitScan;

namespace Agilent.MicroArrayScanner.SystemLib
{
    /// <summary>
    /// Abstract with a protected constructor, so it can only be created through a derived
    /// instrument type.
    /// The activities that every instrument offers; each returns the activity result and adds its
    /// messages for the user to the workflow message list.
    /// </summary>
    public abstract class InstrumentBase
    {
        protected InstrumentBase()
        {
        }

        #region Activities
        public abstract ActivityResult.ResultCodes ConnectToInstrument(List<int> WfMessages, HostConfigClass appConfig);
        public abstract ActivityResult.ResultCodes InitDoor(List<int> WfMessages);
        public abstract ActivityResult.ResultCodes InitCassette(List<int> WfMessages);
        public abstract ActivityResult.ResultCodes InitLoader(List<int> WfMessages, bool isInDiagMode);
        public abstract ActivityResult.ResultCodes ClearLoader(List<int> WfMessages);
        public abstract ActivityResult.ResultCodes InitStages(List<int> WfMessages);
        public abstract ActivityResult.ResultCodes InitializeCassetteLeds();
        public abstract ActivityResult.ResultCodes CalibrateADC(List<int> WfMessages);
        public abstract ActivityResult.ResultCodes CalibratePMT(List<Int32> WfMessages, AnalogChannelClass analogChannel, double sensitivity, ConfigMgrClass configMgr);
        public abstract ActivityResult.ResultCodes TurnOnLasers(List<int> WfMessages);
        public abstract ActivityResult.ResultCodes WarmupLasers(List<int> WfMessages);
        public abstract ActivityResult.ResultCodes ShutdownSystem(List<int> WfMessages, ScannerMgrClass ScannerMgr);
        public abstract ActivityResult.ResultCodes OpenDoor(List<int> WfMessages, uint lockTimeOut);
        public abstract ActivityResult.ResultCodes CloseDoor(List<int> WfMessages, bool bMoveCassetteBack);
        public abstract ActivityResult.ResultCodes ReadBarcodes(List<int> WfMessages);
        public abstract ActivityResult.ResultCodes UpdateDSPSlotLed(SlotClass slot);
        public abstract ActivityResult.ResultCodes ResyncDSPSlotLeds(SlotsClass slots);
        public abstract ActivityResult.ResultCodes UpdateDSPStatusLed(StatusLEDStates ledState);
        public abstract ActivityResult.ResultCodes LoadSlide(List<int> WfMessages, SlotClass slot, bool needReadBarcode, uint lockTimeOut);
        public abstract ActivityResult.ResultCodes EjectSlide(List<int> WfMessages, SlotClass slot, uint lockTimeOut);
        public abstract ActivityResult.ResultCodes FindFocus(List<int> WfMessages, SlotClass slot);
        public abstract ActivityResult.ResultCodes FeedForward(List<int> WfMessages, SlotClass slot);
        public abstract ActivityResult.ResultCodes ScanSlide(List<int> WfMessages, SlotClass slot, ManualResetEvent abortEvent);
        public abstract ActivityResult.ResultCodes CollateScan(ScanClass scan, uint lockTimeOut);
        public abstract ActivityResult.ResultCodes CassetteFindHighLimit(List<int> WfMessages);
        public abstract ActivityResult.ResultCodes SlowStageLowerLimit(List<int> WfMessages);
        public abstract ActivityResult.ResultCodes LoaderArmSetZero(List<int> WfMessages);
        public abstract ActivityResult.ResultCodes CalibrateCassettePositions(List<int> WfMessages);
        public abstract ActivityResult.ResultCodes ValidateCassettePositions(List<int> WfMessages);
        #endregion

        #region SubmitResults
        /// <summary>
        /// Puts the collated image of a scan into its output file: the collated file(s) in
        /// Globals.CollatedImageDir (named after the raw image base name, split images with _Red and
        /// _Green) are copied to the image file name(s) reserved in the output folder, and the scan
        /// becomes SCAN_SUBMITTED. Throws a ScannerException when the output cannot be written.
        /// The time-out (ms, 0 = none) bounds the wait for the output file to be released.
        /// </summary>
        public virtual void SubmitResults(ScannerMgrClass scannerMgr, ScanClass scan, uint timeOut)
        {
            string collated = Globals.CollatedImageDir + @"\" + scan.RawImageBaseFileName;
            // A scan that has no output name yet gets the next free one of its protocol's naming
            // in its output folder.
            if (string.IsNullOrEmpty(scan.ImageFileName))
                scan.LockOutputFileName();
            List<KeyValuePair<string, string>> copies = new List<KeyValuePair<string, string>>();
            if (File.Exists(collated + ".tif"))
            {
                copies.Add(new KeyValuePair<string, string>(collated + ".tif", scan.ImageFileName));
            }
            else
            {
                copies.Add(new KeyValuePair<string, string>(collated + "_Red.tif", scan.ImageFileName));
                copies.Add(new KeyValuePair<string, string>(collated + "_Green.tif", scan.ImageFileNameXDRLow));
            }

            // The reserved output names stay locked until the scan is collated.
            scan.UnLockOutputFileName();
            scan.UnLockOutputFileNameSecond();
            foreach (KeyValuePair<string, string> copy in copies)
            {
                Logger.Instance.Log((int)SubmitScan.Info.CopyingImage, copy.Key, copy.Value);
                DateTime deadline = DateTime.Now.AddMilliseconds(timeOut);
                while (true)
                {
                    try
                    {
                        File.Copy(copy.Key, copy.Value, true);
                        break;
                    }
                    catch (IOException ex)
                    {
                        if (DateTime.Now >= deadline || !File.Exists(copy.Key))
                            throw new ScannerException((int)SubmitScan.Errs.ErrorAccessingOutputFolder, copy.Value, ex.Message);
                        Thread.Sleep(100);
                    }
                    catch (Exception ex)
                    {
                        throw new ScannerException((int)SubmitScan.Errs.ErrorAccessingOutputFolder, copy.Value, ex.Message);
                    }
                }
            }
            // the scan's files go to the external data link
            if (scannerMgr != null && scannerMgr.ExtDataLink != null)
            {
                ScanResults results = new ScanResults();
                foreach (KeyValuePair<string, string> copy in copies)
                    results.Files.Add(copy.Value);
                scannerMgr.ExtDataLink.SendResults(scannerMgr.ExtDataLogin, scan.Barcode, results);
            }
            scan.State = ScanStateType.SCAN_SUBMITTED;
        }

        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildSubmitLogMsgs()
        {
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Info, LogMsg.LogScope.Activity, (int)SubmitScan.Info.CopyingImage, "Copying image '{0}' to '{1}'."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, LogMsg.LogScope.Activity, (int)SubmitScan.Errs.ErrorAccessingOutputFolder, "Cannot write the image file '{0}': {1}"));
        }
        #endregion
    }
}
