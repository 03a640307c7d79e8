// Stand-in for the old Unity 2/3 helper namespace Microsoft.Practices.ObjectBuilder2, which the
// program imports (those Unity versions are no longer served).
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.ObjectBuilder2
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> i_Sequence, Action<T> i_Action)
        {
            foreach (var item in i_Sequence)
                i_Action(item);
        }
    }
}
