/*
 * Units a bearing can be given in; Radians carries ExcludeOption.
 */
namespace PRITEDEX.Freedom.Domain
{
    public enum BearingUnit
    {
        Degrees,
        [ExcludeOption]
        Radians,
    }
}
