/*
 * Creates power-up views for the current card, counts shield charges and handles the events those
 * views raise through OnEvent. Handling an event updates game stats, the HUD and the two callbacks
 * given at construction. SetHud must have run before any HUD update is reached.
 */
using System;
using UnityEngine;

//-------------------------------------------------------------
public class PowerUpManager
{
    public struct PowerData
    {
        public int                  nCellId;
        public PowerUpParameters    parameters;

        public PowerData( int nCellId, PowerUpParameters parameters ) { this.nCellId = nCellId; this.parameters = parameters; }
    }

    public enum Event
    {
        ConvertPowerToPoints = 0,

        AddShield,
        ShieldLand,
        Reveal,
        BonusTime,

        Count,
    }
    public delegate void EventDelegate( Event eEvent, object data = null );

    ClassicHUD m_hud;
    Action<int,PowerUpRevealParameters> m_cbkDraw;
    Func<GameEnums.BonusType,int> m_cbkConvertPowerToPoints;

    /// <summary>
    /// Shield charges gained and not yet spent; MakeError spends one per error.
    /// </summary>
    int m_nShieldCharges;

    public PowerUpManager( Action<int,PowerUpRevealParameters> cbkDraw, Func<GameEnums.BonusType,int> cbkConvertPowerToPoints )
    {
        m_cbkDraw = cbkDraw;
        m_cbkConvertPowerToPoints = cbkConvertPowerToPoints;
    }

    //-------------------------------------------------------------
    public int nShieldCharges   { get { return m_nShieldCharges; } }

    //-------------------------------------------------------------
    public void SetHud( ClassicHUD hud )
    {
        m_hud = hud;
    }

    //-------------------------------------------------------------
    public PowerView InstantiatePowerView( int nCardPowerIndex, RectTransform rtParent )
    {
        CardModel cardModel = lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentCardModel;

        // The prefab is the "PowerUps" asset array element at the index of the card's current
        // power type. SetParent with false keeps the prefab's local layout under the new parent.
        PowerView resultView = UnityEngine.Object.Instantiate( lwAssetHolder.GetArrayAssetElement<PowerView>("PowerUps", (int) cardModel.GetCurrentPowerType( nCardPowerIndex, 0 ) ) );
        RectTransform powerRectTransform = resultView.GetComponent<RectTransform>();
        powerRectTransform.SetParent( rtParent, false );
        powerRectTransform.rotation = Quaternion.identity;

        resultView.Init( OnEvent, nCardPowerIndex, cardModel.GetCurrentPowerParameters( nCardPowerIndex, 0 ) );
        return resultView;
    }

    //-------------------------------------------------------------
    public bool MakeError()
    {
        // Returns true when the error stands because no charge is left, and false when a charge
        // absorbed it. With 2 charges it returns false and leaves 1.
        if( m_nShieldCharges <= 0 ) { return true; }

        m_nShieldCharges--;
        if ( m_nShieldCharges < 0 ) { m_nShieldCharges = 0; }

        m_hud.UpdateShield( m_nShieldCharges, true );
        return false;
    }

    //-------------------------------------------------------------
    private void OnEvent( Event eEvent, object data = null )
    {
        GameSingleton gameSingleton = lwSingletonMonoBehaviour<GameSingleton>.instance;
        GameStats result = gameSingleton.stats;
        switch( eEvent )
        {
            //------ Powerups events
            case Event.AddShield:
                // For this event and for BonusTime, data must be a boxed int or the cast throws.
                // The HUD is not refreshed here but on ShieldLand.
                m_nShieldCharges += (int) data;
                result.nUsedPowerUps[ (int) GameEnums.Power.Shield ] ++;
                break;

            case Event.ShieldLand:
                m_hud.UpdateShield( m_nShieldCharges, false );
                break;

            case Event.Reveal:
                result.nUsedPowerUps[ (int) GameEnums.Power.Reveal ] ++;
                // data must be a PowerData whose parameters are PowerUpRevealParameters; its cell
                // id and parameters go to the draw callback.
                PowerData powerData = (PowerData) data;
                m_cbkDraw( powerData.nCellId, (PowerUpRevealParameters) powerData.parameters );  
                break;

            case Event.BonusTime:
                result.nBonusTime += (int) data;
                break;

            case Event.ConvertPowerToPoints:
                // The conversion callback's return value is not used here.
                m_cbkConvertPowerToPoints( GameEnums.BonusType.Count );
                break;
        }
    }
}
