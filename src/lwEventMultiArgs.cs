using UnityEngine;

/// <summary>
/// A Event is a delegate of type method of type Action<t>
/// we create custom operator "+" and "-" to be able to add and remove listeners while keep
/// to call the default constructor
/// This event event is basically an alias for Action<t>
/// </summary>
/// <typeparam name="t_Arg0">type of first aguement</typeparam>
public sealed class lwEvent<t_Arg0, t_Arg1> : lwEventBase<System.Action<t_Arg0, t_Arg1>> {

	public lwEvent() { }

	/// <summary>
	/// Trigger this instance with the specified arguments
	/// Execute all the listeners associated to this event in order of priority
	/// </summary>
	/// <param name="arg0">Argument 0.</param>
	/// <param name="arg1">Argument 1.</param>
	public void Trigger(t_Arg0 arg0, t_Arg1 arg1) {
		// The flag is set for the whole loop. It is reset in the finally block, so an
		// exception from a listener does not leave it stuck at true.
		this.isTriggering = true;

		try {
			// Walks the listeners in the order the base enumerator gives them, which the summary
			// describes as priority order.
			var _enumerator = GetEnumerator();
			while (_enumerator.MoveNext()) {
				// Each entry is a priority-to-action pair, and only the action is invoked.
				_enumerator.Current.Value(arg0, arg1);
			}
		} finally {
			this.isTriggering = false;
		}
	}

	/// <summary>
	/// A bare action is registered with priority 0.
	/// </summary>
	public static lwEvent<t_Arg0, t_Arg1> operator +(lwEvent<t_Arg0, t_Arg1> operand, System.Action<t_Arg0, t_Arg1> item) {
		return operand + new System.Collections.Generic.KeyValuePair<int, System.Action<t_Arg0, t_Arg1>>(0, item);
	}

	public static lwEvent<t_Arg0, t_Arg1> operator +(lwEvent<t_Arg0, t_Arg1> operand, System.Collections.Generic.KeyValuePair<int, System.Action<t_Arg0, t_Arg1>> item) {
		// Allows "evt += handler" on a null field: a new event is created and returned, so the
		// caller's variable must take the result.
		if (ReferenceEquals(operand, null)) {
			operand = new lwEvent<t_Arg0, t_Arg1>();
		}

		operand.AddListener(item);
		return operand;
	}

	/// <summary>
	/// On a null operand this is a no-op and null is returned, so "evt -= handler" never throws.
	/// </summary>
	public static lwEvent<t_Arg0, t_Arg1> operator -(lwEvent<t_Arg0, t_Arg1> operand, System.Action<t_Arg0, t_Arg1> item) {
		if (operand != null) {
			operand.RemoveListener(item);
		}
		return operand;
	}

	/// <summary>
	/// Removes by the full priority-and-action pair, so the priority should match the one used when
	/// adding.
	/// </summary>
	public static lwEvent<t_Arg0, t_Arg1> operator -(lwEvent<t_Arg0, t_Arg1> operand, System.Collections.Generic.KeyValuePair<int, System.Action<t_Arg0, t_Arg1>> item) {
		if (operand != null) {
			operand.RemoveListener(item);
		}
		return operand;
	}
}

public sealed class lwEvent<t_Arg0, t_Arg1, t_Arg2> : lwEventBase<System.Action<t_Arg0, t_Arg1, t_Arg2>> {

	public lwEvent() { }

	/// <summary>
	/// Trigger this instance with the specified arguments
	/// Execute all the listeners associated to this event in order of priority
	/// </summary>
	/// <param name="arg0">Argument 0.</param>
	/// <param name="arg1">Argument 1.</param>
	public void Trigger(t_Arg0 arg0, t_Arg1 arg1, t_Arg2 arg2) {
		// Same pattern as the two-argument event. Keep these variants in step when changing one.
		this.isTriggering = true;

		try {
			var _enumerator = GetEnumerator();
			while (_enumerator.MoveNext()) {
				_enumerator.Current.Value(arg0, arg1, arg2);
			}
		} finally {
			this.isTriggering = false;
		}
	}

