/*
 * A GameMenu subclass that declares nothing of its own.
 */
using UnityEngine;

public class QuestsUnlockMenu : GameMenu
{
}
