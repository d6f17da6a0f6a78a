/*
 * Samples a rotation angle from a curve over time and reports the named events whose positions are
 * crossed between two successive curve positions.
 */
using UnityEngine;
using System.Collections.Generic;

//////////////////////////////////////////////////////////////////////////
/// Data asset container for rotation information
/// Rotation information include
/// - rotation curve: how the rotation evolves over the rotation duration 
/// - events: actions triggered during rotation
//////////////////////////////////////////////////////////////////////////

[CreateAssetMenu(fileName = "new RotationParameters", menuName = "Selrenia/Grid/Rotation Parameters")]
public class RotationParameters : ScriptableObject
{
    [SerializeField]
    private AnimationCurve m_curve;

    [SerializeField]
    private string[] m_eventNames;

    [SerializeField]
    private float[] m_eventPositions;

    public float GetAngle(float fTime)
    {
       return m_curve.Evaluate(fTime);
    }

    /// <summary>
    /// Returns events whose position lies in the half-open interval (lastPosition, newPosition], so
    /// each event fires once as the position moves forward. When both positions are equal, an event
    /// exactly at that position also fires; for example, an event at 0 fires for last 0 and new 0.
    /// m_eventPositions must be at least as long as m_eventNames.
    /// </summary>
    public string[] GetEvents(float lastPosition, float newPosition)
	{
		List<string> iListEvent = new List<string>();
		for (int i = 0; i < m_eventNames.Length; i++)
		{
			if ((m_eventPositions[i] > lastPosition && m_eventPositions[i] <= newPosition)
				|| (m_eventPositions[i] == lastPosition && lastPosition == newPosition))
			{
				iListEvent.Add(m_eventNames[i]);
			}
		}
		return iListEvent.ToArray();
	}

    /// <summary>
    /// The duration is the largest keyframe time on the curve, so a curve with no keys gives 0.
    /// </summary>
    public float ComputeDuration()
    {
        float fDuration = 0.0f;
        Keyframe[] keysKeyFrames = m_curve.keys;
        foreach( Keyframe key in keysKeyFrames )
            fDuration = Mathf.Max( key.time, fDuration );
        return fDuration;
    }
}
