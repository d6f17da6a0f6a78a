using UnityEngine;

/// <summary>
/// Enumerates the kinds of meta-game tutorial steps, from forced shuffles to opening menus.
/// </summary>
public enum MetaTutoType
{
	ForceShuffle,
    ForceCard,
    GridTuto,
    OpenChest,
    LaunchMenu,
    CardCollection,
    OpenPopup,
    Flag,
    WaitState,
    StartTreasureHuntTimer,
    TreasureHuntMenu
}
