/*
 * Holds received party choices. On construction it reads each member's quizJudge value into a
 * four-slot array indexed by party index and counts the correct answers. A null list leaves every
 * field unset.
 */
using UnityEngine;
using System.Collections.Generic;

public class PartyRecvData
{
    public List<RecvData> _data;
    public QuizBase.JUDGE[] _quizJudges;
    public int _correctCnt;

    public PartyRecvData(List<RecvData> data)
    {
        if (data == null) { return; }

        _data = data;
        _quizJudges = new QuizBase.JUDGE[4];
        // Loops over every party slot and looks members up by party index.
        for (var i = 0; i < _quizJudges.Length;i++)
        {
            var item = AccessByPartyIndex(i);
            if (item==null){continue;}

            var _choices = item._choices;
            if (!_choices.ContainsKey(Key.QuizJudge)){continue;}

            // The value is turned into a string and then parsed as an int, so it must hold an
            // integer in text form, such as "1".
            QuizBase.JUDGE judge = (QuizBase.JUDGE)int.Parse(_choices[Key.QuizJudge].ToString());
            if (judge == QuizBase.JUDGE.CORRECT) { _correctCnt++; }
            _quizJudges[item._indexOfParty] = judge;
        }
    }

    public struct Key{ public static string QuizJudge = "quizJudge"; public static string QuizUseTime = "quizUseTime"; }

    /// <summary>
    /// Indexes by list position, not by party index.
    /// </summary>
    public RecvData this[int idx]
    {
        get { return _data[idx]; }
        set { _data[idx] = value; }
    }

    /// <summary>
    /// Scans the whole list and returns the last entry with that party index, or null when none
    /// matches.
    /// </summary>
    public RecvData AccessByPartyIndex(int ptIdx)
    {
        RecvData rtData = null;

        for(var idx = 0 ; idx <_data.Count;idx++)
        {
            if (_data[idx]._indexOfParty == ptIdx) { rtData = _data[idx]; }
        }

        return rtData;
    }
}
