using UnityEngine;

//----------------------------------------------------------------------------
// lwEffectWait
// Changes nothing: it only ends after its duration, so its end callback runs
// then (a delay step in an effect sequence).
//----------------------------------------------------------------------------
public class lwEffectWait : lwEffectBase
{
	public lwEffectWait( float fDuration )
		: base( fDuration, lwEffectMgr.LoopType.OneShot, -1, false )
	{
	}

	protected override void Apply( GameObject go, float t )
	{
	}
}
