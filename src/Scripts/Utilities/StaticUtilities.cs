/*
 * Exchanges the values of two variables of any type through references.
 */
namespace Solitaire.Utilities
{
    public static class StaticUtilities
    {
        public static void Swap<T>(ref T a, ref T b)
        {
            T t = a;
            a = b;
            b = t;
        }
    }
}
