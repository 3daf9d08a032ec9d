// Part of ScannerStandIn, the stand-in for the scanner instrument's TCP scan server (see Program.cs):
// the DSP trace's clock and samples, and the auto-loader's axes (cassette, loader, door) in the trace -
// their modes as the host sets them, their moves and homing at their trajectories' speed.
using System;
using System.Collections.Generic;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader;
using TraceModes = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Trace.TraceModes;

namespace ScannerStandIn
{
    internal partial class Machine
    {
        // The DSP takes a trace sample every TraceRate cycles of its 12.5 kHz servo loop.
        private const double ServoRate = 12500;

        /// <summary>An auto-loader axis in the trace: its trace results, its trajectory and homing trajectory (speed, acceleration).</summary>
        private class TracedAxis
        {
            public Axis Axis;
            public Type Results;
            public int V, A, VHome, AHome;
        }

        private static readonly TracedAxis[] s_TracedAxes =
        {
            new TracedAxis { Axis = Codes.Cassette, Results = typeof(Lex.Cassette.TraceResults),
                V = (int)Lex.Cassette.TrajectoryParams.V, A = (int)Lex.Cassette.TrajectoryParams.A,
                VHome = (int)Lex.Cassette.TrajectoryHomeParams.VHome, AHome = (int)Lex.Cassette.TrajectoryHomeParams.AHome },
            new TracedAxis { Axis = Codes.Loader, Results = typeof(Lex.Loader.TraceResults),
                V = (int)Lex.Loader.TrajectoryParams.V, A = (int)Lex.Loader.TrajectoryParams.A,
                VHome = (int)Lex.Loader.TrajectoryHomeParams.VHome, AHome = (int)Lex.Loader.TrajectoryHomeParams.AHome },
            new TracedAxis { Axis = Codes.Door, Results = typeof(Lex.Door.TraceResults),
                V = (int)Lex.Door.TrajectoryParams.V, A = (int)Lex.Door.TrajectoryParams.A,
                VHome = (int)Lex.Door.TrajectoryHomeParams.VHome, AHome = (int)Lex.Door.TrajectoryHomeParams.AHome },
        };

        // the traced axes' results: result code -> its axis and name
        private static readonly Dictionary<int, KeyValuePair<TracedAxis, string>> s_AxisResults = AxisResults();

        private static Dictionary<int, KeyValuePair<TracedAxis, string>> AxisResults()
        {
            Dictionary<int, KeyValuePair<TracedAxis, string>> map = new Dictionary<int, KeyValuePair<TracedAxis, string>>();
            foreach (TracedAxis traced in s_TracedAxes)
                foreach (string name in Enum.GetNames(traced.Results))
                    map[(int)Enum.Parse(traced.Results, name)] = new KeyValuePair<TracedAxis, string>(traced, name);
            return map;
        }

        /// <summary>
        /// A mode the host set on an axis while the trace ran, at a trace time (s from its start):
        /// a move (or homing) runs from From to To at speed V and acceleration A in that mode, then
        /// the axis holds (is open loop) at To; any other mode holds the axis where it is.
        /// </summary>
        private class AxisStep
        {
            public Axis Axis;
            public double Time, From, To, V, A;
            public int Mode, After;
        }

        private readonly List<AxisStep> m_AxisSteps = new List<AxisStep>();
        private bool m_Tracing;
        // how far the trace's clock is ahead of the wall clock (the time of the moves it traced,
        // which the stand-in completes at once), and the trace time of the trigger
        private double m_TraceAhead, m_TriggerTime;

        private double TracePeriod { get { return Math.Max(1u, Get(Codes.TraceRate)) / ServoRate; } }

        /// <summary>
        /// The pre-trigger samples the trace holds: those taken from its start to its trigger, at
        /// most PreTriggerSize; all PreTriggerSize when the autofocus moved (Focus.cs).
        /// </summary>
        private int TracePre()
        {
            uint pre = Get(Codes.TracePreTrigger);
            return m_TraceFrom != m_TraceTo ? (int)pre : (int)Math.Min(pre, m_TriggerTime / TracePeriod);
        }

        /// <summary>The trace time of sample s: the pre-trigger samples end at the trigger, the post-trigger ones follow.</summary>
        private double TraceTime(int s)
        {
            return m_TriggerTime + (s - TracePre() + 1) * TracePeriod;
        }

