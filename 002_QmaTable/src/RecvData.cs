/*
 * Holds one party member's received choices keyed by name, along with the member's party index and
 * uid. Comparison orders members by party index.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class RecvData : IComparable
{
    public Dictionary<string, object> _choices;
	public int _indexOfParty{get;set;}
	public string _uid{get;set;}

    public object this[string idx]
    {
        get{ return _choices[idx];}
        set { _choices[idx] = value; }
    }

	public int CompareTo(object obj)
	{
		// Throws on null or on a non-RecvData argument. For example, party indexes 1 and 3 compare
		// as -2.
		if (obj == null){throw new ArgumentNullException();}

		RecvData t = obj as RecvData;
		if (t == null){throw new ArgumentException();}

		return _indexOfParty - t._indexOfParty;
	}
}
