using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

//----------------------------------------------------------------------------
// QuestCompletedItem
// A completed quest whose reward is not taken yet: tapping it claims the reward chest. The quest is
// marked rewarded and the claim sent, onOpen runs, the chest opens (rewards given, OpenRewardMenu),
// and onClose gets the items when that menu closes.
//----------------------------------------------------------------------------
public class QuestCompletedItem : ObjectiveItem
{
	[SerializeField] private TextMeshProUGUI	m_txtTitle		= null;
	[SerializeField] private Button				m_btnClaim		= null;

	private Action									m_cbkOpen;
	private Action<GameInventory.GameItem[]>		m_cbkClose;
	private bool									m_bClaimed;

	//------------------------------------------------
	public void Init( ObjectiveManager.Progress progress, Action onOpen, Action<GameInventory.GameItem[]> onClose )
	{
		m_cbkOpen = onOpen;
		m_cbkClose = onClose;
		m_bClaimed = false;
		Init( progress );
	}

	public void OnClickClaim()
	{
		if( m_bClaimed || m_progress == null || m_progress.definition == null )
			return;

		m_bClaimed = true;
		if( m_btnClaim != null )
			m_btnClaim.interactable = false;

		GameSingleton game = GameSingleton.instance;
		m_progress.SetRewarded();
		game.network.ObjectiveGetReward( m_progress.sId );

		if( m_cbkOpen != null )
			m_cbkOpen();

		game.OpenChestMenu( -1, eChest, null, OnRewardClosed );
	}

	//------------------------------------------------
	protected override void UpdateStatus()
	{
		if( m_txtTitle != null )
			m_txtTitle.text = m_progress != null ? m_progress.GetTitle() : string.Empty;
		if( m_btnClaim != null )
			m_btnClaim.interactable = !m_bClaimed;

		base.UpdateStatus();
	}

	private void OnRewardClosed( GameInventory.GameItem[] items )
	{
		Action<GameInventory.GameItem[]> cbk = m_cbkClose;
		m_cbkClose = null;
		if( cbk != null )
			cbk( items );
	}

	protected override void OnDestroy()
	{
		m_cbkOpen = null;
		m_cbkClose = null;
		base.OnDestroy();
	}
}
