/*
 * Weight units, kilograms and US pounds, numbered from 1.
 */
namespace PRITEDEX.Freedom.Domain
{
    public enum WeightUnit
    {
        Kilograms = 1,
        PoundsUS = 2,
    }
}
