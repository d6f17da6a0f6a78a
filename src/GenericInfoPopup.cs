/*
 * An information popup on GameMenu whose single button plays the accept sound and closes it;
 * SetTitle skips the title label when it is absent.
 */
using UnityEngine;
using TMPro;

public class GenericInfoPopup : GameMenu
{
    //-------------------------------------------------------------------------
    // SERIALIZED MEMBERS
    //-------------------------------------------------------------------------
    [SerializeField] TextMeshProUGUI        m_txtTitle;

    //-------------------------------------------------------------------------
    // PUBLIC METHODS
    //-------------------------------------------------------------------------
    public void OnClick()
    {
        m_pGame.sound.PlayMenuUI( SoundManager.Menu.GeneralAccept );
        CloseMenu();
    }
    //-------------------------------------------------------------------------
    public void SetTitle( string sText )
    {
        if( m_txtTitle != null ) m_txtTitle.text = sText;
    }
}
