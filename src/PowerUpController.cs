/*
 * Base class for power-up logic: it stores the event delegate that subclasses raise, and its
 * virtual hooks do nothing unless a subclass overrides them.
 */
using UnityEngine;

public class PowerUpController
{
    protected PowerUpManager.EventDelegate m_cbkEvent;

	public PowerUpController(PowerUpManager.EventDelegate cbkEvent)
    {
        m_cbkEvent = cbkEvent;
    }

    public virtual void Enable(bool bEnable)
    {
    }

    public virtual void ActivatePower(int nCellId, PowerUpParameters parameters)
    {
    }

    public virtual void AnimatorOver(PowerUpParameters parameters)
    {
    }
}
