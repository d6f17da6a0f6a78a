/*
 * Lists the player's pending social requests as one instantiated request view each.
 * Init(InboxSystem) must be called before Start, because Start calls Init, which uses m_inbox
 * through UpdateMessages. Refresh asks the social manager for requests, and its GetRequests event
 * rebuilds the list. Each accepted or declined request is then deleted, and the list is rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InboxMenu : GameMenu
{
    [SerializeField]
    [Header("Localization")]
    private string m_sentPuzzleMessage;

    [SerializeField]
    private string m_friendWinMessage;

    [SerializeField]
    private string m_friendLoseMessage;

    public Transform m_trContent;

    public Button m_btnRefresh;

    /// <summary>
    /// Receives the request count on every UpdateMessages call. It is a null reference until
    /// Init(InboxSystem) sets it.
    /// </summary>
    private InboxSystem m_inbox;


    public override void Init()
    {
        UpdateMessages();
    }

    public void Init(InboxSystem inbox)
    {
        m_inbox = inbox;
    }

    public void OnClickBack()
    {
        m_pGame.sound.PlayMenuUI(SoundManager.Menu.PressBtn);
        // The state change waits until the curtains have closed.
        m_pGame.curtains.Close(CurtainsTransition.TargetScene.Menu, delegate
        {
            m_pGame.ChangeState(GameState.StateType.MAIN_MENU);
        });
    }

    public void Refresh()
    {
        m_pGame.social.GetRequests();
    }

    protected override void Awake()
    {
        base.Awake();

        // Registered here and removed in OnDestroy. The check there covers the case where the game
        // singleton is already gone.
        m_pGame.network.AddResultCallback(OnNetworkEvent);
    }

    protected override void Start()
    {
        base.Start();
        m_pGame.curtains.Open(CurtainsTransition.TargetScene.Menu);
        Init();
    }

    protected override void OnDestroy()
    {
        if (m_pGame != null)
        {
            m_pGame.network.RemoveResultCallback(OnNetworkEvent);
        }

        base.OnDestroy();
        m_inbox = null;
    }

    protected override void OnSocialEvent(SocialManager.SocialEvent eEvent, object oParams)
    {
        base.OnSocialEvent(eEvent, oParams);

        switch (eEvent)
        {
            case SocialManager.SocialEvent.GetRequests:
                CleanMessages();
                UpdateMessages();
                break;
        }
    }

    private void OnNetworkEvent(NetworkManager.NetMessage msg)
    {
    }

    /// <summary>
    /// Both accept and decline delete the request and rebuild the list. Only accept does extra work
    /// first.
    /// </summary>
    private void OnRequestEvent(SocialRequest.RequestEvent eEvent, SocialManager.Request request )
    {
        switch (eEvent)
        {
            case SocialRequest.RequestEvent.ACCEPT:
                AcceptRequest(request);
                break;

            case SocialRequest.RequestEvent.DECLINE:
                break;
        }

        m_pGame.social.DeleteRequest(request.sRequestId);
        UpdateMessages();
    }

    private void AcceptRequest(SocialManager.Request request)
    {
        
    }

    private void PlaySentLevel(Dictionary<string, object> dic)
    {
        LevelModel lvl = new LevelModel();

        // Reads width "w", height "h" and the grid string "serializedGrid", encodes the grid as
        // ASCII bytes, and sets the rebuilt grid as the current level.
        uint nWidth = lwDicTools.GetValueUInt32(dic, "w");
        uint nHeight = lwDicTools.GetValueUInt32(dic, "h");
        string serializedGrid = lwDicTools.GetValueString(dic, "serializedGrid");
        byte[] aBytes = System.Text.ASCIIEncoding.ASCII.GetBytes(serializedGrid);

        GridModel gridModel = GridModel.DeserializeUnsafe((int)nWidth, (int)nHeight, aBytes);
        lvl.Init(gridModel);
        m_pGame.context.SetCurrentLevelModel(lvl);
    }

    private void CleanMessages()
    {
        int count = m_trContent.childCount;
        // Children are destroyed from the last index down to the first.
        for (int i = count - 1; i >= 0; i--)
        {
            Destroy(m_trContent.GetChild(i).gameObject);
        }
    }

    private void UpdateMessages()
    {
        List<SocialManager.Request> lRequest = m_pGame.social.requests;
        int nSize = lRequest.Count;
        // The count is reported before the views are rebuilt.
        m_inbox.UpdateMessageCount((uint)nSize);

        CleanMessages();

        if (nSize > 0)
        {
            for (int i = 0; i < nSize; i++)
            {
                // Each request gets a new instance of element 2 of the "Social" asset array. Its
                // scale is reset after parenting, and it reports back to OnRequestEvent.
                GameObject goInboxInviteElement = lwAssetHolder.GetArrayAssetElement<GameObject>("Social", 2);
                GameObject go = Instantiate(goInboxInviteElement, Vector3.zero, Quaternion.identity) as GameObject;
                go.transform.SetParent(m_trContent);
                go.transform.localScale = Vector3.one;

                SocialRequest view = go.GetComponent<SocialRequest>();
                view.Init(lRequest[i], OnRequestEvent);
            }
        }
    }
}
