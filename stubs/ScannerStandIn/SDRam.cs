// Part of ScannerStandIn, the stand-in for the scanner instrument's TCP scan server (see Program.cs):
// the DAQ's SDRAM input clock (its DCM) and the SDRAM test pattern the DAQ reads through it.
using System;
using System.Collections.Generic;
using DcmCmd = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.SDRAM_DCM.SDRamDcmCalibration;
using DcmStatus = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ_ADC.AdcStatus;

namespace ScannerStandIn
{
    internal partial class Machine
    {
        // The DCM shifts the SDRAM sampling clock by 1/256 of its period per increment or decrement
        // and holds lock up to half a period either way of its reset phase. The SDRAM words are
        // valid for 100 of the 256 steps of a period, from 30 steps before the reset phase to 70
        // steps after it.
        private const int DcmPhaseRange = 128, EyeOpens = -30, EyeCloses = 70;
        private const uint DcmLockedAndReady = 3u << 16;    // status bits 17 (locked and ready) and 16 (ready)

        private int m_DcmPhase;
        private uint m_SDPattern = 1;
        private readonly Random m_Metastable = new Random();

        /// <summary>A DCM reset returns the clock to its reset phase; an increment or decrement shifts it one step.</summary>
        private void DcmCommand(int id)
        {
            if (id == (int)DcmCmd.SDRamDCMReset)
                SetDcmPhase(0);
            else if (id == (int)DcmCmd.SDRamDCMIncrement)
                SetDcmPhase(m_DcmPhase + 1);
            else if (id == (int)DcmCmd.SDRamDCMDecrement)
                SetDcmPhase(m_DcmPhase - 1);
        }

        private void SetDcmPhase(int phase)
        {
            m_DcmPhase = phase;
            Set((int)DcmStatus.SDRamDcmLockedAndReady, Math.Abs(phase) <= DcmPhaseRange ? DcmLockedAndReady : 0);
        }

        /// <summary>
        /// The SDRAM pattern as the DAQ reads it (two words per calibration sample): the pattern
        /// generator's words in turn, each the last shifted left with bit 30 XOR bit 27 inverted
        /// fed in. Sampled outside the words' valid window, the bits that change from one word to
        /// the next are caught mid-transition and read at random.
        /// </summary>
        private IEnumerable<DataAtom> SDPatternData(int samples)
        {
            bool valid = m_DcmPhase >= EyeOpens && m_DcmPhase <= EyeCloses;
            const int perAtom = 4096;
            int atomsLeft = (samples + perAtom - 1) / perAtom;
            for (int start = 0; start < samples; start += perAtom)
            {
                int n = Math.Min(perAtom, samples - start);
                byte[] payload = new byte[n * 8];
                for (int w = 0; w < 2 * n; w++)
                {
                    uint next = (m_SDPattern << 1) | (((m_SDPattern >> 30) ^ (m_SDPattern >> 27) ^ 1) & 1);
                    uint read = valid ? next : next ^ ((next ^ m_SDPattern) & (uint)m_Metastable.Next());
                    m_SDPattern = next;
                    BitConverter.GetBytes(read).CopyTo(payload, w * 4);
                }
                yield return new DataAtom { Type = RawDataAtom, SubSequence = --atomsLeft, Payload = payload };
            }
        }
    }
}
