/*
 * Units for fuel quantities: litres, and US or imperial gallons.
 */
namespace PRITEDEX.Freedom.Domain
{
    public enum FuelUnit
    {
        Liters = 1,
        GallonsUS = 2,
        GallonsIMP = 3
    }
}
