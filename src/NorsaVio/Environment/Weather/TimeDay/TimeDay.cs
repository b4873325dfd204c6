/*
 * Day phases numbered 1 to 4, so the default value 0 matches no member.
 */
namespace NorsaVio.Environment.Weather.TimeDay
{
    public enum TimeDay
    {
        Hight   = 1,
        Morning = 2,
        Day     = 3,
        Evening = 4
    }
}
