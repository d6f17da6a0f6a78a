using UnityEngine;

public class BonusTimeText : MonoBehaviour
{
	/// <summary>
	/// Init function.
	/// </summary>
	public void Init()
	{
		SelreniaTools.SetSorting(gameObject, "MenuFX", 0);
	}

	/// <summary>
	/// Called by animator event.
	/// </summary>
	public void OnAnimatorOver()
	{
		Destroy(gameObject);
	}
}
