namespace PRITEDEX.Freedom.Domain
{
    public interface IUnit<T> : IUnit
    {
        IUnit<T> GetValue(float value, T unitsEnumValue);

        float GetValue(T unitsEnumValue);
    }
}
