/*
 * Starts one looping effect on this object when it starts: either a ping-pong scale between
 * m_fStartScale and m_fEndScale over m_fScaleTime, or a bump with m_fBumpTime and m_fAmpl. The
 * effect's start time is either recorded into m_fStartTime or, if SetStartTime ran before Start,
 * imposed on the effect. That lets several objects be given one start time and share a timeline.
 */
using UnityEngine;

public class BumpEffectComponent : MonoBehaviour 
{
    public bool     m_bScale;
    public float    m_fBumpTime = 0.3f;
    public float    m_fAmpl     = 0.1f;

    public float    m_fStartScale = 1f;
    public float    m_fEndScale = 1.2f;
    public float    m_fScaleTime = .5f;

    /// <summary>
    /// A negative value means no start time was given, so Start replaces it with the new effect's
    /// own start time.
    /// </summary>
    float m_fStartTime = -1 ;

    //------------------------------------------------------
    public float startTime          { get { return m_fStartTime; } }

    //------------------------------------------------------
    public void SetStartTime( float fStartTime )
    {
        m_fStartTime = fStartTime;
    }

    //--------------------------------------------------
    void Start()
    {
        lwEffectMgr effectMgr = lwEffectMgr.GetGameObjectEffectMng( gameObject );

        if( m_bScale )
        {
            lwEffectScale effect = new lwEffectScale( Vector3.one * m_fStartScale, Vector3.one * m_fEndScale, m_fScaleTime, lwEffectMgr.LoopType.PingPong, true );
            if( m_fStartTime < 0 )
                m_fStartTime = effect.startTime;
            else
                effect.SetStartTime( m_fStartTime );
            effectMgr.AddEffect( effect );
        }
        else
        {
            lwEffectBumb effect = new lwEffectBumb( m_fBumpTime, m_fAmpl , true , false );
            if( m_fStartTime < 0 )
                m_fStartTime = effect.startTime;
            else
                effect.SetStartTime( m_fStartTime );
            effectMgr.AddEffect( effect );
        }
    }
}
