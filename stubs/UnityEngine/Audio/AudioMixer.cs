// Stand-in for UnityEngine.Audio's mixer assets.
namespace UnityEngine.Audio
{
	public class AudioMixer : Object { }

	public class AudioMixerSnapshot : Object { }
}
