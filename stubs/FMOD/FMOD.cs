// Stand-in for the FMOD low-level API (namespace FMOD): result codes, the mixer's output format and channel groups; no sound is made.
namespace FMOD
{
	public enum RESULT
	{
		OK,
	}

	public enum SPEAKERMODE
	{
		STEREO,
	}

	// The low-level mixer: a stereo output at 48 kHz.
	public class System
	{
		internal static readonly System instance = new System();

		public RESULT getSoftwareFormat(out int samplerate, out SPEAKERMODE speakermode, out int numrawspeakers)
		{
			samplerate = 48000;
			speakermode = SPEAKERMODE.STEREO;
			numrawspeakers = 2;
			return RESULT.OK;
		}
	}

	// A mixer group. Nothing plays, so its clock stays at zero and fades and delayed stops have nothing to act on.
	public class ChannelGroup
	{
		public RESULT getSystemObject(out System system)
		{
			system = System.instance;
			return RESULT.OK;
		}

		public RESULT getDSPClock(out ulong dspclock, out ulong parentclock)
		{
			dspclock = 0;
			parentclock = 0;
			return RESULT.OK;
		}

		public RESULT addFadePoint(ulong dspclock, float volume)
		{
			return RESULT.OK;
		}

		public RESULT setDelay(ulong dspclock_start, ulong dspclock_end, bool stopchannels)
		{
			return RESULT.OK;
		}
	}
}
