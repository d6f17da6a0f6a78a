/*
 * Extends ToggleGroup to tell registered callbacks which toggle was active before and which is
 * active now. Start hooks the toggles of this group that are found among the children at that
 * moment, inactive ones included. It then fires the callbacks once with a null previous toggle,
 * and later calls come only from those hooks.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;


public class lwToggleGroupWithListener : ToggleGroup
{
	/// <summary>
	/// Callback type which informs us when the active toggle changes.
	/// </summary>
	public delegate void OnToggleChangedCbk(Toggle previousToggleSelected, Toggle currentToggleSelected);

	// Members.

	Toggle	m_previousToggleSelected;
	Toggle	m_currentToggleSelected;
	OnToggleChangedCbk m_toggleChangedCbk;

	public lwToggleGroupWithListener () { }
	public void AddCallback(OnToggleChangedCbk cbk) { m_toggleChangedCbk += cbk; }
	public void RemoveCallback(OnToggleChangedCbk cbk) { m_toggleChangedCbk -= cbk; }
	protected override void Start()
	{
		base.Start();

		m_previousToggleSelected = null;
		m_currentToggleSelected = Active();

		foreach(Toggle toggle in gameObject.GetComponentsInChildren<Toggle>(true))
		{
			if (toggle.group == this)
			{
				toggle.onValueChanged.AddListener(
					bIsSelected =>
					{
						// Deselect events are ignored, and so is a select that leaves the active
						// toggle unchanged, so each change reaches the callbacks once.
						if (!bIsSelected)
							return;
							
						Toggle currentToggleSelected = Active();

						if (m_currentToggleSelected == currentToggleSelected)
							return;

						m_previousToggleSelected = m_currentToggleSelected;
						m_currentToggleSelected = currentToggleSelected;

						if (m_toggleChangedCbk != null)
							m_toggleChangedCbk(m_previousToggleSelected, m_currentToggleSelected);
				});
			}
		}
		

		if (m_toggleChangedCbk != null)
			m_toggleChangedCbk(m_previousToggleSelected, m_currentToggleSelected);
	}
	public Toggle Active()
	{
		IEnumerator<Toggle> enumerator = base.ActiveToggles().GetEnumerator();
		enumerator.MoveNext();
		return enumerator.Current;
	}
}
