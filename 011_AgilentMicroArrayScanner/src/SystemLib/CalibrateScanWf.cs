using System;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;
using Agilent.MicroArrayScanner.LogLib;


using WfGeneral = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.General;
using ScanConfig = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig;
namespace Agilent.MicroArrayScanner.SystemLib
{
    /// <summary>
    /// Calibrates the ADC, then the PMTs for the dye channels of the slot's protocol. ScanSlotWf
    /// runs it in parallel with loading the slide.
    /// </summary>
    public class CalibrateScanWf : ScannerWorkflow
    {

        //Slot Device
        public SlotClass Slot { get; private set; }

        /// <summary>
        /// Set by Cancel, but WfRun never waits on or checks it.
        /// </summary>
        private System.Threading.ManualResetEvent m_CancelScanEvent = new System.Threading.ManualResetEvent(false);

        public CalibrateScanWf(SlotClass slot, ScannerMgrClass scannerMgr)
            : base(SS.SSCalibScanWf, scannerMgr)
        {
            Slot = slot;
        }

        public void Cancel()
        {
            m_CancelScanEvent.Set();
        }

        //Performs ADC and PMT calibration
        protected override void WfRun()
        {
            // Runs outside the try, like the other workflows that lock nothing.
            BeginWorkflow(null, 0);
            try
            {
                //ADC and PMT Calibration

                BeginActivity(SS.SSCalibADC);
                //Calibrate ADC
                List<int> detailMsgs = new List<int>();
                // The first attempt reports into a private list; only the retry after the DCM
                // reset reports into WfMessages.
                ActivityResult.ResultCodes ADCInitResult = ScannerMgr.Instrument.CalibrateADC(detailMsgs);
                switch (ADCInitResult)
                {
                    //If ADC Init passed, then not need to calibirate ADC (Gain,Offset)
                    case ActivityResult.ResultCodes.Success:
                        break;
                    case ActivityResult.ResultCodes.UserAbort:
                        CheckActivity(ADCInitResult);
                        return;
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

                // The protocol scale is a percentage. For example, 80 gives 0.8; on a second scan
                // with an XDR ratio of 10 it gives 80*10/100 = 8.0.
                double PMTCalValue = 1.0;
                // Red is calibrated unless the protocol is green only; a red failure returns
                // before green.
                if (Slot.ScanProtocol.DyeChannel != ScanConfig.DyeChannelType.Green) // if red dye or both dyes 
                {
                    if (Slot.IsSecondScan)
                    {/* If its the second scan then use the adjusted PMT Value */
                        PMTCalValue = Slot.ScanProtocol.PMTScaleRed * Slot.ScanProtocol.XDRRatio / 100;
                    }
                    else
                    {/* For the first scan just scale the PMT to the value aquired in the protocol */
                        PMTCalValue = Slot.ScanProtocol.PMTScaleRed / 100;
                    }
                    BeginActivity(SS.SSCalibPMT);
                    if (!CheckActivity(Instr.CalibratePMT(this.WfMessages, Instr.RedChannel, PMTCalValue, ScannerMgr.ConfigMgr)))
                    {
                        return;
                    }
                }
                // Reset so the green value does not inherit the red one.
                PMTCalValue = 1.0;
                // Green is calibrated unless the protocol is red only; its result is left in
                // WfResult.
                if (Slot.ScanProtocol.DyeChannel != ScanConfig.DyeChannelType.Red) // if green dye or both dyes 
                {
                    if (Slot.IsSecondScan)
                    {/* If its the second scan then use the adjusted PMT Value */
                        PMTCalValue = Slot.ScanProtocol.PMTScaleGreen * Slot.ScanProtocol.XDRRatio / 100;
                    }
                    else
                    {/* For the first scan just scale the PMT to the value aquired in the protocol */
                        PMTCalValue = Slot.ScanProtocol.PMTScaleGreen / 100;
                    }
                    BeginActivity(SS.SSCalibPMT);
                    CheckActivity(Instr.CalibratePMT(this.WfMessages,Instr.GreenChannel, PMTCalValue,ScannerMgr.ConfigMgr));
                }

            }
            catch (Exception e)
            {
                WfResult = WorkflowResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)WfGeneral.Errs.UnexpectedException, e, Name);
            }
            finally
            {
                EndWorkflow(null);
            }
        }

    }


}
