using System;
using UnityEngine;

//----------------------------------------------------------------------------
// lwMaskFieldAttribute
// Marks an enum field used as a bit mask, for the inspector's mask drawer.
//----------------------------------------------------------------------------
[AttributeUsage( AttributeTargets.Field )]
public class lwMaskFieldAttribute : PropertyAttribute
{
}
