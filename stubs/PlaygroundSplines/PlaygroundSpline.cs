// Stand-in for Playground Splines (PlaygroundSplines): a path through plain control points, walked at even steps per segment.
using System.Collections.Generic;
using UnityEngine;

namespace PlaygroundSplines
{
	public class PlaygroundSpline : MonoBehaviour
	{
		public List<Vector3> nodes = new List<Vector3>();

		// t from 0 (first node) to 1 (last node), clamped; straight segments between nodes.
		public Vector3 GetPoint(float t)
		{
			if (nodes.Count == 0)
			{
				return Vector3.zero;
			}
			if (nodes.Count == 1)
			{
				return nodes[0];
			}
			float fPos = Mathf.Clamp01(t) * (nodes.Count - 1);
			int nIndex = Mathf.Min((int)fPos, nodes.Count - 2);
			return Vector3.Lerp(nodes[nIndex], nodes[nIndex + 1], fPos - nIndex);
		}
	}
}
