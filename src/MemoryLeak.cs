/*
 * Static entry points with empty bodies, so each call returns at once with no effect; the shared
 * weak-reference fields are declared here but never assigned within this class.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


public static class MemoryLeak
{
	public static System.WeakReference s_reference { get; private set; }
	/// <summary>
	/// Starts as null, so any reader must check for null before use.
	/// </summary>
	public static Dictionary<System.WeakReference, string> s_refDic = null;
	
    public static void CheckObject(object objToCheck)
    {
    }


    public static void IsItDead()
    {
    }
	
	public static void CheckClass( object classToCheck, bool bCheckMembers = false )
	{
	}

    public static void DetectLeaksInClass()
    {
    }
	
	
    public static void ClearClassDic()
    {
		
    }
}
