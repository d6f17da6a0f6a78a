// Stand-in for the Unity engine (UnityEngine.UI layout: interfaces, LayoutGroup, Horizontal/VerticalLayoutGroup, LayoutElement, ContentSizeFitter, LayoutRebuilder, LayoutUtility).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public interface ILayoutElement
	{
		void CalculateLayoutInputHorizontal();
		void CalculateLayoutInputVertical();
		float minWidth { get; }
		float preferredWidth { get; }
		float flexibleWidth { get; }
		float minHeight { get; }
		float preferredHeight { get; }
		float flexibleHeight { get; }
		int layoutPriority { get; }
	}

	public interface ILayoutController
	{
		void SetLayoutHorizontal();
		void SetLayoutVertical();
	}

	public interface ILayoutGroup : ILayoutController { }

	public interface ILayoutSelfController : ILayoutController { }

	public interface ILayoutIgnorer
	{
		bool ignoreLayout { get; }
	}

	/// <summary>
	/// Unlike Unity's LayoutGroup, no enable, disable, resize or child-change message here calls
	/// SetDirty or clears m_Tracker; only the padding and spacing setters mark it dirty.
	/// </summary>
	[DisallowMultipleComponent]
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();
		/// <summary>
		/// Unity also exposes this as the childAlignment property; here it comes only from
		/// serialized data.
		/// </summary>
		[SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

		protected DrivenRectTransformTracker m_Tracker;
		private Vector2 m_TotalMinSize = Vector2.zero;
		private Vector2 m_TotalPreferredSize = Vector2.zero;
		private Vector2 m_TotalFlexibleSize = Vector2.zero;
		private List<RectTransform> m_RectChildren = new List<RectTransform>();

		public RectOffset padding { get { return m_Padding; } set { SetProperty(ref m_Padding, value); } }

		protected RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		protected List<RectTransform> rectChildren
		{
			get { return m_RectChildren; }
		}

		protected LayoutGroup()
		{
			if (m_Padding == null)
				m_Padding = new RectOffset();
		}

		// Collects the active children that do not ignore layout.
		public virtual void CalculateLayoutInputHorizontal()
		{
			m_RectChildren.Clear();
			for (int i = 0; i < rectTransform.childCount; i++)
			{
				RectTransform rect = rectTransform.GetChild(i) as RectTransform;
				if (rect == null || !rect.gameObject.activeInHierarchy)
					continue;

				bool ignore = false;
				foreach (Component c in rect.GetComponents<Component>())
				{
					ILayoutIgnorer ignorer = c as ILayoutIgnorer;
					Behaviour b = c as Behaviour;
					if (ignorer != null && (b == null || b.isActiveAndEnabled) && ignorer.ignoreLayout)
					{
						ignore = true;
						break;
					}
				}
				if (!ignore)
					m_RectChildren.Add(rect);
			}
			m_Tracker.Clear();
		}

		public abstract void CalculateLayoutInputVertical();

		public virtual float minWidth { get { return GetTotalMinSize(0); } }
		public virtual float preferredWidth { get { return GetTotalPreferredSize(0); } }
		public virtual float flexibleWidth { get { return GetTotalFlexibleSize(0); } }
		public virtual float minHeight { get { return GetTotalMinSize(1); } }
		public virtual float preferredHeight { get { return GetTotalPreferredSize(1); } }
		public virtual float flexibleHeight { get { return GetTotalFlexibleSize(1); } }
		public virtual int layoutPriority { get { return 0; } }

		public abstract void SetLayoutHorizontal();
		public abstract void SetLayoutVertical();

		protected float GetTotalMinSize(int axis) { return m_TotalMinSize[axis]; }
		protected float GetTotalPreferredSize(int axis) { return m_TotalPreferredSize[axis]; }
		protected float GetTotalFlexibleSize(int axis) { return m_TotalFlexibleSize[axis]; }

		protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
		{
			float requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
			float availableSpace = rectTransform.rect.size[axis];
			float surplusSpace = availableSpace - requiredSpace;
			float alignmentOnAxis = GetAlignmentOnAxis(axis);
			return (axis == 0 ? padding.left : padding.top) + surplusSpace * alignmentOnAxis;
		}

		protected float GetAlignmentOnAxis(int axis)
		{
			if (axis == 0)
				return ((int)m_ChildAlignment % 3) * 0.5f;
			return ((int)m_ChildAlignment / 3) * 0.5f;
		}

		protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
		{
			m_TotalMinSize[axis] = totalMin;
			m_TotalPreferredSize[axis] = totalPreferred;
			m_TotalFlexibleSize[axis] = totalFlexible;
		}

		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos)
		{
			if (rect == null)
				return;
			m_Tracker.Add(this, rect, DrivenTransformProperties.Anchors | (axis == 0 ? DrivenTransformProperties.AnchoredPositionX : DrivenTransformProperties.AnchoredPositionY));
			SetInsetAndSizeFromParentEdge(rect, axis, pos, rect.sizeDelta[axis]);
		}

		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
		{
			if (rect == null)
				return;
			m_Tracker.Add(this, rect, DrivenTransformProperties.Anchors |
				(axis == 0 ? (DrivenTransformProperties.AnchoredPositionX | DrivenTransformProperties.SizeDeltaX) : (DrivenTransformProperties.AnchoredPositionY | DrivenTransformProperties.SizeDeltaY)));
			SetInsetAndSizeFromParentEdge(rect, axis, pos, size);
		}

		// RectTransform.SetInsetAndSizeFromParentEdge from the left edge (axis 0) or the top edge (axis 1).
		private static void SetInsetAndSizeFromParentEdge(RectTransform rect, int axis, float inset, float size)
		{
			bool end = axis == 1;
			float anchorValue = end ? 1 : 0;
			Vector2 anchor = rect.anchorMin;
			anchor[axis] = anchorValue;
			rect.anchorMin = anchor;
			anchor = rect.anchorMax;
			anchor[axis] = anchorValue;
			rect.anchorMax = anchor;

			Vector2 sizeDelta = rect.sizeDelta;
			sizeDelta[axis] = size;
			rect.sizeDelta = sizeDelta;

			Vector2 position = rect.anchoredPosition;
			position[axis] = end ? (-inset - size * (1 - rect.pivot[axis])) : (inset + size * rect.pivot[axis]);
			rect.anchoredPosition = position;
		}

		protected void SetProperty<T>(ref T currentValue, T newValue)
		{
			if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue)))
				return;
			currentValue = newValue;
			SetDirty();
		}

		protected void SetDirty()
		{
			if (!IsActive())
				return;
			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
		}
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		/// <summary>
		/// Only spacing has a property in this stub; Unity also exposes
		/// childForceExpandWidth/Height and childControlWidth/Height, so here those four keep their
		/// serialized values.
		/// </summary>
		[SerializeField] protected float m_Spacing = 0;
		[SerializeField] protected bool m_ChildForceExpandWidth = true;
		[SerializeField] protected bool m_ChildForceExpandHeight = true;
		[SerializeField] protected bool m_ChildControlWidth = true;
		[SerializeField] protected bool m_ChildControlHeight = true;

		public float spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }

		protected void CalcAlongAxis(int axis, bool isVertical)
		{
			float combinedPadding = (axis == 0 ? padding.horizontal : padding.vertical);
			bool controlSize = (axis == 0 ? m_ChildControlWidth : m_ChildControlHeight);
			bool childForceExpandSize = (axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight);

			float totalMin = combinedPadding;
			float totalPreferred = combinedPadding;
			float totalFlexible = 0;

			bool alongOtherAxis = (isVertical ^ (axis == 1));
			for (int i = 0; i < rectChildren.Count; i++)
			{
				float min, preferred, flexible;
				GetChildSizes(rectChildren[i], axis, controlSize, childForceExpandSize, out min, out preferred, out flexible);

				if (alongOtherAxis)
				{
					totalMin = Mathf.Max(min + combinedPadding, totalMin);
					totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
					totalFlexible = Mathf.Max(flexible, totalFlexible);
				}
				else
				{
					totalMin += min + spacing;
					totalPreferred += preferred + spacing;
					totalFlexible += flexible;
				}
			}

			if (!alongOtherAxis && rectChildren.Count > 0)
			{
				totalMin -= spacing;
				totalPreferred -= spacing;
			}
			totalPreferred = Mathf.Max(totalMin, totalPreferred);
			SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
		}

		protected void SetChildrenAlongAxis(int axis, bool isVertical)
		{
			float size = rectTransform.rect.size[axis];
			bool controlSize = (axis == 0 ? m_ChildControlWidth : m_ChildControlHeight);
			bool childForceExpandSize = (axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight);
			float alignmentOnAxis = GetAlignmentOnAxis(axis);

			bool alongOtherAxis = (isVertical ^ (axis == 1));
			if (alongOtherAxis)
			{
				float innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);
				for (int i = 0; i < rectChildren.Count; i++)
				{
					RectTransform child = rectChildren[i];
					float min, preferred, flexible;
					GetChildSizes(child, axis, controlSize, childForceExpandSize, out min, out preferred, out flexible);

					float requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0 ? size : preferred);
					float startOffset = GetStartOffset(axis, requiredSpace);
					if (controlSize)
					{
						SetChildAlongAxis(child, axis, startOffset, requiredSpace);
					}
					else
					{
						float offsetInCell = (requiredSpace - child.sizeDelta[axis]) * alignmentOnAxis;
						SetChildAlongAxis(child, axis, startOffset + offsetInCell);
					}
				}
			}
			else
			{
				float pos = (axis == 0 ? padding.left : padding.top);
				if (GetTotalFlexibleSize(axis) == 0 && GetTotalPreferredSize(axis) < size)
					pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));

				float minMaxLerp = 0;
				if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis))
					minMaxLerp = Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));

				float itemFlexibleMultiplier = 0;
				if (size > GetTotalPreferredSize(axis) && GetTotalFlexibleSize(axis) > 0)
					itemFlexibleMultiplier = (size - GetTotalPreferredSize(axis)) / GetTotalFlexibleSize(axis);

				for (int i = 0; i < rectChildren.Count; i++)
				{
					RectTransform child = rectChildren[i];
					float min, preferred, flexible;
					GetChildSizes(child, axis, controlSize, childForceExpandSize, out min, out preferred, out flexible);

					float childSize = Mathf.Lerp(min, preferred, minMaxLerp);
					childSize += flexible * itemFlexibleMultiplier;
					if (controlSize)
					{
						SetChildAlongAxis(child, axis, pos, childSize);
					}
					else
					{
						float offsetInCell = (childSize - child.sizeDelta[axis]) * alignmentOnAxis;
						SetChildAlongAxis(child, axis, pos + offsetInCell);
					}
					pos += childSize + spacing;
				}
			}
		}

		private void GetChildSizes(RectTransform child, int axis, bool controlSize, bool childForceExpand, out float min, out float preferred, out float flexible)
		{
			if (!controlSize)
			{
				min = child.sizeDelta[axis];
				preferred = min;
				flexible = 0;
			}
			else
			{
				min = LayoutUtility.GetMinSize(child, axis);
				preferred = LayoutUtility.GetPreferredSize(child, axis);
				flexible = LayoutUtility.GetFlexibleSize(child, axis);
			}

			if (childForceExpand)
				flexible = Mathf.Max(flexible, 1);
		}
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		public override void CalculateLayoutInputHorizontal()
		{
			base.CalculateLayoutInputHorizontal();
			CalcAlongAxis(0, true);
		}

		public override void CalculateLayoutInputVertical()
		{
			CalcAlongAxis(1, true);
		}

		public override void SetLayoutHorizontal()
		{
			SetChildrenAlongAxis(0, true);
		}

		public override void SetLayoutVertical()
		{
			SetChildrenAlongAxis(1, true);
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
	{
		[SerializeField] private bool m_IgnoreLayout = false;
		[SerializeField] private float m_MinWidth = -1;
		[SerializeField] private float m_MinHeight = -1;
		[SerializeField] private float m_PreferredWidth = -1;
		[SerializeField] private float m_PreferredHeight = -1;
		[SerializeField] private float m_FlexibleWidth = -1;
		[SerializeField] private float m_FlexibleHeight = -1;
		[SerializeField] private int m_LayoutPriority = 1;

		public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { if (m_IgnoreLayout != value) { m_IgnoreLayout = value; SetDirty(); } } }
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth { get { return m_MinWidth; } set { if (m_MinWidth != value) { m_MinWidth = value; SetDirty(); } } }
		public virtual float minHeight { get { return m_MinHeight; } set { if (m_MinHeight != value) { m_MinHeight = value; SetDirty(); } } }
		public virtual float preferredWidth { get { return m_PreferredWidth; } set { if (m_PreferredWidth != value) { m_PreferredWidth = value; SetDirty(); } } }
		public virtual float preferredHeight { get { return m_PreferredHeight; } set { if (m_PreferredHeight != value) { m_PreferredHeight = value; SetDirty(); } } }
		/// <summary>
		/// flexibleWidth, flexibleHeight and layoutPriority have no setters here, unlike Unity, and
		/// nothing marks the layout dirty on enable or disable as Unity's LayoutElement does.
		/// </summary>
		public virtual float flexibleWidth { get { return m_FlexibleWidth; } }
		public virtual float flexibleHeight { get { return m_FlexibleHeight; } }
		public virtual int layoutPriority { get { return m_LayoutPriority; } }

		protected void SetDirty()
		{
			if (!IsActive())
				return;
			LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
	{
		public enum FitMode
		{
			Unconstrained,
			MinSize,
			PreferredSize
		}

		/// <summary>
		/// Unity exposes these as horizontalFit and verticalFit, with setters that mark the layout
		/// dirty; here they come only from serialized data.
		/// </summary>
		[SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
		[SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

		private RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		/// <summary>
		/// Unity also registers sizeDelta on the fitted axis as driven through a tracker; here the
		/// size is set with no tracking.
		/// </summary>
		private void HandleSelfFittingAlongAxis(int axis)
		{
			FitMode fitting = (axis == 0 ? m_HorizontalFit : m_VerticalFit);
			if (fitting == FitMode.Unconstrained)
				return;

			RectTransform.Axis rtAxis = (RectTransform.Axis)axis;
			if (fitting == FitMode.MinSize)
				rectTransform.SetSizeWithCurrentAnchors(rtAxis, LayoutUtility.GetMinSize(rectTransform, axis));
			else
				rectTransform.SetSizeWithCurrentAnchors(rtAxis, LayoutUtility.GetPreferredSize(rectTransform, axis));
		}

		public virtual void SetLayoutHorizontal()
		{
			HandleSelfFittingAlongAxis(0);
		}

		public virtual void SetLayoutVertical()
		{
			HandleSelfFittingAlongAxis(1);
		}
	}

	// There is no canvas update loop, so a rebuild request is not queued.
	public class LayoutRebuilder
	{
		/// <summary>
		/// The rect is ignored; Unity walks up to the root layout group and queues its rebuild,
		/// which later calls the layout methods above.
		/// </summary>
		public static void MarkLayoutForRebuild(RectTransform rect) { }
	}

	public static class LayoutUtility
	{
		public static float GetMinSize(RectTransform rect, int axis)
		{
			return axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);
		}

		public static float GetPreferredSize(RectTransform rect, int axis)
		{
			return axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
		}

		public static float GetFlexibleSize(RectTransform rect, int axis)
		{
			return axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect);
		}

		public static float GetMinWidth(RectTransform rect) { return GetLayoutProperty(rect, e => e.minWidth, 0); }
		public static float GetPreferredWidth(RectTransform rect) { return Mathf.Max(GetLayoutProperty(rect, e => e.minWidth, 0), GetLayoutProperty(rect, e => e.preferredWidth, 0)); }
		public static float GetFlexibleWidth(RectTransform rect) { return GetLayoutProperty(rect, e => e.flexibleWidth, 0); }
		public static float GetMinHeight(RectTransform rect) { return GetLayoutProperty(rect, e => e.minHeight, 0); }
		public static float GetPreferredHeight(RectTransform rect) { return Mathf.Max(GetLayoutProperty(rect, e => e.minHeight, 0), GetLayoutProperty(rect, e => e.preferredHeight, 0)); }
		public static float GetFlexibleHeight(RectTransform rect) { return GetLayoutProperty(rect, e => e.flexibleHeight, 0); }

		// The highest priority enabled layout element with a non-negative value wins; ties keep the largest value.
		public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
		{
			if (rect == null)
				return 0;
			float min = defaultValue;
			int maxPriority = int.MinValue;
			foreach (Component c in rect.GetComponents<Component>())
			{
				ILayoutElement layoutComp = c as ILayoutElement;
				if (layoutComp == null)
					continue;
				Behaviour b = c as Behaviour;
				if (b != null && !b.isActiveAndEnabled)
					continue;

				int priority = layoutComp.layoutPriority;
				if (priority < maxPriority)
					continue;
				float prop = property(layoutComp);
				if (prop < 0)
					continue;

				if (priority > maxPriority)
				{
					min = prop;
					maxPriority = priority;
				}
				else if (prop > min)
				{
					min = prop;
				}
			}
			return min;
		}
	}
}
