using UnityEngine;
using UnityEngine.UI;

//----------------------------------------------------------------------------
// ProfilePictureLoader
// Shows a friend's profile picture: setting `friend` picks the friend's default picture
// (nPicIndex into m_pictures); a null friend shows the unknown-player picture.
//----------------------------------------------------------------------------
public class ProfilePictureLoader : MonoBehaviour
{
	[SerializeField] private Image		m_imgPicture		= null;
	[SerializeField] private Sprite[]	m_pictures			= null;
	[SerializeField] private Sprite		m_spriteUnknown		= null;

	private SocialManager.Friend		m_friend;

	//------------------------------------------------
	public SocialManager.Friend friend
	{
		get { return m_friend; }
		set
		{
			m_friend = value;
			Refresh();
		}
	}

	//------------------------------------------------
	private void Refresh()
	{
		if( m_imgPicture == null )
			return;

		Sprite sp = m_spriteUnknown;
		if( m_friend != null && m_pictures != null && m_pictures.Length > 0 )
			sp = m_pictures[ Mathf.Abs( m_friend.nPicIndex ) % m_pictures.Length ];

		m_imgPicture.sprite = sp;
	}
}
