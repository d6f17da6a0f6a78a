// Stand-in for the Unity engine (UnityEngine.UI.Selectable, Button, AnimationTriggers): interactable state and click events; state transitions are visual.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public class AnimationTriggers
	{
		[SerializeField] private string m_NormalTrigger = "Normal";
		[SerializeField] private string m_HighlightedTrigger = "Highlighted";
		[SerializeField] private string m_PressedTrigger = "Pressed";
		[SerializeField] private string m_DisabledTrigger = "Disabled";

		public string normalTrigger { get { return m_NormalTrigger; } set { m_NormalTrigger = value; } }
		public string highlightedTrigger { get { return m_HighlightedTrigger; } set { m_HighlightedTrigger = value; } }
		public string pressedTrigger { get { return m_PressedTrigger; } set { m_PressedTrigger = value; } }
		public string disabledTrigger { get { return m_DisabledTrigger; } set { m_DisabledTrigger = value; } }
	}

	[DisallowMultipleComponent]
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		[SerializeField] private AnimationTriggers m_AnimationTriggers = new AnimationTriggers();
		[SerializeField] private bool m_Interactable = true;

		public AnimationTriggers animationTriggers { get { return m_AnimationTriggers; } set { m_AnimationTriggers = value; } }

		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				if (m_Interactable == value)
					return;
				m_Interactable = value;
				if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
					EventSystem.current.SetSelectedGameObject(null);
			}
		}

		public Animator animator
		{
			get { return GetComponent<Animator>(); }
		}

		// Parent canvas groups are read on demand: a non-interactable group blocks, up to a group that ignores its parents.
		private bool GroupsAllowInteraction()
		{
			Transform t = transform;
			while (t != null)
			{
				foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
				{
					if (group.enabled && !group.interactable)
						return false;
					if (group.ignoreParentGroups)
						return true;
				}
				t = t.parent;
			}
			return true;
		}

		public virtual bool IsInteractable()
		{
			return m_Interactable && GroupsAllowInteraction();
		}

		/// <summary>
		/// Unity also records the press for its transition and selects only when the navigation
		/// mode is not None; this stub selects on any interactable left press.
		/// </summary>
		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			if (IsInteractable() && EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
		}

		/// <summary>
		/// These are empty here; in Unity they track pointer and selection state and replay the
		/// transition.
		/// </summary>
		public virtual void OnPointerUp(PointerEventData eventData) { }
		public virtual void OnPointerEnter(PointerEventData eventData) { }
		public virtual void OnPointerExit(PointerEventData eventData) { }
		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }
	}

	/// <summary>
	/// Unity's Button also handles submit events and raises onClick from them; this one raises it
	/// only from pointer clicks.
	/// </summary>
	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}

		// A left click on an active, interactable button raises onClick.
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			if (!IsActive() || !IsInteractable())
				return;
			m_OnClick.Invoke();
		}
	}
}
