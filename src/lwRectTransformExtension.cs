/*
 * Gives a RectTransform's rectangle in world space, starting at its first world corner and sized
 * by the rect size times lossyScale.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public static class lwRectTransformExtension
{
	public static Rect GetWorldRect(this RectTransform rt)
	{
		Vector3[] corners = new Vector3[4];
		rt.GetWorldCorners(corners);

		return new Rect(corners[0],
			new Vector2( rt.rect.size.x * rt.lossyScale.x, rt.rect.size.y * rt.lossyScale.y ) );
	}
}
