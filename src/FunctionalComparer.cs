/*
 * Adapts a Func<T, T, int> into an IComparer<T>, forwarding both arguments unchanged and returning
 * the delegate's result.
 */
using System;
using System.Collections.Generic;

public class FunctionalComparer<T>
    : IComparer<T>
{
    private Func<T, T, int> m_compareFunction;

    public FunctionalComparer(Func<T, T, int> compareFunction)
    {
        m_compareFunction = compareFunction;
    }

    int IComparer<T>.Compare(T lhs, T rhs)
    {
        return m_compareFunction(lhs, rhs);
    }
}
