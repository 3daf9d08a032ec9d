// Part of ScannerStandIn, the stand-in for the scanner instrument's TCP scan server (see Program.cs):
// the cassette's tab sensors, and the cassette in the DSP trace - its position while it moves at its
// trajectory's speed and its tab sensors as the slots' tabs pass them.
using System;
using System.Collections.Generic;
using Cas = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Cassette;
using TraceModes = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Trace.TraceModes;

namespace ScannerStandIn
{
    internal partial class Machine
    {
        // The DSP takes a trace sample every TraceRate cycles of its 12.5 kHz servo loop.
        private const double ServoRate = 12500;

        // the cassette moves (from, to, at speed, acceleration) while a trace runs
        private readonly List<double[]> m_CassetteMoves = new List<double[]>();
        private bool m_Tracing;

        /// <summary>
        /// The tab sensors with the cassette at a position: a slot's tab is seen by the front sensor
        /// from 2 mm before its load position, by the back sensor from 0.1 mm before it, both up to
        /// 0.5 mm past it.
        /// </summary>
        private uint CassetteTabs(float cassette)
        {
            uint tabs = 0;
            for (int i = 0; i < m_Slots.Length; i++)
            {
                float d = cassette - (Codes.Slot1Load + i * Codes.SlideToSlide);
                if (d > -2e-3f && d < 0.5e-3f)
                    tabs |= Codes.FrontTabBit;
                if (d > -0.1e-3f && d < 0.5e-3f)
                    tabs |= Codes.BackTabBit;
            }
            return tabs;
        }

        private void CassetteTraceMode(int mode)
        {
            if (mode == (int)TraceModes.ModeTrace)
                m_CassetteMoves.Clear();
            m_Tracing = mode == (int)TraceModes.ModeTrace;
        }

        /// <summary>A cassette move while the trace runs, at the speed and acceleration of its trajectory.</summary>
        private void CassetteMove(float from, float to)
        {
            double v = GetFloat((int)Cas.TrajectoryParams.V), a = GetFloat((int)Cas.TrajectoryParams.A);
            if (m_Tracing && from != to && v > 0 && a > 0)
                m_CassetteMoves.Add(new double[] { from, to, v, a });
        }

        /// <summary>
        /// The samples a trace holds when the cassette moved while it ran: the time of its moves at
        /// the trace rate, the last PreTriggerSize of them, then the post-trigger samples; null
        /// when it did not move.
        /// </summary>
        private int? CassetteTraceSamples()
        {
            if (m_CassetteMoves.Count == 0)
                return null;
            double time = 0;
            foreach (double[] move in m_CassetteMoves)
                time += MoveTime(move);
            int taken = (int)(time * ServoRate / Math.Max(1u, Get(Codes.TraceRate)));
            return Math.Min(taken, (int)Get(Codes.TracePreTrigger)) + (int)Get(Codes.TracePostTrigger);
        }

        /// <summary>
        /// The cassette channels of trace sample s (its position, its front and back tab sensors
        /// 1 or 0) when the cassette moved while the trace ran; false for every other channel.
        /// </summary>
        private bool CassetteTraceValue(int result, int s, int samples, out byte[] value)
        {
            value = null;
            if (m_CassetteMoves.Count == 0)
                return false;
            int post = (int)Get(Codes.TracePostTrigger);
            double period = Math.Max(1u, Get(Codes.TraceRate)) / ServoRate, total = 0;
            foreach (double[] move in m_CassetteMoves)
                total += MoveTime(move);
            // the pre-trigger samples end when the last move ends; the post-trigger ones follow at rest
            double t = total - (samples - post - s) * period;
            float position = (float)m_CassetteMoves[m_CassetteMoves.Count - 1][1];
            foreach (double[] move in m_CassetteMoves)
            {
                double moveTime = MoveTime(move);
                if (t < moveTime)
                {
                    position = (float)(move[0] + Math.Sign(move[1] - move[0]) * Travelled(move, Math.Max(0, t)));
                    break;
                }
                t -= moveTime;
            }
            if (result == (int)Cas.TraceResults.TRCurrentPosition)
                value = BitConverter.GetBytes(position);
            else if (result == (int)Cas.TraceResults.TRTabSensorFront)
                value = BitConverter.GetBytes((CassetteTabs(position) & Codes.FrontTabBit) != 0 ? 1 : 0);
            else if (result == (int)Cas.TraceResults.TRTabSensorBack)
                value = BitConverter.GetBytes((CassetteTabs(position) & Codes.BackTabBit) != 0 ? 1 : 0);
            return value != null;
        }

        /// <summary>The time of a move: accelerating to its speed (or as far as half the way allows), on, and braking.</summary>
        private static double MoveTime(double[] move)
        {
            double d = Math.Abs(move[1] - move[0]), v = Math.Min(move[2], Math.Sqrt(d * move[3]));
            return 2 * v / move[3] + (d - v * v / move[3]) / v;
        }

        /// <summary>The distance a move has covered t seconds after it started.</summary>
        private static double Travelled(double[] move, double t)
        {
            double d = Math.Abs(move[1] - move[0]), a = move[3], v = Math.Min(move[2], Math.Sqrt(d * a));
            double ramp = v / a, end = MoveTime(move);
            if (t < ramp)
                return a * t * t / 2;
            if (t < end - ramp)
                return v * ramp / 2 + v * (t - ramp);
            return d - a * (end - t) * (end - t) / 2;
        }
    }
}
