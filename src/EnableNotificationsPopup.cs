/*
 * Popup asking the player to turn on notifications, showing a chest sprite and a title that
 * includes the wait time. Start reports that the popup was displayed. The answer is saved,
 * registers notifications only when accepted, is reported as accepted or refused, and closes the
 * popup.
 */
using UnityEngine.UI;

public class EnableNotificationsPopup : GenericConfirmPopup
{
    #region Prefab refs
    [UnityEngine.SerializeField] private Image m_imgChest;
    #endregion

    #region Localization
    [UnityEngine.SerializeField][UnityEngine.Header("Localization")]
    private string m_notificationAskDescription;
    #endregion

    #region Public mrthods
    public void Init(GameInventory.Chest eChest, uint nTimeWait)
    {
        // Set chest
        SpriteArray m_arrayCratesFull = lwAssetHolder.GetArrayAssetElement<SpriteArray>("FullCrate", 0);
        // The full-crate sprite array is indexed by the chest enum's integer value.
        m_imgChest.sprite = m_arrayCratesFull[(int)eChest];

        // Set title text
        string sText = m_pGame.langManager.GetString(m_notificationAskDescription);
        string sTime = m_pGame.langManager.GetTime(nTimeWait, GameParams.localizationKeys.timeUnitLongTexts, " ", null);
        // The %TIME% placeholder in the localized text is replaced by the wait formatted with long
        // unit names separated by spaces.
        sText = sText.Replace("%TIME%", sTime);
        SetTitle(sText);
    }

    public void OnEnableNotifications(bool bEnable)
    {
        // The choice is saved in both cases, so a refusal is also persisted.
        m_pGame.save.m_bNotifications = bEnable;
        m_pGame.Save(GameSave.Context.OnEnableNotifications);

        if (bEnable)
        {
            m_pGame.notifManager.Register();
        }

        m_pGame.tracking.EventPopupInteraction(TrackingManager.PopupType.LocalNotif, bEnable ? TrackingManager.PopupStatus.Accepted : TrackingManager.PopupStatus.Refused);

        ClosePopup(true);
    }
    #endregion

    #region MonoBehaviour methods
    protected override void Start()
    {
        base.Start();
        m_pGame.tracking.EventPopupInteraction(TrackingManager.PopupType.LocalNotif, TrackingManager.PopupStatus.Displayed);
    }
    #endregion
}
