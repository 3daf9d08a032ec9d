/*
 * ParamsBase is PCParams shifted left 8 bits, and its members count up from 0x14010001.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.DSPSim.SimControl
{
    public enum PC
    {
        PCParams = 0x00140100,
   }

    public enum Params
    {
        ParamsBase = 0x14010000,
        TraceControl,
        DSPFileIndex
    }
}
