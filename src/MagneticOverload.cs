/*
 * Shows its GameObject for one second, then hides it again.
 */
using UnityEngine;
using System.Collections;

public class MagneticOverload : MonoBehaviour
{
	public void Enable(bool bEnable)
	{
		gameObject.SetActive(bEnable);
	}
	
	public IEnumerator PlayOverloadAnimation()
	{
		Enable(true);
		yield return new WaitForSeconds(1f);
		Enable(false);
	}
}
