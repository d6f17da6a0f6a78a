using UnityEngine;
using UnityEngine.UI;

public static class GameObjectExtensions
{
    /// <summary>
    /// Sets the visibility of a game object.
    /// </summary>
    /// <param name="gameObject">Game object.</param>
    /// <param name="isVisible">If set to <c>true</c> is visible.</param>
    public static void SetVisible(this GameObject gameObject, bool isVisible)
    {
        // Change visibility of all component
        Graphic[] components = gameObject.GetComponentsInChildren<Graphic>();
        for (int i = 0; i < components.Length; ++i)
        {
            components[i].enabled = isVisible;
        }
    }
}
