using UnityEngine;

// base class for objects
public class lwBase : IBase
{
	/// <summary>
	/// Empty by default; subclasses override only what they need.
	/// </summary>
	public virtual void Init()
	{
	}
	
	public virtual void Destroy()
	{
	}
}
