/*
 * Groups the instrument's SubSystem codes in a nested namespace: package ids, lock-related host
 * errors, one warning and a set of info codes. The three code enums share one block, with info
 * starting 256 above the error base and warnings 512 above it.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Instrument
{
    namespace SubSystem
    {
        //*******************************************************
        // subsystem host debug packages
        public enum PC : int
        {
            PCHostErrorCodes = 66048,
            PCInfoCodes = 66049,
            PCWarningCodes = 66050
        }

        //*******************************************************
        // subsystem host error codes
        public enum Errs : int
        {
            /// <summary>
            /// LockedByDifferentThread is 16908289 and FailedStatusWait is 16908294.
            /// </summary>
            HostErrorCodesBase = 16908288,
            [LexiconAttribute(HostError = true)]
            LockedByDifferentThread,
            [LexiconAttribute(HostError = true)]
            ReleaseLockDifferentThread,
            [LexiconAttribute(HostError = true)]
            ReleaseLockReferenceCountZero,
            [LexiconAttribute(HostError = true)]
            CannotLockStatus,
            [LexiconAttribute(HostError = true)]
            FailedCheckLock,
            [LexiconAttribute(HostError = true)]
            FailedStatusWait
        }

        //*******************************************************
        // subsystem host warning codes
        public enum Warning : int
        {
            /// <summary>
            /// ResetLockAtSubsysInit, the only warning here, is therefore 16908801.
            /// </summary>
            WarningBase = 16908800,
            [LexiconAttribute(Warning = true)]
            ResetLockAtSubsysInit
        }

        //*******************************************************
        // subsystem host info codes
        public enum Info : int
        {
            /// <summary>
            /// Declared after Warning but numbered below it. SetLock is 16908545 and ReleaseLock is
            /// 16908547.
            /// </summary>
            InfoBase = 16908544,
            [LexiconAttribute(Info = true)]
            SetLock,
            [LexiconAttribute(Info = true)]
            SetLockLockedBySameThread,
            [LexiconAttribute(Info = true)]
            ReleaseLock
        }
    }
}
