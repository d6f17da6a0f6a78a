/*
 * Button handlers that each play the menu press sound and then open one shop on the shared game
 * singleton: gems, coins or tickets.
 */
using UnityEngine;

public class BankMethods : MonoBehaviour 
{
    /// <summary>
    /// Each handler takes no parameters and returns nothing, so it can be wired directly to a UI
    /// button click.
    /// </summary>
    public void BuyHardCurrency()
    {
        lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayMenuUI(SoundManager.Menu.PressBtn, false, true);
        lwSingletonMonoBehaviour<GameSingleton>.instance.OpenGemsShop();
    }

    public void BuySoftCurrency()
    {
        lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayMenuUI(SoundManager.Menu.PressBtn, false, true);
        lwSingletonMonoBehaviour<GameSingleton>.instance.OpenCoinsShop();
    }

    public void BuyTickets()
    {
		lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayMenuUI(SoundManager.Menu.PressBtn, false, true);
		lwSingletonMonoBehaviour<GameSingleton>.instance.OpenTicketShop();
    }
}
