// Part of ScannerStandIn, the stand-in for the scanner instrument's TCP scan server (see Program.cs):
// the fast stage's scan - its back-and-forth lines in time, and what the DSP trace records of them.
using System;
using System.Diagnostics;
using FS = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.FastStage;
using SS = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.SlowStage;
using AF = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus;
using Trace = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Trace;

namespace ScannerStandIn
{
    internal partial class Machine
    {
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();

        // The scan in progress or last run: when it started and ended (s on s_Clock), its line
        // geometry and trajectory as the host set them, where the stages stood when it began.
        private double m_ScanStart = double.NaN, m_ScanEnd = double.NaN, m_TraceStart, m_TraceTrigger;
        private bool m_FastScanning;
        private double m_LineLow, m_LineHigh, m_V, m_A, m_J, m_FSHold, m_SSStart, m_SSStep;
        private int m_ScanLines;

        private static double Now { get { return s_Clock.Elapsed.TotalSeconds; } }

        /// <summary>
        /// The fast stage starts its scan: NumScanLines lines over the region (its scan params)
        /// and its borders at the scan velocity, each turnaround a jerk-limited stop and start
        /// beyond the border (its trajectory params); the slow stage steps IncrementDistance at
        /// each turnaround. It holds after the last line (Tick).
        /// </summary>
        private void BeginFastScan()
        {
            m_V = GetFloat((int)FS.TrajectoryParams.V);
            m_A = GetFloat((int)FS.TrajectoryParams.A);
            m_J = GetFloat((int)FS.TrajectoryParams.J);
            double edge = GetFloat((int)FS.ScanParams.LowScanRegionEdge);
            m_LineLow = edge - GetFloat((int)FS.ScanParams.LowScanBorderWidth);
            m_LineHigh = edge + Get((int)FS.ScanParams.NumPixelsPerLine) * (double)GetFloat((int)FS.ScanParams.PixelSize)
                + GetFloat((int)FS.ScanParams.HighScanBorderWidth);
            m_ScanLines = (int)Get((int)FS.ScanParams.NumScanLines);
            m_FSHold = GetFloat(Codes.FastStage.CurPos);
            m_SSStart = GetFloat(Codes.SlowStage.CurPos);
            m_SSStep = GetFloat((int)SS.ScanModeParams.IncrementDistance);
            m_ScanStart = Now;
            m_FastScanning = true;
            m_ScanEnd = m_V > 0 && m_A > 0 && m_J > 0 ? m_ScanStart + m_ScanLines * LineTime() : m_ScanStart;
        }

        /// <summary>
        /// The fast stage leaves its scan (the host holds it, or the last line is done): it stands
        /// where the scan got to, and a slow stage scanning with it holds too.
        /// </summary>
        private void EndFastScan()
        {
            m_ScanEnd = Math.Min(m_ScanEnd, Now);
            double position, velocity;
            int line;
            FastStageAt(m_ScanEnd, out position, out velocity, out line);
            m_FastScanning = false;
            SetFloat(Codes.FastStage.CurPos, (float)position);
            if (Get(Codes.SlowStage.Mode) == (uint)SS.Modes.ModeScan)
            {
                SetFloat(Codes.SlowStage.CurPos, (float)(m_SSStart + line * m_SSStep));
                Set(Codes.SlowStage.Mode, (uint)Codes.SlowStage.Hold);
            }
        }

        /// <summary>Once a status period: a scan whose lines are done holds.</summary>
        private void FastScanTick()
        {
            if (m_FastScanning && Now >= m_ScanEnd)
            {
                EndFastScan();
                Set(Codes.FastStage.Mode, (uint)Codes.FastStage.Hold);
            }
        }

        /// <summary>When the trace started, and its trigger, where its pre-trigger samples end.</summary>
        private void ScanTraceMode(int mode)
        {
            if (mode == (int)Trace.TraceModes.ModeTrace)
                m_TraceStart = Now;
            else if (mode == Codes.TraceTriggered)
                m_TraceTrigger = Now;
        }

        // One line: speeding up (jerk, constant acceleration, jerk) to the scan velocity V, the
        // region and borders at V, then the mirror image to a stop.
        private double JerkTime { get { return m_A / m_J; } }
        private double RampTime { get { return 2 * JerkTime + Math.Max(0, m_V / m_A - JerkTime); } }
        private double LineTime() { return 2 * RampTime + (m_LineHigh - m_LineLow) / m_V; }

