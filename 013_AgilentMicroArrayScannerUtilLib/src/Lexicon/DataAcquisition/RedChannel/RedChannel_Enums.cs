/*
 * Defines the red-channel lexicon identifiers, with the same members, flags and offsets as the
 * GreenChannel namespace but from different bases. A PC group list is followed by Flash entries
 * and PMT voltage entries, each counted up from its own base. For example, ReferenceLightSignal is
 * 84082752 + 1 = 84082753.
 */
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Xml.Schema;
using DVS = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.RedChannel;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.RedChannel
{
    public enum PC
    {
        PCFlash = 328448,
        PCPMTVoltages = DVS.PC.PCFlash + 1,
    }

    public enum Flash
    {
        FlashBase = 84082752,

        /// <summary>
        /// Mfg and Devel entries never set Preserve. Among the Service and User entries,
        /// CalibrationError is the only one that leaves it unset.
        /// </summary>
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Service, Preserve = true)]
        ReferenceLightSignal = DVS.Flash.FlashBase + 1,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.User, Preserve = true)]
        LastGoodVoltage = DVS.Flash.FlashBase + 2,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Service, Preserve = true)]
        LastCalibratedVoltage = DVS.Flash.FlashBase + 3,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Mfg)]
        MfgDefaultVoltage = DVS.Flash.FlashBase + 4,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Mfg)]
        TargetFUPerNanoWt = DVS.Flash.FlashBase + 5,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Mfg)]
        ActualFUPerNanoWt = DVS.Flash.FlashBase + 6,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.User)]
        CalibrationError = DVS.Flash.FlashBase + 7,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.User, Preserve = true)]
        HasBeenCalibrated = DVS.Flash.FlashBase + 8,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.User, Preserve = true)]
        PMTMultiplierFactor = DVS.Flash.FlashBase + 9,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        MaxPMTMultiplierFactor = DVS.Flash.FlashBase + 10,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        MinPMTMultiplierFactor = DVS.Flash.FlashBase + 11,
    }

    public enum PMTVoltages
    {
        /// <summary>
        /// DVS aliases this red-channel namespace, so DVS.PMTVoltages here is the red enum and its
        /// values run 84083009 to 84083011. The format "{0:F2} V" shows 1.5 as "1.50 V".
        /// </summary>
        PMTVoltagesBaseFloat = 84083008,

        [LexiconAttribute(Cmd = true)]
        TargetVoltage = DVS.PMTVoltages.PMTVoltagesBaseFloat + 1,

        [LexiconAttribute(Status = true, DisplayFormat = "{0:F2} V")]
        ActualVoltage = DVS.PMTVoltages.PMTVoltagesBaseFloat + 2,

        [LexiconAttribute(Cmd = true)]
        MaximumVoltage = DVS.PMTVoltages.PMTVoltagesBaseFloat + 3,
    }
}