	public static lwEvent<t_Arg0, t_Arg1, t_Arg2> operator +(lwEvent<t_Arg0, t_Arg1, t_Arg2> operand, System.Action<t_Arg0, t_Arg1, t_Arg2> item) {
		return operand + new System.Collections.Generic.KeyValuePair<int, System.Action<t_Arg0, t_Arg1, t_Arg2>>(0, item);
	}

	public static lwEvent<t_Arg0, t_Arg1, t_Arg2> operator +(lwEvent<t_Arg0, t_Arg1, t_Arg2> operand, System.Collections.Generic.KeyValuePair<int, System.Action<t_Arg0, t_Arg1, t_Arg2>> item) {
		if (ReferenceEquals(operand, null)) {
			operand = new lwEvent<t_Arg0, t_Arg1, t_Arg2>();
		}

		operand.AddListener(item);
		return operand;
	}

	public static lwEvent<t_Arg0, t_Arg1, t_Arg2> operator -(lwEvent<t_Arg0, t_Arg1, t_Arg2> operand, System.Action<t_Arg0, t_Arg1, t_Arg2> item) {
		if (operand != null) {
			operand.RemoveListener(item);
		}
		return operand;
	}

	public static lwEvent<t_Arg0, t_Arg1, t_Arg2> operator -(lwEvent<t_Arg0, t_Arg1, t_Arg2> operand, System.Collections.Generic.KeyValuePair<int, System.Action<t_Arg0, t_Arg1, t_Arg2>> item) {
		if (operand != null) {
			operand.RemoveListener(item);
		}
		return operand;
	}
}

public sealed class lwEvent<t_Arg0, t_Arg1, t_Arg2, t_Arg3> : lwEventBase<System.Action<t_Arg0, t_Arg1, t_Arg2, t_Arg3>> {

	public lwEvent() { }

	/// <summary>
	/// Trigger this instance with the specified arguments
	/// Execute all the listeners associated to this event in order of priority
	/// </summary>
	/// <param name="arg0">Argument 0.</param>
	/// <param name="arg1">Argument 1.</param>
	public void Trigger(t_Arg0 arg0, t_Arg1 arg1, t_Arg2 arg2, t_Arg3 arg3) {
		// Same pattern as the two-argument event. Keep these variants in step when changing one.
		this.isTriggering = true;

		try {
			var _enumerator = GetEnumerator();
			while (_enumerator.MoveNext()) {
				_enumerator.Current.Value(arg0, arg1, arg2, arg3);
			}
		} finally {
			this.isTriggering = false;
		}
	}

	public static lwEvent<t_Arg0, t_Arg1, t_Arg2, t_Arg3> operator +(lwEvent<t_Arg0, t_Arg1, t_Arg2, t_Arg3> operand, System.Action<t_Arg0, t_Arg1, t_Arg2, t_Arg3> item) {
		return operand + new System.Collections.Generic.KeyValuePair<int, System.Action<t_Arg0, t_Arg1, t_Arg2, t_Arg3>>(0, item);
	}

	public static lwEvent<t_Arg0, t_Arg1, t_Arg2, t_Arg3> operator +(lwEvent<t_Arg0, t_Arg1, t_Arg2, t_Arg3> operand, System.Collections.Generic.KeyValuePair<int, System.Action<t_Arg0, t_Arg1, t_Arg2, t_Arg3>> item) {
		if (ReferenceEquals(operand, null)) {
			operand = new lwEvent<t_Arg0, t_Arg1, t_Arg2, t_Arg3>();
		}

		operand.AddListener(item);
		return operand;
	}

	public static lwEvent<t_Arg0, t_Arg1, t_Arg2, t_Arg3> operator -(lwEvent<t_Arg0, t_Arg1, t_Arg2, t_Arg3> operand, System.Action<t_Arg0, t_Arg1, t_Arg2, t_Arg3> item) {
		if (operand != null) {
			operand.RemoveListener(item);
		}
		return operand;
	}

	public static lwEvent<t_Arg0, t_Arg1, t_Arg2, t_Arg3> operator -(lwEvent<t_Arg0, t_Arg1, t_Arg2, t_Arg3> operand, System.Collections.Generic.KeyValuePair<int, System.Action<t_Arg0, t_Arg1, t_Arg2, t_Arg3>> item) {
		if (operand != null) {
			operand.RemoveListener(item);
		}
		return operand;
	}
}