        /// <summary>Distance, velocity and sub-state index (0 first jerk, 1 constant acceleration, 2 last jerk) t into a speed-up.</summary>
        private void Ramp(double t, out double distance, out double velocity, out int part)
        {
            double tj = JerkTime, tc = RampTime - 2 * tj;
            double v1 = m_J * tj * tj / 2, x1 = m_J * tj * tj * tj / 6;
            double v2 = v1 + m_A * tc, x2 = x1 + v1 * tc + m_A * tc * tc / 2;
            if (t < tj)
            {
                part = 0; velocity = m_J * t * t / 2; distance = m_J * t * t * t / 6;
            }
            else if (t < tj + tc)
            {
                double u = t - tj;
                part = 1; velocity = v1 + m_A * u; distance = x1 + v1 * u + m_A * u * u / 2;
            }
            else
            {
                double u = Math.Min(t, RampTime) - tj - tc;
                part = 2; velocity = v2 + m_A * u - m_J * u * u / 2; distance = x2 + v2 * u + m_A * u * u / 2 - m_J * u * u * u / 6;
            }
        }

        /// <summary>
        /// The fast stage at time t of the scan: its position, velocity and line; the result is
        /// its sub-state as an index of the SubStates enums (Settle while it stands).
        /// </summary>
        private int FastStageAt(double t, out double position, out double velocity, out int line)
        {
            position = t < m_ScanStart ? m_FSHold : GetFloat(Codes.FastStage.CurPos);
            velocity = 0;
            line = 0;
            if (t < m_ScanStart || (t >= m_ScanEnd && !m_FastScanning) || m_ScanEnd <= m_ScanStart)
                return 1;
            bool moving = t < m_ScanEnd;
            t = Math.Min(t, m_ScanEnd);
            double lineTime = LineTime(), ramp = RampTime;
            line = Math.Min(m_ScanLines - 1, (int)((t - m_ScanStart) / lineTime));
            double tau = t - m_ScanStart - line * lineTime;
            double rampDistance, v;
            int part;
            Ramp(ramp, out rampDistance, out v, out part);
            double length = m_LineHigh - m_LineLow + 2 * rampDistance;
            double distance;
            int state;
            if (tau < ramp)
            {
                Ramp(tau, out distance, out v, out part);
                state = 2 + part;                               // PAPJ, PA, PANJ
            }
            else if (tau < lineTime - ramp)
            {
                distance = rampDistance + m_V * (tau - ramp);
                v = m_V;
                state = 5;                                      // Coast
            }
            else
            {
                double d;
                Ramp(lineTime - tau, out d, out v, out part);
                distance = length - d;
                state = 8 - part;                               // NANJ, NA, NAPJ
            }
            int direction = line % 2 == 0 ? 1 : -1;
            if (direction < 0 && state != 5)
                state = state < 5 ? state + 4 : state - 4;      // speeding up backwards is a negative acceleration
            position = direction > 0 ? m_LineLow - rampDistance + distance : m_LineHigh + rampDistance - distance;
            velocity = moving ? direction * v : 0;
            return moving ? state : 1;
        }

        /// <summary>
        /// The fast stage's and slow stage's trace channels and the autofocus's sub-state (it
        /// follows the fast stage's), for trace sample s: the pre-trigger samples are the last
        /// ones before the trigger, taken every TraceRate x 80 us. The stages track perfectly
        /// (commanded = actual, errors and current 0), and so does the autofocus (its PSD at the
        /// target the host set). False for every other channel, and for a
        /// trace during which the fast stage did not scan.
        /// </summary>
        private bool ScanTraceValue(int result, int s, out byte[] value)
        {
            value = null;
            if (!(m_ScanStart < m_TraceTrigger && m_ScanEnd > m_TraceStart))
                return false;
            double t = m_TraceStart + TraceTime(s);
            double position, velocity;
            int line;
            int state = FastStageAt(t, out position, out velocity, out line);
            float ss = (float)(m_SSStart + (t > m_ScanStart ? line * m_SSStep : 0));
            if (result == (int)FS.TraceResults.TRSubState)
                value = BitConverter.GetBytes((int)FS.SubStates.Setup + state);
            else if (result == (int)AF.TraceResults.TRSubState)
                value = BitConverter.GetBytes((int)AF.SubStates.Setup + state);
            else if (result == (int)FS.TraceResults.TRCommandedPosition || result == (int)FS.TraceResults.TRActualPosition)
                value = BitConverter.GetBytes((float)position);
            else if (result == (int)FS.TraceResults.TRActualVelocity)
                value = BitConverter.GetBytes((float)velocity);
            else if (result == (int)FS.TraceResults.TRPositionError || result == (int)FS.TraceResults.TRVelocityError
                || result == (int)FS.TraceResults.TRCurrent || result == (int)SS.TraceResults.TRPositionError)
                value = BitConverter.GetBytes(0f);
            else if (result == (int)SS.TraceResults.TRCommandedPosition || result == (int)SS.TraceResults.TRActualPosition)
                value = BitConverter.GetBytes(ss);
            else if (result == (int)AF.TraceResults.TRActualPSDPosition)
                value = BitConverter.GetBytes(GetFloat((int)AF.FocusParams.PSDTargetPosition));
            return value != null;
        }
    }
}
