// Stand-in for the Unity engine (UnityEngine.Events): UnityAction delegates and UnityEvent listener lists.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// Listeners added from code; persistent (inspector) listeners live in scenes and prefabs, which are not shipped.
	[Serializable]
	public abstract class UnityEventBase
	{
		private readonly List<Delegate> m_Calls = new List<Delegate>();

		protected UnityEventBase() { }

		internal void AddCall(Delegate call)
		{
			if (call != null)
				m_Calls.Add(call);
		}

		// Unity removes every registered call with the same target and method.
		internal void RemoveCall(Delegate call)
		{
			if (call == null)
				return;
			m_Calls.RemoveAll(d => d.Target == call.Target && d.Method == call.Method);
		}

		// Listeners added or removed during a call take effect on the next Invoke.
		internal Delegate[] GetCalls()
		{
			return m_Calls.ToArray();
		}

		public void RemoveAllListeners()
		{
			m_Calls.Clear();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public UnityEvent() { }
		public void AddListener(UnityAction call) { AddCall(call); }
		public void RemoveListener(UnityAction call) { RemoveCall(call); }
		public void Invoke()
		{
			foreach (Delegate d in GetCalls())
				((UnityAction)d)();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public UnityEvent() { }
		public void AddListener(UnityAction<T0> call) { AddCall(call); }
		public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
		public void Invoke(T0 arg0)
		{
			foreach (Delegate d in GetCalls())
				((UnityAction<T0>)d)(arg0);
		}
	}
}
