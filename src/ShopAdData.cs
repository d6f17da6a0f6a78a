//----------------------------------------------------------------------------
// ShopAdData
// One slot of the shop's ad roll: the offer shown in it, granted for watching
// an ad. Once consumed the slot waits until nNextAvailability (unix seconds),
// then the shop rolls a new offer into it, flagged new.
//----------------------------------------------------------------------------
public class ShopAdData
{
	private ShopManager.ShopInfo	m_shopInfo			= null;
	private bool					m_bNew				= true;
	private bool					m_bConsumed			= false;
	private uint					m_nNextAvailability	= 0;

	//------------------------------------------------------------------------
	public ShopAdData( ShopManager.ShopInfo shopInfo )
	{
		m_shopInfo = shopInfo;
	}

	public ShopManager.ShopInfo shopInfo
	{
		get { return m_shopInfo; }
		set { m_shopInfo = value; }
	}

	// Not seen by the player yet (drives the foot menu notification).
	public bool bNew
	{
		get { return m_bNew; }
		set { m_bNew = value; }
	}

	public bool bConsumed
	{
		get { return m_bConsumed; }
		set { m_bConsumed = value; }
	}

	public uint nNextAvailability
	{
		get { return m_nNextAvailability; }
		set { m_nNextAvailability = value; }
	}

	// Watchable now: an offer is in the slot and it is not waiting.
	public bool bAvailable
	{
		get { return m_shopInfo != null && !m_bConsumed; }
	}
}
