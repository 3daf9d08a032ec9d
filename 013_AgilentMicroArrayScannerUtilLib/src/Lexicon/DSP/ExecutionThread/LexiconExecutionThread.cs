/*
 * Codes for the DSP execution thread. Two Status items marked EnumeratedStatusVal report the
 * thread's current method and its result. Two plural enums beside them hold the StatusVal codes
 * those items can take. Each code is its PC area number shifted left 8 bits plus a small index,
 * and the areas here run from 0x7e0501 to 0x7e0504. PC is a separate type in each namespace, so
 * the several PC enums do not clash.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.ExecutionThread
{
    public enum ExecutionResult                 // enumerated motor area; becomes st.eExecutionResult in code
    {
        /// <summary>
        /// 0x7e050300 is PCExecutionResult (0x7e0503) shifted left 8 bits, and the single status
        /// item sits at index 1.
        /// </summary>
        ExecutionResultBase = 0x7e050300,
        [Lexicon(Status = true, EnumeratedStatusVal = true)]    ExecutionResult = 0x7e050301,
    }

    public enum ExecutionResults                // values for eExecutionResult
    {
        /// <summary>
        /// Base matches PCExecutionResults (0x7e0504 &lt;&lt; 8); the three result codes follow at
        /// indexes 1 to 3, so ResultFailure is 0x7e050403.
        /// </summary>
        ExecutionResultsBase = 0x7e050400,
        [Lexicon(StatusVal = true)]                 ResultInProgress = 0x7e050401,
        [Lexicon(StatusVal = true)]                 ResultOK = 0x7e050402,
        [Lexicon(StatusVal = true)]                 ResultFailure = 0x7e050403,
    }

    public enum ExecutionThreadMethod        // enumerated motor area; becomes st.eCurrentState in code
    {
        /// <summary>
        /// 0x7e050100 is PCExecutionThreadMethod (0x7e0501) shifted left 8 bits.
        /// </summary>
        ExecutionThreadMethodBase = 0x7e050100,
        [Lexicon(Status = true, EnumeratedStatusVal = true)]    ExecutionThreadMethod = 0x7e050101,
    }

    public enum ExecutionThreadMethods              // values for eCurrentState
    {
        /// <summary>
        /// Every method code is 0x7e050200 plus an index, and the indexes run without gaps from
        /// 0x01 (Idle) to 0x15 (GetJTagCPLDUserCode).
        /// </summary>
        ExecutionThreadMethodsBase = 0x7e050200,
        [Lexicon(StatusVal = true)]              Idle = 0x7e050201,
        [Lexicon(StatusVal = true)]                             ResetADCDCM = 0x7e050202,
        [Lexicon(StatusVal = true)]                             IncrementADCDCM = 0x7e050203,
        [Lexicon(StatusVal = true)]                             DecrementADCDCM = 0x7e050204,
        [Lexicon(StatusVal = true)]                             AdjustADCPhase = 0x7e050205,
        [Lexicon(StatusVal = true)]                             SetRedPMTVoltage = 0x7e050206,
        [Lexicon(StatusVal = true)]                             SetGreenPMTVoltage = 0x7e050207,
        [Lexicon(StatusVal = true)]                             EnableRefLight = 0x7e050208,
        [Lexicon(StatusVal = true)]                             DisableRefLight = 0x7e050209,
        [Lexicon(StatusVal = true)]                             EnableADCFakeData = 0x7e05020a,
        [Lexicon(StatusVal = true)]                             DisableADCFakeData = 0x7e05020b,
        [Lexicon(StatusVal = true)]	                            CalibrateADCDCM = 0x7e05020c,
        [Lexicon(StatusVal = true)]	                            CalibrateSDRAMDCM = 0x7e05020d,
        [Lexicon(StatusVal = true)]	                            ResetSDRAMDCM = 0x7e05020e,
        [Lexicon(StatusVal = true)]	                            IncrementSDRAMDCM = 0x7e05020f,
        [Lexicon(StatusVal = true)]	                            DecrementSDRAMDCM = 0x7e050210,
        [Lexicon(StatusVal = true)]                             AssembleCassetteDataAtom = 0x7e050211,
		[Lexicon(StatusVal = true)]                             SendCassetteDataAtom = 0x7e050212,
		[Lexicon(StatusVal = true)]                             SendDisplayStringAtom = 0x7e050213,
        [Lexicon(StatusVal = true)]                             SendJTagBlock = 0x7e050214,
        [Lexicon(StatusVal = true)]                             GetJTagCPLDUserCode = 0x7e050215,
    }

    public enum PC
    {
        /// <summary>
        /// Members after the first count up by one from 0x7e0500, so PCExecutionThreadMethods is
        /// 0x7e0502, which shifted left 8 bits gives ExecutionThreadMethodsBase.
        /// </summary>
        PCExecutionThread = 0x7e0500,
        PCExecutionThreadMethod,
        PCExecutionThreadMethods,
        PCExecutionResult,
        PCExecutionResults,
    }
}
