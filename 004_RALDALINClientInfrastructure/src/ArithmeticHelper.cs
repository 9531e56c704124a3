/*
 * Sorts int, double and string arrays into ascending order in place, all three with the same
 * exchange loop. Each position i is compared with every later position j, and the two are swapped
 * whenever the later element is smaller. After pass i, the smallest remaining value therefore sits
 * at position i.
 */
namespace RALDALIN.Client.Infrastructure
{
    using System;

    public class ArithmeticHelper
    {
        public static void BubbleSort(int[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                // This makes n(n-1)/2 comparisons, for example 6 for a 4-element array. An empty
                // or one-element array is left unchanged, and a null array throws.
                for (int j = i + 1; j < array.Length; j++)
                {
                    if (array[i] > array[j])
                    {
                        int temp = array[i];
                        array[i] = array[j];
                        array[j] = temp;
                    }
                }
            }
        }
        /// <summary>  
        /// 冒泡排序算法  
        /// </summary>  
        public static void BubbleSort(Double[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                for (int j = i + 1; j < array.Length; j++)
                {
                    if (array[i] > array[j])
                    {
                        Double temp = array[i];
                        array[i] = array[j];
                        array[j] = temp;
                    }
                }
            }
        }

        public static void BubbleSort(string[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                for (int j = i + 1; j < array.Length; j++)
                {
                    // CompareOrdinal orders by character code, so "B" sorts before "a", and null
                    // strings sort ahead of any non-null string.
                    if (String.CompareOrdinal(array[i], array[j]) > 0)
                    {
                        string temp = array[i];
                        array[i] = array[j];
                        array[j] = temp;
                    }
                }
            }
        }
    }
}
