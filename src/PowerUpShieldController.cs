/*
 * Shield power logic: activation raises AddShield with the parameters' error count, and the end of
 * the card animation raises ShieldLand with no data.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class PowerUpShieldController
	: PowerUpController
{
	public PowerUpShieldController(PowerUpManager.EventDelegate cbkEvent) : base(cbkEvent)
	{
	}

	public override void ActivatePower(int nCellId, PowerUpParameters parameters)
	{
		m_cbkEvent(PowerUpManager.Event.AddShield, ((PowerUpShieldParameters)parameters).errorCount);
	}

	public override void AnimatorOver(PowerUpParameters parameters)
	{
		m_cbkEvent(PowerUpManager.Event.ShieldLand, null);
    }
}
