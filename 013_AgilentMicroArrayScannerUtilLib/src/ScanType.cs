/*
 * Enumerates the kinds of scan, each with a Description label; the values run 0 to 6 in
 * declaration order, so inserting a member renumbers those after it.
 */
using System.ComponentModel;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public enum ScanType
    {
        [Description("Normal")]
        SCANTYPE_NORMAL,
        [Description("DatumFinding")]
        SCANTYPE_DATUMFINDING,
        [Description("DepthScan")]
        SCANTYPE_DEPTHSCAN,
        [Description("DetectionLimit")]
        SCANTYPE_DETECTIONLIMIT,
        [Description("LinearityJitter")]
        SCANTYPE_LINEARITYJITTER,
        [Description("Uniformity")]
        SCANTYPE_UNIFORMITY,
        [Description("Unsupported")]
        SCANTYPE_UNKNOWN,
    }
}
