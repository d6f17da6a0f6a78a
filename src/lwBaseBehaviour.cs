using UnityEngine;

// simple base class for behaviour scripts
public class lwBaseBehaviour : MonoBehaviour , IBase
{
	public virtual void Init()
	{
	}

	public virtual void Destroy()
	{
	}

	/// <summary>
	/// Routes Unity's destroy callback into Destroy so subclasses clean up in one place.
	/// </summary>
	protected virtual void OnDestroy()
	{
		Destroy();
	}
}
