/*
 * Weather kinds, with Sunny as 0, which is the default value.
 */
namespace NorsaVio.Environment.Weather
{
    public enum Weather
    {
        Sunny = 0,
        Rain  = 1,
        Snow  = 2,
    }
}
