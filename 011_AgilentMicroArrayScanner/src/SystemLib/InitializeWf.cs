/*
 * Brings the instrument up in a fixed order: configuration, board and sub-system set-up, ADC and
 * PMT calibration, an optional dark-noise check, lasers on, loader, stages and barcodes. Each
 * later step is checked with CheckActivity, and the first failure returns at once with WfResult as
 * that check set it. A user abort counts as a pass in CheckActivity, so the sequence carries on
 * after it. No sub-systems are locked, and EndWorkflow always runs from the finally block.
 */
using System;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using Agilent.MicroArrayScanner.LogLib;
using WfGeneral = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.General;
namespace Agilent.MicroArrayScanner.SystemLib
{
    public class InitializeWf : ScannerWorkflow
	{
        public InitializeWf(ScannerMgrClass scannerMgr)
			: base(SS.SSInitInstrWf, scannerMgr)
		{
        }
		protected override void WfRun()
		{
            try
            {
                BeginWorkflow(null, 0);

                // Configure runs only while the instrument is not yet configured. An exception
                // from it reaches the outer handler as UnexpectedError.
                if(!Instr.IsConfigured)
                {
                    //Configure to setup the system
                    Instr.Configure(ScannerMgr.InstrumentConfig);
                }

                //To configure Board after load
                try
                {
                    // ConfigureEx must come before InitSubSystems. A ScannerException from either
                    // is logged with its byte code and ends the workflow as ActivityFailed, while
                    // any other exception goes to the outer handler.
                    ScannerMgr.Instrument.ConfigureEx(ScannerMgr.InstrumentConfig);

                    //Call Sub-system Initialization API
                    ScannerMgr.Instrument.InitSubSystems(ScannerMgr.IsInDiagMode);
                }
                catch (ScannerException e)
                {
                    WfResult = WorkflowResult.ResultCodes.ActivityFailed;
                    Logger.Instance.Log((int)WfGeneral.Info.ActivityFailed, Name, "InitSubSystems", String.Format(" [Error ByteCode = {0}]", e.ByteCode));
                    return;
                }
                // Set only after both set-up calls above have succeeded.
                ScannerMgr.DSPInitDone = true;
                //Initialize ADC
                BeginActivity(SS.SSCalibADC);

                
                List<int> detailMsgs = new List<int>();
                // The first attempt uses a throwaway message list, so its messages are dropped.
                // Only the retry after DCM calibration reports into WfMessages.
                ActivityResult.ResultCodes ADCInitResult = ScannerMgr.Instrument.CalibrateADC(detailMsgs);
                switch (ADCInitResult)
                {
                    //If ADC Init passed, then not need to calibirate ADC (Gain,Offset)
                    case ActivityResult.ResultCodes.Success:
                        break;
                    case ActivityResult.ResultCodes.UserAbort:
                        // Unlike a failure, an abort here skips the DCM reset and retry and goes
                        // straight on to PMT calibration.
                        break;
                    default:
                        // reset sdram dcm 
                        Instr.SDRamDCM.CalibrateDCM();//uses default reset clock phase
                        Instr.ADCDCM.CalibrateDCM();//uses default reset clock phase                
                        if (!CheckActivity(ScannerMgr.Instrument.CalibrateADC(this.WfMessages)))
                        {
                            return;
                        }
                        break;
                }

                //Initialize PMT
                BeginActivity(SS.SSCalibPMT);
                // Both channels are calibrated at a scale of 1.0 with no configuration manager,
                // red first. A red failure stops the workflow before green is calibrated.
                if (!CheckActivity(ScannerMgr.Instrument.CalibratePMT(this.WfMessages, ScannerMgr.Instrument.RedChannel, 1.0, null)))
                {
                    return;
                }
                BeginActivity(SS.SSCalibPMT);                
                if (!CheckActivity(ScannerMgr.Instrument.CalibratePMT(this.WfMessages, ScannerMgr.Instrument.GreenChannel, 1.0, null)))
                {
                    return;
                }                

                //Check Dark Noise.
                if (Instr.CurScanCalibParams != null && Instr.CurScanCalibParams.IsValid
                    && !CheckActivity(ScannerMgr.Instrument.CheckDarkNoise(this.WfMessages)))
                {
                    // Reached only when calibration parameters exist, are valid and the dark-noise
                    // check fails. With no parameters, or invalid ones, the check is skipped.
                    return;
                }

                //Turn ON Lasers.
                if (!CheckActivity(ScannerMgr.Instrument.TurnOnLasers(this.WfMessages)))
                {
                    return;
                }

                //Initialize the loader.
                BeginActivity(SS.SSInitLoader);
                if (!CheckActivity(ScannerMgr.Instrument.InitLoader(this.WfMessages, ScannerMgr.IsInDiagMode)))
                {
                    // Trace: the loader failed and IsNoSlotForEject is set, so the door is opened.
                    // If opening fails, CheckActivity leaves ActivityFailed and the flag is
                    // cleared. If it passes or is aborted, WfResult is set back to ActivityFailed.
                    // The workflow returns ActivityFailed on both paths.
                    if (Instr.IsNoSlotForEject)
                    {
                        uint dioBankLockTimeOut_ms = 10000;
                        if (!CheckActivity(Instr.OpenDoor(WfMessages, dioBankLockTimeOut_ms)))
                        {
                            Instr.IsNoSlotForEject = false;
                        }
                        else
                        { 
                            this.WfResult = WorkflowResult.ResultCodes.ActivityFailed;
                        }
                    }
                    return;
                }

                //Update the Slot Device Status after slot status has been initialized.
                ScannerMgr.UpdateSlotSlideStatus();

                //Initialize the stages.
                BeginActivity(SS.SSHomeStages);
                if (!CheckActivity(Instr.InitStages(this.WfMessages)))
                {
                    return;
                }

                //Read Info from 2D BarCode Reader.
                BeginActivity(SS.SSReadBarcodes);
                if (!CheckActivity(ScannerMgr.Instrument.ReadBarcodes(this.WfMessages)))
                {
                    return;
                }
                //Load the Barcode Info.
                ScannerMgr.LoadAGWBarcodeInfo(false);

            }
            catch (Exception e)
            {
                WfResult = WorkflowResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)WfGeneral.Errs.UnexpectedException, e, Name, ActivityName);
            }
            finally
            {
                EndWorkflow(null);
            }
        }
	}
}
