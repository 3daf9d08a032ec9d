// Part of ScannerStandIn, the stand-in for the scanner instrument's TCP scan server (see Program.cs):
// the autofocus optics in the DSP trace - the autofocus position while it moves, and the two ends of
// its position-sensitive detector (PSD) as the reflections of the slide's two glass surfaces cross it.
using System;
using AFTrace = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus.TraceResults;
using TraceModes = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Trace.TraceModes;

namespace ScannerStandIn
{
    internal partial class Machine
    {
        // The slide on the scan stage: 1 mm of glass of the factory GlassReflectionIndex, 1.5; its back
        // surface is in focus at the autofocus position 0.25 mm, its front surface the glass's
        // apparent thickness (thickness / index) further up the autofocus travel.
        private const double BackSurface = 0.25e-3, GlassThickness = 1.0e-3, GlassIndex = 1.5;

        // The PSD: a surface's reflection is on the detector while the autofocus is within 25 um of
        // the surface's focus, its spot moving from the low end (A) to the high end (B) as the
        // autofocus moves up; each end reads its share of the 1 V photo signal by its distance from
        // the spot (a lateral-effect PSD), on top of a 10 mV dark offset.
        private const double CaptureRange = 25e-6, SurfaceSignal = 1.0, DarkOffset = 0.01;

        private double m_TraceFrom, m_TraceTo;

        /// <summary>The autofocus positions where a trace starts and where it is triggered.</summary>
        private void AFTraceMode(int mode)
        {
            if (mode == (int)TraceModes.ModeTrace)
                m_TraceFrom = m_TraceTo = GetFloat(Codes.AutoFocus.CurPos);
            else if (mode == Codes.TraceTriggered)
                m_TraceTo = GetFloat(Codes.AutoFocus.CurPos);
        }

        /// <summary>
        /// The autofocus channels of trace sample s: the autofocus moves evenly over the pre-trigger
        /// samples from where the trace started to where it was triggered (its commanded position
        /// is its actual one, no position error) and holds there after; the PSD ends read the
        /// surfaces at that position. False for every other channel.
        /// </summary>
        private bool AFTraceValue(int result, int s, out float value)
        {
            int pre = (int)Get(Codes.TracePreTrigger);
            double x = pre > 1 && s < pre ? m_TraceFrom + (m_TraceTo - m_TraceFrom) * s / (pre - 1) : m_TraceTo;
            if (result == (int)AFTrace.TRActualPosition || result == (int)AFTrace.TRCommandedPosition)
                value = (float)x;
            else if (result == (int)AFTrace.TRPSDLowSignal)
                value = (float)PSDEnd(x, -1);
            else if (result == (int)AFTrace.TRPSDHighSignal)
                value = (float)PSDEnd(x, 1);
            else if (result == (int)AFTrace.TRPositionError)
                value = 0f;
            else
            {
                value = 0f;
                return false;
            }
            return true;
        }

        /// <summary>The signal (V) at the low (-1) or high (+1) end of the PSD with the autofocus at x.</summary>
        private static double PSDEnd(double x, int end)
        {
            return DarkOffset + SurfaceShare(x, BackSurface, end) + SurfaceShare(x, BackSurface + GlassThickness / GlassIndex, end);
        }

        private static double SurfaceShare(double x, double surface, int end)
        {
            double spot = (x - surface) / CaptureRange;     // -1 at the low end, +1 at the high end
            return Math.Abs(spot) <= 1 ? SurfaceSignal * (1 + end * spot) / 2 : 0;
        }
    }
}
