using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

//----------------------------------------------------------------------------
// QuestItem
// One quest of the quest list (and of the win menu): title, description, progress "value/amount"
// with its gauge, and the reward chest. A slot with no progress shows its empty panel instead,
// with the objective shop offer when the row also carries a QuestFullItem.
//----------------------------------------------------------------------------
public class QuestItem : ObjectiveItem
{
	[SerializeField] private TextMeshProUGUI	m_txtTitle			= null;
	[SerializeField] private TextMeshProUGUI	m_txtDescription	= null;
	[SerializeField] private TextMeshProUGUI	m_txtProgress		= null;
	[SerializeField] private Image				m_imgGauge			= null;
	[SerializeField] private GameObject			m_goContent			= null;
	[SerializeField] private GameObject			m_goEmpty			= null;
	[SerializeField] private GameObject			m_goCompleted		= null;
	[SerializeField] private float				m_fProgressDuration	= 1f;

	private ShopManager.ShopInfo	m_shopInfo;
	private Coroutine				m_progressRoutine;

	//------------------------------------------------
	public void Init( ObjectiveManager.Progress progress, ShopManager.ShopInfo shopInfo )
	{
		m_shopInfo = shopInfo;

		QuestFullItem fullItem = GetComponent<QuestFullItem>();
		if( fullItem != null )
			fullItem.SetShopInfo( shopInfo );

		Init( progress );
	}

	// Win menu: the gauge goes from the value before the level to the current one (the progress of
	// this level, nLevelProgress), then onEnd is called.
	public void InitProgression( ObjectiveManager.Progress progress, bool bAnimate, Action onEnd )
	{
		if( m_progressRoutine != null )
		{
			StopCoroutine( m_progressRoutine );
			m_progressRoutine = null;
		}

		Init( progress );
		if( progress == null )
		{
			if( onEnd != null )
				onEnd();
			return;
		}

		int nFrom = Mathf.Max( 0, progress.nValue - progress.nLevelProgress );
		if( bAnimate && gameObject.activeInHierarchy )
		{
			m_progressRoutine = StartCoroutine( ProgressRoutine( nFrom, progress.nValue, onEnd ) );
		}
		else
		{
			SetProgress( progress.nValue );
			if( progress.bCompleted )
				CompleteAnim();
			if( onEnd != null )
				onEnd();
		}
	}

	public override void CompleteAnim()
	{
		if( m_goCompleted != null )
			m_goCompleted.SetActive( true );
	}

	//------------------------------------------------
	protected override void UpdateStatus()
	{
		bool bHasProgress = m_progress != null && m_progress.definition != null;
		if( m_goContent != null )
			m_goContent.SetActive( bHasProgress );
		if( m_goEmpty != null )
			m_goEmpty.SetActive( !bHasProgress );
		if( m_goCompleted != null )
			m_goCompleted.SetActive( bHasProgress && m_progress.bCompleted );

		if( !bHasProgress )
			return;

		if( m_txtTitle != null )
			m_txtTitle.text = m_progress.GetTitle();
		if( m_txtDescription != null )
			m_txtDescription.text = m_progress.GetDescription();
		SetProgress( m_progress.nValue );

		base.UpdateStatus();
	}

	// Shows nValue out of the amount, e.g. "3/5" with the gauge at 0.6.
	private void SetProgress( int nValue )
	{
		if( m_progress == null )
			return;

		int nAmount = m_progress.nAmount;
		int nShown = Mathf.Min( nValue, nAmount );
		if( m_txtProgress != null )
			m_txtProgress.text = nShown + "/" + nAmount;
		if( m_imgGauge != null )
			m_imgGauge.fillAmount = nAmount > 0 ? (float)nShown / nAmount : 1f;
	}

	private IEnumerator ProgressRoutine( int nFrom, int nTo, Action onEnd )
	{
		float fStart = Time.time;
		while( Time.time - fStart < m_fProgressDuration )
		{
			float fRatio = ( Time.time - fStart ) / m_fProgressDuration;
			SetProgress( Mathf.RoundToInt( Mathf.Lerp( nFrom, nTo, fRatio ) ) );
			yield return null;
		}
		SetProgress( nTo );

		if( m_progress != null && m_progress.bCompleted )
			CompleteAnim();

		m_progressRoutine = null;
		if( onEnd != null )
			onEnd();
	}

	protected override void OnDestroy()
	{
		m_shopInfo = null;
		base.OnDestroy();
	}
}
