/*
 * Numbers scripted-testing progress messages upward from InfoBase, as 184615169 to 184615172. The
 * Lexicon attribute marks each of them as info, and the blank lines do not shift the values.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.ScriptedTesting.General
{
    public enum Info
    {
        InfoBase = 184615168,


        [Lexicon(Info = true)]
        BeginScriptedTesting,
        [Lexicon(Info = true)]
        ScriptedTestingCanceling,
        [Lexicon(Info = true)]
        ScriptedTestingCanceled,
        [Lexicon(Info = true)]
        EndScriptedTesting
    }
}
