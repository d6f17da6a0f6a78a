/*
 * Rejects every UI raycast hit on this object, so pointer events fall through to whatever lies
 * behind it.
 */
using UnityEngine;
using UnityEngine.UI;

public class RaycastIgnorer : MonoBehaviour, ICanvasRaycastFilter
{

	public bool IsRaycastLocationValid(Vector2 v, Camera cam)
	{
		return false;
	}

}
