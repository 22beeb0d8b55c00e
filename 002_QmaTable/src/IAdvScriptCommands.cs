/*
 * Collects the commands an adventure script drives: display mode, characters, voices and sound,
 * background and BGM, effects, dialogs, popups, messages, waits and flags. Several commands come
 * in pairs that separate starting from waiting, such as PlayEffect then WaitEffect,
 * PlayCharaEffect then WaitCharaEffect, DialogOpen then DialogExit and PopupOpen then PopupExit.
 * ChoiceSelect shows the options and ChoceGetResult hands back the chosen one, and GetArgConverter
 * supplies the converter for story string arguments.
 */
using QScript;
using QScript.Function.ADV;

interface IAdvScriptCommands
{
	void SceneModeChange(DispMode dispMode);                     // 画面モード変更

	void StartFunction();                                       // 開始コマンド
	void EndFunction();                                         // 終了コマンド

	/// <summary>
	/// Takes the name, face pattern, position and animation in one call, while the later character
	/// calls identify the character by position alone.
	/// </summary>
	void SetChara(string charaName, FacePattern pattern, CharaPos position, CharaAnime anime);   // キャラ表示
	void SetCharaEnable(CharaPos position, bool enable);                        // キャラのenable登録
	void SetCharaEnableAll(bool enable);                                        // 全てのキャラのenable登録
	/// <summary>
	/// Takes a character name with a numeric id, unlike PlayVoice, which takes a single string id.
	/// </summary>
	void PlayCommonVoice(string charaName, int id);

	void PlaySe(string seLabel);                             // SE再生
	void PlayVoice(string seId);                             // ボイスの再生

	void ChoiceSelect(string[] choices);                         // 選択肢の表示
	/// <summary>
	/// The choice comes back through an out parameter, so every implementation must assign it
	/// before returning.
	/// </summary>
	void ChoceGetResult(out Result result);                      // 選択肢の取得

	void SetBG(string bgName);                                  // 背景の変更

	void PlayBGM(string label);                              // BGM再生
	void StopBGM(float fade);                                   // BGM停止

	void PlayEffect(Effect effect);                             // エフェクト再生
	void WaitEffect();                                              // エフェクト再生が完了するまで待つ
	void StopEffect();                                          // エフェクト停止
	void ChangeEffect();                                            // エフェクト差し替え

	void PlayCharaAnim(CharaAnime anime, CharaPos position);              // アニメーション
	void PlayCharaEffect(CharaEffect effect, CharaPos position, CharaEffectTarget target);  // エフェクト
	void WaitCharaEffect();                                         // エフェクト完了待ち

	void DialogOpen(DialogKind dialogKind, string itemImageName, string message);      // ダイアログを表示
	void DialogExit();                                          // ダイアログ終了待ち

	void PopupOpen(PopupPos popupPos, string itemImageName);           // ポップアップ表示
	void PopupExit();                                           // ポップアップ終了待ち

	void WaitTime(float time);                             // 時間経過待ち
	void WaitTouch();                                           // タッチ待ち

	void MessageFunction(string charaName, BaloonType baloonType, TextSize textSize, string message);    // メッセージ表示
	void MessageOffFunction();                                  // メッセージ表示オフ
	void MessagePosition(MessageWindowPos pos);                // メッセージ位置

	void SetFlag(string flagName, bool enable);            // フラグ設定

	StoryStringArgConverter GetArgConverter();      // ストーリー文字列引数変換器作成

}
