/*
 * Declares an internal class with no state and an empty constructor.
 */
namespace Agilent.MicroArrayScanner.SystemLib
{
    internal class ScannerActivity
    {
        public ScannerActivity()
        {
        }
    }
}
