/*
 * Shows tutorial progress either through a goal bar or, when there is no bar, through a "label X /
 * N" text and optionally a row of step elements laid out between two anchors. Init must run first:
 * it stores the bar and the step count, builds the elements when needed and sets step 0. SetStep
 * then sends a progress ratio to the bar, or sets each element's state and refreshes the counter
 * text.
 */
using UnityEngine;

public class TutoStepCounterView : MonoBehaviour
{
	//---------------------------------------------
	// Attributes
	//---------------------------------------------
	[SerializeField] private GameObject				m_goElemPrefab = null;
	[SerializeField] private TMPro.TextMeshProUGUI	m_txtCounter = null;
	[SerializeField] private Transform[]			m_trAnchorArray = null;

	//---------------------------------------------
	// Localization attributes
	//---------------------------------------------
	[Header("Localization")]
	[SerializeField] private string					m_tutoStepLabel = null;

	//---------------------------------------------
	// Parameters
	//---------------------------------------------
	[SerializeField] [Header("Parameters")]
	private bool m_bShowStepElements = false;
	/// <summary>
	/// Built by Init only when elements are shown and there is no goal bar; otherwise it stays null
	/// and SetStep skips the elements.
	/// </summary>
	private TutoStepElemView[] m_elemArray = null;
	private int m_nStepCount = 0;
	private ClassicGoalBar m_goalBar = null;

	//---------------------------------------------
	// Methods
	//---------------------------------------------
	public void Init(ClassicGoalBar goalBar = null, int nStepCount = 5)
	{
		m_goalBar = goalBar;
		m_nStepCount = nStepCount;

		// Elements are built only with a positive count, no goal bar and the inspector flag set;
		// every other case hides the counter.
		if (m_nStepCount > 0 && m_goalBar == null && m_bShowStepElements)
		{
			Vector3 v3ElemA = m_trAnchorArray[0].localPosition;
			Vector3 v3ElemB = m_trAnchorArray[1].localPosition;

			// The width divides the anchor span by 1.25 per step, which leaves gaps: a 500-unit
			// span with 5 steps gives 80-wide elements whose centers are 125 apart. The height is
			// fixed at 100.
			Vector2 v2ElemSize = new Vector2((v3ElemB.x - v3ElemA.x) / (m_nStepCount * 1.25f), 100);

			m_elemArray = new TutoStepElemView[m_nStepCount];

			
			for (int i = 0; i < m_nStepCount; i++)
			{
				// Spreads the elements evenly from anchor A to anchor B: 5 steps give ratios 0,
				// 0.25, 0.5, 0.75 and 1, and a single step sits on A.
				float fRatio = m_nStepCount > 1 ? (float)i / (m_nStepCount - 1) : 0f;

				GameObject goElemInstance = Instantiate(m_goElemPrefab);
				goElemInstance.transform.SetParent(transform);
				goElemInstance.transform.localPosition = Vector3.Lerp(v3ElemA, v3ElemB, fRatio);
				goElemInstance.transform.localScale = Vector3.one;
				goElemInstance.GetComponent<RectTransform>().sizeDelta = v2ElemSize;

				m_elemArray[i] = goElemInstance.GetComponent<TutoStepElemView>();
			}

			// With no goal bar, this call also shows the counter as step 1 of N.
			SetStep(0, TutoStepElemView.State.Full);
		}
		else
		{
			// The counter stays hidden until a SetStep call without a goal bar shows it again
			// through UpdateCounter.
			m_txtCounter.gameObject.SetActive(false);
		}
		
	}

	public float GetRatio(int nStep, TutoStepElemView.State eState)
	{
		// A completed step counts as done: step 2 Completed out of 5 gives 3/5 = 0.6, while step 2
		// Full gives 0.4.
		return ((float)(nStep + (eState == TutoStepElemView.State.Completed ? 1 : 0)) / m_nStepCount);
	}

	public void SetStep(int nStep, TutoStepElemView.State eState)
	{
		if (m_goalBar != null)
		{
			m_goalBar.SetTurorialStepValue(GetRatio(nStep, eState));
		}
		else
		{
			if (m_elemArray != null)
			{
				for (int i = 0; i < m_nStepCount; i++)
				{
					// Steps before nStep are Full, nStep takes the given state, and later steps
					// are Empty.
					if (i < nStep)
					{
						m_elemArray[i].SetState(TutoStepElemView.State.Full);
					}
					else if (i == nStep)
					{
						m_elemArray[i].SetState(eState);
					}
					else
					{
						m_elemArray[i].SetState(TutoStepElemView.State.Empty);
					}
				}
			}
			UpdateCounter(nStep);
		}
	}

	private void UpdateCounter(int nStep)
	{
		m_txtCounter.gameObject.SetActive(true);
		// Shows the zero-based step as one-based, so step 0 of 5 reads "label 1 / 5".
		m_txtCounter.text = GameSingleton.instance.langManager.GetString(m_tutoStepLabel) + " " + (nStep + 1) + " / " + m_nStepCount;
	}
}
