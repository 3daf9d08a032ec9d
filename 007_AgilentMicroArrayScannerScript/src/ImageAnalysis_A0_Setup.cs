/*
 * Starts an image analysis session: Setup builds the report support object from the instrument's
 * serial number, make and model, and Run opens the summary under the ImageAnalysis name with the
 * session's test level.
 */
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class ImageAnalysis_A0_Setup
    {
        private ScriptEnvironment Env;
        private Instrument Instr;
        HWTestLibSupport HTLS;

        /// <summary>
        /// Setup the test
        /// </summary>
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;

            Instr = scannerMgr.Instrument;

            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        /// <summary>
        /// Run the scanner test
        /// </summary>
        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Scanner Check Out Test A0: Setup.");
            Env.Report.WriteLine("-");

            HTLS.SetupSummary("ImageAnalysis", "Image Analysis test", Env.TestLevel);
        }
    }
}
