/*
 * Reward popup with one static instance. A new one asks any earlier instance to destroy itself.
 * AskForDestruction fires the OnDestruction trigger when the Animator is ready, and otherwise
 * destroys the object at once. While enabled, it listens to curtain events. When the curtains
 * finish opening, it moves under the current menu's popup root.
 */
using UnityEngine;

//------------------------------------------------------------------------------

[AddComponentMenu("")]
public class WinMenuReward : MonoBehaviour
{
	/// <summary>
	/// The parameter name is hashed once and shared by all instances.
	/// </summary>
	private static readonly	int			ms_onDestructionAnimationTrigger	= Animator.StringToHash("OnDestruction");

	private	static		WinMenuReward				m_instance		= null;

	private GameInventory.Chest						m_rewardType;
	public GameInventory.Chest						rewardType		{ get { return m_rewardType; } set { m_rewardType = value; } }
	private UnityEngine.Animator					m_animator		= null;



	//	PUBLIC STATIC METHODS
	//-------------------------

	public static WinMenuReward instance { get { return m_instance; } }

	public void	AskForDestruction( bool bForceDestroy = false )
	{
		// Falls back to an immediate Destroy when forced or when the Animator is missing, not
		// initialized or inactive.
		if ( m_animator != null && m_animator.isInitialized && ( m_animator.isActiveAndEnabled ) && bForceDestroy == false )
		{
			m_animator.SetTrigger( ms_onDestructionAnimationTrigger );
		}
		else
		{
			Destroy( gameObject );
		}
	}



	//	UNITY CALLBACKS
	//-------------------------
	private void Awake()
	{
		if(m_instance != null)
		{
			Debug.LogError( "WinRewardMenu - instance already exist!" );
			// The earlier instance is dropped from the static field before this one takes its
			// place.
			m_instance.AskForDestruction();
			m_instance = null;
		}

		m_instance = this;
		m_animator = GetComponent< Animator >();
	}

	private void OnEnable()
	{
		lwSingletonMonoBehaviour<GameSingleton>.instance.curtains.AddOnCurtainsEventCbk( OnCurtainsEvent );
	}

	private void OnDisable()
	{
		// The singleton and its curtains are checked before unsubscribing, since either may
		// already be gone.
		if ( lwSingletonMonoBehaviour<GameSingleton>.IsInstanceValid() && lwSingletonMonoBehaviour<GameSingleton>.instance.curtains != null )
		{
			lwSingletonMonoBehaviour<GameSingleton>.instance.curtains.RemoveOnCurtainsEventCbk( OnCurtainsEvent );
		}
	}

	private void OnDestroy()
	{
		m_instance = null;
	}



	//	CALLBACKS
	//-------------------------
	private void OnCurtainsEvent( CurtainsTransition.AnimEvent curtainsEvent )
	{
		switch ( curtainsEvent )
		{
			case CurtainsTransition.AnimEvent.END_OPEN_ANIMATION:
				// Passing false keeps the popup's local layout instead of its world position.
				transform.SetParent( lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentMenu.m_rtPopupRoot, false );
			break;
				
			default:
			break;
		}
	}
}
