namespace Agilent.MicroArrayScanner.UtilLib
{
    public partial class HWTestLibSupport
    {
        /// <summary>
        /// Result words of the reports and summaries ("Fail" is the word shown in red).
        /// </summary>
        public const string Pass = "Pass";
        public const string Fail = "Fail";

        /// <summary>
        /// Script results (Env.ScriptResult) of a passed or failed test.
        /// </summary>
        public string PASSED { get { return Pass; } }
        public string FAILED { get { return Fail; } }

        /// <summary>
        /// The kinds of system a test level stands for: the scanner with its slide loader, an
        /// extension system, or the scanner alone (no loader). Numbered as the test levels
        /// (Env.TestLevel 1, 2, 3) that select them.
        /// </summary>
        public enum SystemTypes
        {
            Standard = 1,
            Extension,
            ScannerOnly,
        }
    }
}
