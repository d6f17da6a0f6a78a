using UnityEngine;

//----------------------------------------------------------------------------
// lwAudioSource
// Sound source of the lw framework; SoundCallback is what it reports to a
// listener (SoundManager.OnAmbMainEvent) when a sound stops.
//----------------------------------------------------------------------------
public class lwAudioSource : MonoBehaviour
{
	public enum SoundCallback
	{
		Callback_Stopped,
	}
}
