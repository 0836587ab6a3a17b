/*
 * Keeps an integer within min..max. Min is checked first, so when min exceeds max, a value below
 * min still gives min.
 */
namespace MelroLor.Utils
{
    public static class MathHelper
    {
        public static int Clamp(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }
            return value > max ? max : value;
        }
    }
}
