namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.StatusMonitor
{
    //*******************************************************
    // status monitor subsystem host error codes
    public enum Errs : int
    {
        /// <summary>
        /// These members carry no LexiconAttribute. UnknownFQName is 202375425 and NotStatusItem is
        /// 202375426.
        /// </summary>
        HostErrorCodesBase = 202375424,
        UnknownFQName,
        NotStatusItem
    }

    //*******************************************************
    // status monitor subsystem host debug packages
    public enum PC : int
    {
        /// <summary>
        /// The two package ids are consecutive.
        /// </summary>
        PCFlash = 790528,
        PCHostErrorCodes = 790529
    }
}
