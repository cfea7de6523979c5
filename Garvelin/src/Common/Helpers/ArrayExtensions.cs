/*
 * Builds a copy of an array with one element dropped, shifting the later elements down by one.
 */
namespace Garvelin.Common.Helpers
{
    public static class ArrayExtensions
    {
        public static T[] RemoveAt<T>(this T[] source, int index)
        {
            T[] dest = new T[source.Length - 1];
            int j = 0;
            for (int i = 0; i < source.Length; i++)
            {
                // Example: {a,b,c} with index 1 gives {a,c}.
                if (i != index)
                {
                    dest[j] = source[i];
                    j++;
                }
            }
            return dest;
        }
    }
}
