using UnityEngine;

//----------------------------------------------------------------------------
// lwAstarNode
// Node of an lwAstarGraph: a GameObject under the graph, with its outgoing links.
//----------------------------------------------------------------------------
public class lwAstarNode : MonoBehaviour
{
	public lwAstarLink[] m_Links = new lwAstarLink[0];

	public Vector3 GetPosition()
	{
		return transform.position;
	}
}
