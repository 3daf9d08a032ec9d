/*
 * Gives the JTag part of the DSP lexicon two code ranges, errors from 2114324224 and info from
 * 2114324480, with each member one above the last.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.JTag
{
    public enum Errs : int
	{
        ErrsBase = 2114324224,

        [LexiconAttribute(HostError = true)]
        JTagTransferDataTimeout,
        [LexiconAttribute(HostError = true)]
        JTagModeErr
    }
    // subsystem info codes
    public enum Info : int
    {
        /// <summary>
        /// Sits 256 above ErrsBase. EnterJTagMode is 2114324481 and ExitJTagMode is 2114324485,
        /// both well inside the int range.
        /// </summary>
        InfoCodesBase = 2114324480,
        [LexiconAttribute(Info = true)]
         EnterJTagMode,
        [LexiconAttribute(Info = true)]
         SelectedJTagDeviceUsercode,
        [LexiconAttribute(Info = true)]
         LoadJTagProgFile,
        [LexiconAttribute(Info = true)]
         TransferJTagProgFileData,
        [LexiconAttribute(Info = true)]
         ExitJTagMode
    };
}
