/*
 * Plays numbered voice clips for one story. Init unloads the previous story's sounds, loads this
 * story's asset bundle, and sorts its AudioClips by name, so clip number n is the n-th name in
 * that order. Play stops the current voice before it starts a new one. PlayInc steps through the
 * clips in order from 1. While voice is disabled, playing, loading, skipping and level queries do
 * nothing or return idle values.
 */
using System;
using System.Collections;
using UnityEngine;

public class StoryVoicePlayer
{
    const string StoryVoiceDirPath = "Assets/BundleDeferredDL/StoryVoice";

    private string m_dataBaseName;
    private string m_dataPath;
    private AbmBehaviour.AssetBundleBehaviour m_resource;
    private AudioClip[] m_audioClips;
    
    /// <summary>
    /// The next number PlayInc will play; it is set back to 1 by Init.
    /// </summary>
    private int m_incPlayCount = 1; // 命令単位でPlayすると1からはじまる
    /// <summary>
    /// The track id returned by SoundPlayer, or -1 when nothing is playing.
    /// </summary>
    private int m_playingTrackId = -1;

    private bool m_bVoiceEnable = true;
    public bool VoiceEnable
    {
        get
        {
            return m_bVoiceEnable;
        }
        set
        {
            m_bVoiceEnable = value;
        }
    }

    /// <summary>
    /// Terminate uses the previous base name, so the earlier story's sounds are unloaded before the
    /// new name is stored. On the first call the name is null and nothing is unloaded.
    /// </summary>
    public IEnumerator Init(string dataBaseName, string dataPath)
    {
        Terminate();

        m_incPlayCount = 1;

        m_dataBaseName = dataBaseName.ToLower();
        m_dataPath = dataPath;

        yield return ResourceLoad(m_dataBaseName, m_dataPath);
    }

    public void Terminate()
    {
        if (m_dataBaseName != null)
        {
            SoundPlayer.UnloadStorySounds(m_dataBaseName);
        }
    }

    /// <summary>
    /// Numbers start at 1: dataNo 1 plays m_audioClips[0]. A number above the clip count is
    /// ignored, as is any call before loading succeeded.
    /// </summary>
    public void Play(int dataNo) // 先頭は1始まり
    {
        if (!VoiceEnable)
        {
            return;
        }
        if (m_resource == null)
        {
            return;
        }
        if (m_audioClips == null)
        {
            return;
        }
        if (m_audioClips.Length < dataNo)
        {
            return;
        }

        // 再生中なら止める
        Skip();

        string audioClipDir = StoryVoiceDirPath + "/" + m_dataPath + "/"; // SoundPlayer.csの命名規則にあわせる(SoundPlayer.csを修正しようとしたが、SoundPlayerクラスの修正範囲が大きいので、省略)
        string audioClipName = m_audioClips[dataNo - 1].name;

        if (!SoundPlayer.IsItContain(audioClipName))
        {
            return;
        }
        m_playingTrackId = SoundPlayer.PlayStoryVoice(audioClipDir, audioClipName);
    }

    /// <summary>
    /// Plays the current counter value and then advances it. Right after Init, this plays clip 1
    /// and returns 1, and GetLastPlayNo then also returns 1.
    /// </summary>
    public int PlayInc()
    {
        this.Play(m_incPlayCount++);
        return m_incPlayCount - 1;
    }

    public int GetLastPlayNo()
    {
        return m_incPlayCount - 1;
    }

    public bool IsPlaying()
    {
        if (!VoiceEnable)
        {
            return false;
        }
        if (m_playingTrackId < 0)
        {
            return false;
        }
        
        return SoundPlayer.IsPlay(m_playingTrackId);
    }

    /// <summary>
    /// While voice is disabled, nothing is stopped and the stored track id is kept.
    /// </summary>
    public void Skip()
    {
        if (!VoiceEnable)
        {
            return;
        }

        SoundPlayer.StopStoryVoice(m_playingTrackId);
        m_playingTrackId = -1;
    }

    //ストーリーのボイスの音量値をとる
    public int GetVoiceLevel()
    {
        if (!VoiceEnable)
        {
            return 0;
        }

        if (m_playingTrackId < 0)
        {
            return 0;
        }

        return SoundPlayer.GetVoiceLevel(m_playingTrackId);
    }

    /// <summary>
    /// When voice is disabled at Init, nothing is loaded, and Play keeps returning early even if
    /// voice is turned on later.
    /// </summary>
    private IEnumerator ResourceLoad(string dataBaseName, string dataPath)
    {
        if (!VoiceEnable)
        {
            yield break;
        }

        yield return SoundPlayer.CoLoadStorySounds(dataBaseName);
        
        m_resource = AssetBundleManager.Get(dataBaseName);
        if (m_resource != null)
        {
            m_audioClips = m_resource.LoadAllAssets<AudioClip>();
            // Sorting by name fixes which clip each 1-based number refers to.
            Array.Sort(m_audioClips, (AudioClip _clip0, AudioClip _clip1) =>
            {
                return _clip0.name.CompareTo(_clip1.name);
            });
        }
        else
        {
            yield break;
        }
    }
}
