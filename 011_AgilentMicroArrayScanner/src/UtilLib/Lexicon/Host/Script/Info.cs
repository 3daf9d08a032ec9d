/*
 * Script start, end and stop message codes at offsets 1 to 3.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.Script //Info
{
    public enum Info
    {
        InfoBase = 0x0C050000,
        StartScript = InfoBase + 0x01,
        EndScript = InfoBase + 0x02,
        StopScript = InfoBase + 0x03,
    }
}
