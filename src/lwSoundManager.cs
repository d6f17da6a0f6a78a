using UnityEngine;

//----------------------------------------------------------------------------
// lwSoundManager
// Base of the game's sound service (SoundManager), the scene singleton reached
// through lwSingletonMonoBehaviour<lwSoundManager>.
//----------------------------------------------------------------------------
public class lwSoundManager : lwSingletonMonoBehaviour<lwSoundManager>
{
}
