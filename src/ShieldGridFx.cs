/*
 * Plays a shield animation, each step started from the end of the previous effect on this object's
 * effect manager. It shows the normal sprite and scales from 1 to 2 while drifting from vFrom to
 * vPos. Then it swaps to the broken sprite, waits 0.2 s and shakes for 0.5 s. Finally it restores
 * the normal sprite, hides itself and resets its scale.
 */
using UnityEngine;
using UnityEngine.UI ;

//-------------------------------------------------------------------------
public class ShieldGridFx : MonoBehaviour 
{
    public Sprite       m_normalSprite;
    public Sprite       m_breakSprite;
    public Image        m_image;

    //--------------------------------------------------
    // Show/hide component
    public void SetEnable( bool bEnable )
    {
        // Running effects on the object are cleared before it is deactivated.
        if( !bEnable )
        {
            lwEffectMgr effectMgr = lwEffectMgr.GetGameObjectEffectMng( gameObject );
            effectMgr.ClearFx( true );
        }
        gameObject.SetActive( bEnable );
    }

    //--------------------------------------------------
    public void PlayShieldGridAnimation( Vector3 vPos, Vector3 vFrom , float fDuration = 0.8f  )
    {

        SetEnable( true );

        SetSprite( true );

        lwEffectMgr effectMgr = lwEffectMgr.GetGameObjectEffectMng( gameObject );

        lwEffectScale        scale     = new lwEffectScale( Vector3.one , Vector3.one * 2.0f , fDuration  , false, true ) ; 
        lwEffectDrift  drift= new lwEffectDrift( vFrom  , vPos  , new Vector3 ( 0 , -1000 , 0 ) , fDuration , false , 1 );

        // Scale and drift share fDuration, and only the drift's end callback starts the next step.
        effectMgr.AddEffect( scale, null );
        effectMgr.AddEffect( drift , OnEndShieldDrift ) ;
    }

    //--------------------------------------------------
    void OnEndShieldDrift( object data )
    {
        SetSprite( false );

        lwEffectMgr effectMgr = lwEffectMgr.GetGameObjectEffectMng( gameObject );
        effectMgr.AddEffect( new lwEffectWait( 0.2f ), OnEndShieldWait);
    }

    //--------------------------------------------------
    void OnEndShieldWait( object data )
    {
        SetSprite( false );

        lwEffectMgr effectMgr = lwEffectMgr.GetGameObjectEffectMng( gameObject );
        effectMgr.AddEffect( new lwEffectShake( transform.position, 0.5f, 10 , false ), OnEndAnimation ) ;
    }

    //--------------------------------------------------
    void OnEndAnimation( object data )
    {
        SetSprite( true );
        SetEnable( false );
        // The scale effect left the object at twice its size, and resetting here lets the next
        // play start from 1.
        transform.localScale = Vector3.one ;
    }
    
    //--------------------------------------------------
    void SetSprite(bool bNormal)
    {
        m_image.sprite = bNormal ? m_normalSprite : m_breakSprite;
    }
}
