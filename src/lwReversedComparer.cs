/*
 * Wraps a comparer and swaps its two arguments, so any sort using it orders items in reverse.
 */
using System.Diagnostics.Contracts;

public class lwReversedComparer<T> : System.Collections.Generic.IComparer<T> {

    private System.Collections.Generic.IComparer<T> m_comparer;
    public lwReversedComparer(System.Collections.Generic.IComparer<T> comparer) { m_comparer = comparer; }

    int System.Collections.Generic.IComparer<T>.Compare(T x, T y) {
        return m_comparer.Compare(y, x);
    }
}
