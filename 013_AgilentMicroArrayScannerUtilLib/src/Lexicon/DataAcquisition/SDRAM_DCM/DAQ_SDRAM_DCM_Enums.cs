/*
 * Gives the SDRAM DCM calibration group its PC code and three Cmd identifiers, reset, increment
 * and decrement, at offsets 1 to 3 from SDRamDCMBase; for example, SDRamDCMReset = 84214016 + 1 =
 * 84214017.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.SDRAM_DCM
{
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using DS = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.SDRAM_DCM;

    public enum PC
    {
        PCControlAndStatus = 328960,
        PCSDRamDcmCalibrate = DS.PC.PCControlAndStatus + 1,
    }

    public enum SDRamDcmCalibration
    {
        SDRamDCMBase = 84214016,

        [LexiconAttribute(Cmd = true)]
        SDRamDCMReset = DS.SDRamDcmCalibration.SDRamDCMBase + 1,

        [LexiconAttribute(Cmd = true)]
        SDRamDCMIncrement = DS.SDRamDcmCalibration.SDRamDCMBase + 2,

        [LexiconAttribute(Cmd = true)]
        SDRamDCMDecrement = DS.SDRamDcmCalibration.SDRamDCMBase + 3,
    }
}
