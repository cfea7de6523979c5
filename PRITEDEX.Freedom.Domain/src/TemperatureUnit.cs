/*
 * Temperature units, with Celsius as the zero default.
 */
namespace PRITEDEX.Freedom.Domain
{
    public enum TemperatureUnit
    {
        Celsius = 0,
        Fahrenheit = 1,
    }
}
