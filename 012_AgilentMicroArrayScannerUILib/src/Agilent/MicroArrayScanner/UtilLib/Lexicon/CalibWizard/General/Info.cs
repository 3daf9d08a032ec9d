namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.CalibWizard.General
{
    public enum Info
    {
        /// <summary>
        /// BeginWizard is 167837953 and EndWizard 167837955; append new members after these.
        /// </summary>
        InfoBase = 167837952,

        [Lexicon(Info = true)]
        BeginWizard,
        [Lexicon(Info = true)]
        WizardCanceled,
        [Lexicon(Info = true)]
        EndWizard,
        /// <summary>
        /// Reference light level and the PMT signal measured on one channel (PMT reference light
        /// calibration).
        /// </summary>
        [Lexicon(Info = true)]
        RefLightSetAndMeasured
    }
}
