/*
 * Units a progress figure can be reported in, with None as an option.
 */
namespace PRITEDEX.Freedom.Domain
{
    public enum ProgressUnits
    {
        Percentage,
        KiloBytes,
        MegaBytes,
        Seconds,
        None,
    }
}
