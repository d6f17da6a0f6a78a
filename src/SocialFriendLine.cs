/*
 * Init stores the friend, the action and the callback, fills the name and the picture, shows the
 * matching action label and binds the button. A click then turns the stored action into a
 * FriendEvent and calls back with the stored friend. A line with no callback or no friend ignores
 * clicks. OnDestroy drops both references, so a click arriving after destruction does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

//----------------------------------------------------------------------------
// SocialFriendLine
// One friend in the SocialMenu list: picture, name and one button whose action (invite, or send
// the current grid) goes back to the menu through the line's callback.
//----------------------------------------------------------------------------
public class SocialFriendLine : MonoBehaviour
{
	//------------------------------------------------
	// Types
	//------------------------------------------------
	public enum ActionType
	{
		Invite,
		SendGrid,
	}

	public enum FriendEvent
	{
		INVITE,
		SEND_GRID,
	}

	public delegate void OnFriendLineEvent( FriendEvent eEvent, SocialManager.Friend friend );

	//------------------------------------------------
	// Members
	//------------------------------------------------
	[SerializeField] private TextMeshProUGUI		m_txtName			= null;
	[SerializeField] private ProfilePictureLoader	m_profilePicture	= null;
	[SerializeField] private Button					m_btnAction			= null;
	// One label object per ActionType, only the line's own active.
	[SerializeField] private GameObject[]			m_goActionLabels	= null;

	private SocialManager.Friend	m_friend;
	private ActionType				m_eActionType;
	private OnFriendLineEvent		m_cbkEvent;

	//------------------------------------------------
	public void Init( SocialManager.Friend friend, ActionType eActionType, OnFriendLineEvent cbkEvent )
	{
		m_friend = friend;
		m_eActionType = eActionType;
		m_cbkEvent = cbkEvent;

		if( m_txtName != null )
			m_txtName.text = friend != null ? friend.sName : string.Empty;
		if( m_profilePicture != null )
			m_profilePicture.friend = friend;

		if( m_goActionLabels != null )
		{
			for( int i = 0; i < m_goActionLabels.Length; ++i )
			{
				// The label whose array index equals the action's value is shown, so Invite (0)
				// shows element 0 and SendGrid (1) shows element 1. Elements past the last action
				// stay hidden, and an array that is too short shows no label for that action.
				if( m_goActionLabels[i] != null )
					m_goActionLabels[i].SetActive( i == (int)eActionType );
			}
		}

		if( m_btnAction != null )
		{
			// Removing first keeps a single listener when Init runs again on a reused line, so one
			// click calls back once.
			m_btnAction.onClick.RemoveListener( OnClickAction );
			m_btnAction.onClick.AddListener( OnClickAction );
		}
	}

	//------------------------------------------------
	public void OnClickAction()
	{
		if( m_cbkEvent == null || m_friend == null )
			return;

		// Every action other than SendGrid is reported as INVITE.
		m_cbkEvent( m_eActionType == ActionType.SendGrid ? FriendEvent.SEND_GRID : FriendEvent.INVITE, m_friend );
	}

	private void OnDestroy()
	{
		m_cbkEvent = null;
		m_friend = null;
	}
}
