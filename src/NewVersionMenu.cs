/*
 * Update prompt: Init sets header and footer interactivity, the update button quits the app, and
 * on quit the store page opens. Awake keeps the object alive across scene loads.
 */
using System;
using UnityEngine;
using TMPro;

public class NewVersionMenu : GameMenu
{
    private const string MARKET_URL = "market://details?id=com.example.puzzlegame";

    public void Init(bool bEnableHeaderFooter)
    {
        m_pGame.SetHeaderFooterInteractable(bEnableHeaderFooter);
    }

    public void OnUpdatePushed()
    {
		Application.Quit();
    }

	void OnApplicationQuit() {
		if(!String.IsNullOrEmpty(MARKET_URL))
        	Application.OpenURL(MARKET_URL);
	}

	protected override void Awake() {
		DontDestroyOnLoad(gameObject);
		base.Awake();
	}

}
