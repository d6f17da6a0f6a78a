using UnityEngine;

//----------------------------------------------------------------------------
// ExtrudeStruct
// A rectangle cut out of a tutorial mask or drawn by a selection shape:
// centre position and size in the parent's space. A class, so a missing
// rectangle is null.
//----------------------------------------------------------------------------
public class ExtrudeStruct
{
	public Vector3	vPosition;
	public float	fWidth;
	public float	fHeight;

	//------------------------------------------------------------------------
	public ExtrudeStruct( Vector3 vPos, float fW, float fH )
	{
		vPosition	= vPos;
		fWidth		= fW;
		fHeight		= fH;
	}
}
