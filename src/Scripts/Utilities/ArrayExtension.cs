/*
 * Grows an array by one slot to append an item, treating null as empty, and shuffles arrays in
 * place.
 */
using System;

namespace Solitaire.Utilities
{
    public static class ArrayExtension
    {
        public static void PushBack<T>(ref T[] array, T item)
        {
            Array.Resize(ref array, (array == null ? 0 : array.Length) + 1);
            array[array.Length - 1] = item;
        }

        public static void ShuffleStdRnd<T>(this T[] array, Random random)
        {
            for (int i = array.Length - 1; i > 0; i--)
            {
                // Fisher–Yates step: slot i swaps with a random slot from 0 to i inclusive.
                StaticUtilities.Swap(ref array[i], ref array[random.Next(i + 1)]);
            }
        }
    }
}
