// Stand-in for the Unity engine (UnityEngine.Transform): hierarchy, sibling order and local/world TRS maths.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		internal Vector3 m_localPosition = Vector3.zero;
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = Vector3.one;

		protected Transform() { }

		//------------------------------------------------
		// Local and world pose
		//------------------------------------------------
		internal virtual Vector3 GetLocalPosition() { return m_localPosition; }
		internal virtual void SetLocalPosition(Vector3 value) { m_localPosition = value; }

		public Vector3 localPosition
		{
			get { return GetLocalPosition(); }
			set { SetLocalPosition(value); }
		}

		public Vector3 position
		{
			get { return m_parent == null ? GetLocalPosition() : m_parent.TransformPoint(GetLocalPosition()); }
			set { SetLocalPosition(m_parent == null ? value : m_parent.InverseTransformPoint(value)); }
		}

		public Quaternion localRotation
		{
			get { return m_localRotation; }
			set { m_localRotation = value; }
		}

		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 localScale
		{
			get { return m_localScale; }
			set { m_localScale = value; }
		}

		// Scale without the skew of rotated parents, as Unity's lossyScale.
		public Vector3 lossyScale
		{
			get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles
		{
			get { return m_localRotation.eulerAngles; }
			set { m_localRotation = Quaternion.Euler(value); }
		}

		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = m_localRotation * Vector3.Scale(m_localScale, position) + GetLocalPosition();
			return m_parent == null ? p : m_parent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = m_parent == null ? position : m_parent.InverseTransformPoint(position);
			p = Quaternion.Inverse(m_localRotation) * (p - GetLocalPosition());
			return new Vector3(SafeDiv(p.x, m_localScale.x), SafeDiv(p.y, m_localScale.y), SafeDiv(p.z, m_localScale.z));
		}

		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

		private static float SafeDiv(float a, float b) { return b == 0f ? 0f : a / b; }

		public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }

		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers.x, eulers.y, eulers.z);
			if (relativeTo == Space.Self)
				m_localRotation = m_localRotation * q;
			else
				rotation = q * rotation;
		}

		public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self); }
		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) { Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo); }

		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			Vector3 worldAxis = relativeTo == Space.Self ? TransformDirection(axis) : axis;
			rotation = Quaternion.AngleAxis(angle, worldAxis) * rotation;
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		//------------------------------------------------
		// Hierarchy
		//------------------------------------------------
		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, m_parent) || m_bDestroyed)
				return;
			if (parent != null && (parent == this || parent.IsChildOf(this)))
			{
				Debug.LogError("Cannot set the parent of '" + name + "' to one of its own children.");
				return;
			}
			bool wasActive = m_gameObject.activeInHierarchy;
			Vector3 worldPos = Vector3.zero;
			Quaternion worldRot = Quaternion.identity;
			Vector3 worldScale = Vector3.one;
			if (worldPositionStays)
			{
				worldPos = position;
				worldRot = rotation;
				worldScale = lossyScale;
			}

			EngineLoop.SendToHierarchy(this, "OnBeforeTransformParentChanged");
			Detach();
			Attach(parent, -1);

			if (worldPositionStays)
			{
				rotation = worldRot;
				if (m_parent != null)
				{
					Vector3 ps = m_parent.lossyScale;
					m_localScale = new Vector3(SafeDiv(worldScale.x, ps.x), SafeDiv(worldScale.y, ps.y), SafeDiv(worldScale.z, ps.z));
				}
				else
					m_localScale = worldScale;
				position = worldPos;
			}

			EngineLoop.HierarchyActiveChanged(m_gameObject, wasActive);
			EngineLoop.SendToHierarchy(this, "OnTransformParentChanged");
		}

		// Takes the transform out of its parent's children (or the roots).
		internal void Detach()
		{
			if (m_parent != null)
				m_parent.m_children.Remove(this);
			else
				EngineLoop.s_roots.Remove(this);
			m_parent = null;
		}

		internal void Attach(Transform parent, int index)
		{
			m_parent = parent;
			List<Transform> siblings = parent != null ? parent.m_children : EngineLoop.s_roots;
			if (index < 0 || index > siblings.Count)
				siblings.Add(this);
			else
				siblings.Insert(index, this);
		}

		private List<Transform> Siblings { get { return m_parent != null ? m_parent.m_children : EngineLoop.s_roots; } }

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_parent != null)
					t = t.m_parent;
				return t;
			}
		}

		public int childCount { get { return m_children.Count; } }

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= m_children.Count)
				throw new UnityException("Transform child out of bounds");
			return m_children[index];
		}

		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; t != null; t = t.m_parent)
			{
				if (ReferenceEquals(t, parent))
					return true;
			}
			return false;
		}

		// A name or a '/' separated path of child names, inactive children included.
		public Transform Find(string n)
		{
			Transform current = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0)
					continue;
				Transform next = null;
				foreach (Transform child in current.m_children)
				{
					if (child.m_gameObject.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
					return null;
				current = next;
			}
			return current;
		}

		public int GetSiblingIndex() { return Siblings.IndexOf(this); }

		public void SetSiblingIndex(int index)
		{
			List<Transform> siblings = Siblings;
			siblings.Remove(this);
			if (index < 0)
				index = 0;
			if (index > siblings.Count)
				index = siblings.Count;
			siblings.Insert(index, this);
		}

		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(Siblings.Count); }

		// Walks the children by index, as Unity's enumerator does.
		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < m_children.Count; i++)
				yield return m_children[i];
		}
	}

	public class UnityException : SystemException
	{
		public UnityException() : base("A Unity Runtime error occurred!") { }
		public UnityException(string message) : base(message) { }
		public UnityException(string message, Exception innerException) : base(message, innerException) { }
	}
}
