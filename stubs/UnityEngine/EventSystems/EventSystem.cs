// Stand-in for the Unity engine (UnityEngine.EventSystems.EventSystem, BaseRaycaster): the current event system and its selection; no input is polled.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		private static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();

		private GameObject m_CurrentSelected;
		private bool m_SelectionGuard;

		public static EventSystem current
		{
			get { return m_EventSystems.Count > 0 ? m_EventSystems[0] : null; }
		}

		public GameObject currentSelectedGameObject
		{
			get { return m_CurrentSelected; }
		}

		// The previous selection gets OnDeselect, the new one OnSelect.
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			// A reentrant call returns silently here; Unity logs an error first.
			if (m_SelectionGuard || selected == m_CurrentSelected)
				return;

			m_SelectionGuard = true;
			GameObject previous = m_CurrentSelected;
			m_CurrentSelected = selected;
			if (previous != null)
				foreach (IDeselectHandler h in previous.GetComponents<IDeselectHandler>())
					h.OnDeselect(pointer);
			if (m_CurrentSelected != null)
				foreach (ISelectHandler h in m_CurrentSelected.GetComponents<ISelectHandler>())
					h.OnSelect(pointer);
			m_SelectionGuard = false;
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			m_EventSystems.Add(this);
		}

		protected override void OnDisable()
		{
			m_EventSystems.Remove(this);
			base.OnDisable();
		}
	}

	public abstract class BaseRaycaster : UIBehaviour { }
}
