// Stand-in for the Unity engine's player loop: object registry, message dispatch (Awake … OnDestroy) by reflection, deferred Destroy, Invoke, and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		public const float kDefaultFrameDuration = 1f / 60f;

		// Scaled and unscaled time advance by this much after each frame.
		public static float frameDuration = kDefaultFrameDuration;

		internal static readonly List<GameObject> s_gameObjects = new List<GameObject>();
		internal static readonly List<Transform> s_roots = new List<Transform>();
		private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		private static readonly List<MonoBehaviour> s_pendingStart = new List<MonoBehaviour>();
		private static readonly List<KeyValuePair<Object, double>> s_pendingDestroy = new List<KeyValuePair<Object, double>>();
		private static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
		private static bool s_bInFrame;
		private static bool s_bQuitSent;
		private static bool s_bRegistryDirty;

		private sealed class InvokeEntry
		{
			public MonoBehaviour m_target;
			public string m_method;
			public double m_due;
			public float m_rate;
			public bool m_bCancelled;
		}

		//------------------------------------------------
		// Public entry points
		//------------------------------------------------
		public static int nRunningCoroutines { get { return CoroutineRunner.RunningCount; } }

		public static bool bQuitRequested { get { return Application.s_bQuitRequested; } }

		// One frame: Start of new components, Update, Invoke, coroutines, LateUpdate, destroys, end-of-frame coroutines; then Time advances.
		public static void Frame()
		{
			if (s_bInFrame)
				throw new InvalidOperationException("EngineLoop.Frame cannot run inside a frame.");
			s_bInFrame = true;
			try
			{
				Time.s_frameCount++;
				RunStarts();
				CallAll(MessageKind.Update);
				RunInvokes();
				CoroutineRunner.RunFramePass();
				CallAll(MessageKind.LateUpdate);
				RunDestroys();
				CoroutineRunner.RunEndOfFramePass();
				RunDestroys();
				if (Application.s_bQuitRequested && !s_bQuitSent)
				{
					s_bQuitSent = true;
					foreach (MonoBehaviour mb in s_behaviours.ToArray())
					{
						if (!mb.m_bDestroyed && mb.m_bAwoken)
							Call(mb, Messages.Get(mb.GetType()).OnApplicationQuit, null);
					}
				}
				Input.EndFrame();
				// Time steps by the fixed frameDuration rather than by the real time the frame
				// took, as it does in Unity.
				Time.s_time += (double)frameDuration * Time.timeScale;
				Time.s_unscaledTime += frameDuration;
			}
			finally
			{
				s_bInFrame = false;
			}
		}

		// Runs frames until done() answers true (checked before each frame), the game quits, or maxFrames ran.
		public static bool RunUntil(Func<bool> done, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (done())
					return true;
				if (Application.s_bQuitRequested)
					return done();
				Frame();
			}
			return done();
		}

		// Sends OnApplicationPause(paused) to every live MonoBehaviour, as when the app goes to or comes back from the background.
		public static void ApplicationPause(bool paused)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				if (!mb.m_bDestroyed && mb.m_bAwoken && mb.m_gameObject.activeInHierarchy)
					Call(mb, Messages.Get(mb.GetType()).OnApplicationPause, new object[] { paused });
			}
		}

		// Destroys every object (OnDisable/OnDestroy run), drops every coroutine, Invoke and loaded asset, and zeroes Time.
		public static void Reset()
		{
			// OnDestroy may create objects (a singleton accessor); they go in the next pass.
			for (int pass = 0; pass < 10; pass++)
			{
				bool bAny = false;
				foreach (Transform root in s_roots.ToArray())
				{
					if (!root.m_bDestroyed)
					{
						bAny = true;
						DestroyNow(root.m_gameObject);
					}
				}
				foreach (GameObject go in s_gameObjects.ToArray())
				{
					if (!go.m_bDestroyed)
					{
						bAny = true;
						DestroyNow(go);
					}
				}
				if (!bAny)
					break;
			}
			s_gameObjects.Clear();
			s_roots.Clear();
			s_behaviours.Clear();
			s_pendingStart.Clear();
			s_pendingDestroy.Clear();
			s_invokes.Clear();
			CoroutineRunner.Clear();
			Resources.ClearCache();
			s_bQuitSent = false;
			s_bRegistryDirty = false;
			frameDuration = kDefaultFrameDuration;
			Time.ResetTime();
			Application.ResetState();
			Input.ResetState();
			Screen.ResetState();
		}

		//------------------------------------------------
		// Registry
		//------------------------------------------------
		internal static void RegisterGameObject(GameObject go, bool bAddTransform)
		{
			s_gameObjects.Add(go);
			if (bAddTransform)
			{
				Transform t = (Transform)CreateComponent(go, typeof(Transform));
				go.m_transform = t;
				go.m_components.Add(t);
				t.Attach(null, -1);
			}
		}

		internal static void RegisterBehaviour(MonoBehaviour mb)
		{
			s_behaviours.Add(mb);
			s_pendingStart.Add(mb);
		}

		internal static List<Object> FindObjects(Type type, bool bFirstOnly)
		{
			List<Object> result = new List<Object>();
			bool bWantGameObject = type == typeof(GameObject) || type == typeof(Object);
			foreach (GameObject go in s_gameObjects.ToArray())
			{
				if (go.m_bDestroyed || !go.activeInHierarchy)
					continue;
				if (bWantGameObject)
					result.Add(go);
				else
				{
					foreach (Component c in go.m_components)
					{
						if (type.IsInstanceOfType(c) && !c.m_bDestroyed)
							result.Add(c);
					}
				}
				if (bFirstOnly && result.Count > 0)
					break;
			}
			return result;
		}

		//------------------------------------------------
		// Components
		//------------------------------------------------
		internal static Component CreateComponent(GameObject go, Type type)
		{
			GameObject previous = Component.s_pendingGameObject;
			Component.s_pendingGameObject = go;
			try
			{
				Component c = (Component)Activator.CreateInstance(type, true);
				c.m_gameObject = go;
				return c;
			}
			finally
			{
				Component.s_pendingGameObject = previous;
			}
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
			{
				Debug.LogError("AddComponent asking for invalid type" + (type != null ? " '" + type.Name + "'" : ""));
				return null;
			}
			if (go.m_bDestroyed)
				return null;
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type == typeof(RectTransform))
				{
					if (go.m_transform is RectTransform)
						return go.m_transform;
					return ReplaceWithRectTransform(go);
				}
				Debug.LogError("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!");
				return null;
			}
			// [DisallowMultipleComponent] on the type or a base: one component of that base per GameObject.
			for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
			{
				if (t.IsDefined(typeof(DisallowMultipleComponent), false) && go.GetComponent(t) != null)
				{
					Debug.LogWarning("Can't add '" + type.Name + "' to " + go.name + " because a '" + t.Name + "' is already added to the game object!");
					return null;
				}
			}

			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type required in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (required != null && go.GetComponent(required) == null)
						AddComponent(go, required);
				}
			}

			Component c = CreateComponent(go, type);
			go.m_components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
				RegisterBehaviour(mb);
			if (go.activeInHierarchy)
				AwakeAndEnable(c);
			return c;
		}

		// AddComponent<RectTransform>: the RectTransform takes the Transform's place, parent, children and pose.
		internal static RectTransform ReplaceWithRectTransform(GameObject go)
		{
			Transform old = go.m_transform;
			RectTransform rt = (RectTransform)CreateComponent(go, typeof(RectTransform));
			Transform parent = old.m_parent;
			int index = old.GetSiblingIndex();
			Vector3 localPos = old.m_localPosition;
			old.Detach();
			rt.Attach(parent, index);
			foreach (Transform child in old.m_children)
			{
				child.m_parent = rt;
				rt.m_children.Add(child);
			}
			old.m_children.Clear();
			rt.m_localRotation = old.m_localRotation;
			rt.m_localScale = old.m_localScale;
			rt.SetLocalPosition(localPos);
			go.m_components[go.m_components.IndexOf(old)] = rt;
			go.m_transform = rt;
			old.m_bDestroyed = true;
			return rt;
		}

		//------------------------------------------------
		// Activation
		//------------------------------------------------
		private static void AwakeAndEnable(Component c)
		{
			if (c.m_bDestroyed)
				return;
			if (!c.m_bAwoken)
			{
				c.m_bAwoken = true;
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null)
					Call(mb, Messages.Get(mb.GetType()).Awake, null);
			}
			SyncEnabled(c);
		}

		// Calls OnEnable or OnDisable when the component's effective state (awake, enabled, active in hierarchy) changed.
		internal static void SyncEnabled(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null)
				return;
			bool bWant = !mb.m_bDestroyed && mb.m_bAwoken && mb.m_enabled && mb.m_gameObject.activeInHierarchy;
			if (bWant == mb.m_bEnableCalled)
				return;
			mb.m_bEnableCalled = bWant;
			MessageTable table = Messages.Get(mb.GetType());
			Call(mb, bWant ? table.OnEnable : table.OnDisable, null);
		}

		internal static void HierarchyActiveChanged(GameObject go, bool wasActive)
		{
			bool isActive = go.activeInHierarchy;
			if (wasActive == isActive)
				return;
			if (isActive)
				Activate(go);
			else
				Deactivate(go);
		}

		private static void Activate(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray())
			{
				if (!go.activeInHierarchy)
					return;
				AwakeAndEnable(c);
			}
			foreach (Transform child in go.m_transform.m_children.ToArray())
			{
				if (child.m_gameObject.m_activeSelf && child.m_parent == go.m_transform && go.activeInHierarchy)
					Activate(child.m_gameObject);
			}
		}

		// Deactivation runs OnDisable and stops the coroutines of the hierarchy.
		private static void Deactivate(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray())
			{
				SyncEnabled(c);
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !go.activeInHierarchy)
					CoroutineRunner.StopAll(mb);
			}
			foreach (Transform child in go.m_transform.m_children.ToArray())
			{
				if (child.m_gameObject.m_activeSelf && child.m_parent == go.m_transform)
					Deactivate(child.m_gameObject);
			}
		}

		// Activation of a freshly cloned hierarchy.
		internal static void ActivateClone(GameObject root)
		{
			if (root.activeInHierarchy)
				Activate(root);
		}

		//------------------------------------------------
		// Destruction
		//------------------------------------------------
		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (obj.m_bDestroyed)
				return;
			foreach (KeyValuePair<Object, double> kv in s_pendingDestroy)
			{
				if (ReferenceEquals(kv.Key, obj))
					return;
			}
			s_pendingDestroy.Add(new KeyValuePair<Object, double>(obj, Time.s_time + Math.Max(0f, t)));
		}

		private static void RunDestroys()
		{
			for (int guard = 0; guard < 100; guard++)
			{
				List<Object> due = new List<Object>();
				for (int i = 0; i < s_pendingDestroy.Count; i++)
				{
					if (s_pendingDestroy[i].Value <= Time.s_time)
					{
						due.Add(s_pendingDestroy[i].Key);
						s_pendingDestroy.RemoveAt(i);
						i--;
					}
				}
				if (due.Count == 0)
					break;
				foreach (Object obj in due)
					DestroyNow(obj);
			}
			if (s_bRegistryDirty)
			{
				s_bRegistryDirty = false;
				s_gameObjects.RemoveAll(go => go.m_bDestroyed);
				s_behaviours.RemoveAll(mb => mb.m_bDestroyed);
				s_pendingStart.RemoveAll(mb => mb.m_bDestroyed);
				s_invokes.RemoveAll(e => e.m_bCancelled || e.m_target.m_bDestroyed);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_bDestroyed)
				return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DestroyGameObject(go);
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				if (c is Transform)
				{
					Debug.LogError("Can't destroy Transform component of '" + c.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead. Destroying the transform component is not allowed.");
					return;
				}
				DestroyComponent(c);
				return;
			}
			// Any other Object is only flagged destroyed here, with no message sent, whereas Unity
			// calls OnDestroy on a ScriptableObject it destroys.
			obj.m_bDestroyed = true;
		}

		private static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				if (mb.m_bEnableCalled)
				{
					mb.m_bEnableCalled = false;
					Call(mb, Messages.Get(mb.GetType()).OnDisable, null);
				}
				CoroutineRunner.StopAll(mb);
				CancelInvoke(mb, null);
				if (mb.m_bAwoken && !mb.m_bDestroyed)
					Call(mb, Messages.Get(mb.GetType()).OnDestroy, null);
			}
			c.m_bDestroyed = true;
			if (c.m_gameObject != null)
				c.m_gameObject.m_components.Remove(c);
			s_bRegistryDirty = true;
		}

		private static void DestroyGameObject(GameObject go)
		{
			List<GameObject> all = new List<GameObject>();
			CollectHierarchy(go, all);
			// OnDisable across the hierarchy first, then OnDestroy.
			foreach (GameObject g in all)
			{
				foreach (Component c in g.m_components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.m_bEnableCalled)
					{
						mb.m_bEnableCalled = false;
						Call(mb, Messages.Get(mb.GetType()).OnDisable, null);
					}
				}
			}
			foreach (GameObject g in all)
			{
				foreach (Component c in g.m_components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null)
						continue;
					CoroutineRunner.StopAll(mb);
					CancelInvoke(mb, null);
					if (mb.m_bAwoken && !mb.m_bDestroyed)
						Call(mb, Messages.Get(mb.GetType()).OnDestroy, null);
				}
			}
			if (!go.m_transform.m_bDestroyed)
				go.m_transform.Detach();
			foreach (GameObject g in all)
			{
				foreach (Component c in g.m_components)
					c.m_bDestroyed = true;
				g.m_bDestroyed = true;
			}
			s_bRegistryDirty = true;
		}

		private static void CollectHierarchy(GameObject go, List<GameObject> all)
		{
			all.Add(go);
			foreach (Transform child in go.m_transform.m_children)
				CollectHierarchy(child.m_gameObject, all);
		}

		//------------------------------------------------
		// Frame phases
		//------------------------------------------------
		private static void RunStarts()
		{
			for (int guard = 0; guard < 100 && s_pendingStart.Count > 0; guard++)
			{
				bool bAny = false;
				foreach (MonoBehaviour mb in s_pendingStart.ToArray())
				{
					if (mb.m_bDestroyed || mb.m_bStarted)
					{
						s_pendingStart.Remove(mb);
						continue;
					}
					if (!mb.m_bAwoken || !mb.isActiveAndEnabled)
						continue;
					mb.m_bStarted = true;
					s_pendingStart.Remove(mb);
					bAny = true;
					object result = Call(mb, Messages.Get(mb.GetType()).Start, null);
					IEnumerator routine = result as IEnumerator;
					if (routine != null && !mb.m_bDestroyed)
						mb.StartCoroutine(routine);
				}
				if (!bAny)
					break;
			}
		}

		/// <summary>
		/// Only Update and LateUpdate are dispatched to all behaviours each frame; FixedUpdate,
		/// which Unity calls on its fixed timestep, is never called by this loop.
		/// </summary>
		private enum MessageKind { Update, LateUpdate }

		private static void CallAll(MessageKind kind)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				MessageTable table = Messages.Get(mb.GetType());
				MethodInfo method = kind == MessageKind.Update ? table.Update : table.LateUpdate;
				if (method == null || mb.m_bDestroyed || !mb.m_bStarted || !mb.isActiveAndEnabled)
					continue;
				Call(mb, method, null);
			}
		}

		//------------------------------------------------
		// Invoke
		//------------------------------------------------
		internal static void AddInvoke(MonoBehaviour target, string methodName, float time, float rate)
		{
			if (Messages.FindMethod(target.GetType(), methodName, 0) == null)
			{
				Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + methodName + " couldn't be called.");
				return;
			}
			InvokeEntry e = new InvokeEntry();
			e.m_target = target;
			e.m_method = methodName;
			e.m_due = Time.s_time + Math.Max(0f, time);
			e.m_rate = rate;
			s_invokes.Add(e);
		}

		internal static void CancelInvoke(MonoBehaviour target, string methodName)
		{
			foreach (InvokeEntry e in s_invokes)
			{
				if (ReferenceEquals(e.m_target, target) && (methodName == null || e.m_method == methodName))
					e.m_bCancelled = true;
			}
		}

		private static void RunInvokes()
		{
			if (s_invokes.Count == 0)
				return;
			foreach (InvokeEntry e in s_invokes.ToArray())
			{
				if (e.m_bCancelled || e.m_target.m_bDestroyed || Time.s_time < e.m_due)
					continue;
				if (e.m_rate > 0f)
					e.m_due += e.m_rate;
				else
					e.m_bCancelled = true;
				Call(e.m_target, Messages.FindMethod(e.m_target.GetType(), e.m_method, 0), null);
			}
			s_invokes.RemoveAll(e => e.m_bCancelled || e.m_target.m_bDestroyed);
		}

		//------------------------------------------------
		// Messages by name
		//------------------------------------------------
		internal static bool SendMessageTo(GameObject go, string methodName, object value)
		{
			bool received = false;
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_bDestroyed)
					continue;
				MethodInfo m1 = Messages.FindMethod(mb.GetType(), methodName, 1);
				if (m1 != null && (value == null ? !m1.GetParameters()[0].ParameterType.IsValueType : m1.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
				{
					Call(mb, m1, new object[] { value });
					received = true;
					continue;
				}
				MethodInfo m0 = Messages.FindMethod(mb.GetType(), methodName, 0);
				if (m0 != null)
				{
					Call(mb, m0, null);
					received = true;
				}
			}
			return received;
		}

		// Sends a parameterless message to every awake MonoBehaviour of an active hierarchy.
		internal static void SendToHierarchy(Transform t, string methodName)
		{
			if (!t.m_gameObject.activeInHierarchy)
				return;
			List<GameObject> all = new List<GameObject>();
			CollectHierarchy(t.m_gameObject, all);
			foreach (GameObject go in all)
			{
				foreach (Component c in go.m_components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.m_bAwoken && !mb.m_bDestroyed)
						Call(mb, Messages.FindMethod(mb.GetType(), methodName, 0), null);
				}
			}
		}

		// Exceptions thrown by a message are logged and the loop goes on, as in Unity.
		internal static object Call(object target, MethodInfo method, object[] args)
		{
			if (method == null)
				return null;
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}
	}

	//------------------------------------------------
	// Message lookup: private, protected or public, inherited; the most derived declaration wins.
	//------------------------------------------------
	internal sealed class MessageTable
	{
		public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationPause, OnApplicationQuit;
	}

	internal static class Messages
	{
		private static readonly Dictionary<Type, MessageTable> s_tables = new Dictionary<Type, MessageTable>();
		private static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();

		internal static MessageTable Get(Type type)
		{
			MessageTable table;
			if (s_tables.TryGetValue(type, out table))
				return table;
			table = new MessageTable();
			table.Awake = FindMethod(type, "Awake", 0);
			table.OnEnable = FindMethod(type, "OnEnable", 0);
			table.Start = FindMethod(type, "Start", 0);
			table.Update = FindMethod(type, "Update", 0);
			table.LateUpdate = FindMethod(type, "LateUpdate", 0);
			table.OnDisable = FindMethod(type, "OnDisable", 0);
			table.OnDestroy = FindMethod(type, "OnDestroy", 0);
			table.OnApplicationPause = FindMethod(type, "OnApplicationPause", 1);
			table.OnApplicationQuit = FindMethod(type, "OnApplicationQuit", 0);
			s_tables[type] = table;
			return table;
		}

		// Searches the type and its bases below the engine's own base classes.
		internal static MethodInfo FindMethod(Type type, string name, int nParams)
		{
			string key = type.AssemblyQualifiedName + ":" + name + ":" + nParams;
			MethodInfo found;
			if (s_methods.TryGetValue(key, out found))
				return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == nParams)
					{
						found = m;
						break;
					}
				}
				if (found != null)
					break;
			}
			s_methods[key] = found;
			return found;
		}
	}
}
