using UnityEngine;

//! Pngで使われる定数や型など
public class BattleTypes
{
	//! バトル開始オプションで明示的に指定されるもの
	public enum QuizBattleResult
	{
		/// <summary>
		/// Zero means the quiz is not over yet.
		/// </summary>
		Yet = 0,			//!< クイズ未終了
		Win = 1,			//!< クイズに勝ち(ボスを倒す等)
		Lose = 2,			//!< クイズに負け(単独頭首にやられる、制限時間切れ等)
	}


	//! コンティニューの選択肢
	public enum ContinueResult
	{
		Dropout = 0,	//!< 二度と挑戦しない
		Continue = 1,	//!< 限定期間内なら挑戦する
	}

	//! ボスのセリフのタイミング
	public enum BossSerifStep
	{
		Entry = 0,	//!< 出現
		/// <summary>
		/// Steps follow falling boss HP, from entry down to zero.
		/// </summary>
		Hp60,		//!< ＨＰ６０％
		Hp30,		//!< ＨＰ３０％
		Hp0,		//!< ＨＰ０％
	}
}
