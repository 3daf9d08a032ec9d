// Part of ScannerStandIn, the stand-in for the scanner instrument's TCP scan server (see Program.cs):
// the autofocus optics in the DSP trace - the autofocus position while it moves or runs a system
// identification, and the two ends of its position-sensitive detector (PSD) as the reflections of the
// slide's two glass surfaces cross it.
using System;
using AF = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus;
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

        // The autofocus actuator: a voice coil moving the objective on flexures, resonant at 20 Hz
        // (damping 0.1 of critical), that stands Amp away from rest for a coil current Amp; in
        // closed loop it follows its commanded position with a 100 Hz bandwidth (critically damped).
        private const double Resonance = 20, Damping = 0.1, LoopBandwidth = 100;

        private double m_TraceFrom, m_TraceTo;
        // the last system identification: when it started and ended (s)
        private double m_SysIDFrom = double.NaN, m_SysIDTo = double.NaN;

        /// <summary>The autofocus positions where a trace starts and where it is triggered.</summary>
        private void AFTraceMode(int mode)
        {
            if (mode == (int)TraceModes.ModeTrace)
                m_TraceFrom = m_TraceTo = GetFloat(Codes.AutoFocus.CurPos);
            else if (mode == Codes.TraceTriggered)
                m_TraceTo = GetFloat(Codes.AutoFocus.CurPos);
        }

        /// <summary>The host sets the autofocus's mode: a system identification runs until the next mode.</summary>
        private void AFSysIDMode(Axis axis, int mode)
        {
            if (axis != Codes.AutoFocus)
                return;
            if (mode == (int)AF.Modes.ModeSysID)
            {
                m_SysIDFrom = Now;
                m_SysIDTo = double.PositiveInfinity;
            }
            else if (m_SysIDTo > Now)
                m_SysIDTo = Now;
        }

        /// <summary>
        /// The autofocus's commanded and actual position (from where it stands) and coil current at
        /// time t of a system identification (its params as the host set them): the open-loop sine
        /// sweeps the current (amplitude Amp) from FStart to FStop in SweepTime and the actuator
        /// answers each frequency as it resonates; the closed-loop step commands Amp up for the first
        /// half of each period of FStart and down for the second, and the loop follows. 0 otherwise.
        /// </summary>
        private void AFSysID(double t, out double commanded, out double actual, out double current)
        {
            commanded = actual = current = 0;
            t -= m_SysIDFrom;
            if (!(t >= 0 && t < m_SysIDTo - m_SysIDFrom))
                return;
            int type = (int)Get((int)AF.SysIDParams.SysIDType);
            double amp = GetFloat((int)AF.SysIDParams.Amp), f0 = GetFloat((int)AF.SysIDParams.FStart);
            double f1 = GetFloat((int)AF.SysIDParams.FStop), sweep = GetFloat((int)AF.SysIDParams.SweepTime);
            if (type == (int)AF.SysIDType.OpenLoopSine && t < sweep)
            {
                double phase = 2 * Math.PI * (f0 * t + (f1 - f0) * t * t / (2 * sweep)), r = (f0 + (f1 - f0) * t / sweep) / Resonance;
                double re = 1 - r * r, im = 2 * Damping * r;     // the response 1 / (re + j im)
                current = amp * Math.Sin(phase);
                actual = amp * (re * Math.Sin(phase) - im * Math.Cos(phase)) / (re * re + im * im);
            }
            else if (type == (int)AF.SysIDType.ClosedLoopStep && f0 > 0)
            {
                double half = 0.5 / f0, w = 2 * Math.PI * LoopBandwidth * (t % half), settled = 1 - Math.Exp(-w) * (1 + w);
                bool up = (int)(t / half) % 2 == 0;
                commanded = up ? amp : 0;
                actual = amp * (up ? settled : 1 - settled);
            }
        }

        /// <summary>
        /// The autofocus channels of trace sample s: the autofocus moves evenly over the pre-trigger
        /// samples from where the trace started to where it was triggered (its commanded position
        /// is its actual one, no position error) and holds there after, or runs its system
        /// identification there; the PSD ends read the surfaces at that position. False for every
        /// other channel.
        /// </summary>
        private bool AFTraceValue(int result, int s, out float value)
        {
            int pre = TracePre();
            double x = pre > 1 && s < pre ? m_TraceFrom + (m_TraceTo - m_TraceFrom) * s / (pre - 1) : m_TraceTo, commanded, actual, current;
            AFSysID(m_TraceStart + TraceTime(s), out commanded, out actual, out current);
            if (result == (int)AFTrace.TRActualPosition)
                value = (float)(x + actual);
            else if (result == (int)AFTrace.TRCommandedPosition)
                value = (float)(x + commanded);
            else if (result == (int)AFTrace.TRCurrent)
                value = (float)current;
            else if (result == (int)AFTrace.TRPSDLowSignal)
                value = (float)PSDEnd(x + actual, -1);
            else if (result == (int)AFTrace.TRPSDHighSignal)
                value = (float)PSDEnd(x + actual, 1);
            else if (result == (int)AFTrace.TRPositionError)
                value = (float)(commanded - actual);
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
