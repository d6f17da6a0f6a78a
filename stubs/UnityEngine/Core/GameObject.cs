// Stand-in for the Unity engine (UnityEngine.GameObject): components, activation, GetComponent* searches, SendMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		internal bool m_activeSelf = true;
		private string m_tag = "Untagged";
		private int m_layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			EngineLoop.RegisterGameObject(this, true);
		}

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			EngineLoop.RegisterGameObject(this, true);
			if (components != null)
			{
				foreach (Type t in components)
					AddComponent(t);
			}
		}

		// Clones: a bare object (its Transform is added by the cloner).
		internal GameObject(string name, bool bBare)
		{
			this.name = name;
			EngineLoop.RegisterGameObject(this, false);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_transform; } }

		public int layer
		{
			get { return m_layer; }
			// Any int is stored as the layer in this stub, while Unity accepts only layers 0 to 31
			// and reports an error for other values.
			set { m_layer = value; }
		}

		public string tag
		{
			get { return m_tag; }
			// Any string is stored as the tag in this stub, unlike Unity, which rejects a tag that
			// is not defined in the project's tag list.
			set { m_tag = value; }
		}

		/// <summary>
		/// A plain string comparison, so an undefined tag simply gives false in this stub, whereas
		/// Unity reports an error for a tag that is not defined in the project.
		/// </summary>
		public bool CompareTag(string tag) { return m_tag == tag; }

		//------------------------------------------------
		// Activation
		//------------------------------------------------
		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_transform; t != null; t = t.m_parent)
				{
					GameObject go = t.m_gameObject;
					if (!go.m_activeSelf || go.m_bDestroyed)
						return false;
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_bDestroyed || m_activeSelf == value)
				return;
			bool wasActive = activeInHierarchy;
			m_activeSelf = value;
			EngineLoop.HierarchyActiveChanged(this, wasActive);
		}

		//------------------------------------------------
		// Components
		//------------------------------------------------
		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			return EngineLoop.AddComponent(this, componentType);
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_components)
			{
				if (c is T)
					return (T)(object)c;
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
			{
				if (type.IsInstanceOfType(c))
					return c;
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			GetComponents<T>(result);
			return result.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in m_components)
			{
				if (c is T)
					results.Add((T)(object)c);
			}
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> result = new List<Component>();
			foreach (Component c in m_components)
			{
				if (type.IsInstanceOfType(c))
					result.Add(c);
			}
			return result.ToArray();
		}

		// Depth first: this object, then each child subtree in sibling order.
		private void CollectInChildren(Type type, bool includeInactive, bool firstOnly, List<Component> results)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			foreach (Component c in m_components)
			{
				if (type.IsInstanceOfType(c))
				{
					results.Add(c);
					if (firstOnly)
						return;
				}
			}
			List<Transform> children = m_transform.m_children;
			for (int i = 0; i < children.Count; i++)
			{
				children[i].m_gameObject.CollectInChildren(type, includeInactive, firstOnly, results);
				if (firstOnly && results.Count > 0)
					return;
			}
		}

		private void CollectInParent(Type type, bool includeInactive, bool firstOnly, List<Component> results)
		{
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				GameObject go = t.m_gameObject;
				if (!includeInactive && !go.activeInHierarchy)
					continue;
				foreach (Component c in go.m_components)
				{
					if (type.IsInstanceOfType(c))
					{
						results.Add(c);
						if (firstOnly)
							return;
					}
				}
			}
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> results = new List<Component>(1);
			CollectInChildren(type, includeInactive, true, results);
			return results.Count > 0 ? results[0] : null;
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			GetComponentsInChildren<T>(includeInactive, result);
			return result.ToArray();
		}

		public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren<T>(false, results); }

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, false, found);
			results.Clear();
			foreach (Component c in found)
				results.Add((T)(object)c);
		}

		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(type, includeInactive, false, found);
			return found.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public Component GetComponentInParent(Type type)
		{
			List<Component> results = new List<Component>(1);
			CollectInParent(type, false, true, results);
			return results.Count > 0 ? results[0] : null;
		}

		public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			GetComponentsInParent<T>(includeInactive, result);
			return result.ToArray();
		}

		public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
		{
			List<Component> found = new List<Component>();
			CollectInParent(typeof(T), includeInactive, false, found);
			results.Clear();
			foreach (Component c in found)
				results.Add((T)(object)c);
		}

		public Component[] GetComponentsInParent(Type type) { return GetComponentsInParent(type, false); }

		public Component[] GetComponentsInParent(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInParent(type, includeInactive, false, found);
			return found.ToArray();
		}

		//------------------------------------------------
		// Messages by name
		//------------------------------------------------
		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = EngineLoop.SendMessageTo(this, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				if (EngineLoop.SendMessageTo(t.m_gameObject, methodName, value))
					received = true;
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}
}
