/*
 * Assigns identifiers for ADC status values and for the DCM calibration commands, in the same
 * base-plus-offset scheme under a PC group list. AdcStatus holds scalar readings with display
 * formats. From AcquisitionStatusBase onward it has one entry per bit range of a 32-bit status
 * word. Entries with Bit packing also set Status, while entries with Null packing set no Status
 * flag. AdcDcmCalibration lists four entries, each flagged Cmd.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ_ADC
{
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using DQA = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ_ADC;

    public enum PC
    {
        PCADCControlAndStatus = 328704,
        PCAdcStatus = DQA.PC.PCADCControlAndStatus + 1,
        PCAdcDcmCalibrate = DQA.PC.PCADCControlAndStatus + 2,

        PCDAQStatusRegister = DQA.PC.PCADCControlAndStatus + 3,
    }

    public enum AdcStatus
    {
        AdcDcmBase = 84148481,

        [LexiconAttribute(Status = true, DisplayFormat = "{0}", DisplayScale = 1)]
        DCMIndex = DQA.AdcStatus.AdcDcmBase + 1,

        /// FROM DAQStatusRegisters
        [LexiconAttribute(Status = true, DisplayFormat = "{0:X5}")]
        ADCFrameChannel = DQA.AdcStatus.AdcDcmBase + 2,

        [LexiconAttribute(Status = true, DisplayFormat = "{0}", DisplayScale = 1)]
        SDRamDCMIndex = DQA.AdcStatus.AdcDcmBase + 3,

        /// <summary>
        /// The four Red and Green entries share the format "{0} 16-bit ADC Counts" and a
        /// DisplayScale of 4. The index entries above use a DisplayScale of 1.
        /// </summary>
        [LexiconAttribute(Status = true, DisplayFormat = "{0} 16-bit ADC Counts", DisplayScale = 4)]
        RedLow = DQA.AdcStatus.AdcDcmBase + 4,

        [LexiconAttribute(Status = true, DisplayFormat = "{0} 16-bit ADC Counts", DisplayScale = 4)]
        RedHigh = DQA.AdcStatus.AdcDcmBase + 5,

        [LexiconAttribute(Status = true, DisplayFormat = "{0} 16-bit ADC Counts", DisplayScale = 4)]
        GreenLow = DQA.AdcStatus.AdcDcmBase + 6,

        [LexiconAttribute(Status = true, DisplayFormat = "{0} 16-bit ADC Counts", DisplayScale = 4)]
        GreenHigh = DQA.AdcStatus.AdcDcmBase + 7,


        /// FROM DAQStatusRegisters
        AcquisitionStatusBase = DQA.AdcStatus.AdcDcmBase + 639,
        
        /// <summary>
        /// The Bits values from here down are 31:18, then single bits 17 to 0, so together they
        /// cover every bit of the status word once. From offset 641 on, the bit equals 658 minus
        /// the offset: AdcPhaseError at +650 has bit 658 − 650 = 8.
        /// </summary>
        [LexiconAttribute(Packing = LexiconAttribute.PackingType.Null, Bits = "31:18")]
        AcquisitionStatusRegisterNUB = DQA.AdcStatus.AdcDcmBase + 640,

        /// <summary>
        /// This is the only entry that also sets StartingBit, which here equals its single bit, 17.
        /// </summary>
        [LexiconAttribute(Status = true, Packing = LexiconAttribute.PackingType.Bit, Bits = "17", StartingBit = 17)]
        SDRamDcmLockedAndReady = DQA.AdcStatus.AdcDcmBase + 641,

        [LexiconAttribute(Packing = LexiconAttribute.PackingType.Null, Bits = "16")]
        SDRamDcmReady = DQA.AdcStatus.AdcDcmBase + 642,

        [LexiconAttribute(Status = true, Packing = LexiconAttribute.PackingType.Bit, Bits = "15")]
        AcquisitionRunning = DQA.AdcStatus.AdcDcmBase + 643,

        [LexiconAttribute(Packing = LexiconAttribute.PackingType.Null, Bits = "14")]
        PixelClockEnabled = DQA.AdcStatus.AdcDcmBase + 644,

        [LexiconAttribute(Status = true, Packing = LexiconAttribute.PackingType.Bit, Bits = "13")]
        OutputFifoUnderflow = DQA.AdcStatus.AdcDcmBase + 645,

        [LexiconAttribute(Packing = LexiconAttribute.PackingType.Null, Bits = "12")]
        PmtSpiBusy = DQA.AdcStatus.AdcDcmBase + 646,

        [LexiconAttribute(Packing = LexiconAttribute.PackingType.Null, Bits = "11")]
        SDRamUp = DQA.AdcStatus.AdcDcmBase + 647,

        [LexiconAttribute(Status = true, Packing = LexiconAttribute.PackingType.Bit, Bits = "10")]
        LengthError = DQA.AdcStatus.AdcDcmBase + 648,

        [LexiconAttribute(Status = true, Packing = LexiconAttribute.PackingType.Bit, Bits = "9")]
        FeederFifoOverflow = DQA.AdcStatus.AdcDcmBase + 649,

        [LexiconAttribute(Status = true, Packing = LexiconAttribute.PackingType.Bit, Bits = "8")]
        AdcPhaseError = DQA.AdcStatus.AdcDcmBase + 650,

        [LexiconAttribute(Packing = LexiconAttribute.PackingType.Null, Bits = "7")]
        AdcPhaseOk = DQA.AdcStatus.AdcDcmBase + 651,

        [LexiconAttribute(Status = true, Packing = LexiconAttribute.PackingType.Bit, Bits = "6")]
        AdcDcmLockedAndReady = DQA.AdcStatus.AdcDcmBase + 652,

        [LexiconAttribute(Packing = LexiconAttribute.PackingType.Null, Bits = "5")]
        AdcDcmReady = DQA.AdcStatus.AdcDcmBase + 653,

        /// FROM DAQStatus Register
        [LexiconAttribute(Packing = LexiconAttribute.PackingType.Null, Bits = "4")]
        ServoLoopError = DQA.AdcStatus.AdcDcmBase + 654,
        /// <summary>
        /// The lowest bits, 3 down to 0, are Null-packed with no Status flag, like bit 4 and the
        /// other Null entries above.
        /// </summary>
        [LexiconAttribute(Packing = LexiconAttribute.PackingType.Null, Bits = "3")]
        PixClkError = DQA.AdcStatus.AdcDcmBase + 655,
        [LexiconAttribute(Packing = LexiconAttribute.PackingType.Null, Bits = "2")]
        FSEncoderError = DQA.AdcStatus.AdcDcmBase + 656,
        [LexiconAttribute(Packing = LexiconAttribute.PackingType.Null, Bits = "1")]
        AFEncoderError = DQA.AdcStatus.AdcDcmBase + 657,
        [LexiconAttribute(Packing = LexiconAttribute.PackingType.Null, Bits = "0")]
        SSEncoderError = DQA.AdcStatus.AdcDcmBase + 658,
    }

    /// <summary>
    /// Each DCM action is its own Cmd entry rather than a CmdVal value of one command. Stepping up
    /// and stepping down are therefore separate identifiers, at base + 2 and base + 3.
    /// </summary>
    public enum AdcDcmCalibration
    {
        DCMBase = 84148736,

        [LexiconAttribute(Cmd = true)]
        DCMReset = DQA.AdcDcmCalibration.DCMBase + 1,

        [LexiconAttribute(Cmd = true)]
        DCMIncrement = DQA.AdcDcmCalibration.DCMBase + 2,

        [LexiconAttribute(Cmd = true)]
        DCMDecrement = DQA.AdcDcmCalibration.DCMBase + 3,

        [LexiconAttribute(Cmd = true)]
        ADCAdjustPhase = DQA.AdcDcmCalibration.DCMBase + 4,
    }
}
