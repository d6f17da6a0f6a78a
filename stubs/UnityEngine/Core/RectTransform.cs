// Stand-in for the Unity engine (UnityEngine.RectTransform, RectTransformUtility): anchors, pivot and sizeDelta against the parent rect (the screen for a root).
using System;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }
		public enum Axis { Horizontal = 0, Vertical = 1 }

		private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		private Vector2 m_AnchoredPosition = Vector2.zero;
		private Vector2 m_SizeDelta = new Vector2(100f, 100f);
		private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		// The rect the anchors refer to: the parent's rect; for a root the screen, centred on the origin; nothing under a plain Transform.
		private Rect GetParentRect()
		{
			if (m_parent == null)
				return new Rect(-0.5f * Screen.width, -0.5f * Screen.height, Screen.width, Screen.height);
			RectTransform prt = m_parent as RectTransform;
			return prt != null ? prt.rect : new Rect(0f, 0f, 0f, 0f);
		}

		// Where anchoredPosition is measured from, in the parent's space.
		private Vector2 GetAnchorReference()
		{
			Rect pr = GetParentRect();
			float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
			float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
			return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
		}

		internal override Vector3 GetLocalPosition()
		{
			Vector2 reference = GetAnchorReference();
			return new Vector3(reference.x + m_AnchoredPosition.x, reference.y + m_AnchoredPosition.y, m_localPosition.z);
		}

		internal override void SetLocalPosition(Vector3 value)
		{
			Vector2 reference = GetAnchorReference();
			m_AnchoredPosition = new Vector2(value.x - reference.x, value.y - reference.y);
			m_localPosition = new Vector3(0f, 0f, value.z);
		}

		public Rect rect
		{
			get
			{
				Rect pr = GetParentRect();
				float w = pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
				float h = pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
				return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
			}
		}

		public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
		public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
		public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }

		public Vector3 anchoredPosition3D
		{
			get { return new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_localPosition.z); }
			set { m_AnchoredPosition = new Vector2(value.x, value.y); m_localPosition = new Vector3(0f, 0f, value.z); }
		}

		public Vector2 offsetMin
		{
			get { return m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
			set
			{
				Vector2 offset = value - offsetMin;
				m_SizeDelta -= offset;
				m_AnchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
			}
		}

		public Vector2 offsetMax
		{
			get { return m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
			set
			{
				Vector2 offset = value - offsetMax;
				m_SizeDelta += offset;
				m_AnchoredPosition += Vector2.Scale(offset, m_Pivot);
			}
		}

		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			if (fourCornersArray == null || fourCornersArray.Length < 4)
			{
				Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
				return;
			}
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
			fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
			fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			if (fourCornersArray == null || fourCornersArray.Length < 4)
			{
				Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
				return;
			}
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++)
				fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Rect pr = GetParentRect();
			if (axis == Axis.Horizontal)
				m_SizeDelta.x = size - pr.width * (m_AnchorMax.x - m_AnchorMin.x);
			else
				m_SizeDelta.y = size - pr.height * (m_AnchorMax.y - m_AnchorMin.y);
		}
	}

	// No camera maths in the stand-in: a screen pixel is a world unit, and the screen's centre is the world origin
	// (where a root RectTransform spans the screen).
	public static class RectTransformUtility
	{
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			// cam is ignored and the result is true on every call in this stub; Unity projects the
			// point through cam, treating a null cam as a screen-space overlay, and returns false
			// when that ray misses the rectangle's plane.
			Vector3 world = new Vector3(screenPoint.x - 0.5f * Screen.width, screenPoint.y - 0.5f * Screen.height, rect.position.z);
			Vector3 local = rect.InverseTransformPoint(world);
			localPoint = new Vector2(local.x, local.y);
			return true;
		}
	}
}