        /// <summary>A trace starts with the auto-loader's axes where they stand; a trigger ends it.</summary>
        private void AxisTraceMode(int mode)
        {
            if (mode == (int)TraceModes.ModeTrace)
            {
                m_TraceAhead = 0;
                m_AxisSteps.Clear();
                foreach (TracedAxis traced in s_TracedAxes)
                {
                    float at = GetFloat(traced.Axis.CurPos);
                    m_AxisSteps.Add(new AxisStep { Axis = traced.Axis, From = at, To = at, Mode = (int)Get(traced.Axis.Mode), After = (int)Get(traced.Axis.Mode) });
                }
            }
            else if (mode == Codes.TraceTriggered && m_Tracing)
                m_TriggerTime = Now - m_TraceStart + m_TraceAhead;
            m_Tracing = mode == (int)TraceModes.ModeTrace;
        }

        /// <summary>
        /// The host sets an axis's mode: while a trace runs, an auto-loader axis's move (to its
        /// target) or homing (to 0) takes the time of its trajectory in the trace.
        /// </summary>
        private void TraceAxisMode(Axis axis, int mode)
        {
            AFSysIDMode(axis, mode);
            TracedAxis traced = Array.Find(s_TracedAxes, t => t.Axis == axis);
            if (!m_Tracing || traced == null)
                return;
            float at = GetFloat(axis.CurPos);
            AxisStep step = new AxisStep { Axis = axis, Time = Now - m_TraceStart + m_TraceAhead, From = at, To = at, Mode = mode, After = mode };
            if (mode == axis.Move || mode == axis.Home)
            {
                bool home = mode == axis.Home;
                step.To = home ? 0 : GetFloat(axis.TargetPos);
                step.V = GetFloat(home ? traced.VHome : traced.V);
                step.A = GetFloat(home ? traced.AHome : traced.A);
                step.After = home ? axis.OpenLoop : axis.Hold;
                m_TraceAhead += MoveTime(step);
            }
            m_AxisSteps.Add(step);
        }

        /// <summary>
        /// The auto-loader axes' channels of trace sample s: the mode, the commanded and actual
        /// position and the velocity of the move the axis runs then (it tracks perfectly: errors
        /// and current 0), the cassette's tab sensors (1 or 0) at its position. False for every
        /// other channel.
        /// </summary>
        private bool AxisTraceValue(int result, int s, out byte[] value)
        {
            value = null;
            KeyValuePair<TracedAxis, string> channel;
            if (!s_AxisResults.TryGetValue(result, out channel))
                return false;
            double t = TraceTime(s);
            AxisStep step = m_AxisSteps.FindLast(a => a.Axis == channel.Key.Axis && a.Time <= t);
            if (step == null)
                return false;
            double into = t - step.Time, direction = Math.Sign(step.To - step.From);
            bool moving = into < MoveTime(step);
            float position = (float)(moving ? step.From + direction * Travelled(step, into) : step.To);
            switch (channel.Value)
            {
                case "TRMode": value = BitConverter.GetBytes(moving ? step.Mode : step.After); break;
                case "TRCommandedPosition":
                case "TRActualPosition":
                case "TRCurrentPosition": value = BitConverter.GetBytes(position); break;
                case "TRActualVelocity": value = BitConverter.GetBytes(moving ? (float)(direction * Speed(step, into)) : 0f); break;
                case "TRPositionError":
                case "TRVelocityError":
                case "TRCurrent": value = BitConverter.GetBytes(0f); break;
                case "TRTabSensorFront": value = BitConverter.GetBytes((CassetteTabs(position) & Codes.FrontTabBit) != 0 ? 1 : 0); break;
                case "TRTabSensorBack": value = BitConverter.GetBytes((CassetteTabs(position) & Codes.BackTabBit) != 0 ? 1 : 0); break;
            }
            return value != null;
        }

        /// <summary>The time of a move: accelerating to its speed (or as far as half the way allows), on, and braking; 0 without a trajectory.</summary>
        private static double MoveTime(AxisStep move)
        {
            double d = Math.Abs(move.To - move.From), v = Math.Min(move.V, Math.Sqrt(d * move.A));
            return v > 0 ? 2 * v / move.A + (d - v * v / move.A) / v : 0;
        }

        /// <summary>The distance a move has covered t seconds after it started.</summary>
        private static double Travelled(AxisStep move, double t)
        {
            double d = Math.Abs(move.To - move.From), a = move.A, v = Math.Min(move.V, Math.Sqrt(d * a));
            double ramp = v / a, end = MoveTime(move);
            if (t < ramp)
                return a * t * t / 2;
            if (t < end - ramp)
                return v * ramp / 2 + v * (t - ramp);
            return d - a * (end - t) * (end - t) / 2;
        }

        /// <summary>The speed of a move t seconds after it started.</summary>
        private static double Speed(AxisStep move, double t)
        {
            double v = Math.Min(move.V, Math.Sqrt(Math.Abs(move.To - move.From) * move.A));
            return Math.Min(v, move.A * Math.Min(t, MoveTime(move) - t));
        }
    }
}
