/*
 * A component whose only content is a destination transform assigned in the Inspector.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PowerUpSoftCurrencyBoostFx : MonoBehaviour 
{
	[SerializeField]  public	Transform	destinationTransform;
}
