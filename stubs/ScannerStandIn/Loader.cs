// Part of ScannerStandIn, the stand-in for the scanner instrument's TCP scan server (see Program.cs):
// the loader's and the slow stage's position sensors, moves to a sensor, and the slide the loader
// carries between a cassette slot and the stage.
using System;

namespace ScannerStandIn
{
    internal partial class Machine
    {
        // the slide on the stage (its barcode label, or null), if any
        private bool m_SlideOnStage;
        private string m_StageBarcode;

        /// <summary>
        /// The loader's sensor word: each sensor sees the loader's flag within 3 mm of its position
        /// (the shipped loader positions Park, ReadyToEject, LoadComplete and, in the cassette,
        /// ReadyToLoad; the park sensor also below Park).
        /// </summary>
        private static uint LoaderSensors(float loader)
        {
            uint bits = 0;
            if (loader < Codes.LoaderPark + Codes.SensorWindow)
                bits |= Codes.LoaderParkBit;
            if (Math.Abs(loader - Codes.LoaderReadyToEject) < Codes.SensorWindow)
                bits |= Codes.LoaderReadyToEjectBit;
            if (Math.Abs(loader - Codes.LoaderLoadComplete) < Codes.SensorWindow)
                bits |= Codes.LoaderLoadCompleteBit;
            if (Math.Abs(loader - Codes.LoaderReadyToLoad) < Codes.SensorWindow)
                bits |= Codes.LoaderInCassetteBit;
            return bits;
        }

        /// <summary>The slow stage's sensor word: at load within 3 mm of its CassetteLoad position (no slide ever sticks half way).</summary>
        private static uint SlowStageSensors(float stage)
        {
            return Math.Abs(stage - Codes.SlowStageCassetteLoad) < Codes.SensorWindow ? Codes.SSAtLoadBit : 0;
        }

        /// <summary>The slot whose tab the back tab sensor sees at the cassette's position (its load position), else -1.</summary>
        private int SlotAtCassette()
        {
            float cassette = GetFloat(Codes.Cassette.CurPos);
            int slot = (int)Math.Round((cassette - Codes.Slot1Load) / Codes.SlideToSlide);
            return slot >= 0 && slot < m_Slots.Length && (CassetteTabs(cassette) & Codes.BackTabBit) != 0 ? slot : -1;
        }

        /// <summary>
        /// The loader moved: its finger, in the cassette at ReadyToLoad, pulls the slide of the slot
        /// at the cassette's load position onto the stage as it leaves the cassette; a slide on the
        /// stage is pushed into the empty slot at the load position as the loader enters it.
        /// </summary>
        private void LoaderMoved(float from, float to)
        {
            float edge = Codes.LoaderReadyToLoad - Codes.SensorWindow;
            int slot = SlotAtCassette();
            if (slot < 0)
                return;
            if (!m_SlideOnStage && m_Slots[slot] && (LoaderSensors(from) & Codes.LoaderInCassetteBit) != 0 && to < edge)
            {
                m_Slots[slot] = false;
                m_SlideOnStage = true;
                m_StageBarcode = m_Barcodes[slot];
                m_Barcodes[slot] = null;
            }
            else if (m_SlideOnStage && !m_Slots[slot] && from < edge && to >= edge)
            {
                m_Slots[slot] = true;
                m_SlideOnStage = false;
                m_Barcodes[slot] = m_StageBarcode;
            }
        }

        /// <summary>
        /// A move to a sensor: the axis runs in the direction the host set (1 up, 0 down) until the
        /// sensor reads the state it set, else from its limit back the other way; it stops there,
        /// holding. Sensor words hold the sensors' bits from 31 down in code order.
        /// </summary>
        private void MoveToSensor(Axis axis)
        {
            float low = GetFloat(axis.High + 1), high = GetFloat(axis.High);
            int sensor = (int)Get(axis.Sensor);
            int word = (sensor & ~0x3F) + 1;
            uint bit = 1u << (32 - (sensor & 0x3F)), state = Get(axis.Sensor + 2) != 0 ? bit : 0;
            float from = GetFloat(axis.CurPos);
            int dir = Get(axis.Sensor + 1) != 0 ? 1 : -1;
            for (int pass = 0; pass < 2; pass++, dir = -dir)
                for (int step = 0; from + dir * step * 1e-4f >= low && from + dir * step * 1e-4f <= high; step++)
                {
                    SetPosition(axis, from + dir * step * 1e-4f);
                    UpdateSensors();
                    if ((Get(word) & bit) == state)
                    {
                        pass = 2;
                        break;
                    }
                }
            Set(axis.Mode, (uint)axis.Hold);
            if (axis == Codes.Loader)
                LoaderMoved(from, GetFloat(axis.CurPos));
        }
    }
}
