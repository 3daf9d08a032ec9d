// Part of ScannerStandIn, the stand-in for the scanner instrument's TCP scan server (see Program.cs):
// the simulated machine state it reports and the rules that change it on each command.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ScannerStandIn
{
    /// <summary>An atom the stand-in sends besides status: type 802 raw data, 803 line data, 805 byte data.</summary>
    internal class DataAtom
    {
        public int Type;
        public int SubSequence;
        public byte[] Payload;
    }

    /// <summary>
    /// The simulated machine state behind the stand-in's status table: axes, door, slides in the
    /// cassette slots and on the stage, lasers, DAQ modes and the scan line counters. It outlives
    /// connections. Every command parameter is echoed into the table first (mode words, limits and
    /// other Cmd+Status entries share one code), then the rules below act on it.
    /// </summary>
    internal partial class Machine
    {
        public const int RawDataAtom = 802, LineDataAtom = 803, TraceDataAtom = 804, ByteDataAtom = 805;
        private const int LinesPerTick = 16;

        private readonly object m_Lock = new object();
        private readonly Dictionary<int, uint> m_Status = new Dictionary<int, uint>();
        private readonly bool[] m_Slots = new bool[24];
        private readonly string[] m_Barcodes = new string[24];
        private readonly Queue<DataAtom> m_BarcodeRecords = new Queue<DataAtom>();
        private readonly float? m_DoorClosedPosition;
        private bool m_Scanning;
        private readonly List<int> m_TraceResults = new List<int>();
        private static Dictionary<int, int> s_TraceResultOfChannel;

        public Machine(IEnumerable<int> occupiedSlots, IDictionary<int, string> barcodes, float? doorClosedPosition)
        {
            foreach (int slot in occupiedSlots)
                m_Slots[slot - 1] = true;
            foreach (KeyValuePair<int, string> barcode in barcodes)
                m_Barcodes[barcode.Key - 1] = barcode.Value;
            m_DoorClosedPosition = doorClosedPosition;

            Set(Codes.LastCmdID, 0);
            Set(Codes.LastCmdResult, 0);
            Set(Codes.DspInitialized, 1);
            for (int i = 0; i < Codes.Boards.GetLength(0); i++)
                Set(Codes.Boards[i, 0], (uint)Codes.Boards[i, 1]);
            Set(Codes.DriverHardwareRevision, 0x00100000);
            Set(Codes.LaserCurrentDraw, 0x800);
            foreach (Axis axis in Codes.Axes)
            {
                Set(axis.Mode, (uint)axis.Uninit);
                SetFloat(axis.CurPos, 0f);
            }
            foreach (int word in Codes.LoaderCassetteDoorWords)
                Set(word, Codes.DoorClosedBit);
            Set(Codes.AuxiliaryMode, (uint)Codes.AuxiliaryModeIdle);
            Set(Codes.DaqMode, (uint)Codes.DaqIdle);
            Set(Codes.DaqLastError, (uint)Codes.DaqNoError);
            Set(Codes.RLCStatus, (uint)Codes.RLSLightOff);
            Set(Codes.TraceMode, (uint)Codes.TraceIdle);
            UpdateDcms();
            for (int i = 0; i < Codes.Lasers.GetLength(0); i++)
            {
                Set(Codes.Lasers[i, 3], Codes.TecTemperatureOk);
                Set(Codes.Lasers[i, 4], (uint)Codes.Lasers[i, 5]);
            }
            foreach (Enum temperature in Codes.Temperatures)
                Set(Convert.ToInt32(temperature), Reading(temperature, Codes.NominalTemperature));
            foreach (Enum fan in Codes.Fans)
                Set(Convert.ToInt32(fan), Reading(fan, Codes.NominalFanSpeed));
            UpdateSensors();
        }

        /// <summary>The status word that reads as the given value (the code's display scale, offset and bit field).</summary>
        private static uint Reading(Enum code, double value)
        {
            var attr = (Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute)code.GetType().GetField(code.ToString())
                .GetCustomAttributes(typeof(Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute), false)[0];
            uint raw = (uint)Math.Round(value / attr.DisplayScale + attr.DisplayOffset);
            return attr.Bits == "" ? raw : raw << attr.LowBitPos;
        }

        /// <summary>A slide (with its barcode label, or none) put into an empty slot while the door is open.</summary>
        public void InsertSlide(int slot, string barcode)
        {
            lock (m_Lock)
            {
                m_Slots[slot - 1] = true;
                m_Barcodes[slot - 1] = barcode;
                UpdateSensors();
            }
        }

        /// <summary>Copies the whole status table as (code, value) pairs.</summary>
        public List<KeyValuePair<int, uint>> Snapshot()
        {
            lock (m_Lock)
                return new List<KeyValuePair<int, uint>>(m_Status);
        }

        public void Acknowledge(int sequence)
        {
            lock (m_Lock)
            {
                Set(Codes.LastCmdID, (uint)sequence);
                Set(Codes.LastCmdResult, 0);
            }
        }

        /// <summary>Called once per status period: a scanning DAQ makes more lines available.</summary>
        public void Tick()
        {
            lock (m_Lock)
            {
                if (m_Scanning)
                    Set(Codes.LastLineNumber, Math.Min(Get(Codes.NumScanLines), Get(Codes.LastLineNumber) + LinesPerTick));
                FastScanTick();
            }
        }

        /// <summary>Applies one command; returns the data atoms it produces (sent after its acknowledgement).</summary>
        public List<DataAtom> Apply(int paramClass, List<KeyValuePair<int, uint>> parameters)
        {
            List<DataAtom> atoms = new List<DataAtom>();
            lock (m_Lock)
            {
                foreach (KeyValuePair<int, uint> p in parameters)
                    Set(p.Key, p.Value);

                foreach (KeyValuePair<int, uint> p in parameters)
                {
                    int id = p.Key;
                    uint value = p.Value;
                    foreach (Axis axis in Codes.Axes)
                        if (id == axis.Mode)
                            SetAxisMode(axis, (int)value);

                    if (id == Codes.AuxiliaryMode)
                    {
                        // auxiliary operations (LED init, cassette calibration, barcode reading)
                        // complete at once: slot positions for a calibration; a barcode scan
                        // passes the cassette's slides, whose records the host then fetches one
                        // at a time; a single read gives the slide at the cassette position
                        Set(Codes.AuxiliaryMode, (uint)Codes.AuxiliaryModeIdle);
                        Set(Codes.ScannedBarcodes, 0);
                        if (value == Codes.AuxiliaryModeCalibration)
                            atoms.Add(SlotPositions());
                        else if (value == Codes.AuxiliaryModeScanBarcodes)
                            ScanBarcodes();
                        else if (value == Codes.AuxiliaryModeReadOneBarcode)
                            atoms.Add(BarcodeAtCassette());
                    }
                    else if (id == Codes.GetScannedBarcode)
                        atoms.Add(m_BarcodeRecords.Count > 0 ? m_BarcodeRecords.Dequeue() : BarcodeRecord(null, 0f, 0));
                    else if (id == Codes.ISCControl)
                        Set(Codes.ISCStatus, value);
                    else if (id == Codes.RLCControl)
                        Set(Codes.RLCStatus, value);
                    else if (id == Codes.PMTSwitchControl)
                        Set(Codes.PMTSwitchStatus, value);
                    else if (id == Codes.DaqMode)
                        SetDaqMode((int)value, atoms);
                    else if (id == Codes.SendLines)
                        atoms.Add(SendLines((int)value));
                    else if (id == Codes.TraceMode)
                        SetTraceMode((int)value, atoms);
                    else if (paramClass == Codes.SDRamDcmCalibrate || paramClass == Codes.AdcDcmCalibrate)
                        DcmCommand(id);
                    else if ((value == Codes.TraceChannelOn || value == Codes.TraceChannelOff) && TraceResultOf(id) != 0
                        && TraceResultOf(id) != Codes.TraceTimeStampResult)     // every sample starts with its time stamp
                    {
                        m_TraceResults.Remove(TraceResultOf(id));
                        if (value == Codes.TraceChannelOn)
                            m_TraceResults.Add(TraceResultOf(id));
                    }

                    for (int i = 0; i < Codes.Lasers.GetLength(0); i++)
                        if (id == Codes.Lasers[i, 0])
                        {
                            // the laser settles at once on its target power
                            Set(Codes.Lasers[i, 1], value);
                            Set(Codes.Lasers[i, 2], value);
                        }
                    for (int i = 0; i < Codes.PMTVoltages.GetLength(0); i++)
                        if (id == Codes.PMTVoltages[i, 0])
                            Set(Codes.PMTVoltages[i, 1], value);    // the supply settles at once on the set voltage
                }

                UpdateSensors();
            }
            return atoms;
        }

        /// <summary>
        /// After homing, the fast stage and the autofocus report the motion limits they found:
        /// at least the travel range the host sent, else the travel of a typical stage (the host
        /// sends no travel range with its general parameters).
        /// </summary>
        private void ReportTravel(int low, int high, int travelRange, float typicalTravel)
        {
            float travel = GetFloat(travelRange);
            if (travel <= 0f)
                travel = typicalTravel;
            if (GetFloat(high) - GetFloat(low) < travel)
            {
                SetFloat(low, 0f);
                SetFloat(high, travel);
            }
        }

        private void SetAxisMode(Axis axis, int mode)
        {
            TraceAxisMode(axis, mode);
            if (axis == Codes.FastStage && mode == Codes.FastStageScan)
                BeginFastScan();
            else if (axis == Codes.FastStage && m_FastScanning)
                EndFastScan();
            float from = GetFloat(axis.CurPos);
            if (mode == axis.ToSensor)
                MoveToSensor(axis);
            else if (mode == axis.Home)
            {
                // homing completes at once: open loop at the home position
                Set(axis.Mode, (uint)axis.OpenLoop);
                SetPosition(axis, 0f);
                if (axis == Codes.FastStage)
                    ReportTravel(Codes.FSLowMotionLimit, Codes.FSHighMotionLimit, Codes.FSTravelRange, 0.1f);
                else if (axis == Codes.AutoFocus)
                    ReportTravel(Codes.AFLowMotionLimit, Codes.AFHighMotionLimit, Codes.AFTravelRange, 0.002f);
            }
            else if (mode == axis.Move)
            {
                // moves complete at once: holding at the target
                SetPosition(axis, GetFloat(axis.TargetPos));
                Set(axis.Mode, (uint)axis.Hold);
                // a slow stage that follows the loader holds where the loader stops
                if (axis == Codes.Loader && Get(Codes.SlowStage.Mode) == (uint)Codes.SlowStageFollowLoader)
                    Set(Codes.SlowStage.Mode, (uint)Codes.SlowStage.Hold);
            }
            if (axis == Codes.Loader && (mode == axis.Home || mode == axis.Move))
                LoaderMoved(from, GetFloat(axis.CurPos));
        }

        private void SetPosition(Axis axis, float position)
        {
            SetFloat(axis.CurPos, position);
            if (axis.EncPos != 0)
                SetFloat(axis.EncPos, position);
        }

        private void UpdateSensors()
        {
            uint slots = 0;
            for (int i = 0; i < m_Slots.Length; i++)
                if (m_Slots[i])
                    slots |= 1u << (23 - i);
            Set(Codes.SlotSensors, Codes.SlotPattern | slots);

            // the door reads open away from its closed end only with the cassette at its open-door
            // position, as the host opens it for the user (its simulator start opens the door with
            // the cassette elsewhere and then reads the barcodes behind a closed door)
            float closed = m_DoorClosedPosition ?? GetFloat(Codes.DoorLowMotionLimit);
            bool doorClosed = Math.Abs(GetFloat(Codes.Door.CurPos) - closed) < 1e-4
                || Math.Abs(GetFloat(Codes.Cassette.CurPos) - Codes.OpenDoorPos) > 1e-4;
            Set(Codes.DoorSensors, doorClosed ? Codes.DoorClosedBit : 0);
            Set(Codes.CassetteTabs, CassetteTabs(GetFloat(Codes.Cassette.CurPos)));
            Set(Codes.LoaderSensorWord, LoaderSensors(GetFloat(Codes.Loader.CurPos)));
            Set(Codes.SlowStageSensorWord, SlowStageSensors(GetFloat(Codes.SlowStage.CurPos)));
        }

        private void SetDaqMode(int mode, List<DataAtom> atoms)
        {
            m_Scanning = (mode == Codes.DaqScan);
            Set(Codes.FirstLineNumber, 0);
            Set(Codes.LastLineNumber, 0);
            if (mode == Codes.DaqCalibration)
            {
                int samples = (int)Get(Codes.NumCalibSamples);
                atoms.AddRange(Get(Codes.ISCStatus) == Codes.ISPMonitor ? MonitorData(samples)
                    : Get(Codes.ISCStatus) == Codes.ISPSDPattern ? SDPatternData(samples) : CalibrationData(samples));
                Set(Codes.DaqMode, (uint)Codes.DaqIdle);
            }
        }

        /// <summary>
        /// Calibration samples (4 x 14-bit: red high/low gain, green high/low gain): every ADC
        /// reads its offset plus the signal of the input switch position (none at the offset
        /// position, the reference voltage at the reference position, steps between the two at the
        /// switched position, else the PMT: its dark counts, plus the reference light while it is
        /// on, in proportion to the intensity it was switched on with, 0..65535) at its gain (low
        /// gain a quarter of high), with one count of noise.
        /// </summary>
        private IEnumerable<DataAtom> CalibrationData(int samples)
        {
            int position = (int)(Get(Codes.ISCStatus) & 0xFF);
            int signal = position == 1 ? 2500 : position == 2 ? 0 : 10;
            if (position > 2 && (Get(Codes.RLCStatus) & 0xFF) == 1)
                signal += (int)(10000L * Math.Min(Get(Codes.RLSLightIntensity), 65535u) / 65535);
            const int perAtom = 4096;
            int atomsLeft = (samples + perAtom - 1) / perAtom;
            for (int start = 0; start < samples; start += perAtom)
            {
                int n = Math.Min(perAtom, samples - start);
                byte[] payload = new byte[n * 8];
                for (int s = 0; s < n; s++)
                {
                    int noise = (start + s) % 3 - 1;
                    if (position == 4)
                    {
                        // the switched position: the input toggles between the offset and the
                        // reference every 512 samples, through the board's response (time constant
                        // 10 samples: a 10-90% rise of 0.5 us at 45 MHz)
                        int k = (start + s) % 1024;
                        signal = (int)(2500 * (k < 512 ? 1 - Math.Exp(-k / 10.0) : Math.Exp(-(k - 512) / 10.0)));
                    }
                    ushort[] sample = { (ushort)(Codes.AdcOffset + signal + noise), (ushort)(Codes.AdcOffset + signal / 4 + noise),
                                        (ushort)(Codes.AdcOffset + signal * 9 / 10 + noise), (ushort)(Codes.AdcOffset + signal * 9 / 40 + noise) };
                    for (int k = 0; k < 4; k++)
                        BitConverter.GetBytes(sample[k]).CopyTo(payload, s * 8 + k * 2);
                }
                yield return new DataAtom { Type = RawDataAtom, SubSequence = --atomsLeft, Payload = payload };
            }
        }

        /// <summary>
        /// Monitor-mode samples: each sample is one (code, value) pair of a board monitor word, the
        /// boards' words in turn over and over (one atom per 4096 samples).
        /// </summary>
        private IEnumerable<DataAtom> MonitorData(int samples)
        {
            List<KeyValuePair<int, uint>> words = new List<KeyValuePair<int, uint>>();
            foreach (Type board in Codes.MonitorBoards)
                foreach (string name in Enum.GetNames(board))
                {
                    var attrs = board.GetField(name).GetCustomAttributes(typeof(Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute), false);
                    int code = (int)Enum.Parse(board, name);
                    if (attrs.Length == 0 || (code & 0xC0) != 0x80 || ((Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute)attrs[0]).HighBitPos != 31)
                        continue;
                    uint word = 0;
                    for (int field = code; ; field++)
                    {
                        string fieldName = Enum.GetName(board, field);
                        var attr = (Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute)board.GetField(fieldName)
                            .GetCustomAttributes(typeof(Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute), false)[0];
                        int width = attr.HighBitPos - attr.LowBitPos + 1;
                        if (attr.DisplayScale != 0 && attr.Packing != Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.PackingType.BitField)
                        {
                            long raw = (long)Math.Round(MonitorReading(fieldName) / attr.DisplayScale + attr.DisplayOffset);
                            word |= (uint)((raw & (width == 32 ? 0xFFFFFFFFL : (1L << width) - 1)) << attr.LowBitPos);
                        }
                        if (attr.LowBitPos == 0)
                            break;
                    }
                    words.Add(new KeyValuePair<int, uint>(code, word));
                }

            const int perAtom = 4096;
            int atomsLeft = (samples + perAtom - 1) / perAtom;
            for (int start = 0; start < samples; start += perAtom)
            {
                int n = Math.Min(perAtom, samples - start);
                byte[] payload = new byte[n * 8];
                for (int s = 0; s < n; s++)
                {
                    KeyValuePair<int, uint> word = words[(start + s) % words.Count];
                    BitConverter.GetBytes(word.Key).CopyTo(payload, s * 8);
                    BitConverter.GetBytes(word.Value).CopyTo(payload, s * 8 + 4);
                }
                yield return new DataAtom { Type = RawDataAtom, SubSequence = --atomsLeft, Payload = payload };
            }
        }

        /// <summary>
        /// What a monitor channel reads: a supply rail its voltage as named (V5, V3_3, VN15, Ref2_5),
        /// a PMT supply's feedback the voltage the supply follows, the driver temperature the
        /// nominal temperature; grounds, drives and currents at rest and dark detectors 0.
        /// </summary>
        private double MonitorReading(string name)
        {
            if (name.EndsWith("PMTFeedbackGreen") || name.EndsWith("PMTFeedbackRed"))
                return GetFloat(Codes.PMTVoltages[name.EndsWith("Green") ? 0 : 1, 1]);
            if (name.EndsWith("_Temp"))
                return Codes.NominalTemperature;
            System.Text.RegularExpressions.Match rail = System.Text.RegularExpressions.Regex.Match(name, "_(V|Ref)([nN]?)([0-9]+)(?:_([0-9]+))?");
            if (!rail.Success)
                return 0;
            double volts = double.Parse(rail.Groups[3].Value + (rail.Groups[4].Success ? "." + rail.Groups[4].Value : ""), System.Globalization.CultureInfo.InvariantCulture);
            return rail.Groups[2].Value.Length > 0 ? -volts : volts;
        }

        /// <summary>
        /// The next n scan lines in one atom: per line magic, line number, direction, pixel count,
        /// then per pixel two laser power words and the red and green words (bit 31 clear = high
        /// gain, bits 30..24 sample count, bits 23..0 counts). The counts draw a grid of spots with the
        /// slide's datum marks and bar target (in a depth scan: the depth scan chip at the line's focus
        /// offset). A reverse line (odd, the host alternates from the first) comes in the order the fast
        /// stage passes its pixels: from the last pixel to the first.
        /// </summary>
        private DataAtom SendLines(int n)
        {
            int first = (int)Get(Codes.FirstLineNumber);
            int pixels = (int)Get(Codes.NumPixelsPerLine);
            int lineBytes = 16 + 12 * pixels;
            byte[] payload = new byte[n * lineBytes];
            for (int l = 0; l < n; l++)
            {
                int line = first + l;
                int o = l * lineBytes;
                BitConverter.GetBytes(0xFF331102u).CopyTo(payload, o);
                BitConverter.GetBytes((uint)line).CopyTo(payload, o + 4);
                BitConverter.GetBytes(line % 2 == 0 ? 1 : -1).CopyTo(payload, o + 8);
                BitConverter.GetBytes((uint)pixels).CopyTo(payload, o + 12);
                float depth = DepthScanOffset(line);
                double slow = SlowPosition(line), fast = FastPosition(0), step = FastPosition(1) - fast;
                for (int p = 0; p < pixels; p++)
                {
                    int q = o + 16 + 12 * (line % 2 == 0 ? p : pixels - 1 - p);
                    uint mark = DatumMarkPixel(slow, fast + p * step);
                    if (mark == 0)
                        mark = BarTargetPixel(slow, fast + p * step);
                    BitConverter.GetBytes(!float.IsNaN(depth) ? LayerPixel(depth) : mark != 0 ? mark : Pixel(line, p, 0)).CopyTo(payload, q + 4);
                    BitConverter.GetBytes(!float.IsNaN(depth) ? LayerPixel(depth) : mark != 0 ? mark : Pixel(line, p, 7)).CopyTo(payload, q + 8);
                }
            }
            Set(Codes.FirstLineNumber, (uint)(first + n));
            return new DataAtom { Type = LineDataAtom, SubSequence = 0, Payload = payload };
        }

        private static uint Pixel(int line, int pixel, int shift)
        {
            int dx = (pixel + shift) % 20 - 10, dy = (line + shift) % 20 - 10;
            uint counts = (uint)(200 + 50 * ((line / 20 + pixel / 20) % 8));
            if (dx * dx + dy * dy < 36)
                counts += 40000;
            return (1u << 24) | counts;
        }

        private static readonly double[] s_DatumMarksSlow = { 0.024, 0.044 };

        /// <summary>The slow stage position (m) of a scan line: the scan starts where the slow stage stands and steps by the increment distance.</summary>
        private double SlowPosition(int line)
        {
            return GetFloat(Codes.SlowStage.CurPos) + line * (double)GetFloat((int)Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.SlowStage.ScanModeParams.IncrementDistance);
        }

        /// <summary>The fast stage position (m) of a pixel of a line: from the low scan region edge, one pixel size per pixel.</summary>
        private double FastPosition(int pixel)
        {
            return GetFloat((int)Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.FastStage.ScanParams.LowScanRegionEdge)
                + pixel * (double)GetFloat((int)Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.FastStage.ScanParams.PixelSize);
        }

        /// <summary>
        /// The datum marks the slide carries, at fixed stage positions (m): 2.5 mm into the whole-slide
        /// region from its top left (scanner datum 20 mm / 7 mm plus the region's 1.5 mm / 1 mm), the
        /// second 20 mm further along the slow axis. Each is a ring mark: bright rings 100-200 um and
        /// 300-400 um from its centre on a clear disc of 450 um radius; the counts there, 0 off the marks.
        /// </summary>
        private static uint DatumMarkPixel(double slow, double fast)
        {
            const double MarkFast = 0.0105;
            foreach (double markSlow in s_DatumMarksSlow)
            {
                double r = Math.Sqrt((slow - markSlow) * (slow - markSlow) + (fast - MarkFast) * (fast - MarkFast));
                if (r < 450e-6)
                    return (1u << 24) | (uint)((r >= 100e-6 && r < 200e-6) || (r >= 300e-6 && r < 400e-6) ? 40200 : 200);
            }
            return 0;
        }

        /// <summary>
        /// The bar target the slide carries at the top left corner of the whole-slide region (21.5 mm /
        /// 8 mm, 2.5 mm before the first datum mark on each axis): bars 50 um wide at a 100 um pitch, the
        /// first bright, in two arms 2.2 mm long and 0.6 mm wide, one along each stage axis (its bars
        /// across it), meeting in L-shaped bars at the corner; the counts there, 0 off the target.
        /// </summary>
        private static uint BarTargetPixel(double slow, double fast)
        {
            double s = slow - 0.0215, f = fast - 0.008;
            if (s < 0 || f < 0 || Math.Min(s, f) >= 0.6e-3 || Math.Max(s, f) >= 2.2e-3)
                return 0;
            return (1u << 24) | (uint)((int)(Math.Max(s, f) / 50e-6) % 2 == 0 ? 40200 : 200);
        }

        /// <summary>
        /// In a depth scan (the autofocus scan parameter IsDepthScan set) the autofocus steps its
        /// focus offset from DepthScanStart by DepthScanInc every DepthScanLines scan lines and
        /// holds it at DepthScanStop: the offset (m) of the given line; NaN in an ordinary scan.
        /// </summary>
        private float DepthScanOffset(int line)
        {
            if (Get((int)Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus.ScanParams.IsDepthScan) != 1)
                return float.NaN;
            int lines = (int)Get((int)Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus.DepthScanParams.DepthScanLines);
            float start = GetFloat((int)Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus.DepthScanParams.DepthScanStart);
            float stop = GetFloat((int)Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus.DepthScanParams.DepthScanStop);
            float inc = GetFloat((int)Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus.DepthScanParams.DepthScanInc);
            return Math.Min(stop, start + (lines > 0 ? line / lines : 0) * inc);
        }

        /// <summary>
        /// The depth scan chip seen at a focus offset: a uniform fluorescent layer, LayerThickness
        /// thick and centred on the focal plane the autofocus holds, lights the part of the focal
        /// depth (FocalDepth) that lies inside it, over a background of 200 counts.
        /// </summary>
        private static uint LayerPixel(float offset)
        {
            const double LayerThickness = 50e-6, FocalDepth = 10e-6;
            double inside = Math.Min(offset + FocalDepth / 2, LayerThickness / 2) - Math.Max(offset - FocalDepth / 2, -LayerThickness / 2);
            return (1u << 24) | (uint)(200 + 20000 * Math.Max(0, inside) / FocalDepth);
        }

        /// <summary>
        /// The trace completes as soon as it is triggered; a dump sends the samples it took and
        /// returns the trace to idle.
        /// </summary>
        private void SetTraceMode(int mode, List<DataAtom> atoms)
        {
            AFTraceMode(mode);
            ScanTraceMode(mode);
            AxisTraceMode(mode);
            if (mode == Codes.TraceTriggered)
                Set(Codes.TraceMode, (uint)Codes.TraceComplete);
            else if (mode == Codes.TraceDump)
            {
                atoms.Add(TraceData(TracePre() + (int)Get(Codes.TracePostTrigger)));
                Set(Codes.TraceMode, (uint)Codes.TraceIdle);
            }
        }

        /// <summary>
        /// The trace data: per sample the pair (time-stamp result, sample number), then one pair
        /// (result, value) per traced channel; the autofocus's position and PSD channels follow its
        /// move or system identification (Focus.cs), the auto-loader axes' channels their moves
        /// (Moves.cs), the stages' channels a fast-stage scan (FastScan.cs), every other channel is a
        /// ramp of the sample number.
        /// </summary>
        private DataAtom TraceData(int samples)
        {
            int pairs = 1 + m_TraceResults.Count;
            byte[] payload = new byte[samples * pairs * 8];
            for (int s = 0; s < samples; s++)
            {
                int o = s * pairs * 8;
                BitConverter.GetBytes(Codes.TraceTimeStampResult).CopyTo(payload, o);
                BitConverter.GetBytes(s).CopyTo(payload, o + 4);
                for (int c = 0; c < m_TraceResults.Count; c++)
                {
                    int result = m_TraceResults[c];
                    BitConverter.GetBytes(result).CopyTo(payload, o + 8 * (c + 1));
                    float af;
                    byte[] value;
                    if (AFTraceValue(result, s, out af))
                        value = BitConverter.GetBytes(af);
                    else if (!AxisTraceValue(result, s, out value) && !ScanTraceValue(result, s, out value))
                        value = (result & 0xC0) == 0x40 ? BitConverter.GetBytes(s * 0.001f) : BitConverter.GetBytes(s);
                    value.CopyTo(payload, o + 8 * (c + 1) + 4);
                }
            }
            return new DataAtom { Type = TraceDataAtom, SubSequence = 0, Payload = payload };
        }

        /// <summary>
        /// The trace result of a trace channel, from the host lexicon (UtilLib): channel TC&lt;x&gt;
        /// of a TraceChannels enum is reported as TR&lt;x&gt; of the TraceResults enum beside it; 0
        /// for codes that are no trace channel.
        /// </summary>
        private static int TraceResultOf(int channel)
        {
            if (s_TraceResultOfChannel == null)
            {
                Dictionary<int, int> map = new Dictionary<int, int>();
                Assembly lexicon = typeof(Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute).Assembly;
                Type[] types;
                try { types = lexicon.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }   // WPF types do not load under Mono
                foreach (Type channels in types)
                {
                    Type results = channels != null && channels.IsEnum && channels.Name == "TraceChannels" ? lexicon.GetType(channels.Namespace + ".TraceResults") : null;
                    if (results == null)
                        continue;
                    foreach (string name in Enum.GetNames(channels))
                        if (name.StartsWith("TC") && Enum.IsDefined(results, "TR" + name.Substring(2)))
                            map[(int)Enum.Parse(channels, name)] = (int)Enum.Parse(results, "TR" + name.Substring(2));
                }
                s_TraceResultOfChannel = map;
            }
            int result;
            return s_TraceResultOfChannel.TryGetValue(channel, out result) ? result : 0;
        }

        /// <summary>The cassette calibration result: one increasing float position per slot.</summary>
        private DataAtom SlotPositions()
        {
            byte[] payload = new byte[8 * m_Slots.Length];
            for (int i = 0; i < m_Slots.Length; i++)
                BitConverter.GetBytes(Codes.Slot1Load + i * Codes.SlideToSlide).CopyTo(payload, 4 * i);
            return new DataAtom { Type = ByteDataAtom, SubSequence = 0, Payload = payload };
        }

        /// <summary>
        /// The barcode records of a scan of the cassette: one per slide with a readable label, at
        /// its slot's load position, then the end record with the count.
        /// </summary>
        private void ScanBarcodes()
        {
            m_BarcodeRecords.Clear();
            for (int i = 0; i < m_Slots.Length; i++)
                if (m_Slots[i] && !string.IsNullOrEmpty(m_Barcodes[i]))
                    m_BarcodeRecords.Enqueue(BarcodeRecord(m_Barcodes[i], Codes.Slot1Load + i * Codes.SlideToSlide, 0));
            Set(Codes.ScannedBarcodes, (uint)m_BarcodeRecords.Count);
            m_BarcodeRecords.Enqueue(BarcodeRecord(null, 0f, m_BarcodeRecords.Count));
        }

        /// <summary>
        /// The record of the slot at the cassette's position (its slide's label, also while the
        /// loader takes the slide out; an empty record when there is none).
        /// </summary>
        private DataAtom BarcodeAtCassette()
        {
            float cassette = GetFloat(Codes.Cassette.CurPos);
            for (int i = 0; i < m_Slots.Length; i++)
            {
                float load = Codes.Slot1Load + i * Codes.SlideToSlide;
                if (!string.IsNullOrEmpty(m_Barcodes[i]) && Math.Abs(cassette - load) < 0.5e-3f)
                    return BarcodeRecord(m_Barcodes[i], load, 0);
            }
            return BarcodeRecord(null, 0f, 0);
        }

        /// <summary>
        /// A barcode record: MaxBarcode words, one character each (zero ends the text), then the
        /// float position; the record that ends a read has position 0 and the count in word 0.
        /// </summary>
        private static DataAtom BarcodeRecord(string barcode, float position, int count)
        {
            byte[] payload = new byte[(Codes.MaxBarcode + 2) * 4];
            if (barcode == null)
                BitConverter.GetBytes(count).CopyTo(payload, 0);
            else
                for (int i = 0; i < barcode.Length && i < Codes.MaxBarcode; i++)
                    BitConverter.GetBytes((int)barcode[i]).CopyTo(payload, 4 * i);
            BitConverter.GetBytes(position).CopyTo(payload, 4 * Codes.MaxBarcode);
            return new DataAtom { Type = ByteDataAtom, SubSequence = 0, Payload = payload };
        }

        private void Set(int code, uint value) { m_Status[code] = value; }
        private uint Get(int code) { uint v; return m_Status.TryGetValue(code, out v) ? v : 0; }
        private void SetFloat(int code, float value) { Set(code, BitConverter.ToUInt32(BitConverter.GetBytes(value), 0)); }
        private float GetFloat(int code) { return BitConverter.ToSingle(BitConverter.GetBytes(Get(code)), 0); }
    }
}
