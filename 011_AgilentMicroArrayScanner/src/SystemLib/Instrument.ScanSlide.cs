/*
 * Runs three slide activities on the instrument: finding focus, feed-forward focus correction and
 * the slide scan. Each one checks its SAP flag and skips itself when that flag is off. Each
 * returns an ActivityResult code, and error codes raised by exceptions are mapped into it.
 * FindFocus and FeedForward also add a generic workflow message to WfMessages when the result is
 * an error. FindFocus moves the stages to autofocus locations in turn and applies the first result
 * that passes. FeedForward starts from the current autofocus position and fills m_FFParams.
 * ScanSlide brackets the scan between BeginActivity and EndActivity for five subsystems, and it
 * always ends the scan and opens the autofocus loop before EndActivity runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.LogLib;
using AFLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus;
using FSLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.FastStage;
using FindFocusLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.FindFocus;
using FeedForwardLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.FeedForward;
using DAQErrorCodes = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ.ErrorCodes;

namespace Agilent.MicroArrayScanner.SystemLib
{
    /// <summary>
    ///  Inherits from InstrumentBase. Methods which are generic for all instruments are
    /// defined in InstrumentBase.  Any implementation specific methods that
    /// are shared by all Instruments are defined here. 
    /// Only implementation specific methods should be put here.
    /// </summary>
    public partial class Instrument : Agilent.MicroArrayScanner.SystemLib.InstrumentBase, Agilent.MicroArrayScanner.UtilLib.IConfigurable
    {
        /// <summary>
        /// Tries each autofocus location in order and stops at the first whose result is Success or
        /// ActivityWarning. If none passes, it still applies the last attempt and reports
        /// ActivityError.
        /// </summary>
        public override ActivityResult.ResultCodes FindFocus(List<int> WfMessages, SlotClass slot)
        {
            SS me = SS.SSFindFocus;
            double slowStagePos = 0;
            double fastStagePos = 0;
            ActivityResult.ResultCodes rc = ActivityResult.ResultCodes.Success;
            Logger.Instance.Log(152306198);
            if (!SAP.DoFindFocus)
            {
                SkipActivity(me);
                return rc;
            }
            Logger.Instance.Log(152306177);
            try
            {
                FindFocusQuality ffQuality;
                // The scan region's own positions take priority, and the chip package defaults are
                // used only when the region lists none.
                List<AFLocation> findFocusPositionList = slot.ScanProtocol.ScanRegion.AFPositions;
                if (findFocusPositionList.Count <= 0)
                {
                    findFocusPositionList = slot.ScanProtocol.ScanRegion.ChipPackage.DefaultAFPositions;
                }
                // With no positions at all, the method returns before any stage moves, and the
                // finally block still adds the generic error message.
                if (findFocusPositionList.Count <= 0) //should never happen
                {
                    rc = ActivityResult.ResultCodes.ActivityError;
                    Logger.Instance.Log(152305938);
                    return rc;
                }
                // One slot per location is kept so the last attempt can still be applied when
                // every location fails.
                FindFocusQuality[] onScanPositions = new FindFocusQuality[findFocusPositionList.Count];
                bool passed = false;
                for (int i = 0; i < findFocusPositionList.Count; i++)
                {
                    AFLocation loc = findFocusPositionList[i];
                    Logger.Instance.Log(152306186, i);
                    Logger.Instance.Log(152306187, loc.X * 1000.0, loc.Y * 1000.0);
                    slowStagePos = 0.0;
                    fastStagePos = 0.0;
                    // Both outputs are reset to zero first, so a value from the previous location
                    // can't carry over if the transform leaves one unset.
                    new Transform(slot.ScanProtocol.ScanRegion).StagePosition(loc, ref slowStagePos, ref fastStagePos);
                    Logger.Instance.Log(152306188, i, slowStagePos * 1000.0, fastStagePos * 1000.0);
                    //move slow stage to position
                    SlowStage.Move(slowStagePos);
                    //move fast stage to position
                    FastStage.Move(fastStagePos);
                    //hold autofocus
                    if (AutoFocus.Mode != AFLex.Modes.ModeHold)
                    {
                        // Focus is searched with autofocus in hold mode, and Hold is sent only
                        // when it isn't already in that mode.
                        AutoFocus.Hold();
                    }
                    //find focus
                    ffQuality = FindFocusAtCurrentLocation(0);
                    onScanPositions[i] = ffQuality;
                    // A warning counts as a pass, and it is kept because rc is later set from
                    // ffQuality.ActyResult rather than to Success.
                    if (onScanPositions[i].ActyResult != ActivityResult.ResultCodes.Success && onScanPositions[i].ActyResult != ActivityResult.ResultCodes.ActivityWarning)
                    {
                        rc = onScanPositions[i].ActyResult;
                        // The failed code left in rc is replaced with ActivityError if no later
                        // location passes.
                        continue; //go to next attempt
                    }
                    else
                    {
                        passed = true;
                        SetFindFocusParams(ffQuality);
                        //Record GlassThickness to WF Slot
                        slot.GlassThickness = ffQuality.SlideThickness * 1000000.0;
                        MoveToFindFocusPositionAndFocus(ffQuality);
                        rc = ffQuality.ActyResult;
                        break; //stop FF, we are done
                    }
                }
                if (!passed)
                {
                    // For example, if all three of three locations fail, index 2 is used for the
                    // parameters, the glass thickness and the final move. The result is still
                    // forced to ActivityError.
                    SetFindFocusParams(onScanPositions[onScanPositions.Length - 1]);
                    //Record GlassThickness to WF Slot
                    slot.GlassThickness = onScanPositions[onScanPositions.Length - 1].SlideThickness * 1000000.0;
                    MoveToFindFocusPositionAndFocus(onScanPositions[onScanPositions.Length - 1]);
                    Logger.Instance.Log(152306195, onScanPositions[onScanPositions.Length - 1].FirstXIntercept);
                    rc = ActivityResult.ResultCodes.ActivityError;
                }
            }
            catch (ScannerException se)
            {
                LastErrorByteCode = se.ByteCode;
                rc = ActivityResult.ResultCodes.SubSystemError;
                Logger.Instance.Log(151060739, GetFullName(me));
            }
            catch (Exception ex)
            {
                rc = ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)rc, ex, GetFullName(me));
            }
            finally
            {
                Logger.Instance.Log(152306178);
                // ResultCodesBase is treated as Success, and it is logged first.
                if (rc == ActivityResult.ResultCodes.ResultCodesBase)
                {
                    Logger.Instance.Log(151060737, GetFullName(SS.SSFindFocus));
                    rc = ActivityResult.ResultCodes.Success;
                }
                // Only these three codes add the message, so a warning leaves WfMessages
                // unchanged.
                if (rc == ActivityResult.ResultCodes.ActivityError ||
                    rc == ActivityResult.ResultCodes.SubSystemError ||
                    rc == ActivityResult.ResultCodes.UnexpectedError)
                {
                    WfMessages.Add(152305939);
                }
            }
            return rc;
        }
        /// <summary>
        /// Measures the surface slope and computes a feed-forward drive for high-resolution scans.
        /// In the finally block it always moves the axes back and applies feed-forward, or returns
        /// them to the find-focus position.
        /// </summary>
        public override ActivityResult.ResultCodes FeedForward(List<int> WfMessages, SlotClass slot)
        {
            SS me = SS.SSFeedForward;
            ActivityResult.ResultCodes rc = ActivityResult.ResultCodes.Success;
            if (!SAP.DoFeedForward)
            {
                SkipActivity(me);
                return rc;
            }
            // A skip here returns Success, so FeedForward counts as done for any scan that isn't
            // high resolution.
            if (!slot.ScanProtocol.IsHiResScan)
            {
                SkipActivity(me);
                return rc;
            }
            // Unlike the other skips, this one reports ActivityError. It returns before the try
            // block, so no workflow message is added and no move is made.
            if (AutoFocus.Mode != AFLex.Modes.ModeFocus)
            {
                SkipActivity(me);
                rc = ActivityResult.ResultCodes.ActivityError;
                return rc;
            }
            Logger.Instance.Log(152371969);
            bool goToFindFocusPosition = false;
            // The parameters are cleared, and the starting focus position is captured before any
            // measurement so that MoveToFocusPositionAndFeedForward has a position to return to.
            m_FFParams = default(FeedForwardParams);
            m_FFParams.FocusPosition = AutoFocus.CurrentPosition;
            try
            {
                // A true result means the slope search failed. Its rc is returned as is, and the
                // finally block still runs with goToFindFocusPosition set to true.
                goToFindFocusPosition = FindSurfaceSlope(slot, me, out rc);
                if (goToFindFocusPosition) return rc;
                SetupFastStage(slot);
                // The drive calculation alone decides whether feed-forward is applied or the
                // find-focus position is restored.
                goToFindFocusPosition = CalculateFFDrive();
            }
            catch (ScannerException se)
            {
                LastErrorByteCode = se.ByteCode;
                // Every exception path sets the flag, so the finally block goes back to the
                // find-focus position instead of applying a drive.
                goToFindFocusPosition = true;
                rc = ActivityResult.ResultCodes.SubSystemError;
                Logger.Instance.Log(151060739, GetFullName(me));
            }
            catch (Exception ex)
            {
                goToFindFocusPosition = true;
                rc = ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)rc, ex, GetFullName(SS.SSFeedForward));
            }
            finally
            {
                // This runs on every path that enters the try block, including the early return
                // after FindSurfaceSlope.
                MoveToFocusPositionAndFeedForward(goToFindFocusPosition);
                if (rc == ActivityResult.ResultCodes.ResultCodesBase)
                {
                    rc = ActivityResult.ResultCodes.Success;
                }
                if (rc == ActivityResult.ResultCodes.ActivityError ||
                    rc == ActivityResult.ResultCodes.SubSystemError ||
                    rc == ActivityResult.ResultCodes.UnexpectedError)
                {
                    //If rc == some kind of error, need to add the generic error message
                    WfMessages.Add(152371718);
                }
                Logger.Instance.Log(152371970);
            }
            return rc;

        }

        /// <summary>
        /// Scans the slide and reads line data until the scan ends or abortEvent is set.
        /// EndActivity always receives the final code.
        /// </summary>
        public override ActivityResult.ResultCodes ScanSlide(List<int> WfMessages, SlotClass slot, ManualResetEvent abortEvent)
        {
            SS me = SS.SSScanSlide;
            ActivityResult.ResultCodes rc = ActivityResult.ResultCodes.Success;
            Logger.Instance.Log(152896008);
            if (!SAP.DoScanSlide)
            {
                SkipActivity(me);
                return rc;
            }
            // The same list goes to both BeginActivity and EndActivity, so both calls cover the
            // same five subsystems.
            List<SS> ssToEnd = new List<SS>();
            ssToEnd.Add(FastStage.GetID());
            ssToEnd.Add(SlowStage.GetID());
            ssToEnd.Add(AutoFocus.GetID());
            ssToEnd.Add(DAQ.GetID());
            ssToEnd.Add(LineDataProcessor.GetID());
            // A failed BeginActivity returns at once, without EndScan or EndActivity.
            rc = BeginActivity(SS.SSScanSlide, ssToEnd, 0);
            if (rc != ActivityResult.ResultCodes.Success)
            {
                return rc;
            }
            else
            {

                try
                {
                    Logger.Instance.Log(152896003);
                    slot.RedPMTVoltage = RedChannel.PMTVoltage;
                    slot.GreenPMTVoltage = GreenChannel.PMTVoltage;
                    SetupScan(slot);
                    Logger.Instance.Log(152896001, SlowStage.ScanParams.LowScanRegionEdge * 1000.0);
                    // The shift in pixels is offset × MaxVelocity / PixelSize × 1e-6, rounded to
                    // an int. For example, 50 × 0.2 / 5e-6 × 1e-6 = 2.0 gives 2. Math.Round rounds
                    // halves to even, so 2.5 would give 2.
                    LineDataProcessor.RedShift = (int)System.Math.Round(ScanProtocolClass.RedEvenOddOffset * FastStage.TrajectoryParams.MaxVelocity / FastStage.FSScanParams.PixelSize * 1e-6);
                    LineDataProcessor.GreenShift = (int)System.Math.Round(ScanProtocolClass.GreenEvenOddOffset * FastStage.TrajectoryParams.MaxVelocity / FastStage.FSScanParams.PixelSize * 1e-6);
                    Logger.Instance.Log(152896002);
                    try
                    {
                        BeginScan();
                    }
                    catch (ScannerException se)
                    {//inform user about detector voltage rig protection 
                        // For this one byte code a user-facing message is added, and the exception
                        // is then rethrown to the outer catch, which sets SubSystemError.
                        if (se.ByteCode == 67174922)
                        {
                            WfMessages.Add(100729355);
                        }
                        throw;
                    }
                    ReadScanData(slot, abortEvent);
                    // The logged figure is the share of the scan not spent in hold. For example, a
                    // PercentAutoFocusHold of 0.25 logs 75.
                    Logger.Instance.Log(152896010, (1 - slot.PercentAutoFocusHold) * 100.0);
                    //Check for normal termination of scan
                    if (LineDataProcessor.Error != DAQErrorCodes.NoError && LineDataProcessor.Error != DAQErrorCodes.LineDataBufferFailure) //See RX-1725
                    {
                        rc = ActivityResult.ResultCodes.ActivityError;
                    }
                    // WaitOne(0) only checks the event and doesn't block. It is checked last, so
                    // an abort overrides ActivityError.
                    if (abortEvent.WaitOne(0)) //i.e. non blocking
                    {
                        rc = ActivityResult.ResultCodes.UserAbort;
                    }
                }
                catch (ScannerException se)
                {
                    LastErrorByteCode = se.ByteCode;
                    // Both exception paths abort line-data processing before the common cleanup in
                    // the finally block.
                    LineDataProcessor.AbortScan();
                    rc = ActivityResult.ResultCodes.SubSystemError;
                    Logger.Instance.Log(151060739, GetFullName(me));
                }
                catch (Exception ex)
                {
                    LineDataProcessor.AbortScan();
                    rc = ActivityResult.ResultCodes.UnexpectedError;
                    ScannerException.Log((int)rc, ex, GetFullName(SS.SSScanSlide));
                }
                finally
                {
                    //Attempt to prevent AF errors by IP leaving scanner in closed or hold loop
                    try
                    {
                        // The empty catch means a failure here can't stop EndActivity from
                        // running. However, if EndScan throws, OpenLoop is skipped.
                        EndScan();
                        AutoFocus.OpenLoop();
                    }
                    catch
                    { }

                    // EndActivity receives the final rc, including UserAbort or an error code from
                    // the catch blocks.
                    EndActivity(me, rc, ssToEnd);
                }
            }
            return rc;
        }
    }

}
