/*
 * Defines the green-channel lexicon identifiers: a two-entry PC group list, the Flash entries
 * stored for this channel, and the PMT voltage command and status entries. Each enum numbers its
 * members as offsets from its own base, so TargetVoltage is 84017472 + 1 = 84017473.
 */
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Xml.Schema;
using DVS = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.GreenChannel;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.GreenChannel
{
    public enum PC
    {
        PCFlash = 328192,
        PCPMTVoltages = DVS.PC.PCFlash + 1,
    }

    public enum Flash
    {
        FlashBase = 84017216,

        /// <summary>
        /// FlashLevel sorts entries into Service, User, Mfg and Devel tiers. Preserve is set on
        /// five of the eleven entries: both Service entries and three of the four User entries.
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
        PMTVoltagesBaseFloat = 84017472,

        [LexiconAttribute(Cmd = true)]
        TargetVoltage = DVS.PMTVoltages.PMTVoltagesBaseFloat + 1,

        /// <summary>
        /// "{0:F2} V" prints two decimals, so 650.456 shows as "650.46 V". ActualVoltage is the
        /// only Status entry here; the other two are Cmd.
        /// </summary>
        [LexiconAttribute(Status = true, DisplayFormat = "{0:F2} V")]
        ActualVoltage = DVS.PMTVoltages.PMTVoltagesBaseFloat + 2,

        [LexiconAttribute(Cmd = true)]
        MaximumVoltage = DVS.PMTVoltages.PMTVoltagesBaseFloat + 3,
    }
}
