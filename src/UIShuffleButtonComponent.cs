/*
 * Drives the shuffle button. A free or premium button is shown depending on whether any free
 * shuffles remain, with matching counter texts, panel sprite and a countdown to the next free
 * shuffle. Refresh reads the shuffle manager and inventory and either updates the UI at once or,
 * when premium shuffles were added, starts a coroutine that counts the premium number up. When the
 * free button is showing, that count runs inside a two-step Switch animation whose events swap the
 * buttons. An inventory callback registered in Awake and removed in OnDestroy refreshes on every
 * shuffle item change. Update redraws the countdown once per second and refreshes when it expires.
 */
using UnityEngine;
using System;
using System.Collections;
using TMPro;
using UnityEngine.UI;

public class UIShuffleButtonComponent : MonoBehaviour
{		
	private enum ShuffleButtonId
	{
		Free = 0,
		Premium = 1
	}
	
	public bool isShuffleButtonAnimating
	{
		get { return m_bIsAnimating; }
	}
	
	[SerializeField] private ShuffleButtonArray				m_shuffleButtons = null;
	[SerializeField] private ShuffleButtonTextArray			m_shuffleButtonCounters = null;
	[SerializeField] private ShuffleButtonPanelArray		m_shuffleButtonPanelSprites = null;
	[SerializeField] private TextMeshProUGUI				m_timerText = null;
	[SerializeField] private GameObject						m_timerGameObject = null;
	[SerializeField] private Image							m_PanelImage = null;


	[SerializeField] [Header("Localization")] private string m_getPremiumShuffleMessage;

	private Animator m_shuffleButtonAnimator = null;
	private bool 							m_bSwitchInAnimationOver = false;
	/// <summary>
	/// Counts switch-out animation events since RefreshWithAnim reset it. The first event swaps to
	/// the premium button and hides the panel and timer; later ones show the panel and call
	/// Refresh.
	/// </summary>
	private int								m_nSwitchState = 0;

	private bool							m_bIsAnimating = false;

	/// <summary>
	/// Time of the next free shuffle in Unix seconds, from the shuffle manager; zero stops the
	/// countdown in Update.
	/// </summary>
	private uint							m_nNextTimer = 0;
	
	private bool 							m_bActive = false;
	private bool							m_bVisible = false;
	private GameSingleton					m_pGame;

	/// <summary>
	/// Second last drawn in the countdown, so Update redraws at most once per second.
	/// </summary>
	private uint 							m_nLastTime;
	
	private lwEnumArray<ShuffleButtonId, int> m_counters = new lwEnumArray<ShuffleButtonId, int>();
	
	void Awake()
	{	
		m_pGame = lwSingletonMonoBehaviour<GameSingleton>.instance;
		m_shuffleButtonAnimator				= GetComponent<Animator>();
		m_pGame.inventory.AddCallback(InventoryChangedCallback);
	}

	public RectTransform GetButtonRect()
	{
		// Index 0 is ShuffleButtonId.Free.
		return m_shuffleButtons[0].gameObject.GetComponent<RectTransform>();
	}
	
	void Start()
	{		
		Refresh();
	}
	
    void OnDestroy()
	{
		if (m_pGame != null && m_pGame.inventory != null)
		{
			m_pGame.inventory.RemoveCallback(InventoryChangedCallback);
		}
	}
	
	public void OnAnimationRefresh()
	{
		Refresh();
	}
	
	public void OnAnimationSwitchOutOver()
	{
		if (m_nSwitchState == 0)
		{
			m_shuffleButtons[ShuffleButtonId.Free].gameObject.SetActive(false);
			m_shuffleButtons[ShuffleButtonId.Premium].gameObject.SetActive(true);
			m_shuffleButtonCounters[ShuffleButtonId.Free].gameObject.SetActive(false);
			m_shuffleButtonCounters[ShuffleButtonId.Premium].gameObject.SetActive(true);
			m_PanelImage.gameObject.SetActive(false);
			m_timerGameObject.SetActive(false);
		}				
		else 
		{
			m_PanelImage.gameObject.SetActive(true);
			Refresh();
		}
		
		++m_nSwitchState;
	}
	
	public void OnAnimationSwitchInOver()
	{
		m_bSwitchInAnimationOver = true;	
	}

