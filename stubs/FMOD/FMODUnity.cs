// Stand-in for the FMOD Unity integration (FMODUnity): one Studio system, events made from their path; the listener is an empty component.
using UnityEngine;

namespace FMODUnity
{
	public class StudioListener : MonoBehaviour
	{
	}

	public static class RuntimeManager
	{
		static FMOD.Studio.System s_studioSystem;

		public static FMOD.Studio.System StudioSystem
		{
			get
			{
				if (s_studioSystem == null)
				{
					s_studioSystem = new FMOD.Studio.System();
				}
				return s_studioSystem;
			}
		}

		public static FMOD.Studio.EventInstance CreateInstance(string path)
		{
			return GetEventDescription(path).CreateInstance();
		}

		public static FMOD.Studio.EventDescription GetEventDescription(string path)
		{
			return StudioSystem.GetEvent(path);
		}
	}
}
