namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity //ResultCodes
{
    public static class ActivityResult
    {
        /// <summary>
        /// Result of an instrument activity. Laid out like Workflow.WorkflowResult.ResultCodes under
        /// SS.SSActivityResult (0x901), so Success is 0x09010101. The codes are also the ids of the
        /// activity result log messages (Instrument.ActivityBaseBuildLogMsgs).
        /// </summary>
        public enum ResultCodes
        {
            ResultCodesBase = 0x09010100,
            Success = ResultCodesBase + 0x01,
            FailedToLockResources = ResultCodesBase + 0x02,
            SubSystemError = ResultCodesBase + 0x03,
            ActivityError = ResultCodesBase + 0x04,
            ActivityWarning = ResultCodesBase + 0x05,
            UnexpectedError = ResultCodesBase + 0x06,
            UserAbort = ResultCodesBase + 0x07,
        };
    }
}
