/*
 * Units that Volume converts between; MetersCubed carries ExcludeOption.
 */
namespace PRITEDEX.Freedom.Domain
{
    public enum VolumeUnit
    {
        Litres = 1,
        USGallons = 2,
        ImperialGallons = 3,
        Kilograms = 4,
        Pounds = 5,
        [ExcludeOption]
        MetersCubed = 6,
    }
}
