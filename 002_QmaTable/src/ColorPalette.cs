/*
 * Stores named colors as a serialized list and answers lookups from a dictionary. The dictionary
 * is rebuilt from that list after each deserialization, so Get sees only the entries present at
 * that point and returns white for unknown keys.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class Palette{
	public Palette(string _key, Color _color){
		key = _key;
		color = _color;
	}
	public string key;
	public Color color;
}

[Serializable]
public class ColorPalette : ScriptableObject, ISerializationCallbackReceiver {

    public List<Palette> list;
    private Dictionary<string, Color> dic;

    public ColorPalette()
    {
        list = new List<Palette>();
        dic = new Dictionary<string, Color>();
    }
    
    public void Add(string key, Color color)
    {
        list.Add(new Palette(key, color));
    }

    public int Count()
    {
        return list.Count;
    }

    public void OnBeforeSerialize()
    {

    }

    public void OnAfterDeserialize()
    {
        dic = new Dictionary<string, Color>();
        for (int i = 0; i < list.Count; i++)
        {
            // Dictionary.Add throws on a repeated key, so two list entries that share a key make
            // deserialization fail.
            dic.Add(list[i].key, list[i].color);
        }
    }

    public Color Get(string key)
    {
        Color ret = Color.white;

        if (dic.ContainsKey(key))
        {
            ret = dic[key];
        }

        return ret;
    }
}
