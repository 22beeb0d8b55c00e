using UnityEngine;

/// <summary>
/// ストーリー用サウンド制御クラス.
/// </summary>
public class SoundComponent : MonoBehaviour
{
    /// <summary>
    /// SE再生.
    /// </summary>
    /// <param name="_name">再生するSE名.</param>
    public void PlaySe(string _name)
    {
        SoundPlayer.PlaySe(_name);
    }

    /// <summary>
    /// SEが鳴っている最中でも被せて再生可能.
    /// </summary>
    /// <param name="_name">再生するSE名.</param>
    public void PlaySeOverlap(string _name)
    {
        SoundPlayer.PlaySeOverlap(_name);
    }

    /// <summary>
    /// SE停止.
    /// </summary>
    /// <param name="_command">"SE名:フェードアウトの秒数"で指定する(フェードアウトの秒数は省略可能).</param>
    public void StopSe(string _command)
    {
        // Expected format is "name:seconds". Without a colon, the sound fades out over 0.3
        // seconds. float.Parse throws if the seconds part is not a number.
        string[] strs = _command.Split(':');

        //フェードアウトの秒数は省略可能
        if (strs.Length > 1)
        {
            float n = float.Parse(strs[1]);
            SoundPlayer.StopSe(strs[0], n);
        }
        else
        {
            SoundPlayer.StopSe(_command,0.3f);
        }



    }

    /// <summary>
    /// 音声再生.
    /// </summary>
    /// <param name="_name">再生する音声の名前.</param>
    public void PlayVoice(string _name)
    {
        SoundPlayer.PlayVoice(_name);
    }

    /// <summary>
    /// BGM再生.
    /// </summary>
    /// <param name="_name">再生するBGMの名前.</param>
    public void PlayBgm(string _name)
    {
        BgmManager.instance.Play(_name);
    }

    /// <summary>
    /// BGM停止.
    /// </summary>
    /// <param name="_fade">フェードアウトの秒数.</param>
    public void StopBgm(string _fade)
    {
        // A null or empty string stops the music with the default Stop overload. Any other text
        // must parse as seconds.
        if (string.IsNullOrEmpty(_fade))
        {
            BgmManager.instance.Stop();
        }
        else
        {
            float f = float.Parse(_fade);
            BgmManager.instance.Stop(f);
        }
    }
}
