/*
 * A Button that starts a social login of its configured kind and keeps its look in step with the
 * Facebook login state. Refresh sets that look and then runs an optional callback. It runs in
 * Awake and Start during play, and again when the network reports a user login or a Facebook link,
 * or the social manager reports a login. Start registers those listeners and OnDestroy removes
 * them. Init must supply the menu before a click on the connect or rewards kinds, because those
 * kinds close its popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ButtonFacebook : Button
{
    //-----------------------------------------------------------------------------------------------------
    // Inspector Tab
    [SerializeField] private SocialManager.LoginClick m_eType = SocialManager.LoginClick.None;
	[SerializeField] private lwLocalizedTextBase m_textlocalized = null;

    //-----------------------------------------------------------------------------------------------------
    // View State
    private GameMenu m_menu;
	private Action m_cbkRefresh = null;

    //-----------------------------------------------------------------------------------------------------
    // Init
    public void Init(GameMenu menu)
    {
        m_menu = menu;
	}

	public void SetRefreshCallback(Action cbkRefresh)
	{
		m_cbkRefresh = cbkRefresh;
	}

    public void OnClick()
    {
        GameSingleton game = GameSingleton.instance;
        game.sound.PlayMenuUI(SoundManager.Menu.PressBtn, false, true);

        // Login is only started here; for the connect and rewards kinds the popup closes right
        // away, without waiting for login to finish.
        game.social.Login(m_eType);

        switch (m_eType)
        {
             case SocialManager.LoginClick.FacebookConnectMenu:
             case SocialManager.LoginClick.RewardsMenu:
                 m_menu.ClosePopup(true);
                 break;
        }
    }

    //-----------------------------------------------------------------------------------------------------
    // Mono
	public void Refresh()
    {
		bool bIsLogged = GameSingleton.instance.IsLoggedInWithFacebook();

		switch (m_eType)
        {
            // The settings button stays visible but is disabled once logged in, and its label
            // switches between the logged and login messages; every other kind simply hides itself
            // when logged in.
            case SocialManager.LoginClick.Settings:
                interactable = !bIsLogged;

                if (m_textlocalized != null )
                {
					m_textlocalized.SetTextId( bIsLogged ? GameParams.localizationKeys.facebookLoggedMessage : GameParams.localizationKeys.facebookLoginMessage);
                }
                break;
            default:
                gameObject.SetActive(!bIsLogged);
                break;
        }

		if (m_cbkRefresh != null)
			m_cbkRefresh();
	}

    protected override void Awake()
    {
        base.Awake();

        if (Application.isPlaying)
        {
            Refresh();
        }
    }

    protected override void Start()
    {
        base.Start();

        // Outside play mode no listeners are registered.
        if (!Application.isPlaying)
        {
            return;
        }

        GameSingleton game = GameSingleton.instance;
        
        if (game.network != null)
        {
            game.network.AddResultCallback(OnNetworkEvent);
        }

        if (game.social != null)
        {
            game.social.AddCallback(OnSocialEvent);
        }

        Refresh();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Callbacks are removed only while the singleton is still valid.
        if (GameSingleton.IsInstanceValid())
        {
            GameSingleton game = GameSingleton.instance;

            if (game.network != null)
            {
                game.network.RemoveResultCallback(OnNetworkEvent);
            }

            if (game.social != null)
            {
                game.social.RemoveCallback(OnSocialEvent);
            }
        }

        m_menu = null;
		m_cbkRefresh = null;
		onClick = null;
    }

    //-----------------------------------------------------------------------------------------------------
    // Listeners
    private void OnNetworkEvent(NetworkManager.NetMessage msg)
    {
        switch (msg.eMethod)
        {
            case NetworkManager.RequestMethod.UserLogin:
            case NetworkManager.RequestMethod.UserSetFacebook:
                Refresh();
                break;
        }
    }

    private void OnSocialEvent(SocialManager.SocialEvent eEvent, object oParams)
    {
        switch (eEvent)
        {
			case SocialManager.SocialEvent.Login:
				Refresh();
				break;
		}
    }
}
