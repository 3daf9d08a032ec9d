/*
 * Usage counter codes at offsets 1 to 7 from PathsBase: lifetime totals, counts since last PM,
 * that PM's date, and hours for each laser.
 */
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.UsageTracking
{
    public enum UsageParams
    {
        PathsBase = 0x0C150140,

        TotalScanHours = PathsBase + 1,
        TotalNoOfScans = PathsBase + 2,
		ScanHoursSinceLastPM = PathsBase + 3,
        NoOfScansSinceLastPM = PathsBase + 4,
        DateOfLastPM = PathsBase + 5,
        HoursOfRedLaserUsage = PathsBase + 6,
        HoursOfGreenLaserUsage = PathsBase + 7,
    }
}
