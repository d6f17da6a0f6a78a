/*
 * Cycles a chest image through every chest that has a positive reward percentage and then lands on
 * a given result chest. Init builds the chest list, records where the result sits in it, hides the
 * image with zero alpha and picks a loop count. Each OnChestChange call shows the next chest in
 * the list until that count is reached; after that it pins the result sprite, plays the shuffle
 * sound once and sets the StopShuffle trigger. SetChestShuffleEnd sets the flag that
 * IsChestShuffleEnded reports.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIChestShuffleComponent : MonoBehaviour
{
	[SerializeField] private Image m_chestImage = null;
	[SerializeField] private float m_animatorSpeed = 1.0f;
	/// <summary>
	/// Zero makes Init use twice the chest list length, e.g. three chests give six steps. Init
	/// overwrites the field, so any later Init keeps that computed value.
	/// </summary>
	[SerializeField] private int m_animLoopCount = 0;
	
	private Animator m_animator = null;
	
	private GameInventory.Chest[] m_chestList = null;
	private int m_nResultChestIndex = 0;

	private int m_nCurrentChest = 0;	
	private SpriteArray m_chestSprites;
	
	private bool m_bChestShuffleEndend = false;
	

	private bool m_bIsTransitionningStop = false;

	public void Init(CardModel cardModel, SpriteArray sprites, GameInventory.Chest eResult)
	{
		m_animator = GetComponent<Animator>();
		m_animator.speed = m_animatorSpeed;
		
		m_nResultChestIndex = 0;

		List<GameInventory.Chest> list = new System.Collections.Generic.List<GameInventory.Chest>();
		// Percentages are indexed by chest enum value, so list positions can differ from enum
		// values: percentages {0.5, 0, 0.2} with result chest 2 give the list {chest 0, chest 2}
		// and result index 1.
		float[] percentages = cardModel.GetCurrentRewardPercents(0);
		
		for (int i = 0; i < percentages.Length; ++i)
		{
			if (percentages[i] > 0.0f)
			{
				GameInventory.Chest current = (GameInventory.Chest)i;
				if (current == eResult)
				{
					m_nResultChestIndex = list.Count;
				}
				list.Add(current);
			}
		}
		if (list.Contains(eResult) == false)
		{
			m_nResultChestIndex = list.Count; // end of loop
			list.Add(eResult);
		}

		m_chestList = list.ToArray();
		m_chestSprites = sprites;
		
		m_nCurrentChest = 0;

		if (m_animLoopCount == 0)
		{
			m_animLoopCount = m_chestList.Length * 2;
		}
		
		m_chestImage.sprite = m_chestSprites[(int)m_chestList[0]];
		m_chestImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		m_bChestShuffleEndend = false;
		
		m_bIsTransitionningStop = false;
	}


	public void SetChestShuffleEnd()
	{
		m_bChestShuffleEndend = true;
		m_bIsTransitionningStop = false;
	}
	
	public bool IsChestShuffleEnded()
	{
		return m_bChestShuffleEndend;
	}
	
	public void OnChestChange()
	{
		if (m_chestImage != null && m_chestList != null)
		{
			// The index is taken before incrementing, so the first call shows list[0] again, the
			// same sprite Init already set.
			int nIndex = m_nCurrentChest % m_chestList.Length;
			++m_nCurrentChest;
			if (m_nCurrentChest >= m_animLoopCount)
			{
				if (m_bIsTransitionningStop == false)
				{
					lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayShuffleChest((GameInventory.Chest)m_nResultChestIndex);
				}
				m_bIsTransitionningStop = true;
				nIndex = m_nResultChestIndex;
				m_animator.SetTrigger("StopShuffle");			
			}
			
			GameInventory.Chest chest = m_chestList[nIndex];
			m_chestImage.sprite = m_chestSprites[(int)chest];
		}
	}
}
