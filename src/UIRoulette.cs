/*
 * Runs a strip of card slots in which each slot RectTransform holds a pooled card instance. A
 * shift moves every card one slot toward the last index, and a new card enters slot 0. SetElements
 * builds one PoolList per card and fills the slots by cycling through the pools. StartAnimation
 * resets and starts the animator, and each ShiftSlotsContent call releases the card leaving the
 * last slot and takes the next card from the pool cycle. The last pool stays out of that cycle and
 * is inserted only on the shift that will carry it onto the win slot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

[AddComponentMenu("Scripts/UI/Launch Menu/UI Roulette")]
public class UIRoulette : UIBehaviour
{
	#region Inner classes
	private struct SlotContent
	{
		public GameObject instance;
		/// <summary>
		/// If less than zero, there is no card in the pool !
		/// </summary>
		public int poolIndex;
	}

	private class PoolList
	{
		public PoolList(CardModel card)
		{
			m_card = card;
			m_busyInstances = new HashSet<GameObject>();
			m_freeInstances = new List<GameObject>();
		}

		/// <summary>
		/// Reuses the first free instance or has the roulette create a new one. Either way the
		/// instance comes back inactive, so callers activate it.
		/// </summary>
		public GameObject Get(UIRoulette roulette)
		{
			GameObject instance = (m_freeInstances.Count == 0) ? roulette.CreateCardPrefab(m_card) : m_freeInstances[0];
			if (m_freeInstances.Count != 0)
			{
				m_freeInstances.RemoveAt(0);
			}
			bool success = m_busyInstances.Add(instance);

			return instance;
		}

		/// <summary>
		/// Deactivates the instance and puts it on the free list so a later Get reuses it.
		/// </summary>
		public void Release(GameObject instance)
		{
			bool success = m_busyInstances.Remove(instance);
			instance.SetActive(false);
			m_freeInstances.Add(instance);
		}

		/// <summary>
		/// Destroys busy and free instances alike, so every instance this pool produced is gone.
		/// </summary>
		public void Destroy()
		{
			for (var enumerator = m_busyInstances.GetEnumerator(); enumerator.MoveNext();)
			{
				Object.Destroy(enumerator.Current);
			}
			m_busyInstances.Clear();
			for (int i = 0; i < m_freeInstances.Count; ++i)
			{
				Object.Destroy(m_freeInstances[i]);
			}
			m_freeInstances.Clear();
			m_card = null;
		}
		
		private HashSet<GameObject>	m_busyInstances;
		private List<GameObject> m_freeInstances;
		private CardModel m_card;
	}
	#endregion

	[SerializeField]
	private RectTransform[] m_slots;
	private int m_poolIndex;

	[SerializeField]
	private UIRouletteSlotElement m_rouletteElementPrefab;

	private PoolList[] m_instancePools;
	private SlotContent[] m_slotContents;

	[SerializeField]
	private float m_animationSpeed = 1f;
	private Animator m_animator;
	private int m_nAnimCountBeforeStop;
	private bool m_bRolling;
	private bool m_bBlurred;
	private bool m_bShowWin;

	[SerializeField]
	int m_indexOfWinSlot = 2;
	// this is the first index in the middle of the layout group
	[SerializeField]
	int m_indexOfStartSlot = 3;

	/// <summary>
	/// True from SetElements until StartAnimation. It picks which slot
	/// GetForegroundAnimalRectTransform returns.
	/// </summary>
	private bool m_bFirstLaunch = true;
	/// <summary>
	/// Pool cursor saved while the win card is inserted and restored on the next shift.
	/// </summary>
	private int m_nSavedPoolIndex;

	private static readonly int s_sIsActiveAnimationBoolean	= Animator.StringToHash("IsActive");

	public int nIndexOfStartSlot
	{
		get
		{
			return m_indexOfStartSlot;
		}
	}


	public RectTransform GetForegroundAnimalRectTransform()
	{
		int nSlot = m_bFirstLaunch ? m_indexOfStartSlot : m_indexOfWinSlot;
		return m_slots[nSlot];
	}

	/// <summary>
	/// Slots plus the loop count read in Awake plus one, e.g. five slots and MaxAnimLoopCount 10
	/// give 16.
	/// </summary>
	public int GetNeededPrefabCount()
	{
		return m_slots.Length + m_nAnimCountBeforeStop + 1;
	}

	/// <summary> Cards from the inventory.<summary>
	/// <param name="cards">Card.</param> 
	public void SetElements(CardModel[] cards)
	{
		m_bBlurred = false;
		m_bShowWin = false;
		FreePoolListArray();
		// One pool list for each card + 1 for the bonus Card
		m_instancePools = new PoolList[cards.Length];
		for (int i = 0; i < cards.Length; ++i)
		{
			m_instancePools[i] = new PoolList(cards[i]);
		}

		// Filling runs with m_bShowWin false, so the slots cycle through every pool but the last;
		// e.g. four cards fill five slots with pools 0, 1, 2, 0, 1. At least two cards are needed,
		// since one card leaves a cycle length of zero for the modulo in GetPoolIndex.
		m_poolIndex = 0;
		for (int i = 0; i < m_slots.Length; ++i)
		{
			if (m_instancePools[m_poolIndex] != null)
			{
				var inst = m_instancePools[m_poolIndex].Get(this);
				AffectSlot(i, inst, m_poolIndex);
				inst.SetActive(true);
				inst.GetComponent<UIRouletteSlotElement>().ShowHideBlurredVersion(m_bBlurred);
				m_poolIndex = GetPoolIndex(m_poolIndex + 1);
			}
		}
		m_bFirstLaunch = true;
	}	

	/// Reset the slots to their starting position.
	public void ResetAnimation(bool bShitSlots = true)
	{
		// Zeroes the AnimLoopCount animator parameter and fires Reset; slot contents are left as
		// they are.
		m_animator.SetInteger("AnimLoopCount", 0);
		m_animator.SetTrigger("Reset");
	}

	/// Starts the animation loop until
	/// it reaches the starting position.
	public void StartAnimation()
	{
		ResetAnimation(true);
		m_animator.speed = m_animationSpeed;
		m_animator.SetBool(s_sIsActiveAnimationBoolean, true);
		m_bRolling = true;
		m_bFirstLaunch = false;
		m_bBlurred = true;
		m_bShowWin = false;
	}

	protected override void Awake()
	{
		base.Awake();
		m_animator = this.GetComponent<Animator>();
		// 1 for each slot
		m_slotContents = new SlotContent[m_slots.Length];
		for (int i = 0; i < m_slots.Length; ++i)
		{
			m_slotContents[i] = new SlotContent { instance = null, poolIndex = -1 };
		}
		// Read once here from the animator's MaxAnimLoopCount value, so it fixes both the win-card
		// timing and GetNeededPrefabCount.
		m_nAnimCountBeforeStop = m_animator.GetInteger("MaxAnimLoopCount");
	}

	private GameObject CreateCardPrefab(CardModel card)
	{
		UIRouletteSlotElement pInstance = Instantiate(m_rouletteElementPrefab);
		pInstance.Init(card);
		pInstance.gameObject.SetActive(false);
		return pInstance.gameObject;
	}

	// Don't forget to call this
	// bOnDestroy to destroy all the gameobjects
	// Without emptying the slot components
	private void FreePoolListArray(bool bOnDestroy = false)
	{
		if (m_instancePools != null)
		{
			// Slot contents are read before AffectSlot clears them and are handed back to their
			// pool. From OnDestroy this step is skipped, and each pool's Destroy reaches the busy
			// instances directly.
			if (m_slots != null && !bOnDestroy)
			{
				for (int i = 0; i < m_slots.Length; ++i)
				{
					var slotContent = GetSlotContent(i);
					AffectSlot(i, (GameObject)null, -1);
					if (slotContent.poolIndex >= 0 && slotContent.poolIndex < m_instancePools.Length && m_instancePools[slotContent.poolIndex] != null)
					{
						m_instancePools[slotContent.poolIndex].Release(slotContent.instance);
					}
				}	
			}

			for (int i = 0; i < m_instancePools.Length; ++i)
			{
				if (m_instancePools[i] != null)
				{
					m_instancePools[i].Destroy();
				}
			}
			m_instancePools = null;
		}
	}

	protected override void OnDestroy()
	{
		FreePoolListArray(true);
		base.OnDestroy();
	}

	// Shift all the slots to the left by one
	/// and add the next element on the right
	public void ShiftSlotsContent(int nLoopCount)
	{
		// Relies on the last slot holding a pooled card, as SetElements leaves every slot filled;
		// an empty slot has pool index -1.
		var tmp = GetSlotContent(m_slots.Length - 1);

		// Instance to free
		AffectSlot(m_slots.Length - 1, (GameObject)null, -1);
		m_instancePools[tmp.poolIndex].Release(tmp.instance);

		// Propagate
		for (int i = m_slots.Length - 1; i > 0; --i)
		{
			// Walking from the end copies each slot from its left neighbour before that neighbour
			// is overwritten. Slot 0 briefly duplicates slot 1 until the new card replaces it.
			AffectSlot(i, GetSlotContent(i - 1));
		}

		// With MaxAnimLoopCount 10 and win slot 2, the call with loop count 8 puts the last pool's
		// card into slot 0. With m_bShowWin set, GetPoolIndex(-1) wraps over all pools to that
		// last index, and two more shifts carry the card to slot 2.
		if (m_nAnimCountBeforeStop - nLoopCount == m_indexOfWinSlot)  // the foreground card has moved one case on the right
		{
			m_bShowWin = true;
			m_nSavedPoolIndex = m_poolIndex;
			m_poolIndex = GetPoolIndex(-1);
		}

		else if (m_bShowWin == true)
		{
			// The shift after the win card resumes the normal cycle where it stopped.
			m_poolIndex = m_nSavedPoolIndex;
			m_bShowWin = false;
		}

		// Last
		var inst = m_instancePools[m_poolIndex].Get(this);
		AffectSlot(0, inst, m_poolIndex);
		inst.SetActive(true);
		inst.GetComponent<UIRouletteSlotElement>().ShowHideBlurredVersion(m_bBlurred);

		// Advances the cursor for the next shift, wrapping over the pools that GetPoolIndex
		// currently allows.
		m_poolIndex = GetPoolIndex(m_poolIndex + 1);
	}

	public void SetBlur(bool bBlur, bool bForce)
	{
		m_bBlurred = bBlur;
		if (bForce == true)
			ShowBlurredImages(m_bBlurred);
	}

	private void ShowBlurredImages(bool bShow)
	{
		for (int i = 0; i < m_slots.Length; ++i)
		{
			SlotContent content = GetSlotContent(i);
			UIRouletteSlotElement slotElement = content.instance.GetComponent<UIRouletteSlotElement>();
			if (slotElement != null)
			{
				slotElement.ShowHideBlurredVersion(bShow);
			}
		}
	}
	
	private void OnAnimationEnd()
	{	
		// Only cards inserted later pick up the cleared blur flag; current slot elements keep
		// their state until SetBlur is forced.
		m_bBlurred = false;
		m_bRolling = false;
	}

	public bool IsRolling()
	{
		return m_bRolling;
	}

	private int GetPoolIndex(int requestedIndex)
	{
		// The cycle length leaves out the last pool unless m_bShowWin is set. Negative requests
		// are wrapped first, e.g. -1 over four pools gives 3.
		int nTotalPoolCount = m_instancePools.Length;
		if (m_bShowWin == false)
			--nTotalPoolCount;

		while (requestedIndex < 0)
		{
			requestedIndex += nTotalPoolCount;
		}
		return requestedIndex % nTotalPoolCount;
	}

	private void AffectSlot(int slotIndex, GameObject go, int a_poolIndex)
	{
		AffectSlot(slotIndex, new SlotContent { instance = go, poolIndex = a_poolIndex });
	}

	private void AffectSlot(int slotIndex, SlotContent slotContent)
	{
		if (slotContent.instance == null)
		{
			m_slotContents[slotIndex].instance = null;
			m_slotContents[slotIndex].poolIndex = -1;
		}
		else
		{
			// Reparenting with worldPositionStays false keeps the instance's local transform, so
			// it sits in the slot by its own local values.
			slotContent.instance.transform.SetParent(m_slots[slotIndex], false);
			m_slotContents[slotIndex].instance = slotContent.instance;
			m_slotContents[slotIndex].poolIndex = slotContent.poolIndex;
		}
	}

	private SlotContent GetSlotContent(int slotIndex)
	{
		return m_slotContents[slotIndex];
	}
}
