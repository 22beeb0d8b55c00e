/*
 * Caches tutorial progress from a response. From that step alone it answers whether the forced
 * part or the whole tutorial is finished and whether a given feature is open. Each feature opens
 * at a fixed step, and IsFunctionOpen compares the cached step with that step.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TutorialCache : ResponseCacheBase<TutorialCache> {
	/// <summary>
	/// These values are the cases of GetStepOpenFunction; any value not listed there falls back to
	/// End.
	/// </summary>
	public enum OpenFunction {
		LoginBonus = 0,			//!< ログインボーナス.
		NewCommerMission = 1,	//!< 新入社員ミッション
		Lab = 2,				//!< 研究所
		WisemansTrial = 3,		//!< ワイズマンの試練
		Market = 4,				//!< マーケット
		WeekDungeon = 5,		//!< 週間ダンジョン
		SpecialMission = 6,		//!< スペシャルミッション
		Event = 7,				//!< イベント
		AccountTakeOverGuid = 8,//!< 引き継ぎ促進ガイド
	}
	
	private QmaEnums.TutorialStep		step;
	private bool						isSkip;
	
	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public TutorialCache() {}
	
	/// <summary>
	/// チュートリアル進行状況.
	/// </summary>
	public QmaEnums.TutorialStep Step {
		get { return step; }
	}
	
	/// <summary>
	/// 強制チュートリアル終了フラグ.
	/// </summary>
	public bool EndForceTutorial {
		// The comparison is strictly greater than FreeStart, so a step exactly at FreeStart still
		// counts as inside the forced part.
		get { return step > QmaEnums.TutorialStep.FreeStart; }
	}
	
	/// <summary>
	/// チュートリアル完了フラグ.
	/// </summary>
	public bool EndTutorial {
		get { return step == QmaEnums.TutorialStep.End; }
	}

	/// <summary>
	/// 自由チュートリアル中判定.
	/// EndTutorial=false     かつ     step=FreeStart(2000)超えてたらtrue
	/// </summary>
	public bool IsFreeTutorial {
		// True from FreeStart up to but not including End. At FreeStart itself this is true while
		// EndForceTutorial is still false.
		get { return !this.EndTutorial && !( this.Step < QmaEnums.TutorialStep.FreeStart ); }
	}
	
	public bool IsSkip {
		get { return isSkip; }
	}
	
	protected override void Initialize() {
		base.Initialize();
	}

	/// <summary>
	/// 機能が開放されているか.
	/// </summary>
	/// <param name="openFunction">OpenFunction.</param>
	public bool IsFunctionOpen( OpenFunction openFunction ) {
		// Relies on the order of TutorialStep values: a feature opens at its listed step and stays
		// open for every later step.
		return Step >= GetStepOpenFunction( openFunction );
	}

	/// <summary>
	/// 機能が開始するステップを取得.
	/// </summary>
	/// <returns>The step open function.</returns>
	/// <param name="openFunction">Open function.</param>
	public QmaEnums.TutorialStep GetStepOpenFunction( OpenFunction openFunction ) {
		switch ( openFunction ) {
		case OpenFunction.LoginBonus:
			return QmaEnums.TutorialStep.StartBeginnerMission;
		case OpenFunction.NewCommerMission:
			return QmaEnums.TutorialStep.StartBeginnerMission;
		case OpenFunction.Lab:
			return QmaEnums.TutorialStep.ClearDungeon1;
		case OpenFunction.WisemansTrial:
			return QmaEnums.TutorialStep.ClearDungeon2;
		case OpenFunction.Market:
			return QmaEnums.TutorialStep.ClearDungeon3;
		case OpenFunction.WeekDungeon:
			return QmaEnums.TutorialStep.ClearDungeon3;
		case OpenFunction.SpecialMission:
			return QmaEnums.TutorialStep.End;
		case OpenFunction.Event:
			return QmaEnums.TutorialStep.End;
		case OpenFunction.AccountTakeOverGuid:
			return QmaEnums.TutorialStep.End;
		}
		return QmaEnums.TutorialStep.End;
	}

	/// <summary>
	/// パース処理.
	/// </summary>
	/// <param name="_obj">レスポンス.</param>
	public override void Parse(System.Object _obj) {
		Dictionary<string, System.Object> dictionary = _obj as Dictionary<string, System.Object>;
		// A response that is not a dictionary leaves the cached step and skip flag unchanged.
		if ( dictionary == null ) {return ;}
		// Enum.Parse accepts either the member name or its number as text.
		if ( dictionary.ContainsKey("step") ) {step = (QmaEnums.TutorialStep)Enum.Parse(typeof(QmaEnums.TutorialStep), dictionary["step"]+"");}
		if ( dictionary.ContainsKey("skip") ) {isSkip = int.Parse(dictionary["skip"]+"") == 0 ? false : true;}
	}
}
