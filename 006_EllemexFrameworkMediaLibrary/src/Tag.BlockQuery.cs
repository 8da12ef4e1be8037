using System;
using System.Linq;

namespace Ellemex.Framework.MediaLibrary
{
    public partial class Tag
    {
        /// <summary>
        /// Runs the range query over the sorted keys in blocks of consecutive keys, at most
        /// queryBlockSize each, and hands each block's result to the action.
        /// </summary>
        static void BlockQuery<T>(MediaLibrary library, int[] sortedKeys, QueryAdapter2<Entities, int, int, IQueryable<T>> rangeQuery, Action<MediaLibrary, IQueryable<T>> action)
        {
            if (sortedKeys == null || sortedKeys.Length == 0)
                return;
            int startIndex = 0;
            for (int index = 1; index <= sortedKeys.Length; index++)
            {
                if (index == sortedKeys.Length || sortedKeys[index] - sortedKeys[index - 1] > 1 || index - startIndex >= queryBlockSize)
                {
                    action(library, rangeQuery.Invoke(library.Entities, sortedKeys[startIndex], sortedKeys[index - 1]));
                    startIndex = index;
                }
            }
        }
    }
}
