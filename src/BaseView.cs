/*
 * Generic view base whose constructor and SetModel do nothing.
 */
using UnityEngine;

public class BaseView<T> : lwBaseBehaviour
{
	public BaseView() { }
	public void SetModel(T model) { }
}
