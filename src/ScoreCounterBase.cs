/*
 * Shows an integer score as one UI object per decimal digit, with index 0 as the units, and
 * animates only the digits that change. SetNewScore stores the target and starts the update
 * coroutine when none is running and the object is active in the hierarchy. If a score arrived
 * while the object was inactive, OnEnable starts the coroutine later. The coroutine retires
 * changed digits through the NumOut trigger and creates replacements under per-position holders.
 * It destroys retired holders only once every watched animator has finished. Virtual hooks let
 * subclasses supply the starting score and react to digit-count changes and animation ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class ScoreCounterBase : UIBehaviour
{
	[SerializeField] GameObject m_digitPrefab;
	[SerializeField] RectTransform m_digitRootTransform;
	[SerializeField] float m_unitDigitOffset;
	[SerializeField] float m_nextDigitOffset;
	[SerializeField] float m_thousandsSeparatorOffset;
	[SerializeField] float m_animationSpeed = 1f;
	[SerializeField] float m_animationStartingDelay;
	[SerializeField] float m_animationDelayPerDigit;

	/// <summary>
	/// Target score from the latest SetNewScore call; m_scoreDisplayed is the value the digit
	/// objects reflect after the last completed pass.
	/// </summary>
	protected int m_scoreToDisplay;
	protected int m_scoreDisplayed;

	static readonly int ms_numOutTrigger = Animator.StringToHash("NumOut");
	static readonly int ms_CutInAnimationBoolean = Animator.StringToHash("CutInAnim");

	Coroutine m_counterRoutine;
	bool m_isScoreUpdated;
	/// <summary>
	/// Indexed by digit position, units first.
	/// </summary>
	List<RectTransform> m_currentDisplayedScore;

	public void SetNewScore(int newScore)
	{
		m_scoreToDisplay = newScore;
		m_isScoreUpdated = true;

		if (m_counterRoutine == null && gameObject.activeInHierarchy)
			m_counterRoutine = StartCoroutine(UpdateScoreVisualRoutine());
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		if (m_isScoreUpdated && m_counterRoutine == null && gameObject.activeInHierarchy)
			m_counterRoutine = StartCoroutine(UpdateScoreVisualRoutine());
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		// Clearing the handle lets the next OnEnable or SetNewScore start a fresh routine instead
		// of treating the old handle as still running.
		m_counterRoutine = null;
	}


	protected override void Awake()
	{
		base.Awake();

		m_counterRoutine = null;
		m_isScoreUpdated = false;
		m_scoreToDisplay = 0;
		m_currentDisplayedScore = new List<RectTransform>();

		InitScoreVisual();
	}

	protected RectTransform digitRootTransform
	{
		get { return m_digitRootTransform; }
	}

	virtual protected int GetInitialScore() { return 0; }
	virtual protected void UpdateInitScore(byte nDigitCount) { }
	virtual protected void OnStartUpdateScore() { }
	virtual protected void OnStopUpdateScore() { }
	virtual protected void UpdateDigitCount(byte nOldScoreDigitCount, byte nNewScoreDigitCount) { }
	virtual protected void OnEndDigitAnim(byte nOldScoreDigitCount, byte nNewScoreDigitCount, Animator animator) { }
	virtual protected void BeforeDestroyDigit(byte digitIndex, Animator animator) { }
	virtual protected Vector2 GetDigitPosition(byte digitIndex)
	{
		// Example: digitIndex 4, m_nextDigitOffset 20, m_unitDigitOffset 5 and
		// m_thousandsSeparatorOffset 10 give 4*20 + 5 + (4/3 = 1)*10 = 95 along x; the integer
		// division adds one separator gap per completed group of three.
		return digitIndex * m_nextDigitOffset * Vector2.right + m_unitDigitOffset * Vector2.right + (digitIndex / 3) * m_thousandsSeparatorOffset * Vector2.right;
	}

	protected RectTransform CreateDigitTextObject(byte digitIndex, byte nValue)
	{
		return CreateDigitTextObject(digitIndex, nValue.ToString());
	}

	protected RectTransform CreateDigitTextObject(byte digitIndex, string sValue)
	{
		// get or create number holder
		GameObject digitHolderObject = null;
		for (int i = 0; i < digitRootTransform.childCount; i++)
		{
			GameObject child = digitRootTransform.GetChild(i).gameObject;
			// Holders are found by the name "digit N", so a position's holder is reused and can
			// briefly hold both the outgoing and the incoming digit.
			if (child.name == "digit " + digitIndex)
			{
				digitHolderObject = child;
				break;
			}
		}

		if (digitHolderObject == null)
		{
			digitHolderObject = new GameObject("digit " + digitIndex);
			digitHolderObject.transform.SetParent(digitRootTransform, false);
			digitHolderObject.transform.localRotation = Quaternion.identity;
			digitHolderObject.transform.localScale = Vector3.one;
			LayoutElement le = digitHolderObject.AddComponent<LayoutElement>();
			// Gives layout groups a width equal to the digit spacing, with the sign ignored.
			le.preferredWidth = Mathf.Abs(m_nextDigitOffset);
		}

		GameObject baseDigitHolder = new GameObject("digit");
		RectTransform baseDigitRT = baseDigitHolder.AddComponent<RectTransform>();
		baseDigitRT.SetParent(digitHolderObject.transform, false);
		baseDigitRT.localRotation = Quaternion.identity;
		baseDigitRT.localScale = Vector3.one;
		baseDigitRT.localPosition = Vector3.zero;

		GameObject digitTextInstance = Instantiate(m_digitPrefab);

		RectTransform rt = digitTextInstance.GetComponent<RectTransform>();
		rt.SetParent(baseDigitRT, false);
		rt.localRotation = Quaternion.identity;
		rt.localScale = Vector3.one;
		rt.localPosition = Vector3.zero;

		TextMeshProUGUI[] texts = digitTextInstance.GetComponentsInChildren<TextMeshProUGUI>(true);
		for (int i = 0; i < texts.Length; i++)
		{
			texts[i].text = sValue;
		}

		// force all number to be displayed in reverse order
		List<GameObject> list = new List<GameObject>();
		list.Clear();
		for (int i = 0; i < digitRootTransform.childCount; i++)
		{
			list.Add(digitRootTransform.GetChild(i).gameObject);
		}
		// Names compare as strings in descending order, then each is moved to the end, so "digit
		// 2", "digit 1" and "digit 0" finish in that sibling order with the units last.
		list.Sort((a, b) => { return b.name.CompareTo(a.name); });
		for (int i = 0; i < list.Count; i++)
		{
			list[i].transform.SetAsLastSibling();
		}

		return rt;
	}

	IEnumerator UpdateScoreVisualRoutine()
	{
		OnStartUpdateScore();

		// wait for starting delay
		if (m_animationStartingDelay > 0f)
			yield return new WaitForSeconds(m_animationStartingDelay);

		// loop again as long as a new score was set while the counter was running
		while (m_isScoreUpdated)
		{
			// Waiting one frame before reading the target lets several SetNewScore calls in the
			// same frame collapse into one pass.
			yield return null;

			int score = m_scoreToDisplay;
			// The flag is cleared before animating, so a score set during this pass makes the
			// while loop run once more.
			m_isScoreUpdated = false;

			byte oldScoreDigitCount = CountDigits(m_scoreDisplayed);
			byte newScoreDigitCount = CountDigits(score);
			int maxDigitCount = Mathf.Max((int)oldScoreDigitCount, (int)newScoreDigitCount);

			UpdateDigitCount(oldScoreDigitCount, newScoreDigitCount);

			int animatorToDestroyCounter = 0;
			List<Animator> animatorsToWatch = new List<Animator>();
			List<GameObject> digitsToDestroy = new List<GameObject>();

			for (byte digitIndex = 0; digitIndex < maxDigitCount; digitIndex++)
			{
				// A position is redrawn when its digit differs, or when it exists in only one of
				// the two scores.
				if (IsDigitUpdated(digitIndex, score, m_scoreDisplayed) || digitIndex >= oldScoreDigitCount || digitIndex >= newScoreDigitCount)
				{
					if (digitIndex < m_currentDisplayedScore.Count && m_currentDisplayedScore[digitIndex] != null)
					{
						Animator animator = m_currentDisplayedScore[digitIndex].GetComponent<Animator>();
						if (animator == null)
						{
							digitsToDestroy.Add(m_currentDisplayedScore[digitIndex].gameObject);
						}
						else
						{
							animator.SetTrigger(ms_numOutTrigger);
							animator.speed = m_animationSpeed;
							// Outgoing animators are kept at the front and incoming ones appended,
							// so indices below animatorToDestroyCounter name digits to destroy.
							animatorsToWatch.Insert(0, animator);
							animatorToDestroyCounter++;
							OnEndDigitAnim(oldScoreDigitCount, newScoreDigitCount, animator);
						}
					}

					if (digitIndex < newScoreDigitCount)
					{
						// Positions are visited in ascending order, so a new position equals Count
						// and the list grows by exactly one slot.
						if (digitIndex == m_currentDisplayedScore.Count) m_currentDisplayedScore.Add(null);

						// create number text
						m_currentDisplayedScore[digitIndex] = CreateDigitTextObject(digitIndex, GetDigit(digitIndex, score));
						Animator animator = m_currentDisplayedScore[digitIndex].GetComponent<Animator>();
						if (animator != null)
						{
							animator.SetBool(ms_CutInAnimationBoolean, false);
							animator.speed = m_animationSpeed;
							animatorsToWatch.Add(animator);
						}
					}

					if (m_animationDelayPerDigit > 0f)
						yield return new WaitForSeconds(m_animationDelayPerDigit);
				}
			}

			m_scoreDisplayed = score;

			// wait for animation end
			do
			{
				yield return null;

				// destroy digit without animator
				for (int digitToDestroyIndex = 0; digitToDestroyIndex < digitsToDestroy.Count; digitToDestroyIndex++)
				{
					// Destroys the per-digit holder created by CreateDigitTextObject, along with
					// the text object inside it.
					GameObject.Destroy(digitsToDestroy[digitToDestroyIndex].transform.parent.gameObject);
				}
				digitsToDestroy.Clear();

				for (byte animatorIndex = 0; animatorIndex < animatorsToWatch.Count;)
				{
					AnimatorStateInfo stateInfo = animatorsToWatch[animatorIndex].GetCurrentAnimatorStateInfo(0);
					// An animator counts as finished once it is out of transition and its layer-0
					// state has reached normalizedTime 1.
					if (animatorsToWatch[animatorIndex].IsInTransition(0) || stateInfo.normalizedTime < 1f) { animatorIndex++; continue; }

					if (animatorIndex < animatorToDestroyCounter)
					{
						BeforeDestroyDigit(animatorIndex, animatorsToWatch[animatorIndex]);
						GameObject.Destroy(animatorsToWatch[animatorIndex].transform.parent.gameObject);
						// Decrementing the counter while removing at the same index keeps the
						// outgoing entries contiguous at the front.
						animatorToDestroyCounter--;
					}
					animatorsToWatch.RemoveAt(animatorIndex);
				}
			} while (animatorsToWatch.Count > 0);
		}

		m_counterRoutine = null;

		OnStopUpdateScore();
	}

	void InitScoreVisual()
	{
		int score = GetInitialScore();

		byte digitCount = CountDigits(score);

		for (byte digit = 0; digit < digitCount; digit++)
		{
			m_currentDisplayedScore.Add(CreateDigitTextObject(digit, GetDigit(digit, score)));
			Animator animator = m_currentDisplayedScore[digit].GetComponent<Animator>();
			if (animator != null)
			{
				// Initial digits get CutInAnim true, while digits created by later updates get it
				// false.
				animator.SetBool(ms_CutInAnimationBoolean, true);
				animator.speed = m_animationSpeed;
			}
		}

		UpdateInitScore(digitCount);

		m_scoreDisplayed = score;
	}

	byte CountDigits(int value)
	{
		// Example: 1234 exceeds 9, 99 and 999 but not 9999, so count stops at 3 and 4 is returned;
		// 0 and any negative value give 1.
		byte count = 0;
		while (value > GetMaxValue(count)) count++;
		return (byte)(count + 1);
	}

	bool IsDigitUpdated(byte digit, int nOldValue, int nNewValue)
	{
		int maxValue = GetMaxValue(digit);
		// Besides a changed digit, a position also counts as updated when the first value has 0
		// there while the second value exceeds, and the first is below, the all-nines value. For
		// digit 1, first 5 and second 105 both read 0, but 105 > 99 and 5 < 99.
		return GetDigit(digit, nOldValue) != GetDigit(digit, nNewValue) || (GetDigit(digit, nOldValue) == 0 && nNewValue > maxValue && nOldValue < maxValue);
	}

	byte GetDigit(byte digit, int nValue)
	{
		int divider = Mathf.RoundToInt(Mathf.Pow(10, digit));
		// Example: digit 2 of 4567 is 4567 / 100 = 45, then 45 % 10 = 5.
		return (byte)((nValue / divider) % 10);
	}

	int GetMaxValue(byte digit)
	{
		// Largest value with digit+1 digits; for example, digit 2 gives 999.
		return Mathf.RoundToInt(Mathf.Pow(10, digit + 1)) - 1;
	}
}
