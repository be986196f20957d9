/*
 * Index helpers for string arrays: a read that returns null past the end, and a write that grows
 * the array.
 */
using System;

namespace Welneza.Rpc.Global.Helpers
{
    public static class ArrayExtensions
    {
        public static string TryGetValue(this string[] array, int position)
        {
            if (position > array.Length-1)
            {
                return null;
            }

            return array[position];
        }

        public static string[] UpdatePosition(this string[] array, int position, string value)
        {
            // Resize array if needed, to match the amount of elements.
            if (array.Length <= position)
            {
                // Array.Resize replaces the array, so callers must use the returned reference. Any
                // gap slots are left null.
                Array.Resize(ref array, position + 1);
            }
            
            array[position] = value;
            return array;
        }
    }
}
