/*
 * Shows how many social requests are waiting and opens an inbox popup from that count. Start sets
 * the count to zero, registers OnSocialEvent with the social manager, asks for requests once, then
 * starts a coroutine that asks again every 30 seconds. Each GetRequests event rewrites the count
 * from the social manager's request list, and the root object is hidden while that count is zero.
 * OnDestroy removes the callback only while the singleton is still valid.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class InboxSystem : MonoBehaviour
{
    public GameObject m_goRoot;
    public TextMeshProUGUI m_txtMessCount;
    public Button m_btnShowMess;

    uint m_nMessageCount;

    public void UpdateMessageCount(uint nCount)
    {
        m_nMessageCount = nCount;

        m_txtMessCount.text = "" + m_nMessageCount;
        m_goRoot.SetActive(m_nMessageCount > 0);
    }

    public void ShowInbox()
    {
        // The count is unsigned, so this only rejects zero.
        if (m_nMessageCount <= 0)
            return;
        GameMenu menu = GameSingleton.instance.context.currentMenu;

        // wait menu gets closed (ex: friend profile from matching)
        if (null == menu)
            return;

        // Passes this component to the inbox menu's Init.
        menu.OpenPopup<InboxMenu>(GameEnums.MenuPrefab.Inbox, (inboxMenu) => { inboxMenu.Init(this); }, "Popup");
    }

    void OnSocialEvent(SocialManager.SocialEvent eEvent, object oParams)
    {
        switch (eEvent)
        {
            case SocialManager.SocialEvent.GetRequests:
                {
                    UpdateMessageCount((uint)GameSingleton.instance.social.requests.Count);
                }
                break;
        }
    }

    IEnumerator AskRequestRoutine(float fDelay)
    {
        GameSingleton pGame = GameSingleton.instance;

        // fDelay is never changed, so a positive delay repeats forever; zero or less ends the
        // routine at once.
        while (fDelay > 0f)
        {
            yield return new WaitForSeconds(fDelay);

            pGame.social.GetRequests();
        }

        yield break;
    }

    void Start()
    {
        UpdateMessageCount(0);

        GameSingleton game = GameSingleton.instance;
        game.social.AddCallback(OnSocialEvent);

        game.social.GetRequests();

        StartCoroutine(AskRequestRoutine(30f));
    }

    void OnDestroy()
    {
        if (GameSingleton.IsInstanceValid())
        {
            GameSingleton game = GameSingleton.instance;
            game.social.RemoveCallback(OnSocialEvent);
        }
    }
}
