/*
 * Script error codes counted from ErrorBase, one block 0x100 above the script info codes.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.Script //Errs
{
    public enum Errs
    {
        ErrorBase = 0x0C050100,
        RunFunctionMissing = ErrorBase + 0x01,
        SetupFunctionMissing = ErrorBase + 0x02,
        NoTypesInScript = ErrorBase + 0x03,
        ScriptException = ErrorBase + 0x04,
    };
}
