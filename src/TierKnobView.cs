/*
 * Draws one tier's knob in the tier selector from card-manager data: its number, unlocked and
 * total card counts, lock state, a new-cards marker and an upgradable-cards counter. Init stores
 * the menu and tier, runs Refresh, and selects the knob only for tier 0. Clicking plays a sound
 * and asks the menu to select this tier. Refresh recomputes the locked flag that Select and
 * RefreshNotifications read, so it must run before them for their output to be current.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TierKnobView : MonoBehaviour {
	//--- Attributs -------------------------------------
	[SerializeField] private Image				m_imgLocked		= null;
	[SerializeField] private TextMeshProUGUI	m_txtId			= null;
	[SerializeField] private Image				m_imgCard		= null;
	[SerializeField] private RectTransform		m_rtNotifNew	= null;
	[SerializeField] private GameObject			m_goNotifUpgrades= null;
	[SerializeField] private TMPro.TextMeshProUGUI m_txtNotifUpgrades= null;
	[SerializeField] private TMPro.TextMeshProUGUI m_txtCardCount= null;

	private CardCollectionMenu					m_menu			= null;
	private int									m_nTierIndex	= -1;
	private Animator							m_animator		= null;
	private bool								m_bLocked		= true;
	private GameObject							m_goNotifNew	= null;
	/// <summary>
	/// Rich-text size applied only to the unlocked count, as in &lt;size=42&gt;3&lt;/size&gt;/10.
	/// </summary>
	[SerializeField] private int				m_nCardCountSize	= 42;

	//--- Methods ---------------------------------------

	//--- MonoBehaviour implementation ---
	private void Awake() {
		m_animator = GetComponent<Animator>();
	}

	public void OnClick() {
		GameSingleton.instance.sound.PlayMenuUI(SoundManager.Menu.PressBtn, false, true);

		m_menu.SelectTier(m_nTierIndex, true, false);
	}

	public void Init(CardCollectionMenu menu, int nTierIndex) {
		m_menu			= menu;
		m_nTierIndex	= nTierIndex;

		Refresh();
		Select(m_nTierIndex == 0);
	}

	public void Select(bool bSelect) {
		m_animator.SetBool("Selected", bSelect);

		// Update text scale
		Vector3 vTextScale = (bSelect || m_bLocked) ? Vector3.one : new Vector3(0.8f, 0.8f, 0.8f);
		m_txtId.transform.localScale = vTextScale;

		RefreshNotifications();
	}

	public void Refresh() {
		CardManager cardManager = GameSingleton.instance.cardManager;
		m_txtCardCount.text = "<size=" + m_nCardCountSize + ">" + cardManager.GetTierCardsUnlockedCount(m_nTierIndex) + "</size>" + "/" + cardManager.GetTierCardCount(m_nTierIndex);

		m_bLocked = cardManager.IsTierLocked(m_nTierIndex);
		m_txtId.gameObject.SetActive(!m_bLocked);
		m_imgCard.gameObject.SetActive(!m_bLocked);
		m_txtCardCount.gameObject.SetActive(!m_bLocked);

		// The lock image is only hidden here once the tier is unlocked; this method never
		// re-enables it.
		if (!m_bLocked) {
			m_imgLocked.gameObject.SetActive(false);
			m_txtId.text = (m_nTierIndex+1).ToString();
		}

		RefreshNotifications();
	}

	private void RefreshNotifications() {
		CardManager cardManager = GameSingleton.instance.cardManager;

		// Add / Remove New sign
		if (!m_bLocked && cardManager.HasTierNewCards(m_nTierIndex)) {
			// The marker is instantiated once from the asset holder and kept while needed. It is
			// destroyed when the tier is locked or has no new cards.
			if (m_goNotifNew == null) {
				m_goNotifNew = Instantiate(lwAssetHolder.GetArrayAssetElement<GameObject>("MenuMisc", 3)) as GameObject;
				lwTools.SetParent(m_goNotifNew.GetComponent<RectTransform>(), m_rtNotifNew, Vector2.zero, Vector3.one);
			}
		}
		else if (m_goNotifNew != null) {
			Destroy(m_goNotifNew);
			m_goNotifNew = null;
		}

		// Update upgradable cards count
		int nUpgradable = cardManager.GetTierCardsUpgradableCount(m_nTierIndex);
		m_goNotifUpgrades.gameObject.SetActive(!m_bLocked && nUpgradable > 0);
		// The count text is left untouched while the tier is locked, since the counter is hidden
		// then.
		if (!m_bLocked) {
			m_txtNotifUpgrades.text = nUpgradable.ToString();
		}
	}
}
