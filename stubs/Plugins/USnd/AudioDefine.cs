// Stand-in for the USnd sound library's constants: instance ids and instance states.
namespace USnd
{
	public static class AudioDefine
	{
		public const int INSTANCE_ID_ERROR = -1;

		public enum INSTANCE_STATUS
		{
			STOP,
			STOP_SOON,
			PREPARE,
			PLAY,
			PAUSE,
			PAUSE_SOON,
		}
	}
}
