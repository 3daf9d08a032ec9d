/*
 * Holds a scanner's IP address, gateway and subnet mask as plain strings.
 */
namespace Agilent.MicroArrayScanner.UtilLib
{
    public class ScannerIPInfoClass
    {
        public string IpAddress { get; set; }        
        public string Gateway { get; set; }
        public string SubnetMask { get; set; }
    }
}
