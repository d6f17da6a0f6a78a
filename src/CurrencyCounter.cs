/*
 * Shows one currency balance in a text field and animates it counting up or down when the currency
 * manager reports a change. Awake reads the balance and subscribes OnCurrencyChanged to the hard
 * or soft event chosen by m_currency, and OnDestroy unsubscribes from the same one. Each change is
 * queued as a start value and a difference, and AnimateCurrency plays the queue one entry at a
 * time, restarting itself until the queue is empty and then showing the live balance. OnDisable
 * drops the queue, the particles and the looping sound, so a re-enabled counter starts clean.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using System.Collections.Generic;

public class CurrencyCounter : MonoBehaviour
{
	[SerializeField]
	protected GameInventory.Currency 		m_currency 		= GameInventory.Currency.Count;

	[SerializeField]
	private TextMeshProUGUI 				m_txtValue;

	[SerializeField]
	private UnityEngine.UI.Button 			m_addButton;

	[SerializeField]
	private Transform 						m_fxHolder;

	[Header("Earn Animation Parameters")]
	[SerializeField]
	private float 							m_fParticleAnimationDuration = 2.5f;

	[SerializeField]
	private float 							m_fParticleAnimationOffset = 0.4f;

	/// <summary>
	/// Looping sound started by the first gain animation and stopped when a count ends, on disable
	/// or on destroy; null when none is playing.
	/// </summary>
	protected SoundItem 					m_soundCurrencyToHeader;

	protected CurrencyManager 				m_currencyMgr;
	protected bool							m_bIsInAnimation;
	/// <summary>
	/// Pending animations, each a start value (Key) and a signed difference (Value); index 0 is the
	/// one playing.
	/// </summary>
	protected List<KeyValuePair<int,int>> 	m_currencyAnimations = new List<KeyValuePair<int, int>>();

	public void EnableAddButton( bool bInteract )
	{
		if( m_addButton != null )
		{
			m_addButton.interactable = bInteract;
		}
	}

	protected virtual void Awake()
	{
		m_currencyMgr 		= lwSingletonMonoBehaviour<GameSingleton>.instance.currencyMgr;
		UpdateCurrency();
		switch(m_currency)
		{
		case GameInventory.Currency.Real:
			m_currencyMgr.onHardCurrencyEvent 		+= OnCurrencyChanged;
			break;
		case GameInventory.Currency.Virtual:
			m_currencyMgr.onSoftCurrencyEvent 		+= OnCurrencyChanged;
			break;
		}
	}

	protected virtual void OnDestroy()
	{
		switch(m_currency)
		{
		case GameInventory.Currency.Real:
			m_currencyMgr.onHardCurrencyEvent 		-= OnCurrencyChanged;
			break;
		case GameInventory.Currency.Virtual:
			m_currencyMgr.onSoftCurrencyEvent 		-= OnCurrencyChanged;
			break;
		}

		if (m_soundCurrencyToHeader != null)
		{
			m_soundCurrencyToHeader.Stop();
			m_soundCurrencyToHeader = null;
		}
	}

	/// <summary>
	/// Resets the queue and the flag so the next change starts a new coroutine; the singleton check
	/// skips the cleanup that needs the singleton once it is already gone.
	/// </summary>
	void OnDisable()
	{
		m_currencyAnimations.Clear();
		m_bIsInAnimation = false;
		if( lwSingletonMonoBehaviour<GameSingleton>.IsInstanceValid() )
		{
			UpdateCurrency();
			
			if( m_fxHolder != null )
			{
				foreach( Transform t in m_fxHolder)
				{
					Destroy(t.gameObject);
				}
			}

			if (m_soundCurrencyToHeader != null)
			{
				m_soundCurrencyToHeader.Stop();
				m_soundCurrencyToHeader = null;
			}

			OnAnimationOver();
		}
	}

	protected virtual void OnCurrencyChanged( int startValue, int diff )
	{
		// An inactive object cannot start a coroutine, so the new balance is shown at once without
		// animation.
		if (!gameObject.activeInHierarchy)
		{
            Debug.LogWarning(gameObject.name + " is inactive -> there will be no currency animation");
			UpdateCurrency();
			return;
		}

		UpdateCurrency();

		m_currencyAnimations.Add( new KeyValuePair<int, int>( startValue, diff ) );

		if( !m_bIsInAnimation )
		{
			// Starts the loop only when none is running; a running loop picks up this entry after
			// the current one.
			StartCoroutine( AnimateCurrency() );
		}
	}

	protected IEnumerator AnimateCurrency()
	{
		if( m_currencyAnimations.Count == 0 )
			yield break;

		m_bIsInAnimation = true;


		KeyValuePair<int, int> currentAnim = m_currencyAnimations[ 0 ];
		int startValue = currentAnim.Key;
		int diff = currentAnim.Value;
		
		float duration = m_fParticleAnimationDuration;

		// Particles, sound and the start delay apply only to gains; a loss just counts down.
		if( diff > 0 )
		{
			if (m_soundCurrencyToHeader == null)
				m_soundCurrencyToHeader = lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayMenuUI(SoundManager.Menu.SoftToHeader, true, true);

            GameEnums.MenuFxPrefab eMenuFxPrefab = GetParticlePrefab();
            StartCoroutine(SelreniaTools.ShowFxRewardRoutine(eMenuFxPrefab, m_fxHolder, new Vector3(0, 200.0f, transform.position.z), OnAnimationOver, true, duration, "Overlay", 0, true));

            if(WinMenuReward.instance != null)
            {
                if(WinMenuReward.instance.rewardType == GameInventory.Chest.Common || WinMenuReward.instance.rewardType == GameInventory.Chest.Bag2 || WinMenuReward.instance.rewardType == GameInventory.Chest.Bag3)
                    WinMenuReward.instance.AskForDestruction(false);
            }
		}

		// startTime is taken before the offset wait, so the count uses only the rest of the
		// duration: with start 100, diff 50, duration 2.5 and offset 0.4, counting begins near 108
		// at 0.4 s and reaches 125 at 1.25 s.
		float startTime = Time.time;

		m_txtValue.text = startValue.ToString();
		if( diff > 0 ) {
			float wait = Time.time + m_fParticleAnimationOffset;
			while( Time.time < wait ) {
				yield return null;
				m_txtValue.text = startValue.ToString();
			}
		}

		int nCurrentValue = startValue;
		m_txtValue.text = nCurrentValue.ToString();
		// The loop ends just before the ratio reaches 1, so the last shown value can fall short of
		// start plus diff; UpdateCurrency shows the exact balance once the queue is empty.
		while( startTime + duration > Time.time )
		{
			float fRatio = ( Time.time - startTime ) / duration;
			int nNewValue = startValue + (int) ( fRatio * diff );
			if( nCurrentValue != nNewValue )
			{
				nCurrentValue = nNewValue;
				m_txtValue.text = nCurrentValue.ToString();
			}
			yield return null;
		}

		if (m_soundCurrencyToHeader != null)
		{
			m_soundCurrencyToHeader.Stop();
			m_soundCurrencyToHeader = null;
			lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayMenuUI(SoundManager.Menu.SoftToHeaderEnd, false, true);
		}

		m_bIsInAnimation = false;
		// Removing the finished entry before restarting makes index 0 the next queued change.
		m_currencyAnimations.RemoveAt( 0 );

		if( m_currencyAnimations.Count == 0 )
		{
			UpdateCurrency();
		}
		else
		{
			StartCoroutine( AnimateCurrency() );
		}
	}

    private void OnAnimationOver()
    {
      // NOTHING
    }


	protected virtual GameEnums.MenuFxPrefab GetParticlePrefab()
	{
		GameEnums.MenuFxPrefab path = GameEnums.MenuFxPrefab.HardCurrencyParticles;
		if( m_currency == GameInventory.Currency.Virtual )
		{
			path = GameEnums.MenuFxPrefab.SoftCurrencyParticles;
		}
        return path;
	}

	protected virtual int GetCurrentValue()
	{
		switch(m_currency)
		{
		case GameInventory.Currency.Real:
			return m_currencyMgr.nHardCurrencyAmount;
		case GameInventory.Currency.Virtual:
			return m_currencyMgr.nSoftCurrencyAmoount;
		}
		return 0;
	}

	protected virtual void UpdateCurrency()
	{
		m_txtValue.text = GetCurrentValue().ToString();
	}
}
