/*
 * Builds closures that capture fixed arguments, so a callback with fewer parameters can forward to
 * a wider delegate using the values given at bind time.
 */
using System;

//----------------------------------------------------------------------------
// lwCurry
// Partial application: a delegate with its first or last argument fixed.
//----------------------------------------------------------------------------
public static class lwCurry
{
	public static Action Bind<T0>( Action<T0> action, T0 arg0 )
	{
		return () => action( arg0 );
	}

	public static Action<T1> BindFirst<T0, T1>( Action<T0, T1> action, T0 arg0 )
	{
		return ( T1 arg1 ) => action( arg0, arg1 );
	}

	public static Action<T1, T2> BindFirst<T0, T1, T2>( Action<T0, T1, T2> action, T0 arg0 )
	{
		return ( T1 arg1, T2 arg2 ) => action( arg0, arg1, arg2 );
	}

	public static Action<T0> BindLast<T0, T1>( Action<T0, T1> action, T1 arg1 )
	{
		return ( T0 arg0 ) => action( arg0, arg1 );
	}

	/// <summary>
	/// TResult comes first among the type parameters, so callers who name them write
	/// BindLast&lt;TResult, T0, T1&gt;.
	/// </summary>
	public static Func<T0, TResult> BindLast<TResult, T0, T1>( Func<T0, T1, TResult> func, T1 arg1 )
	{
		return ( T0 arg0 ) => func( arg0, arg1 );
	}
}
