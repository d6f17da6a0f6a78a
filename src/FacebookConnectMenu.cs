/*
 * Init adjusts the popup's sorting names and saves the game when the tutorial manager accepts the
 * given tutorial step's conditions.
 */
using UnityEngine;

public class FacebookConnectMenu : GameMenu
{
    public override void Init(object param)
    {
        SelreniaTools.UpdateSortingName(gameObject, "Popup", "Overlay");

        GameSingleton gameSingleton = GameSingleton.instance;

        // param must be a MetaTutoStep; any other type makes the cast throw.
        MetaTutoStep meta = (MetaTutoStep)param;
        // Mark as done once displayed
        if (gameSingleton.tutoManager.ValidMetaTutoConditions(meta))
        {
            gameSingleton.Save(GameSave.Context.FacebookConnectMenu);
        }
    }
}
