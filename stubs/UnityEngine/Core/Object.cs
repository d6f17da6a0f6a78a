// Stand-in for the Unity engine (UnityEngine.Object): identity, fake-null, Destroy at the end of the frame, Instantiate as a deep clone, FindObjectOfType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		private static int s_nextInstanceID;

		private int m_InstanceID;
		private string m_Name = "";
		internal bool m_bDestroyed;
		internal bool m_bDontDestroyOnLoad;

		public Object()
		{
			m_InstanceID = -(++s_nextInstanceID);
		}

		internal virtual string GetNameCore() { return m_Name; }
		internal virtual void SetNameCore(string value) { m_Name = value; }

		public string name
		{
			get { return GetNameCore(); }
			set { SetNameCore(value); }
		}

		public int GetInstanceID() { return m_InstanceID; }

		internal void NewInstanceID() { m_InstanceID = -(++s_nextInstanceID); }

		public override int GetHashCode() { return m_InstanceID; }

		public override bool Equals(object other)
		{
			Object rhs = other as Object;
			if (ReferenceEquals(rhs, null) && other != null)
				return false;
			return CompareBaseObjects(this, rhs);
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		// A destroyed object compares equal to null (Unity's fake null).
		private static bool CompareBaseObjects(Object lhs, Object rhs)
		{
			bool lhsNull = ReferenceEquals(lhs, null);
			bool rhsNull = ReferenceEquals(rhs, null);
			if (lhsNull && rhsNull)
				return true;
			if (rhsNull)
				return lhs.m_bDestroyed;
			if (lhsNull)
				return rhs.m_bDestroyed;
			return ReferenceEquals(lhs, rhs);
		}

		public static implicit operator bool(Object exists)
		{
			return !CompareBaseObjects(exists, null);
		}

		public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }
		public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }

		//------------------------------------------------
		// Destruction
		//------------------------------------------------
		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (ReferenceEquals(obj, null))
				return;
			EngineLoop.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (ReferenceEquals(obj, null))
				return;
			// allowDestroyingAssets is ignored and the object goes to EngineLoop.DestroyNow either
			// way, whereas Unity refuses to destroy an asset unless that flag is true.
			EngineLoop.DestroyNow(obj);
		}

		public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
		public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }

		public static void DontDestroyOnLoad(Object target)
		{
			if (ReferenceEquals(target, null))
				return;
			// Any object gets the mark in this stub, nested or not, and a component marks its
			// GameObject; Unity applies DontDestroyOnLoad only to root GameObjects, or to
			// components on them, and warns otherwise.
			Component c = target as Component;
			Object marked = (c != null) ? c.gameObject : target;
			if (!ReferenceEquals(marked, null))
				marked.m_bDontDestroyOnLoad = true;
		}

		//------------------------------------------------
		// Instantiate
		//------------------------------------------------
		public static Object Instantiate(Object original)
		{
			return ObjectCloner.Clone(original, null, false, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return ObjectCloner.Clone(original, null, false, true, position, rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return ObjectCloner.Clone(original, parent, false, true, position, rotation);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return ObjectCloner.Clone(original, parent, false, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return ObjectCloner.Clone(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation, parent);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, parent);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Instantiate((Object)original, parent, worldPositionStays);
		}

		//------------------------------------------------
		// Find (live objects on active GameObjects)
		//------------------------------------------------
		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			List<Object> found = EngineLoop.FindObjects(type, true);
			return found.Count > 0 ? found[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<Object> found = EngineLoop.FindObjects(typeof(T), false);
			T[] result = new T[found.Count];
			for (int i = 0; i < found.Count; i++)
				result[i] = (T)found[i];
			return result;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return EngineLoop.FindObjects(type, false).ToArray();
		}
	}
}
