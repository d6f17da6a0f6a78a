/*
 * Base for HUD intro steps, each running its intro as a coroutine.
 */
using UnityEngine.EventSystems;
using System.Collections;

public abstract class BrickHUDIntroComponent : UIBehaviour
{
    public abstract IEnumerator ProcessRoutine();
}
