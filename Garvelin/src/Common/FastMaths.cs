using System;

namespace Garvelin.Common
{
    public static class FastMaths
    {
        public const float PI = (float)Math.PI;
        public const float TWO_PI = 2f * PI;
        public const float HALF_PI = .5f * PI;
        const int VALUES_PER_PI_RADIANS = 720;
        /// <summary>
        /// One step is PI/720 radians, a quarter degree.
        /// </summary>
        const double INCREMENT = (Math.PI / VALUES_PER_PI_RADIANS);
        const float INCREMENT_F = (float)INCREMENT;
        
        public static float Abs(float arg) {
            // Multiplying by -1 keeps NaN and the sign of -0 as given.
            return arg < 0 ? arg * -1 : arg;            
        }
        
        /// <summary>
        /// Convert radians to degrees
        /// </summary>
        public static float ToDegrees(float radians) {
            return radians * (180f / PI);
        }
        
        /// <summary>
        /// Convert degrees to radians
        /// </summary>
        public static float ToRadians(float degrees) {
            return degrees * (PI / 180f);
        }

        public static int Pow(int x, int y) {
            return (int)Math.Pow(x, y);
        }

        /// <summary>
        /// This function returns two raised to the power p.</summary>
        public static int Pow2(int p) {
            // Shift count is masked to 0..31, so Pow2(32) gives 1 and Pow2(31) is negative.
            return 1 << p;
        }

        /// <summary>
        /// This function returns the smallest value
        /// in an array of comparable types.</summary>
        public static T Smallest<T>(params T[] args) where T : System.IComparable {
            // Throws on an empty argument list.
            T value = args[0];

            for (int i = 1; i < args.Length; ++i)
                if (args[i].CompareTo(value) < 0) 
                    value = args[i];

            return value;
        }

        /// <summary>
        /// This function will return the largest
        /// value in an array of comparable types.</summary>
        public static T Largest<T>(params T[] args) where T : System.IComparable {
            T value = args[0];

            for (int i = 1; i < args.Length; ++i)
                if (args[i].CompareTo(value) > 0) 
                    value = args[i];

            return value;
        }

        /// <summary>
        /// This function is faster then Int32.Parse, mostly
        /// because it does not check for proper convertion.
        /// If your input may be incorrect, you should not use this
        /// method.
        /// </summary>
        public static int ParseInt(string str, int start, int length) {
            // No checks: any character is read as char minus '0', so "1a" gives 59; overflow wraps
            // silently.
            int end = start + length;
            // A leading '-' is skipped and then applied to the total, so "-42" gives -42. An empty
            // span, such as the fraction of "12.", gives 0.
            bool negativeNumber = length > 0 && str[start] == '-';
            if (negativeNumber) start++;

            int value = 0;
            int factor = 1;
            for (int i = end-1; i >= start; i--) {
                int digit = str[i] - '0';

                value += factor * digit;
                factor *= 10;
            }

            if (!negativeNumber)
                return value;
            else
                return -1 * value;
        }

        public static float ParseSingle(string str, int start, int length) {
            // Only a '.' within the span counts; one further on is ignored.
            int decimalPointLocation = str.IndexOf('.', start);
            if (decimalPointLocation == -1 || decimalPointLocation > start + length)
                decimalPointLocation = start + length;


            int value = ParseInt(str, start, decimalPointLocation-start);
            // Without a dot the whole span is an integer.
            if (decimalPointLocation == start + length) return value;


            // Digits after the dot: for "12.345" at start 0 and length 6 that is 3, giving 12 +
            // 345/1000.
            int decimalLength = length - (decimalPointLocation-start) - 1;
            int decimalPlaces = ParseInt(str, decimalPointLocation + 1, decimalLength);

            float factor = (float)Math.Pow(10, decimalLength);
            float floatValue = decimalPlaces / factor;
            // The fraction takes the sign of the text, so "-0.5" comes out as -0.5.
            return value + (str[start] == '-' ? -floatValue : floatValue);
        }

        public static double ParseDouble(string str, int start, int length) {
            int decimalPointLocation = str.IndexOf('.', start);
            if (decimalPointLocation == -1 || decimalPointLocation > start + length)
                decimalPointLocation = start + length;


            int value = ParseInt(str, start, decimalPointLocation-start);
            if (decimalPointLocation == start + length) return value;


            int decimalLength = length - (decimalPointLocation-start) - 1;
            int decimalPlaces = ParseInt(str, decimalPointLocation + 1, decimalLength);

            double factor = Math.Pow(10, decimalLength);
            double floatValue = decimalPlaces / factor;
            return value + (str[start] == '-' ? -floatValue : floatValue);
        }

        public static int RoundDown(float f) {
            // Rounds toward negative infinity, so -1.5 becomes -2.
            return (int)Math.Floor(f);
        }

        public static int RoundUp(float f) {
            // Rounds toward positive infinity, so 2.0 gives 2, 2.1 gives 3 and -1.5 gives -1.
            return (int)Math.Ceiling(f);
        }

        public static bool IsPowerOfTwo(uint x)
        {
            // A power of two has one set bit, and x-1 clears it: 8 & 7 is 0.
            return (x != 0) && ((x & (x - 1)) == 0);
        }
    }
}
