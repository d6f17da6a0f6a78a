/*
 * Adds a Reversed extension to any IComparer<T>, which wraps the given comparer in an
 * lwReversedComparer.
 */
using System.Collections.Generic;

public static class lwComparerExtensions
{
    public static IComparer<T> Reversed<T>(this IComparer<T> comparer)
    {
        return new lwReversedComparer<T>(comparer);
    }
}
