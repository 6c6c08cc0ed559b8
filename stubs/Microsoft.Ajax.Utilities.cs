// Stand-in for Microsoft.Ajax.Utilities (WebGrease's namespace), which no package served here
// provides. It holds only the member the controllers call: the DistinctBy extension.
using System;
using System.Collections.Generic;

namespace Microsoft.Ajax.Utilities
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Keeps the first element for each key, in the source's order.
        /// </summary>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            HashSet<TKey> seen = new HashSet<TKey>();
            foreach (TSource item in source)
            {
                if (seen.Add(keySelector(item)))
                {
                    yield return item;
                }
            }
        }
    }
}
