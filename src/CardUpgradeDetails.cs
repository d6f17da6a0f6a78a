/*
 * Shows a details popup for one upgrade node. Init stores the node before activating the object,
 * so Awake and OnEnable can already see it. Init then places the popup beside the node, fills the
 * level, title and description, and hides the node's info icon. RefreshAnimator copies the node's
 * upgradable and upgraded flags to the animator.
 */
using UnityEngine;
using TMPro;

public class CardUpgradeDetails : MonoBehaviour {
	// Components.
	[SerializeField, Header("Prefab refs")] private TextMeshProUGUI m_txtLevel;
	[SerializeField] private TextMeshProUGUI m_txtTitle;
	[SerializeField] private TextMeshProUGUI m_txtDescription;

	private Animator m_animator;

	// internal
	private RectTransform m_rtThis;
	private CardUpgradeNode m_node;

	[SerializeField, Header("Params")] private float m_fPosX = 110f;

	//-------------------------------------------------------------------------
	//
	public void Init(CardUpgradeNode node) {
		// events dependencies
		m_node = node;
		// refresh view
		gameObject.SetActive(true);
		RectTransform rtFrom = m_node.GetComponent<RectTransform>();
		// X is fixed, and Y is the node's centre raised by half its height; a node at y 200 with a
		// height of 80 puts the popup at y 240.
		m_rtThis.anchoredPosition = new Vector2(m_fPosX, rtFrom.anchoredPosition.y + rtFrom.sizeDelta.y * 0.5f);

		RefreshAnimator();
		//
		m_txtLevel.text = "LVL " + (m_node.nLevel + 1);
		m_txtTitle.text = m_node.sTitle;
		m_txtDescription.text = m_node.sDescription;
		// kill related featured icon
		m_node.ShowInfosIcon(false);
	}
	//
	void Awake() {
		m_animator = GetComponent<Animator>();
		m_rtThis= GetComponent<RectTransform>();
	}
	//
	private void OnEnable() {
		RefreshAnimator();
	}
	//
	private void RefreshAnimator() {
		// OnEnable can run before any Init, when there is no node yet.
		if (m_node == null) {
			return;
		}
		m_animator.SetBool("Upgradable", m_node.bUpgradable);
		m_animator.SetBool("Upgraded", m_node.bUpgraded);
	}
}
