/*
 * Plays a short error animation and then destroys its object. On Start it waits 0.1 s, scales from
 * 1.2 to 0.8 over 0.1 s and waits 0.5 s more, about 0.7 s in all. It then calls the end callback,
 * if one is set, and destroys the GameObject. Each step is started from the end callback of the
 * previous effect on the object's effect manager.
 */
using UnityEngine;

//--------------------------------------------------------------------
public class GridError : MonoBehaviour 
{
    private const float ANIMTIME_START_WAIT = 0.1f;
    private const float ANIMTIME_SCALE = 0.1f;
    private const float ANIMTIME_END_WAIT = 0.5f;

    public delegate void OnGridErrorEnd ( object data );

    OnGridErrorEnd m_Dlg;
    object m_data;

    //--------------------------------------------------------------------
    void Start()
    {
        AddWaitEffect( ANIMTIME_START_WAIT, AddScaleEffect );
    }
    
    //--------------------------------------------------------------------
    public void AddEndCallback( OnGridErrorEnd dlg, object data = null )
    {
        m_Dlg = dlg;
        m_data = data;
    }

    //--------------------------------------------------------------------
    void AddWaitEffect( float fDuration, lwEffectBase.lwEndEffectCbk dlg )
    {
        lwEffectMgr mgr = lwEffectMgr.GetGameObjectEffectMng( gameObject );
        mgr.AddEffect( new lwEffectWait( fDuration ), dlg );
    }

    //--------------------------------------------------------------------
    void AddScaleEffect( object data )
    {
        lwEffectMgr mgr = lwEffectMgr.GetGameObjectEffectMng( gameObject );                
        lwEffectScale scale = new lwEffectScale( Vector3.one * 1.2f, Vector3.one * 0.8f, ANIMTIME_SCALE, false, true );
        mgr.AddEffect( scale, OnEndScale );
    }

    //--------------------------------------------------------------------
    void OnEndScale( object data )
    {
        AddWaitEffect( ANIMTIME_END_WAIT, OnEndEffect );
    }

    //--------------------------------------------------------------------
    void OnEndEffect( object data )
    {
        if ( m_Dlg != null )
            m_Dlg ( m_data );

        // Destroy
        Destroy( gameObject );
    }
}
