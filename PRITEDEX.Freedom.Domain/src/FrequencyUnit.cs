/*
 * Units for radio frequencies, numbered from 1, so zero names no member.
 */
namespace PRITEDEX.Freedom.Domain
{
    public enum FrequencyUnit
    {
        kHz = 1,
        mHz = 2,
    }
}
