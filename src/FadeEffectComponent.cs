/*
 * Runs an image alpha tint between m_fAlphaMin and m_fAlphaMax each time the object is enabled,
 * ping-ponging when m_bLoop is set and playing once otherwise, and clears this object's effects on
 * disable.
 */
using UnityEngine;

public class FadeEffectComponent : MonoBehaviour 
{
    public float    m_fAlphaMin;
    public bool     m_bLoop;
    public float    m_fDuration = 1f;
    public float    m_fAlphaMax = 1f;

    float m_fStartTime = -1f; 

    public float startTime          { get { return m_fStartTime; } }

    //--------------------------------------------------
    void OnEnable()
    {
        lwEffectMgr effectMgr = lwEffectMgr.GetGameObjectEffectMng( gameObject );

        lwEffectImageAlphaTint effect = new lwEffectImageAlphaTint( m_fDuration, m_fAlphaMin, m_fAlphaMax, m_bLoop ? lwEffectMgr.LoopType.PingPong : lwEffectMgr.LoopType.OneShot );
        // The first enable stores the effect's start time; later enables give the new effect that
        // same stored start time rather than a fresh one.
        if( m_fStartTime < 0 )
            m_fStartTime = effect.startTime;
        else
            effect.SetStartTime(m_fStartTime); 

        effectMgr.AddEffect( effect );
    }

    //--------------------------------------------------
    void OnDisable()
    {
        lwEffectMgr effectMgr = lwEffectMgr.GetGameObjectEffectMng( gameObject );
        effectMgr.ClearFx( true );
    }
}
