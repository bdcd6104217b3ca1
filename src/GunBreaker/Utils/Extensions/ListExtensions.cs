using System.Collections.Generic;
using UnityEngine;

namespace GunBreaker.Utils.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Shuffles the list in place. Declared on IList so it is chosen over LINQ's Shuffle,
        /// which returns a shuffled copy and leaves the list as it was.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                T item = list[i];
                list[i] = list[j];
                list[j] = item;
            }
        }
    }
}
