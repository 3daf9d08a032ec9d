/*
 * Ends the check-out sequence: Setup keeps only the script environment, and Run writes a banner to
 * the report and then closes the summary through the static HWTestLibSupport.CloseSummary.
 */
using Agilent.MicroArrayScanner.UtilLib;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon.ScannerLexicon;
using Agilent.MicroArrayScanner.SystemLib;

using Agilent.MicroArrayScanner.SubSysLib;


namespace Agilent.MicroArrayScanner.Script
   {
    public class CO7_ScanCheck_Z0_Finish
        {
        ScriptEnvironment Env;

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
            {
            Env = env;
            }

        public void Run()
            {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Scanner Check Out Test Z0: Finish.");
            Env.Report.WriteLine("-");

            HWTestLibSupport.CloseSummary();
            }
        }
    }
