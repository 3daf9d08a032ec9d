/*
 * Lists the states a scan can be in, each tagged with a readable Description label; the values run
 * 0 to 5 in declaration order.
 */
using System.ComponentModel;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public enum ScanStateType
    {
        [Description("Unavailable")]
        SCAN_NOT_SCANNED,
        [Description("Scanned")]
        SCAN_SCANNED,
        [Description("Collating")]
        SCAN_COLLATING,
        [Description("Collated")]
        SCAN_COLLATED,
        [Description("Submitted")]
        SCAN_SUBMITTED,
        [Description("ERROR")]
        SCAN_ERROR,
    }
}
