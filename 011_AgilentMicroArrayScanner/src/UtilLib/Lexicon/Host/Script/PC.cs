/*
 * Group codes for script info and errors; no warning group is listed.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.Script //PC
{
    public enum PC
    { 
        PCInfo = 0x000C0500,
        PCError = 0x000C0501,
    };
}
