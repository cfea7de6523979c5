/*
 * Pressure units, numbered from 0, so InchesOfMercury is the default.
 */
namespace PRITEDEX.Freedom.Domain
{
    public enum PressureUnit
    {
        InchesOfMercury = 0,
        MillimetersOfMercury = 1,
        MilliBars = 2,
        StandardAtmosphere = 3,
        Bar = 4
    }
}