	public void Refresh(int nAddedPremiumCount = 0, bool bUpdateShuffleButton = false)
	{
		// Update State
		var inv = m_pGame.inventory;
		int itemCount;
		m_nNextTimer = m_pGame.shuffleManager.GetNextFreeTimer(out itemCount);
		if (itemCount > 0)
		{
			// A positive item count from GetNextFreeTimer forces the button state update and turns
			// the active and visible flags back on.
			bUpdateShuffleButton = true;
			
			// this is the only place were the shuffle button can again be active and visible (after an animation).
			m_bActive = true;
			m_bVisible = true;
		}

		m_counters[ShuffleButtonId.Free] = inv.GetItemValue(GameInventory.ItemType.Shuffle, 0);
		m_counters[ShuffleButtonId.Premium] = inv.GetItemValue(GameInventory.ItemType.Shuffle, 1);
		
		if (nAddedPremiumCount > 0)
		{
			// Passing whether the free button is shown tells the coroutine it must switch to the
			// premium button before counting up.
			StartCoroutine(RefreshWithAnim(nAddedPremiumCount, m_shuffleButtons[ShuffleButtonId.Free].IsActive(), bUpdateShuffleButton));
		}
		else
		{
			// Premium mode is chosen once free shuffles reach zero; it shows the premium button,
			// counter and sprite, plus the timer.
			bool bIsPremium = (m_counters[ShuffleButtonId.Free] == 0);

			m_shuffleButtons[ShuffleButtonId.Free].gameObject.SetActive(!bIsPremium);
			m_shuffleButtons[ShuffleButtonId.Premium].gameObject.SetActive(bIsPremium);
			m_shuffleButtonCounters[ShuffleButtonId.Free].gameObject.SetActive(!bIsPremium);
			m_shuffleButtonCounters[ShuffleButtonId.Premium].gameObject.SetActive(bIsPremium);

			// For example, two free shuffles show "2/" followed by GameParams.MAX_FREE_SHUFFLE.
			m_shuffleButtonCounters[ShuffleButtonId.Free].text = m_counters[ShuffleButtonId.Free] + "/" + GameParams.MAX_FREE_SHUFFLE;
			m_shuffleButtonCounters[ShuffleButtonId.Premium].text = m_counters[ShuffleButtonId.Premium].ToString();

			if (m_PanelImage != null)
			{
				m_PanelImage.sprite = m_shuffleButtonPanelSprites[bIsPremium ? ShuffleButtonId.Premium : ShuffleButtonId.Free];
			}

			m_timerGameObject.SetActive(bIsPremium);
			if (bIsPremium)
			{
				if (m_counters[ShuffleButtonId.Premium] > 0)
				{
					m_shuffleButtonCounters[ShuffleButtonId.Premium].text = m_counters[ShuffleButtonId.Premium].ToString();
				}
				else
				{
					// A zero premium count shows the localized message instead of 0.
					m_shuffleButtonCounters[ShuffleButtonId.Premium].text = m_pGame.langManager.GetString(m_getPremiumShuffleMessage);
				}
			}

			// Button state is pushed to the animator only when asked for or when GetNextFreeTimer
			// reported items.
			if (bUpdateShuffleButton == true)
			{
				SetShuffleButtonActive(m_bActive);
				SetShuffleButtonVisible(m_bVisible);
			}
		}
	}
	
	private IEnumerator RefreshWithAnim(int nAddedPremiumCount, bool bNeedSwitch, bool bUpdateShuffleButton = false)
	{
		m_bIsAnimating = true;
		
		if (bNeedSwitch == true)
		{
			m_bSwitchInAnimationOver = false;
			m_nSwitchState = 0;
			m_shuffleButtonAnimator.SetTrigger("Switch");
			
			// Polled each frame until OnAnimationSwitchInOver sets the flag, so counting starts
			// only once the premium button is in place.
			while (m_bSwitchInAnimationOver == false)
			{
				yield return null;	
			}
			
			yield return StartCoroutine(AnimateShuffleCount(nAddedPremiumCount));
			
			// The second Switch trigger plays the switch-out again; with m_nSwitchState now 1, its
			// event shows the panel and calls Refresh. m_bIsAnimating clears without waiting for
			// that event.
			m_bSwitchInAnimationOver = false;
			m_shuffleButtonAnimator.SetTrigger("Switch");
		}
		else
		{
			yield return StartCoroutine(AnimateShuffleCount(nAddedPremiumCount));
			// Without a switch, the final Refresh passes bUpdateShuffleButton through.
			Refresh(0, bUpdateShuffleButton);
		}
		
		m_bIsAnimating = false;
	}
	
