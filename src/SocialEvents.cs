/*
 * Connects the shared social manager to UnityEvents wired in the inspector. Start fires
 * m_onStartLogged or m_onStartUnlogged depending on the current login state. While enabled, the
 * component listens for social callbacks and fires m_onLogin on a Login event only when the
 * manager reports the user logged in.
 */
using UnityEngine;
using UnityEngine.Events;

public class SocialEvents : MonoBehaviour
{
	[Header("Start events")]
	[SerializeField] UnityEvent m_onStartLogged;
	[SerializeField] UnityEvent m_onStartUnlogged;

    [Header("Social events")]
	[SerializeField] UnityEvent m_onLogin;

	void OnEnable()
    {
		GameSingleton.instance.social.AddCallback(OnSocialEvent);
	}
	
	void OnDisable()
    {
		// Unregistering is skipped when the singleton or its social manager is no longer
		// available.
		if(GameSingleton.IsInstanceValid() && GameSingleton.instance.social != null) {
			GameSingleton.instance.social.RemoveCallback(OnSocialEvent);
		}
	}

	void Start() { OnStart(); }

	void OnStart() {
		if(GameSingleton.instance.social.bLoggedIn) {
			m_onStartLogged.Invoke();
		} else {
			m_onStartUnlogged.Invoke();
		}
	}

	void OnSocialEvent(SocialManager.SocialEvent eEvent, object oParams) {
		switch(eEvent)
		{
		case SocialManager.SocialEvent.Login:
			if(GameSingleton.instance.social.bLoggedIn) {
				m_onLogin.Invoke();
			}
			break;
		}
	}
}
