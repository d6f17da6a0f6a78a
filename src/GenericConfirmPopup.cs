/*
 * A yes/no popup built on GameMenu: Init attaches accept and decline sounds to the two buttons and
 * Destroy detaches them, while both buttons are exposed so other code can add its own listeners.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class GenericConfirmPopup : GameMenu
{
    //-------------------------------------------------------------------------
    // SERIALIZED MEMBERS
    //-------------------------------------------------------------------------
    [SerializeField] Button                 m_buttonYes;
    [SerializeField] Button                 m_buttonNo;
    [SerializeField] TextMeshProUGUI        m_txtTitle;

    //-------------------------------------------------------------------------
    // ACCESSOR
    //-------------------------------------------------------------------------
    public Button buttonYes => m_buttonYes;

    //-------------------------------------------------------------------------
    // PUBLIC METHODS
    //-------------------------------------------------------------------------
    public override void Init()
    {
        base.Init();
        // Listeners are added on each Init call and Destroy removes the same method groups, so
        // Init and Destroy must come in pairs to avoid duplicate sounds.
        m_buttonYes.onClick.AddListener( TaskOnYesClick );
        m_buttonNo.onClick.AddListener( TaskOnNoClick );
    }
    //-------------------------------------------------------------------------
    public void TaskOnYesClick()
    {
        // Only plays a sound; nothing else happens here when the button is clicked.
        m_pGame.sound.PlayMenuUI( SoundManager.Menu.GeneralAccept );
    }
    //-------------------------------------------------------------------------
    public void TaskOnNoClick()
    {
        m_pGame.sound.PlayMenuUI( SoundManager.Menu.GeneralDecline );
    }
    //-------------------------------------------------------------------------
    public override void Destroy()
    {
        base.Destroy();
        m_buttonYes.onClick.RemoveListener( TaskOnYesClick );
        m_buttonNo.onClick.RemoveListener( TaskOnNoClick );
    }
    //-------------------------------------------------------------------------
    public Button buttonNo => m_buttonNo;
    //-------------------------------------------------------------------------
    public void SetTitle( string sText )
    {
        // The title label is optional; without it the call does nothing.
        if( m_txtTitle != null ) m_txtTitle.text = sText;
    }
}
