/*
 * Parses one party member's quiz judgement and answer time from received data, orders answers by
 * time, and derives a multi-mode verdict from the fastest answers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

class QuizAnswerWithUseTime : IComparable {
  public int _partyIndex;
  public float _useTime;
  public QuizBase.JUDGE _judge;

  public QuizAnswerWithUseTime(RecvData data) {
    _partyIndex = data._indexOfParty;
    _judge = (QuizBase.JUDGE)Int32.Parse(data[PartyRecvData.Key.QuizJudge].ToString());
    _useTime = (float)Single.Parse(data[PartyRecvData.Key.QuizUseTime].ToString());
  }

  //昇順ソート
  public int CompareTo(object obj) {
    if (obj == null) {
      throw new System.ArgumentNullException();
    }
    QuizAnswerWithUseTime item = obj as QuizAnswerWithUseTime;
    if (item == null) {
      throw new System.ArgumentException();
    }
    return this._useTime.CompareTo(item._useTime);
  }
  
  //--------------マルチクイズ用---------------
  public static QuizBase.JUDGE GetMultiModeAnswer(List<QuizAnswerWithUseTime> list) {
    // Sorting uses CompareTo, ascending by _useTime, so list[0] is the fastest answer; an empty
    // list throws at list[0].
    list.Sort();
    if (list.Count <= 2) {
      return list[0]._judge;
    }
    else {
      // If the two fastest answers agree, their judgement wins; otherwise the third fastest breaks
      // the tie, so judges A, B, A in time order give A.
      if (list[0]._judge == list[1]._judge) {
        return list[0]._judge;
      }
      else {
        return list[2]._judge;
      }
    }
  }

}
