/*
 * Groups two int fields and two byte fields into one internal value type.
 */
namespace Agilent.MicroArrayScanner.DataProcLib
{
    internal struct CodeString
    {
        public int nextAsIndex;
        public int length;
        public byte value;
        public byte firstchar;
    }
}
