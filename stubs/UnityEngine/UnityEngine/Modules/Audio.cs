// Stand-in for Unity's audio module: clip and source assets only; no sound is output.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; set; }
	}

	public sealed class AudioSource : Behaviour { }
}
