using System;
using UnityEngine;

//----------------------------------------------------------------------------
// lwAnimationCurveAttribute
// Marks an AnimationCurve field for the lw curve drawer of the inspector.
//----------------------------------------------------------------------------
[AttributeUsage( AttributeTargets.Field )]
public class lwAnimationCurveAttribute : PropertyAttribute
{
}
