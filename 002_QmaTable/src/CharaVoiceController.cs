/*
 * Reference-counts voice data per character and per load type. The sound player loads a set on its
 * first Load and removes it only when the last matching UnLoad arrives.
 */
using System;
using System.Collections.Generic;

public class CharaVoiceController
{
	[Flags]
	public enum LoadType
	{
		Menu = 1,
		Battle = 2,
	}

	static CharaVoiceController s_instance;
	Dictionary<KeyValuePair<SoundPlayer.CharaId, LoadType>, int> m_refCount = new Dictionary<KeyValuePair<SoundPlayer.CharaId, LoadType>, int>();

	public static CharaVoiceController GetInstance()
	{
		return s_instance ?? (s_instance = new CharaVoiceController());
	}

	public void Load(QmaEnums.CharaId id, LoadType type)
	{
		foreach (var key in Keys(id, type))
		{
			int count;
			m_refCount.TryGetValue(key, out count);
			// Two Load(id, Menu) calls give a count of 2 but only one LoadMenuVoice; the first
			// UnLoad just drops the count to 1.
			m_refCount[key] = count + 1;
			if (count > 0) continue;
			if (key.Value == LoadType.Menu) SoundPlayer.LoadMenuVoice(key.Key);
			else SoundPlayer.LoadBattleVoice(key.Key);
		}
	}

	public void UnLoad(QmaEnums.CharaId id, LoadType type)
	{
		foreach (var key in Keys(id, type))
		{
			int count;
			if (!m_refCount.TryGetValue(key, out count)) continue;
			if (count > 1)
			{
				m_refCount[key] = count - 1;
				continue;
			}
			m_refCount.Remove(key);
			Remove(key);
		}
	}

	public void UnloadAll()
	{
		foreach (var key in m_refCount.Keys) Remove(key);
		m_refCount.Clear();
	}

	static void Remove(KeyValuePair<SoundPlayer.CharaId, LoadType> key)
	{
		if (key.Value == LoadType.Menu) SoundPlayer.RemoveMenuVoice(key.Key);
		else SoundPlayer.RemoveBattleVoice(key.Key);
	}

	static IEnumerable<KeyValuePair<SoundPlayer.CharaId, LoadType>> Keys(QmaEnums.CharaId id, LoadType type)
	{
		// Ids outside 0..max_characters-1 yield no keys, so Load and UnLoad do nothing for them.
		// Menu|Battle yields both keys.
		if (id < 0 || (int)id >= (int)SoundPlayer.CharaId.max_characters) yield break;
		foreach (LoadType t in new[] { LoadType.Menu, LoadType.Battle })
		{
			if ((type & t) != 0) yield return new KeyValuePair<SoundPlayer.CharaId, LoadType>((SoundPlayer.CharaId)id, t);
		}
	}
}
