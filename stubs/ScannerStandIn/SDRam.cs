// Part of ScannerStandIn, the stand-in for the scanner instrument's TCP scan server (see Program.cs):
// the DAQ's SDRAM input clock and ADC sampling clock (their DCMs), the SDRAM test pattern the DAQ
// reads through the one and the ADC words it reads through the other.
using System;
using System.Collections.Generic;
using DcmCmd = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.SDRAM_DCM.SDRamDcmCalibration;
using AdcCmd = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ_ADC.AdcDcmCalibration;
using DcmStatus = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ_ADC.AdcStatus;

namespace ScannerStandIn
{
    internal partial class Machine
    {
        // Each DCM shifts its clock by 1/256 of its period per increment or decrement and holds
        // lock up to half a period either way of its reset phase. The SDRAM words are valid for
        // 100 of the 256 steps of a period, from 30 steps before the reset phase to 70 steps after
        // it. The ADC's serial bits come two per clock period (128 steps a bit) and read clean
        // within 50 steps of a bit's centre, 14 steps after the reset phase.
        private const int DcmPhaseRange = 128, EyeOpens = -30, EyeCloses = 70;
        private const int AdcBitSteps = 128, AdcEyeCentre = 14, AdcEyeHalf = 50;
        private const uint DcmLockedAndReady = 3u << 16;    // status bits 17 (locked and ready) and 16 (ready)
        private const uint AdcDcmLockedAndDone = 3u << 5;   // status bits 6 (locked and ready) and 5 (ready: step done)
        // the ADC's frame clock (high for 7 of the 14 bits of a word) and its word-toggle test pattern
        private const uint AdcFrame = 0x3F80, AdcWordToggle = 0x2AAA;

        private int m_DcmPhase, m_AdcPhase;
        private int m_AdcSlip = new Random().Next(7);       // the ADC words' alignment (in clock periods) since power-up
        private uint m_SDPattern = 1;
        private readonly Random m_Metastable = new Random();

        /// <summary>
        /// A DCM reset returns its clock to the reset phase; an increment or decrement shifts it one
        /// step. An ADC phase adjustment slips the ADC words' alignment by one clock period (two bits).
        /// </summary>
        private void DcmCommand(int id)
        {
            if (id == (int)DcmCmd.SDRamDCMReset)
                m_DcmPhase = 0;
            else if (id == (int)DcmCmd.SDRamDCMIncrement)
                m_DcmPhase++;
            else if (id == (int)DcmCmd.SDRamDCMDecrement)
                m_DcmPhase--;
            else if (id == (int)AdcCmd.DCMReset)
                m_AdcPhase = 0;
            else if (id == (int)AdcCmd.DCMIncrement)
                m_AdcPhase++;
            else if (id == (int)AdcCmd.DCMDecrement)
                m_AdcPhase--;
            else if (id == (int)AdcCmd.ADCAdjustPhase)
                m_AdcSlip = (m_AdcSlip + 1) % 7;
            UpdateDcms();
        }

        /// <summary>
        /// The DAQ's acquisition status register (both DCMs' lock bits, read by the host under each
        /// DCM's code), the DCMs' phases and the ADC words read at the ADC clock's phase: the frame,
        /// and per channel the word-toggle pattern at that input switch position, else the offset.
        /// </summary>
        private void UpdateDcms()
        {
            uint register = (Math.Abs(m_DcmPhase) <= DcmPhaseRange ? DcmLockedAndReady : 0)
                | (Math.Abs(m_AdcPhase) <= DcmPhaseRange ? AdcDcmLockedAndDone : 0);
            Set((int)DcmStatus.SDRamDcmLockedAndReady, register);
            Set((int)DcmStatus.AdcDcmLockedAndReady, register);
            Set((int)DcmStatus.SDRamDCMIndex, (uint)m_DcmPhase);
            Set((int)DcmStatus.DCMIndex, (uint)m_AdcPhase);
            Set((int)DcmStatus.ADCFrameChannel, AdcRead(AdcFrame));
            uint word = Get(Codes.ISCStatus) == Codes.ISPADCWordToggle ? AdcWordToggle : Codes.AdcOffset;
            for (DcmStatus channel = DcmStatus.RedLow; channel <= DcmStatus.GreenHigh; channel++)
                Set((int)channel, AdcRead(word));
        }

        /// <summary>
        /// A 14-bit ADC word as the DAQ reads it: rotated by the words' alignment and by the bits
        /// the sampling clock is shifted by; near the edge of a bit, the bits that differ from the
        /// neighbouring bit's reading are caught mid-transition and read at random.
        /// </summary>
        private uint AdcRead(uint word)
        {
            int x = m_AdcPhase - AdcEyeCentre, bit = (int)Math.Floor((x + AdcBitSteps / 2.0) / AdcBitSteps), d = x - bit * AdcBitSteps;
            uint read = Rotate14(word, 2 * m_AdcSlip + bit), other = Rotate14(word, 2 * m_AdcSlip + bit + Math.Sign(d));
            return Math.Abs(d) <= AdcEyeHalf ? read : read ^ ((read ^ other) & (uint)m_Metastable.Next());
        }

        private static uint Rotate14(uint word, int bits)
        {
            bits = (bits % 14 + 14) % 14;
            return ((word >> bits) | (word << (14 - bits))) & 0x3FFF;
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
