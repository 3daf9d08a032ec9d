/*
 * Temperature alarm-limit codes for six sensors at offsets 1 to 6, counted from a base 0x100 above
 * the temperature warning base.
 */
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.SafetyLimits
{
    public enum TemperatureAlarmLimits
    {
        PathsBase = 0x0C140540,

        ALCassetteDriver = PathsBase + 1,
        ALArmDriver = PathsBase + 2,
        ALDoorDriver = PathsBase + 3,
        Laser = PathsBase + 4,
        Driver = PathsBase + 5,
        PMT = PathsBase + 6
    }
}
