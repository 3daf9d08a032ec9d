/*
 * Sends single parameter values to the instrument. Each setter builds a command whose ID is the
 * parameter ID shifted right eight bits, adds the one value, and sends it through the inherited
 * command manager.
 */
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;


namespace Agilent.MicroArrayScanner.SubSysLib
{
    public class SimClass:SubSystem
    {
        public void SetFloatParam(int ParamID, double value)
        {
            Command Cmd = new Command(ParamID >> 8);
            // The double is narrowed to float, so any precision beyond single precision is lost
            // before sending.
            Cmd.AddParameter(ParamID, (float)value);
            m_CmdManager.Send(Cmd);
        }
        public void SetIntParam(int ParamID, int value)
        {
            Command Cmd = new Command(ParamID >> 8);
            Cmd.AddParameter(ParamID, value);
            m_CmdManager.Send(Cmd);
        }

        public override void Configure(Config cfg)
        {
        }

        public override SS GetID()
        {
            return SS.SSSimHostInterop;
        }

    }
}
