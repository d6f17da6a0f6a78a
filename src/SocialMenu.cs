/*
 * Lists social friends as SocialFriendLine rows, switches between friends who are playing and
 * friends to invite, and sends an invite or a grid to a friend from a row. Start opens the
 * curtains, hides both filter buttons in popup mode or while not logged in with Facebook, then
 * builds the list; Update shows them again once logged in outside popup mode. Playing and Invite
 * ask the social manager for a list, and the matching social event rebuilds the rows once the
 * expected number of callbacks has arrived.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SocialMenu : GameMenu
{
    public enum FriendType
    {
        Playing = 0,
        ToInvite,
        All,
        Count
    }

    public Transform		m_trContent;
    public Button			m_btnPuzzleFactory;
    public Button			m_btnPlaying;
    public Button			m_btnInvite;

	[Header("Localization")]
	[SerializeField] private string m_sentTilesMessage;
	[SerializeField] private string m_sentPuzzleMessage;

    /// <summary>
    /// Grid data given through SetGridParam; it is sent on SEND_GRID and supplies "nScore" for the
    /// message.
    /// </summary>
    private Dictionary<string, object>  m_sGridDic;
    /// <summary>
    /// Counts matching social events since the last request; the rows are rebuilt when it equals
    /// m_nCallbackCountToReach, which every assignment in this class sets to 1.
    /// </summary>
    private int                         m_nCallbackCount                = 0;
    private int                         m_nCallbackCountToReach         = 1;
    private FriendType                  m_friendType                    = FriendType.Playing;
    private SocialFriendLine.ActionType m_eActionType;

    public override void Init()
    {
        base.Init();

        UpdateFriends();
    }

    /// <summary>
    /// Only stores the action type for rows built later; it does not rebuild existing rows.
    /// </summary>
    public void Init(SocialFriendLine.ActionType eType)
    {
        m_eActionType = eType;
    }

    public void OnClickBack()
    {
        m_pGame.sound.PlayMenuUI(SoundManager.Menu.PressBtn, false);

        // The curtains close with a swipe, and the game switches to the LAUNCH state once they are
        // closed.
        m_pGame.curtains.Close(
            CurtainsTransition.TargetScene.Menu,
            () =>
            {
                m_pGame.ChangeState(GameState.StateType.LAUNCH);
            },
            false, 
            0f,
            CurtainsTransition.AnimType.Swipe
        );
    }
    
    public void Playing()
    {
        m_pGame.social.GetFriendsPlaying();

        // Resetting the counter lets the next friends event rebuild the rows for the view selected
        // here.
        m_nCallbackCount            = 0;
        m_nCallbackCountToReach     = 1;
        m_friendType                = FriendType.Playing;        
    }

    public void Invite()
    {
        m_pGame.social.GetFriendsInvite();

        m_nCallbackCount            = 0;
        m_nCallbackCountToReach     = 1;
        m_friendType                = FriendType.ToInvite;
    }

    public void SetGridParam(Dictionary<string, object> sDicGrid)
    {
        this.m_sGridDic = sDicGrid;
    }

    private void OnFriendLineEvent(SocialFriendLine.FriendEvent eEvent, SocialManager.Friend friend)
    {
        // SendRequest takes a list, so the single friend is wrapped in one.
        SocialManager.FriendList friendList = new SocialManager.FriendList();
        friendList.Add(friend);

        switch(eEvent)
        {
            case SocialFriendLine.FriendEvent.INVITE:                
                m_pGame.social.SendRequest(SocialManager.SocialAction.SendInvite, GetMessage(m_sentTilesMessage), friendList);
                break;
            case SocialFriendLine.FriendEvent.SEND_GRID:
                // The grid's score fills the %SCORE% tag of the puzzle message.
                int nScore = lwDicTools.GetValueInt32(m_sGridDic, "nScore");
                m_pGame.social.SendRequest(SocialManager.SocialAction.SendLevel, GetMessage(m_sentPuzzleMessage, nScore), friendList, m_sGridDic);
                break;            
        }
    }

	/// <summary>
	/// Localizes sTextId and puts the saved user name in place of %NAME%. %SCORE% is replaced only
	/// when nScore is zero or more, so the default -1 leaves the tag as written.
	/// </summary>
	public static string GetMessage(string sTextId, int nScore = -1)
	{
        GameSingleton pGame = GameSingleton.instance;
        lwLanguageManager langManager = pGame.langManager;
		string sKeyTagName 	= langManager.GetString(sTextId);
        sKeyTagName         = sKeyTagName.Replace("%NAME%", pGame.save.m_sUserName);
        if (nScore >= 0)
        {
            sKeyTagName     = sKeyTagName.Replace("%SCORE%", nScore.ToString());
        }

        return sKeyTagName;
	}

    protected override void Start ()
    {
        base.Start ();

        m_pGame.curtains.Open(
            CurtainsTransition.TargetScene.Menu,
            0f,
            null
        );

        if (m_bIsPopup)
        {
            if (m_btnPlaying != null)
            {
                m_btnPlaying.gameObject.SetActive(false);
            }
            if (m_btnInvite != null)
            {
                m_btnInvite.gameObject.SetActive(false);
            }
        }
        else if (!m_pGame.IsLoggedInWithFacebook())
        {
            if (m_btnPlaying != null)
            {
                m_btnPlaying.gameObject.SetActive(false);
            }
            if (m_btnInvite != null)
            {
                m_btnInvite.gameObject.SetActive(false);
            }
        }

        Init();
    }
    
    protected override void Update()
    {
        base.Update();

        if (!m_bIsPopup && m_pGame.IsLoggedInWithFacebook())
        {
            if (m_btnPlaying != null && m_btnPlaying.gameObject.activeSelf == false)
            {
                m_btnPlaying.gameObject.SetActive(true);
            }
            if (m_btnInvite != null && m_btnInvite.gameObject.activeSelf == false)
            {
                m_btnInvite.gameObject.SetActive(true);
            }
        }
    }
    
    protected override void OnDestroy()
    {
        m_sGridDic = null;

        base.OnDestroy();
    }
    
    protected override void OnSocialEvent(SocialManager.SocialEvent eEvent, object oParams)
    {
        base.OnSocialEvent(eEvent, oParams);

        switch(eEvent)
        {            
            case SocialManager.SocialEvent.GetFriendsPlaying:
            // Both event types raise the same counter, whichever list was requested.
            case SocialManager.SocialEvent.GetFriendsInvite:
                ++m_nCallbackCount;
                if (m_nCallbackCount == m_nCallbackCountToReach)
                {
                    CleanFriends();                    
                    UpdateFriends();
                }
                break;
            default:
                break;
        }
    }

    private void CleanFriends()
    {
        int nNumFriends = m_trContent.childCount;

        // Unity's Destroy takes effect at the end of the frame, so the children stay countable
        // while this loop runs.
        for (int nIndex = nNumFriends - 1; nIndex >= 0; --nIndex)
        {
            Destroy(m_trContent.GetChild(nIndex).gameObject);
        }
    }

    private void UpdateFriends()
    {
        // A FriendType with no case here, such as Count, leaves the list null and shows no rows.
        SocialManager.FriendList friendList = null;
        switch (m_friendType)
        {
            case FriendType.Playing:
                friendList = m_pGame.social.friendsPlaying;
                break;
            case FriendType.ToInvite:
                friendList = m_pGame.social.friendsToInvite;
                break;
            case FriendType.All:
                friendList = m_pGame.social.friendsAll;
                break;
        }

        int count =  (friendList == null) ? 0 : friendList.Count;
        // Old rows are cleared before building, so the list is always rebuilt from scratch.
        CleanFriends();
        if (count > 0)
        {
            SocialFriendLine.ActionType eActionType = m_eActionType;

            for (int friendIndex = 0; friendIndex < count; ++friendIndex)
            {
                // Every row comes from element 0 of the "Social" asset array.
                GameObject   pLinePrefab = lwAssetHolder.GetArrayAssetElement<GameObject>("Social", 0);
                GameObject   pLineGo = (GameObject)Instantiate(pLinePrefab, Vector3.zero, Quaternion.identity);
				pLineGo.transform.SetParent(m_trContent);
				// SetParent keeps the world position, so the local scale is reset to 1 afterwards.
				pLineGo.transform.localScale = Vector3.one;

                SocialFriendLine pLine = pLineGo.GetComponent<SocialFriendLine>();
                pLine.Init(friendList[friendIndex], eActionType, 
                    new SocialFriendLine.OnFriendLineEvent(OnFriendLineEvent)
                );
            }
        }
    }
}
