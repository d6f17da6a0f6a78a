// Stand-in for the Unity engine (UnityEngine.Coroutine and the yield instructions): a coroutine scheduler driven by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { None, NextFrame, Seconds, EndOfFrame, Coroutine }

		internal MonoBehaviour m_owner;
		internal IEnumerator m_root;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal bool m_bDone;
		internal bool m_bStopped;
		internal bool m_bStepping;
		internal int m_stepSerial;
		internal Wait m_wait;
		internal int m_waitFrame;
		internal double m_resumeTime;
		internal List<Coroutine> m_waiters;

		internal Coroutine() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	// Polled once a frame: MoveNext answers keepWaiting, so the scheduler runs it as a nested routine.
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current { get { return null; } }

		public bool MoveNext() { return keepWaiting; }

		public virtual void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		private readonly Func<bool> m_Predicate;

		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }

		public override bool keepWaiting { get { return !m_Predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		private readonly Func<bool> m_Predicate;

		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }

		public override bool keepWaiting { get { return m_Predicate(); } }
	}

	// Every operation of the stand-in completes at once.
	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// isDone is fixed at true and progress at 1 here, whereas in Unity both follow the real
		/// state of the operation.
		/// </summary>
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
	}

	//------------------------------------------------
	// Scheduler
	//------------------------------------------------
	internal static class CoroutineRunner
	{
		internal static readonly List<Coroutine> s_all = new List<Coroutine>();

		internal static int RunningCount
		{
			get
			{
				int n = 0;
				foreach (Coroutine c in s_all)
				{
					if (!c.m_bDone)
						n++;
				}
				return n;
			}
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			if (owner.m_bDestroyed || owner.m_gameObject == null || !owner.m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.m_owner = owner;
			c.m_root = routine;
			c.m_stack.Push(routine);
			owner.m_coroutines.Add(c);
			s_all.Add(c);
			Step(c);
			return c;
		}

		// Stopped coroutines never wake the ones waiting for them.
		internal static void Stop(Coroutine c)
		{
			if (c.m_bDone)
				return;
			c.m_bStopped = true;
			if (!c.m_bStepping)
				Finish(c, false);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			if (owner.m_coroutines.Count == 0)
				return;
			foreach (Coroutine c in owner.m_coroutines.ToArray())
				Stop(c);
		}

		private static void Finish(Coroutine c, bool bCompleted)
		{
			if (c.m_bDone)
				return;
			c.m_bDone = true;
			c.m_stack.Clear();
			c.m_owner.m_coroutines.Remove(c);
			if (bCompleted && c.m_waiters != null)
			{
				List<Coroutine> waiters = c.m_waiters;
				c.m_waiters = null;
				foreach (Coroutine w in waiters)
				{
					if (!w.m_bDone && w.m_wait == Coroutine.Wait.Coroutine)
					{
						w.m_wait = Coroutine.Wait.None;
						Step(w);
					}
				}
			}
		}

		// Runs the routine until it yields something to wait for, or ends.
		internal static void Step(Coroutine c)
		{
			if (c.m_bDone || c.m_bStepping)
				return;
			c.m_bStepping = true;
			c.m_stepSerial++;
			c.m_wait = Coroutine.Wait.None;
			try
			{
				while (true)
				{
					if (c.m_bStopped)
					{
						Finish(c, false);
						return;
					}
					IEnumerator top = c.m_stack.Peek();
					bool bMoved;
					try
					{
						bMoved = top.MoveNext();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
						Finish(c, false);
						return;
					}
					if (c.m_bStopped)
					{
						Finish(c, false);
						return;
					}
					if (!bMoved)
					{
						c.m_stack.Pop();
						if (c.m_stack.Count == 0)
						{
							Finish(c, true);
							return;
						}
						continue;
					}

					object y = top.Current;
					if (y == null)
					{
						WaitFrame(c, Coroutine.Wait.NextFrame);
						return;
					}
					WaitForSeconds wfs = y as WaitForSeconds;
					if (wfs != null)
					{
						WaitFrame(c, Coroutine.Wait.Seconds);
						c.m_resumeTime = Time.s_time + wfs.m_Seconds;
						return;
					}
					if (y is WaitForEndOfFrame)
					{
						WaitFrame(c, Coroutine.Wait.EndOfFrame);
						return;
					}
					Coroutine other = y as Coroutine;
					if (other != null)
					{
						if (other.m_bDone)
							continue;
						if (other.m_waiters == null)
							other.m_waiters = new List<Coroutine>();
						other.m_waiters.Add(c);
						c.m_wait = Coroutine.Wait.Coroutine;
						return;
					}
					IEnumerator nested = y as IEnumerator;
					if (nested != null)
					{
						c.m_stack.Push(nested);
						continue;
					}
					// Any other value waits one frame.
					WaitFrame(c, Coroutine.Wait.NextFrame);
					return;
				}
			}
			finally
			{
				c.m_bStepping = false;
			}
		}

		private static void WaitFrame(Coroutine c, Coroutine.Wait wait)
		{
			c.m_wait = wait;
			c.m_waitFrame = Time.s_frameCount;
		}

		// The pass after Update: routines waiting on a frame or on scaled time.
		internal static void RunFramePass()
		{
			if (s_all.Count == 0)
				return;
			foreach (Coroutine c in s_all.ToArray())
			{
				if (c.m_bDone || c.m_bStepping || c.m_waitFrame >= Time.s_frameCount)
					continue;
				if (c.m_wait == Coroutine.Wait.NextFrame
					|| (c.m_wait == Coroutine.Wait.Seconds && Time.s_time >= c.m_resumeTime))
					Step(c);
			}
		}

		internal static void RunEndOfFramePass()
		{
			if (s_all.Count == 0)
				return;
			List<KeyValuePair<Coroutine, int>> waiting = new List<KeyValuePair<Coroutine, int>>();
			foreach (Coroutine c in s_all)
			{
				if (!c.m_bDone && c.m_wait == Coroutine.Wait.EndOfFrame)
					waiting.Add(new KeyValuePair<Coroutine, int>(c, c.m_stepSerial));
			}
			foreach (KeyValuePair<Coroutine, int> kv in waiting)
			{
				Coroutine c = kv.Key;
				if (!c.m_bDone && c.m_stepSerial == kv.Value && c.m_wait == Coroutine.Wait.EndOfFrame)
					Step(c);
			}
			s_all.RemoveAll(c => c.m_bDone);
		}

		internal static void Clear()
		{
			s_all.Clear();
		}
	}
}
