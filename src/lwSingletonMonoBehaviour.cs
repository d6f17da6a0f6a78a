using UnityEngine;

//----------------------------------------------------------------------------
// lwSingletonMonoBehaviour
// Scene singleton: the first component of type T found in the scene (or created
// on a new GameObject when none exists) is the instance.
// There is no Awake here on purpose: a subclass that declares its own Awake would
// hide it. A subclass registers itself with SearchInstance() in its own Awake,
// otherwise the instance is registered by Start or on first access.
//----------------------------------------------------------------------------
public class lwSingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T s_instance = null;

	//------------------------------------------------
	// Static accessors
	//------------------------------------------------
	public static T instance
	{
		get
		{
			if( s_instance == null )
			{
				SearchInstance();
				if( s_instance == null )
				{
					GameObject go = new GameObject( typeof( T ).Name );
					s_instance = go.AddComponent<T>();
				}
			}
			return s_instance;
		}
	}

	/// <summary>
	/// True while a live instance is registered; never creates one (safe at shutdown).
	/// </summary>
	public static bool IsInstanceValid()
	{
		return s_instance != null;
	}

	public static bool IsInstanceEqualTo( T other )
	{
		return s_instance != null && ReferenceEquals( s_instance, other );
	}

	/// <summary>
	/// Registers the first T of the scene when no live instance is registered yet.
	/// </summary>
	public static void SearchInstance()
	{
		if( s_instance == null )
		{
			s_instance = FindObjectOfType<T>();
		}
	}

	public static void FreeInstance()
	{
		s_instance = null;
	}

	//------------------------------------------------
	// MonoBehaviour
	//------------------------------------------------
	protected virtual void Start()
	{
		if( s_instance == null )
		{
			s_instance = this as T;
		}
	}

	protected virtual void Update()
	{
	}
}
