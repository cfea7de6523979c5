/*
 * Kinds of fuel; Null is 0, the enum's default value.
 */
namespace PRITEDEX.Freedom.Domain
{
    public enum FuelTypeUnit
    {
        Null = 0,
        Avgas = 1,
        Avtur = 2,
        Mogas = 3
    }
}
