/*
 * A read-only pairing of a string key with an untyped object value.
 */
namespace PRITEDEX.Freedom.Domain
{
    public interface IKeyValuePair
    {
        string Key { get; }

        object Value { get; }
    }
}
