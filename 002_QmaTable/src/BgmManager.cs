/*
 * Tracks the single current background music track in a lazy singleton, storing the label and id
 * last started so that Stop can target it.
 */
using USnd;

public class BgmManager
{
	public class PlayInstance
	{
		public string label = string.Empty;
		public int id = AudioDefine.INSTANCE_ID_ERROR;
	}

	static BgmManager s_instance;
	public static BgmManager instance { get { return s_instance ?? (s_instance = new BgmManager()); } }

	public PlayInstance playInstance { get; private set; } = new PlayInstance();

	public void Play(string label)
	{
		// A request for the same label is skipped while it is playing or not yet loaded; any other
		// label stops the current track first.
		if (label == playInstance.label && (SoundPlayer.IsPlay(label) || !SoundPlayer.IsItLoaded(label)))
		{
			return;
		}
		Stop();
		playInstance = new PlayInstance { label = label, id = SoundPlayer.PlayBgm(label) };
	}

	public void Stop(float fade = 0f)
	{
		SoundPlayer.FadeoutBgmWithStop(fade, playInstance.id);
		Clear();
	}

	public void Clear()
	{
		playInstance = new PlayInstance();
	}
}