	private IEnumerator AnimateShuffleCount(int nAddedPremiumCount)
	{
		const float fDuration = 1.0f;

		int nEndValue = m_pGame.inventory.GetItemValue(GameInventory.ItemType.Shuffle, 1);
		// The inventory already holds the new total, so counting starts from the old value: a
		// total of 15 with 10 added starts at 5.
		int nStartValue = nEndValue - nAddedPremiumCount;
		
		// The particle effect runs in parallel for the same one second and is not awaited.
		StartCoroutine(SelreniaTools.ShowFxRewardRoutine(GameEnums.MenuFxPrefab.ShuffleCurrencyParticles, transform, new Vector3(0, 200, transform.position.z), null, true, fDuration, "Overlay", 0, true));
		
		m_shuffleButtonCounters[ShuffleButtonId.Premium].text = nStartValue.ToString();
		
		int nCurrentValue = nStartValue;
		float fStartAnimationTime = Time.time;
		while (fStartAnimationTime + fDuration > Time.time)
		{
			float fRatio = (Time.time - fStartAnimationTime) / fDuration;
			// At ratio 0.55 with 10 added from 5, the text reads 5 + 5 = 10. The ratio stays below
			// 1 inside the loop, so the end value is written after it.
			int nNewValue = nStartValue + (int)(nAddedPremiumCount * fRatio);
			
			if (nNewValue != nCurrentValue)
			{
				nCurrentValue = nNewValue;
				m_shuffleButtonCounters[ShuffleButtonId.Premium].text = nCurrentValue.ToString();
			}
			
			yield return null;
		}
		
		m_shuffleButtonCounters[ShuffleButtonId.Premium].text = nEndValue.ToString();
	}
	
	public void SetShuffleButtonActive(bool bActive)
	{
		m_bActive = bActive;
		// Without an animator only the flag is stored; interactable stays unchanged.
		if (m_shuffleButtonAnimator == null)
		{
			return;
		}
		SelreniaTools.SetAnimParamBool(m_shuffleButtonAnimator, "BtnIsActive", bActive);
		m_shuffleButtons[ShuffleButtonId.Free].interactable = bActive;
		m_shuffleButtons[ShuffleButtonId.Premium].interactable = bActive;
	}

	public void SetShuffleButtonVisible(bool bVisible)
	{
		m_bVisible = bVisible;
		if (m_shuffleButtonAnimator == null)
		{
			return;
		}
		SelreniaTools.SetAnimParamBool(m_shuffleButtonAnimator, "BtnIsVisible", bVisible);
	}

	public bool bShuffleButtonActive
	{
		get
		{
			return m_bActive;
		}
	}

	void Update()
	{
		if (m_nNextTimer != 0 && m_timerText != null)
		{
			// Unix time in whole seconds from UnbiasedTime, cast to uint.
			uint curTime = (uint)UnbiasedTime.Instance.GetTimeSinceUnixEpochTime();
			if (curTime == m_nLastTime)
			{
				return;
			}

			if (m_nNextTimer > curTime)
			{
				// The text and m_nLastTime update only while the timer object is shown, which
				// Refresh ties to premium mode.
				if (m_timerGameObject.activeSelf)
				{
					uint nRemainingSeconds = m_nNextTimer - curTime;
					m_timerText.text = "<sprite=" + 9 + "> " + m_pGame.langManager.GetTime(nRemainingSeconds, GameParams.localizationKeys.timeUnitShortTexts, string.Empty, null);
					m_nLastTime = curTime;
				}
			}
			else
			{
				// Once the next free time has passed, Refresh fetches a new timer. m_nLastTime is
				// cleared so the next countdown draws at once.
				Refresh();
				m_nLastTime = 0;
			}
		}
	}

	private void InventoryChangedCallback(GameInventory.ItemType eType, int nIndex,  int nValue, int nOldValue, bool bAdd)
	{
		// Only shuffle item changes refresh, and they force the button state update.
		if (eType == GameInventory.ItemType.Shuffle)
		{
			Refresh(0, true);
		}
	}

	/// <summary>
	/// Concrete Serializable subclasses of the generic lwEnumArray give the serialized fields above
	/// their element types: buttons, texts and sprites, each indexed by ShuffleButtonId.
	/// </summary>
	[Serializable]
	private class ShuffleButtonArray : lwEnumArray<ShuffleButtonId, Button> 
	{
	}

	[Serializable]
	private class ShuffleButtonTextArray : lwEnumArray<ShuffleButtonId, TextMeshProUGUI> 
	{
	}

	[Serializable]
	private class ShuffleButtonPanelArray : lwEnumArray<ShuffleButtonId, Sprite> 
	{
	}

}
