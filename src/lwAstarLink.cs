using System;

//----------------------------------------------------------------------------
// lwAstarLink
// Edge of an lwAstarGraph, from the node that holds it to its destination node.
//----------------------------------------------------------------------------
[Serializable]
public class lwAstarLink
{
	public lwAstarNode dest;

	public lwAstarLink( lwAstarNode destNode )
	{
		dest = destNode;
	}
}
