/*
 * Lays out a row of power-up slot views for one card and forwards commands to them. Init binds the
 * card, positions and fills the first slots and hides the rest. The number of filled slots is the
 * smaller of the card's current power count and the slot count, recomputed from the bound card on
 * every use. Most other methods walk only those visible slots and do nothing while no card is
 * bound, so Init has to run first. The launch-power methods and the transform getters index the
 * slot array directly.
 */
using UnityEngine;

using TMPro;

public class CardCoreloopView : MonoBehaviour
{
	/// <summary>
	/// This is half of SPACE_BETWEEN_POWER_UP, which keeps the row of slots centred on x = 0; see
	/// Init.
	/// </summary>
	private const int BEGINNING_OFFSET = 150;
	private const int SPACE_BETWEEN_POWER_UP = 300;

	[SerializeField] protected CardPowerupCoreloopView[] m_powerupViewArray;
	
	/// <summary>
	/// Null means no card is bound, and most methods then return without touching the slots.
	/// </summary>
	private CardModel m_card;	// nullable

	// ===============================================================================
	public int nPowerCount { get { return (m_card != null) ? Mathf.Min(m_card.GetCurrentPowerCount(0), m_powerupViewArray.Length) : 0; } }

	// ===============================================================================
	public void Init(CardModel card, CardPowerupCoreloopView.OnPowerTriggeredCbk onPowerTriggeredCbk)
	{
		m_card = card;
		// A null card hides every slot and leaves m_card null, which turns later calls into
		// no-ops.
		if (m_card == null)
		{
			// Hide all
			for (int i = 0; i < m_powerupViewArray.Length; ++i)
			{
				m_powerupViewArray[i].gameObject.SetActive(false);
			}
			return;
		}

		// Positionnement
		int nOffset = (nPowerCount - 1) * (-BEGINNING_OFFSET);
		// Slot i gets x = -(count - 1) * 150 + i * 300. With 3 powers that gives -300, 0 and 300;
		// with 2 it gives -150 and 150. Slots beyond the count are hidden.
		for (int i = 0; i < m_powerupViewArray.Length; i++)
		{
			if (i < nPowerCount)
			{
				// Each visible slot receives freshly instantiated button content, the tooltip and
				// icon for its index, and the shared trigger callback.
				GameObject go = card.InstantiatePowerButtonContent(i);
				m_powerupViewArray[i].Init(go, m_card.GetCurrentPowerTooltip(i, 0), i);
				Vector3 v3Pos = m_powerupViewArray[i].transform.localPosition;
				v3Pos.x = nOffset + ((float)i) * SPACE_BETWEEN_POWER_UP;
				m_powerupViewArray[i].transform.localPosition = v3Pos;
				m_powerupViewArray[i].AddPowerTriggeredCallback(onPowerTriggeredCbk);
				m_powerupViewArray[i].SetSpriteOff(card.GetCurrentPowerIcon(i,true));
			}
			else
			{
				m_powerupViewArray[i].gameObject.SetActive(false);
			}
		}
	}

	// ===============================================================================
	public void SetDragDlg(HUD.OnDragEvents dragEventCbk)
	{
		if (m_card == null)
			return;

		for (int i = 0; i < nPowerCount; i++)
		{
			m_powerupViewArray[i].SetDragDlg(dragEventCbk);
		}
	}

	// ===============================================================================
	public void SetProgress(float fProgress, bool bPowerGaugeFull, float fAnimDuration, int nPowerIdx = -1)
	{
		if (m_card == null)
			return;

		for (int i = 0; i < nPowerCount; i++)
		{
			// A negative nPowerIdx targets every visible slot, otherwise only the matching one.
			// SetProgressEmpty and BouncePower follow the same rule.
			if (nPowerIdx < 0 || nPowerIdx == i)
			{
				m_powerupViewArray[i].SetProgress(fProgress, bPowerGaugeFull, fAnimDuration);
			}
		}
	}

