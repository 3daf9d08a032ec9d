/*
 * Defines the trace subsystem's host error codes and info codes as int enums numbered upward from
 * their bases. Most error members carry a HostError LexiconAttribute, while the Info members carry
 * no attribute at all.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Trace
{
    //*******************************************************
    // trace subsystem host error codes
    public enum Errs : int
	{
        HostErrorCodesBase = 2114063360,
        [LexiconAttribute(HostError = true)]
        PostTriggerTimeOut,
        [LexiconAttribute(HostError = true)]
        DumpUnexpectedModeChange,
        [LexiconAttribute(HostError = true)]
        CannotSetTraceParams,
        [LexiconAttribute(HostError = true)]
        TCValuesNotInts,
        [LexiconAttribute(HostError = true)]
        TCValuesNoFloats,
        [LexiconAttribute(HostError = true)]
        ByteCodeNotInLexicon,
        [LexiconAttribute(HostError = true)]
        ChannelNotTraced,
        /// <summary>
        /// Has no LexiconAttribute, yet still takes the next value in the sequence, 2114063368,
        /// because attributes play no part in numbering.
        /// </summary>
        DumpMethodTimedOutWaitOnTrace,
        [LexiconAttribute(HostError = true)]
        TraceColNotInTraceFile,
        [LexiconAttribute(HostError = true)]
        ModeChangeWhenNotConfigured,
        [LexiconAttribute(HostError = true)]
        IllegalModeChange,
         [LexiconAttribute(HostError = true)]
        TraceCompletionTimedOut
	}

	// subsystem host info codes
	public enum Info : int
	{
        InfoCodesBase = 2114063616,
		/// <summary>
		/// Starts at 2114063617 and runs to SetDiagnosticDACOffset at 2114063631; the Info base is
		/// 256 above the error base.
		/// </summary>
		SetDSPTraceParams,
		SetUpDiagnosticDACChannel,
		SetTraceChannelOn,
		SetTraceTriggerOn,
		SetAllErrorTraceTriggers,
		ChangeMode,
		TurnOffTraceChannel,
		TurnOffAllTraceChannels,
		ClearTraceFileOutputMap,
		SetTraceFileOutputMap,
		DumpingTrace,
		PreTriggerSizeTooLarge,
		PostTriggerSizeTooLarge,
		InitializeTraceBufferSize,
		SetDiagnosticDACOffset
	}
}
