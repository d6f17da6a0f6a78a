using System.Collections.Generic;
using UnityEngine;

//----------------------------------------------------------------------------
// lwObjectPool
// Pool of instances of one prefab. Init makes the first instances, inactive
// under the pool's parent. GetInstance hands out a free instance (a new one is
// made when none is free) and activates it; PoolObject takes it back:
// deactivated and put back under the pool's parent.
//----------------------------------------------------------------------------
public class lwObjectPool : MonoBehaviour
{
	private GameObject m_prefab = null;
	private Transform m_parent = null;
	private Stack<GameObject> m_freeInstances = new Stack<GameObject>();
	private List<GameObject> m_usedInstances = new List<GameObject>();

	//------------------------------------------------
	public void Init( GameObject prefab, int nCount, Transform parent )
	{
		m_prefab = prefab;
		m_parent = parent;
		for( int i = 0; i < nCount; ++i )
		{
			m_freeInstances.Push( CreateInstance() );
		}
	}

	private GameObject CreateInstance()
	{
		GameObject go = Instantiate( m_prefab );
		go.SetActive( false );
		go.transform.SetParent( m_parent, false );
		return go;
	}

	//------------------------------------------------
	/// <summary>
	/// An active instance, still under the pool's parent.
	/// </summary>
	public GameObject GetInstance()
	{
		GameObject go = null;
		// Instances destroyed by their user while out of the pool are skipped.
		while( go == null && m_freeInstances.Count > 0 )
		{
			go = m_freeInstances.Pop();
		}
		if( go == null )
		{
			go = CreateInstance();
		}
		m_usedInstances.Add( go );
		go.SetActive( true );
		return go;
	}

	/// <summary>
	/// An active instance under the given parent, at the given local position.
	/// </summary>
	public GameObject GetInstance( Vector3 vPosition, Transform parent )
	{
		GameObject go = GetInstance();
		go.transform.SetParent( parent, false );
		go.transform.localPosition = vPosition;
		return go;
	}

	public GameObject GetInstance( Vector2 vPosition, Transform parent )
	{
		return GetInstance( (Vector3)vPosition, parent );
	}

	/// <summary>
	/// Takes an instance back; an object that is already free is not added twice.
	/// </summary>
	public void PoolObject( GameObject go )
	{
		if( go == null || m_freeInstances.Contains( go ) )
		{
			return;
		}
		m_usedInstances.Remove( go );
		go.SetActive( false );
		go.transform.SetParent( m_parent, false );
		m_freeInstances.Push( go );
	}

	public int GetUsedInstanceCount()
	{
		m_usedInstances.RemoveAll( go => go == null );
		return m_usedInstances.Count;
	}

	/// <summary>
	/// Destroys the free instances and forgets the prefab; instances handed out stay with their
	/// users.
	/// </summary>
	public void Destroy()
	{
		foreach( GameObject go in m_freeInstances )
		{
			if( go != null )
			{
				Destroy( go );
			}
		}
		m_freeInstances.Clear();
		m_usedInstances.Clear();
		m_prefab = null;
	}
}