	// ===============================================================================
	public void SetProgressEmpty(float fAnimDuration, int nPowerIdx = -1, bool bError = false)
	{
		if (m_card == null)
			return;

		for (int i = 0; i < nPowerCount; i++)
		{
			if (nPowerIdx < 0 || nPowerIdx == i)
			{
				m_powerupViewArray[i].SetProgressEmpty(fAnimDuration, bError);
			}
		}
	}

	// ===============================================================================
	public void ToggleSelection(int nPowerIdx)
	{
		if (m_card == null)
			return;

		for (int i = 0; i < nPowerCount; i++)
		{
			// The chosen slot flips its selection and all others are cleared, so at most one
			// visible slot is selected. An index outside the visible range clears them all.
			if (i == nPowerIdx)
			{
				m_powerupViewArray[i].SetSelected(!m_powerupViewArray[i].bIsSelected);
			} else
			{
				m_powerupViewArray[i].SetSelected(false);
			}
		}
	}

	// ===============================================================================
	public void BouncePower(int nPowerIdx = -1)
	{
		if (m_card == null)
			return;

		for (int i = 0; i < nPowerCount; i++)
		{
			if (nPowerIdx < 0 || nPowerIdx == i)
			{
				m_powerupViewArray[i].Bounce();
			}
		}
	}

	// ===============================================================================
	public int GetPowerUpIdxSelected()
	{
		if (m_card == null)
			return -1;

		// Returns the first selected visible slot, or -1 when none is selected or no card is
		// bound.
		for (int i = 0; i < nPowerCount; i++)
		{
			if (m_powerupViewArray[i].bIsSelected)
				return i;
		}
		return -1;
	}

	// ===============================================================================
	public void ResetPowerAnims()
	{
		if (m_card == null)
			return;

		for (int i = 0; i < nPowerCount; i++)
		{
			m_powerupViewArray[i].ResetAnim();
		}
	}

	// ===============================================================================
	public void DisablePowerAnims()
	{
		if (m_card == null)
			return;

		for (int i = 0; i < nPowerCount; i++)
		{
			m_powerupViewArray[i].DisableAnim();
		}
	}

	// ===============================================================================
	public Transform GetTransformPowerIcon(int nPowerIdx)
	{
		// The index is checked only against the slot array size, not against the visible count or
		// a bound card, so transforms of hidden slots are returned too.
		if (nPowerIdx < m_powerupViewArray.Length)
		{
			return m_powerupViewArray[nPowerIdx].trPowerIcon;
		} else
		{
			return null;
		}
	}

	// ===============================================================================
	public Transform GetTransformPowerUpView(int nPowerIdx)
	{
		if (nPowerIdx < m_powerupViewArray.Length)
		{
			return m_powerupViewArray[nPowerIdx].transform;
		} else
		{
			return null;
		}
	}

	// ===============================================================================
	public void OnLaunchPower(int nPowerIdx)
	{
		m_powerupViewArray[nPowerIdx].OnLaunchPower();
	}
	public void AddLaunchPowerCallback(CardPowerupCoreloopView.OnLaunchPowerCbk cbk, int nPowerIdx, int nCellId)
	{
		// The cell id is queued on the slot before the callback is registered.
		m_powerupViewArray[nPowerIdx].EnqueueLaunchCellId(nCellId);
		m_powerupViewArray[nPowerIdx].AddLaunchPowerCallback(cbk);
	}
	public void RemoveLaunchPowerCallback(CardPowerupCoreloopView.OnLaunchPowerCbk cbk, int nPowerIdx)
	{
		m_powerupViewArray[nPowerIdx].RemoveLaunchPowerCallback(cbk);
	}

    public void DisableTooltips()
    {
        // The currently open tooltip is closed through the game singleton even when no card is
        // bound.
        lwSingletonMonoBehaviour<GameSingleton>.instance.ForceCloseCurrentTooltip();
        if (m_card != null)
        {
            for (int i = 0; i < nPowerCount; i++)
            {
                m_powerupViewArray[i].DisableTooltip();
            }
        }
    }
}
