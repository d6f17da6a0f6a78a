// Context: http://answers.unity3d.com/questions/585108/how-do-i-set-sorting-layer-order-in-script.html
using UnityEngine;

public class SortingLayerExposed : MonoBehaviour
{
#if UNITY_EDITOR
	void Awake()
	{
		Debug.LogWarning("You MUST create a new material for GameObject '" + name + "' or the fonts will randomly go in front or behind the sprites!");
	}
#endif
}
