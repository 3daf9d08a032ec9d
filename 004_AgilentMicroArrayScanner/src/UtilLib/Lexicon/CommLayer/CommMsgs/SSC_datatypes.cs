/*
 * Numeric codes for the info and error messages of several host parts, grouped by namespace. In
 * each enum the members after the base count up by one from it, so CommMsgs
 * Errors.AlreadyConnected is 201981953 and ConnectTryTcp is 201981961. Each PC value equals its
 * matching base shifted right by eight bits, for example 0x0C0A0000 >> 8 = 0x000C0A00.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.CommLayer.CommMsgs
{
    public enum Info
    {
        InfoBase = 201982208, // = 0x0C0A0100
        StartingUp,
    }

    public enum Errors
    {
        ErrorsBase = 201981952, // = 0x0C0A0000
        /// <summary>
        /// Inserting or reordering members renumbers every member after the change, which alters
        /// the codes that BuildLogMsgs registers and the codes written to logs.
        /// </summary>
        [LexiconAttribute(HostError = true)]
        AlreadyConnected,
        [LexiconAttribute(HostError = true)]
        ConnectFailure,
        [LexiconAttribute(HostError = true)]
        SendException,
        [LexiconAttribute(HostError = true)]
        RecvException,
        [LexiconAttribute(HostError = true)]
        LostConnectionFailure,
        [LexiconAttribute(HostError = true)]
        UnknownConnectionFailure,
        [LexiconAttribute(HostError = true)]
        DisconnectError,
        [LexiconAttribute(HostError = true)]
        ConnectRetry,
        [LexiconAttribute(HostError = true)]
        ConnectTryTcp
    }

    public enum PC
    {
        PCInfo = 788993, // = 0x000C0A01
        PCErrors = 788992, // = 0x000C0A00

    }
}
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.CommandMgr
{
    public enum Info
    {
        InfoBase = 201916672, // = 0x0C090100
        [LexiconAttribute(Info = true)]
        CommandAccepted,
        [LexiconAttribute(Info = true)]
        Initializing,
    }

    public enum Errs
    {
        ErrorBase = 201916416, // = 0x0C090000
        [LexiconAttribute(HostError = true)]
        InitializationFailure,
        [LexiconAttribute(HostError = true)]
        SendNotAllowed,
        [LexiconAttribute(HostError = true)]
        CommandRejected,
        [LexiconAttribute(HostError = true)]
        ConnectionExceptionOnCmdSending,
        [LexiconAttribute(HostError = true)]
        CommandAckTimeOut
    }

    public enum PC
    {
        PCInfo = 788737, // = 0x000C0901
        PCErrors = 788736 // = 0x000C0900
    }
}

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.AtomHandler
{
    public enum Info
    {
        InfoBase = 201720064, // = 0x0C060100
        [LexiconAttribute(Info = true)]
        NetworkReadInit, 
        [LexiconAttribute(Info = true)]
        StatusUpdateFailed, // 201720066
        [LexiconAttribute(Info = true)]
        InvalidAtomType, // 201720067
        [LexiconAttribute(Info = true)]
        BufferNotInitialized, //201720068
        [LexiconAttribute(Info = true)]
        BufferNotLargeEnough // 201720069
    }

    public enum Errors
    {
        ErrBase = 201719808, // = 0x0C060000
        [LexiconAttribute(HostError = true)]
        FailedToStartAtomHandler, // 201719809
        [LexiconAttribute(HostError = true)]
        WatchdogCommandFailed, // 201719810
    }

    public enum PC
    {
        PCInfo = 787969, // = 0x000C0601
        PCErrors = 787968 // = 0x000C0600
    }
}

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.HWStatus
{
    public enum Errors
    {
        ErrorsBase = 201785344, // = 0x0C070000
        /// <summary>
        /// Thrown by HWTimeOut when status updates stop, and given its text in
        /// HWStatus.BuildLogMsgs.
        /// </summary>
        [LexiconAttribute(Info = true)]
        ConnectionTimedOut, // 201785345
        [LexiconAttribute(Info = true)]
        UnknownByteCode, // 201785346
    }
}
