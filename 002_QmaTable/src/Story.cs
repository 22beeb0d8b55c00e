/*
 * Plays a scripted story scene. Play starts CoUpdate, which resets the scene, picks a script name
 * from Args, may load an event illustration, prepares voices and then runs a QScript.ScriptPlayer.
 * The command objects registered in AddScriptFunctions call back into this class's public methods.
 * Many of those methods pass a coroutine to SetWaitOuterFunc so the script pauses until a timer, a
 * tap, an animation, a dialog or a choice finishes. Shared flags such as m_bMessageNextTaped and
 * m_bSkipmode link the buttons to these waits. When the script queue is empty, CoUpdate disables
 * the buttons, stops sound, wipes to black, restores the header and back-key state, and exits if
 * m_bSceneAutoDestroy is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using QmaEnums;
using QmaTableTypes;

public class Story : MyPageSceneBase, IAdvScriptCommands
{
	public const string StoryAssetsDir = "Story";

	/// <summary>
	/// Key for the empty back-key handler that CoUpdate registers at its start and unregisters at
	/// its end; both calls must use the same name.
	/// </summary>
	const string BackKeyManageName = "ScenerioBackKeyGuard";

	/// <summary>
	/// Script times are in milliseconds and are converted to seconds for CoWaitTime. For example,
	/// 1500 becomes 1.5 s, during which the script stays paused.
	/// </summary>
	public void WaitTime(float time)
	{
		time = time * 0.001f;

		m_scriptPlayer.SetWaitOuterFunc(CoWaitTime(time));
	}

	/// <summary>
	/// Elapsed time is measured with Time.timeSinceLevelLoad. A zero or negative waitTime skips the
	/// loop, so the wait ends on its first step. Skip mode also ends the wait early.
	/// </summary>
	public IEnumerator CoWaitTime(float waitTime)
	{
		float startTime = Time.timeSinceLevelLoad;

		while(Time.timeSinceLevelLoad < startTime + waitTime)
		{
			if(m_bSkipmode)
				break;

			yield return null;
		}
	}

	/// <summary>
	/// MessageFunction calls this last, so every message holds the script until the player taps.
	/// </summary>
	public void WaitTouch()
	{
		m_scriptPlayer.SetWaitOuterFunc(CoWaitTouch());
	}

	//	プレイヤーのタッチを待つ
	public IEnumerator CoWaitTouch()
	{
		// Clearing the flag first means a tap made before this wait began is not counted.
		m_bMessageNextTaped = false;
		while(true)
		{
			if(m_bSkipmode)
				break;

			// While the back log is open, each pass waits one extra frame.
			if(m_backLog.IsOpen())
			{
				yield return null;
			}

			// Taps work in two stages. A tap while the text is still being shown completes the
			// text and resets the flag. A tap after the text has finished skips any playing voice
			// and releases the script.
			if(m_bMessageNextTaped)
			{
				if(!m_messageBox.IsEndMessage())
				{
					m_messageBox.SkipMessage();
					m_bMessageNextTaped = false;
				}
				else
				{
					if(m_voicePlayer.IsPlaying())
						m_voicePlayer.Skip();

					break;
				}
			}
			yield return null;
		}
	}

	/// <summary>
	/// Button handler from Awake; CoWaitTouch reads and resets this flag.
	/// </summary>
	public void TapMessageArea()
	{
		m_bMessageNextTaped = true;
	}

	/// <summary>
	/// Maps script command names to handler objects. A script calls a command by these exact
	/// strings, so renaming a key stops scripts that use it. Most handlers are given this instance
	/// and call the matching public method below. The on/off pairs share one class and differ only
	/// in the bool argument.
	/// </summary>
	private void AddScriptFunctions( QScript.Interpreter interpreter )
	{
		interpreter.parser.functions.AddFunction( "ランダム", new QScript.Function.ADV.RandomFunction() );
		interpreter.parser.functions.AddFunction( "背景セット", new QScript.Function.ADV.SetBgFunction(this) );
		interpreter.parser.functions.AddFunction( "キャラセット", new QScript.Function.ADV.SetCharaFunction(this) );
		interpreter.parser.functions.AddFunction( "キャラ表示オン", new QScript.Function.ADV.SetCharaEnableFunction(this, true) );
		interpreter.parser.functions.AddFunction( "キャラ表示オフ", new QScript.Function.ADV.SetCharaEnableFunction(this, false) );
		interpreter.parser.functions.AddFunction( "全キャラ表示オン", new QScript.Function.ADV.SetCharaEnableAllFunction(this, true) );
		interpreter.parser.functions.AddFunction( "全キャラ表示オフ", new QScript.Function.ADV.SetCharaEnableAllFunction(this, false) );
		interpreter.parser.functions.AddFunction( "メッセージ", new QScript.Function.ADV.MessageFunction(this) );
		interpreter.parser.functions.AddFunction( "メッセージオフ", new QScript.Function.ADV.MessageOffFunction(this) );
		interpreter.parser.functions.AddFunction( "メッセージ位置", new QScript.Function.ADV.MessagePositionFuntsion(this) );
		interpreter.parser.functions.AddFunction( "演出実行", new QScript.Function.ADV.PlayEffectFunction(this) );
		interpreter.parser.functions.AddFunction( "演出待ち", new QScript.Function.ADV.WaitEffectFunction(this) );
		interpreter.parser.functions.AddFunction( "演出停止", new QScript.Function.ADV.StopEffectFunction(this) );
		interpreter.parser.functions.AddFunction( "キャラアニメ実行", new QScript.Function.ADV.PlayCharaAnimeFunction(this) );
		interpreter.parser.functions.AddFunction( "キャラ演出実行", new QScript.Function.ADV.PlayCharaEffectFunction(this) );
		interpreter.parser.functions.AddFunction( "キャラ演出待ち", new QScript.Function.ADV.WaitCharaEffectFunction(this) );
		interpreter.parser.functions.AddFunction( "転換演出", new QScript.Function.ADV.ChangeEffectFunction(this) );
		interpreter.parser.functions.AddFunction( "効果音", new QScript.Function.ADV.PlaySeFunction(this) );
		interpreter.parser.functions.AddFunction( "台詞発行", new QScript.Function.ADV.PlayVoiceFunction(this) );
		interpreter.parser.functions.AddFunction( "共通台詞発行", new QScript.Function.ADV.PlayVoiceCommonFunction(this) );
		interpreter.parser.functions.AddFunction( "BGM再生", new QScript.Function.ADV.PlayBgmFunction(this) );
		interpreter.parser.functions.AddFunction( "BGM停止", new QScript.Function.ADV.StopBgmFunction(this) );
		interpreter.parser.functions.AddFunction( "フラグセット", new QScript.Function.ADV.SetFlagFunction(this) );
		interpreter.parser.functions.AddFunction( "フラグリセット", new QScript.Function.ADV.UnSetFlagFunction(this) );
		interpreter.parser.functions.AddFunction( "イベント開始", new QScript.Function.ADV.StartFunction(this) );
		interpreter.parser.functions.AddFunction( "イベント終了", new QScript.Function.ADV.EndFunction(this) );
		interpreter.parser.functions.AddFunction( "ダイアログセット", new QScript.Function.ADV.DialogFunction(this) );
		interpreter.parser.functions.AddFunction( "ダイアログオフ", new QScript.Function.ADV.DialogExitFunction(this) );
		interpreter.parser.functions.AddFunction( "ポップアップセット", new QScript.Function.ADV.PopupFunction(this) );
		interpreter.parser.functions.AddFunction( "ポップアップオフ", new QScript.Function.ADV.PopupExitFunction(this) );
		interpreter.parser.functions.AddFunction( "Choice", new QScript.Function.ADV.ChoiceFunction(this) );
		interpreter.parser.functions.AddFunction( "ChoiceGetResult", new QScript.Function.ADV.ChoiceGetResultFunction(this) );
		interpreter.parser.functions.AddFunction( "表示モード変更", new QScript.Function.ADV.DispModeChangeFunction(this) );
		interpreter.parser.functions.AddFunction( "待機" , new QScript.Function.ADV.WaitFunction(this) );
		interpreter.parser.functions.AddFunction( "タッチ待機", new QScript.Function.ADV.WaitTouchFunction(this) );
	}

	/// <summary>
	/// Initialize must run before the listeners are added because it resets the message box, back
	/// log and characters that they use. The skip button opens a confirmation dialog. The log
	/// button opens the back log. Closing the log stops the talking character. The message area
	/// sets the tap flag.
	/// </summary>
	void Awake ()
	{
		base.Awake();
		Initialize();

		m_skipButton.onClick.AddListener( () => {

			SoundPlayer.PlaySe("SD_MODE_SELECT");
			// 確認ダイアログ
			StartCoroutine(CoDialogAllSkip());

		});
		m_backLogButton.onClick.AddListener( () => {

			SoundPlayer.PlaySe("SD_MODE_SELECT");
			m_backLog.PlayIn();

		});
		// ログ画面を閉じるときにトーク中のキャラを止める
		m_backLog.OnClose.AddListener(() =>
		{
			m_charaManager.TalkCharaClear();
		});

		m_messegeNextButton.onClick.AddListener( () => {
			TapMessageArea();

		});
	}

	/// <summary>
	/// Creates a new ScriptPlayer on every call, so all interpreter state from an earlier run is
	/// replaced. Awake, RePlay and CoUpdate all call this. It restores Stand mode, closes dialogs
	/// and popups, removes characters and stops BGM. It also records the voice player's last play
	/// number so that only voices played afterwards get replay buttons in the log.
	/// </summary>
	private void Initialize()
	{
		m_scriptPlayer = new QScript.ScriptPlayer();
		m_scriptPlayer.Init( AddScriptFunctions );

		SceneModeChange(QScript.Function.ADV.DispMode.Stand);

		m_bSkipmode = false;

		m_backLog.Clear();

		m_messageBox.Initialize();
		DialogExit();
		PopupExit();

		ClearCharaAll();

		BgmManager.instance.Stop();

		m_voicePlayer.VoiceEnable = true;
		m_lastLogAddedPlayVoiceNo = m_voicePlayer.GetLastPlayNo();
	}

	/// <summary>
	/// Without Args in the scene argument, a default Args is built around a fixed character
	/// scenario from the master data.
	/// </summary>
	protected override IEnumerator Start()
	{
		yield return base.Start();

		//===============================================================================================

		Args args = userData.sceneArg as Args;

		if(args == null)
		{
			args = new Args();
			args.characterScenarilDetail = Master.CharacterScenarioAccessor.Find(10100);
		}

		Play(args);

		yield return null;
	}

	/// <summary>
	/// Releases the voice player and asset loaders first. It then destroys every other root object
	/// in this scene and every child of this object. Unused assets are unloaded and memory
	/// collected only after that, so the released assets can be freed.
	/// </summary>
	void OnDestroy()
	{
		m_voicePlayer.Terminate();
		m_fragmentsAssetLoader.Dispose();
		if(m_cardAssetSetup != null) { m_cardAssetSetup.Dispose(); m_cardAssetSetup = null; }

		GameObject[] activeRootObjects = gameObject.scene.GetRootGameObjects();
		for(int i = 0; i < activeRootObjects.Length; ++i)
		{
			if(activeRootObjects[i].gameObject == gameObject) { continue; }
			DestroyImmediate(activeRootObjects[i].gameObject);
		}
		foreach(Transform root in this.transform)
		{
			DestroyImmediate(root.gameObject);
		}

		Resources.UnloadUnusedAssets();
		Utils.GCMemory();
	}

	/// <summary>
	/// Initialize replaces m_scriptPlayer, so the replay from the given line runs on a fresh
	/// player.
	/// </summary>
	void RePlay(int line)
	{
		Initialize();
		m_scriptPlayer.RePlay(line);
	}

	/// <summary>
	/// Turns the back log, skip and message-area buttons on or off together; CoUpdate turns them
	/// off before its closing wipe.
	/// </summary>
	void SetAnyButtonsEnable(bool _bEnable)
	{
		foreach(Button it in new Button[] {
			m_backLogButton,
			m_skipButton,
			m_messegeNextButton,
		})
		{
			it.interactable = _bEnable;
		}
	}

	void Update()
	{
		base.Update();
	}

	void LateUpdate()
	{
	}

	/// <summary>
	/// Any running CoUpdate is stopped first, so only one coroutine drives the script player at a
	/// time.
	/// </summary>
	public void Play(Args _args)
	{
		if(m_mainCroutine != null)
		{
			StopCoroutine(m_mainCroutine);
			m_mainCroutine = null;
		}
		
		m_mainCroutine = StartCoroutine(CoUpdate(_args));
	}
	
	/// <summary>
	/// Hides the header for the length of the story and saves its previous state so it can be
	/// restored after the script loop.
	/// </summary>
	private IEnumerator CoUpdate(Args _args)
	{
		//[mean]シナリオシーンでバックキーは無視します

		BackKeyManager.Instance.Regist(BackKeyManageName, () => {/*empty call back function*/});

		Initialize();

		bool preHaderDisp = HeaderStatus.GetEnable();
		HeaderStatus.SetEnable(false);

		BgmManager.instance.Stop();

		// 外部のデータを読み込むかどうか（デバック用

		bool bLoadFromFileSystem = false;

		// スクリプトファイル名
		string scriptFile = string.Empty;

		// A character or a quest scenario is chosen first. The event check is a separate if, so an
		// event scenario overrides either one. If none has a non-zero id, scriptFile stays empty
		// and nothing is queued.
		if(_args.IsCharacterScenario())
		{
			scriptFile = _args.characterScenarilDetail.script;
		}
		else
		if(_args.IsQuestScenario())
		{
			scriptFile = _args.questScenarilDetail.script;
		}
		
		if(_args.IsEventScenario())
		{
			scriptFile = _args.eventScenarilDetail.script;
		}

		//スクリプトはキューで格納

		Queue<string> scriptQueue = new Queue<string>();

		// This is the only enqueue, so the loop below runs at most once. An empty queue goes
		// straight to the closing sequence.
		if(scriptFile != null && 0 < scriptFile.Length) scriptQueue.Enqueue(scriptFile);

		// スクリプトを順番に実行
		while( true )
		{
			if(scriptQueue.Count == 0)
				break;
			
			// Each script starts with an empty back log.
			m_backLog.Clear();

			//スクリプトとサウンドの読み込み

			string assetDataNamePath = scriptQueue.Dequeue();

			string scriptDataPath = assetDataNamePath;
			
			// With asset-bundle loading, a script name such as "ch01" becomes
			// "Story/script/ch01.txt". A name that already has an extension keeps it.
			if(!bLoadFromFileSystem)
			{
				//スクリプトストーリーのアセットバンドル上のパス
				scriptDataPath = "Story/script/" + assetDataNamePath;

				// txt拡張子を付ける
				if(!System.IO.Path.HasExtension( scriptDataPath )) scriptDataPath += ".txt";
			}

			//サウンド
			string soundDataPath = assetDataNamePath;

			// Voices are keyed on the script name without its extension. soundAssetName also drops
			// the directory, so "a/b.txt" gives "b".
			if(System.IO.Path.HasExtension(soundDataPath))
				soundDataPath = System.IO.Path.ChangeExtension(soundDataPath, string.Empty);

			//アセット読み込み用のパス
			string soundAssetName = System.IO.Path.GetFileNameWithoutExtension(assetDataNamePath);

			// Only character scenarios load an event illustration, and only when the fragments
			// entry has a non-zero id. The old instance is destroyed and the loader disposed
			// before the new load. The new prefab is then placed as the last child of
			// m_eventIllustRoot, which is shown only in Illust mode.
			if(_args.IsCharacterScenario())
			{
				FragmentsDetail fd = Master.FragmentsAccessor.FindFromScenarioId(_args.characterScenarilDetail.scenario_id);

				if(fd.fragments_id != 0)
				{
					FragmentsAssetUtils.FragmentsSize cardSize = FragmentsAssetUtils.FragmentsSize.Event;

					string assetName = fd.prefab_name;

					//アセットロード
					if(m_goEventIllustPrefab != null)
					{
						Destroy(m_goEventIllustPrefab);
						m_goEventIllustPrefab = null;
					}

					m_fragmentsAssetLoader.Dispose();
					yield return m_fragmentsAssetLoader.CoLoad(assetName, cardSize);

					GameObject prefab = m_fragmentsAssetLoader.CreateAsset<GameObject>("prefab");
						
					if(prefab != null)
						{
						//Trans
						m_goEventIllustPrefab = GameObject.Instantiate(prefab) as GameObject;
						m_goEventIllustPrefab.transform.SetParent(m_eventIllustRoot, false);
						m_goEventIllustPrefab.transform.SetAsLastSibling();
						}
				}
			}

			// ボイスファイルを読み込む準備
			yield return m_voicePlayer.Init(soundAssetName, soundDataPath);

			// ボイスファイルが読み込み完了したらスクリプトファイルを読み込み

			if(bLoadFromFileSystem)
			{
				// Yielding the player's Play enumerator holds CoUpdate until the script, with
				// every wait registered through SetWaitOuterFunc, has finished.
				yield return m_scriptPlayer.Play(scriptDataPath, QScript.ScriptPlayer.ScriptSource.FileSystem);
			}
			else
			{
				yield return m_scriptPlayer.Play(scriptDataPath, QScript.ScriptPlayer.ScriptSource.AssetBundle);
			}
		}

		// Buttons are disabled first so no taps or skip dialog can start during the closing fade.
		// Sound then stops, and after 0.5 s a black wipe runs. The back key is released only after
		// the wipe reports sync.
		SetAnyButtonsEnable(false);

		BgmManager.instance.Stop();
		SoundPlayer.StopAllVoices();
		yield return new WaitForSeconds(0.5f);

		ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, true, QmaEnums.TipsType.Other);
		yield return new WaitWhile(() =>
		{
			return !ScreenInfo.IsWipeSync();
		});

		// シナリオ用に無理くり猫されたSE再生用のサウンドを停止
		SoundPlayer.StopSeAll();

		HeaderStatus.SetEnable(preHaderDisp);
		BackKeyManager.Instance.Unregist(BackKeyManageName);

		if(m_bSceneAutoDestroy)
		{
			// 終了
			Exit();
		}
	}

	/// <summary>
	/// Stops the BGM, all sound effects and all voices at once.
	/// </summary>
	void SoudStopAll()
	{
		BgmManager.instance.Stop();
		SoundPlayer.StopSeAll();
		SoundPlayer.StopAllVoices();
	}

	/// <summary>
	/// Each ${name} with an alphanumeric name is evaluated by the interpreter's parser. A string
	/// result is inserted as it is; otherwise the numeric Value is formatted. For example, "Got
	/// ${pt}" with pt = 3 becomes "Got 3". Because names match only [0-9a-zA-Z], inserting varName
	/// into the pattern needs no escaping.
	/// </summary>
	public void MessageFunction(string charaName, QScript.Function.ADV.BaloonType baloonType, QScript.Function.ADV.TextSize textSize,string message)
	{
		//文字列経由で変数を文字列に置き換える処理。 ${val} という文字列を val の値に置き換える

		string cur = @"\${(?<var>";
		string end = ")}";
		string reg = cur + @"[0-9a-zA-Z]+" + end;

		System.Text.RegularExpressions.MatchCollection varExp = System.Text.RegularExpressions.Regex.Matches(message, reg);

		// ex) ${test}
		foreach(System.Text.RegularExpressions.Match match in varExp)
		{
			int s = 0;
			string varName = match.Groups["var"].Value;

			QScript.Result r = m_scriptPlayer.interpreter.parser.LoadAndCalculate(varName, ref s, string.Empty.ToCharArray());

			// 文字列として帰ってきた場合
			if(r.String != null)
			{
				message = System.Text.RegularExpressions.Regex.Replace(message, cur + varName + end, r.String);
			}
			// 数値として帰ってきた場合
			else
			{
				message = System.Text.RegularExpressions.Regex.Replace(message, cur + varName + end, r.Value.ToString());
			}
		}

		//置き換えられなかった文字列変数は削除しとく 
		message = System.Text.RegularExpressions.Regex.Replace(message, reg, string.Empty);

		//前後の調整
		message = StringUtil.QMCRichTextParse(message);
		message = QMATextHyphenation.GetFormatedText(message, 19);		//メッセージは19文字で折り返し

		// True when the speaker changes. In Stand mode this decides whether the balloon closes and
		// reopens. In Illust mode the balloon always reopens.
		bool bCloseAndOpen = m_messageBox.GetName() != charaName;

		QScript.Function.ADV.CharaPos charaPos = m_charaManager.FindCharaPos(charaName);

		// A talk animation, driven by the voice level, is played only for speakers found on stage
		// who are not using a Think balloon. Thoughts and speakers not on stage stop the talking
		// character.
		if(charaPos != QScript.Function.ADV.CharaPos.Invalid && (baloonType!=QScript.Function.ADV.BaloonType.ThinkCenter && baloonType!=QScript.Function.ADV.BaloonType.ThinkLeft))
		{
			m_charaManager.TalkChara(charaPos,TalkVolumeQueryFunc);
		}
		else
		{
			m_charaManager.TalkCharaClear();
		}

		m_messageBox.SetName(charaName);
		m_messageBox.SetMessage(message);
		m_messageBox.SetTextSize(textSize);

		//cut-inだけイラスト
		if(m_dispMode == QScript.Function.ADV.DispMode.Illust)
		{
			//キャラの吹き出し向き
			m_messageBox.SetBaloonDirection(QScript.Function.ADV.CharaPos.Center);

			m_messageBox.PlayBaloon(baloonType, true);
		}
		else
		{
			QScript.Function.ADV.CharaPos charaPos2 = m_charaManager.FindCharaPos(charaName);
			
			//キャラの吹き出し向き
			m_messageBox.SetBaloonDirection(charaPos2);

			m_messageBox.PlayBaloon(baloonType, bCloseAndOpen);
		}

		m_messageBox.PlayMessage();

		// The log stores the message after substitution and wrapping, so it matches what was
		// shown.
		m_backLog.AddLog(new StoryBackLog.Log()
		{
			name = charaName, 
			message = message,
		});

		// A changed play number means a voice played since the last logged message. That number is
		// attached as a replay button to the new entry. For example, if the stored number is 4 and
		// the latest is 5, the entry replays voice 5 and 5 is stored. The next message with no new
		// voice gets no button. The lambda captures the local copy, so later voices don't change
		// it.
		int lastPlayVoiceNo = m_voicePlayer.GetLastPlayNo();

		// 再生したボイスがある場合
		if(m_lastLogAddedPlayVoiceNo != lastPlayVoiceNo)
		{
			m_lastLogAddedPlayVoiceNo = lastPlayVoiceNo;

			// 追加されたログにボイス再生イベントを登録

			var log = m_backLog.GetLastLog();

			if(log != null)
			{
				log.AddSoundButtonEventListerner(() => { m_voicePlayer.Play(lastPlayVoiceNo); });
			}
		}

		WaitTouch();
	}

	/// <summary>
	/// Passed to TalkChara; returns the current voice level truncated to an int.
	/// </summary>
	int TalkVolumeQueryFunc()
	{
		return (int)m_voicePlayer.GetVoiceLevel();
	}

	/// <summary>
	/// Only hides the box; the name and text stay set until the next message.
	/// </summary>
	public void MessageOffFunction()
	{
		m_messageBox.SetVisible(false);
	}

	/// <summary>
	/// Moves the message box under one of three anchors. SetParent with false keeps its local
	/// position, so the box takes the anchor's placement. Other values leave it where it is.
	/// </summary>
	public void MessagePosition(QScript.Function.ADV.MessageWindowPos position)
	{
		switch(position)
		{
			case QScript.Function.ADV.MessageWindowPos.Up:
			{
				m_messageBox.transform.SetParent(m_transformMsgWinUp, false);
			} break;
			case QScript.Function.ADV.MessageWindowPos.Center:
			{
				m_messageBox.transform.SetParent(m_transformMsgWinCenter, false);
			} break;
			case QScript.Function.ADV.MessageWindowPos.Bottom:
			{
				m_messageBox.transform.SetParent(m_transformMsgWinBottom, false);
			} break;
			default:
			{

			} break;
		}
	}

	/// <summary>
	/// The background prefab path is built from the master entry of kind Bg. The old background is
	/// destroyed only after the new prefab loads, so a failed load keeps the current background.
	/// </summary>
	public void SetBG(string bgName)
	{
		string bgPath = "Story/" + Master.ScenarioSceneAssetsAccessor.Find(ScenarioAssetKind.Bg, bgName).asset + ".prefab";

		GameObject go = AbUtil.CreateResourceDefault<GameObject>(bgPath);

		if(go != null)
		{
			DestroyBG();

			m_goBgIllustPrefab = GameObject.Instantiate(go) as GameObject;
			m_goBgIllustPrefab.transform.SetParent(m_bgIllustRoot, false);
		}
	}

	private void DestroyBG()
	{
		if(m_goBgIllustPrefab != null)
		{
			Destroy(m_goBgIllustPrefab);
			m_goBgIllustPrefab = null;
		}
	}

	/// <summary>
	/// The script is held until the character animation at this position reports that it has ended.
	/// </summary>
	public void SetChara(string charaName, QScript.Function.ADV.FacePattern pattern, QScript.Function.ADV.CharaPos position, QScript.Function.ADV.CharaAnime anime)
	{
		m_charaManager.SetChara(charaName, pattern, position, anime);
		
		// キャラの停止＆出現演出が終わるのを待つための待機処理を登録
		m_scriptPlayer.SetWaitOuterFunc(CoWaitCharaAnim(position));
	}

	private IEnumerator CoWaitCharaAnim(QScript.Function.ADV.CharaPos position)
	{
		// インターバルを入れていないと待機に反映されないのでwhilやforはパーサーから呼び出されるので何かアクションするまでインターバルを入れないと中でループしちゃう
		yield return null;

		// setchara等の描画が終わるまで待機
		yield return new WaitWhile(() =>
		{
			return !m_charaManager.IsAnimPlayEnd(position);
		});
	}

	public void ClearChara(QScript.Function.ADV.CharaPos position)
	{
		// キャラを1p削除
		m_charaManager.ClearChara(position);
	}

	public void ClearCharaAll()
	{
		// 全てのキャラを削除
		m_charaManager.ClearCharaAll();
	}

	/// <summary>
	/// Stand shows the stage, background and footer and hides the event illustration; Illust does
	/// the reverse. Other values only store the mode, which MessageFunction reads when choosing the
	/// balloon direction.
	/// </summary>
	public void SceneModeChange(QScript.Function.ADV.DispMode dispMode)
	{
		// 表示モードを切り替え
		m_dispMode = dispMode;

		switch(dispMode)
		{
			case QScript.Function.ADV.DispMode.Stand	 : m_stage.SetActive(true); m_bgIllustRoot.gameObject.SetActive(true); m_eventIllustRoot.gameObject.SetActive(false); m_footer.SetActive(true); break;
			case QScript.Function.ADV.DispMode.Illust	 : m_stage.SetActive(false); m_bgIllustRoot.gameObject.SetActive(false); m_eventIllustRoot.gameObject.SetActive(true); m_footer.SetActive(false); break;
			default: break;
		}
	}

	/// <summary>
	/// Starts a wipe-out and holds the script until ScreenInfo reports the wipe is in sync.
	/// </summary>
	public void StartFunction()
	{
		ScreenInfo.WipeOut();
		m_scriptPlayer.SetWaitOuterFunc(new WaitWhile(()=>
		{
			return !ScreenInfo.IsWipeSync();
		}));
	}

	public void EndFunction()
	{
		
	}

	public void SetCharaEnable(QScript.Function.ADV.CharaPos position, bool enable)
	{
		m_charaManager.SetEnable(position, enable);
	}

	/// <summary>
	/// Unlike SetCharaEnable, this holds the script until every character's fade has finished.
	/// </summary>
	public void SetCharaEnableAll(bool enable)
	{
		m_charaManager.SetEnableAll(enable);

		//全キャラの表示・非表示演出が終わるまで待つ。
		m_scriptPlayer.SetWaitOuterFunc(m_charaManager.CoWaitCharaFade());
	}
	
	/// <summary>
	/// Returns at once; a script must call the wait-effect command to block until the effect ends.
	/// </summary>
	public void PlayEffect(QScript.Function.ADV.Effect effect)
	{
		m_stageEffectMan.Play(effect);
	}

	public void WaitEffect()
	{
		m_scriptPlayer.SetWaitOuterFunc(m_stageEffectMan.CoWaitPlayEnd());
	}

	public void StopEffect()
	{
		m_stageEffectMan.Stop();
	}

	public void ChangeEffect()
	{
	}

	public void PlayCharaAnim(QScript.Function.ADV.CharaAnime anime, QScript.Function.ADV.CharaPos position)
	{
		m_charaManager.PlayAnim(anime, position);
	}

	public void PlayCharaEffect(QScript.Function.ADV.CharaEffect effect, QScript.Function.ADV.CharaPos position, QScript.Function.ADV.CharaEffectTarget target)
	{
		// キャラごとにエフェクトを再生 or 全体エフェクト
		m_charaManager.PlayEffect(effect, position, target);
	}


	public void WaitCharaEffect()
	{
		m_scriptPlayer.SetWaitOuterFunc(WaitCharaEffectCoroutine());
	}

	/// <summary>
	/// Polls every frame until no character effect is playing, then waits one more frame.
	/// </summary>
	public IEnumerator WaitCharaEffectCoroutine()
	{
		while( true )
		{
			if(!m_charaManager.IsAnyCharaEffectPlaying())
				break;

			yield return null;
		}

		yield return null;
	}

	/// <summary>
	/// The label is first tried as a SeId name. IsDefined is case-sensitive, so only exact-case
	/// names reach Parse. Otherwise the label is played by name if the sound player contains it. A
	/// label that matches neither plays nothing.
	/// </summary>
	public void PlaySe(string seLabel)
	{
		if(System.Enum.IsDefined(typeof(SoundPlayer.SeId), seLabel))
		{
			SoundPlayer.SeId seId = (SoundPlayer.SeId)System.Enum.Parse(typeof(SoundPlayer.SeId), seLabel, true);
			SoundPlayer.PlaySe(seId);
		}
		else if(SoundPlayer.IsItContain(seLabel))
		{
			SoundPlayer.PlaySe(seLabel);
		}
	}

	public void PlayVoice(string seId)
	{
		m_voicePlayer.PlayInc();
	}

	public void PlayCommonVoice(string charaName, int id)
	{
		CharaData charaData = CharaData.FindByNameJp(charaName);
	}

	/// <summary>
	/// The current BGM always stops with no fade, so a null label just leaves silence. A BgmId name
	/// is mapped to its label; any other string is passed to the BGM manager unchanged.
	/// </summary>
	public void PlayBGM(string label)
	{
		StopBGM(0);

		if(label == null)
		{
			return;
		}
		else if(System.Enum.IsDefined( typeof(SoundPlayer.BgmId), label))
		{
			SoundPlayer.BgmId bgmId = (SoundPlayer.BgmId)System.Enum.Parse(typeof(SoundPlayer.BgmId), label, true);

			string bgmLabel = SoundPlayer.GetBgmLabel(bgmId);

			BgmManager.instance.Play(bgmLabel);
			m_currentBgmTrack = BgmManager.instance.playInstance.id;
		}
		else
		{
			BgmManager.instance.Play(label);
			m_currentBgmTrack = BgmManager.instance.playInstance.id;
		}
	}

	public void StopBGM(float fade)
	{
		BgmManager.instance.Stop(fade);
	}

	public void SetFlag(string flagName, bool enable)
	{
	}

	/// <summary>
	/// Only ImageAndOk opens a dialog. Other kinds do nothing and register no wait, so the script
	/// continues.
	/// </summary>
	public void DialogOpen(QScript.Function.ADV.DialogKind dialogKind, string itemImageName, string message)
	{
		switch(dialogKind)
		{
			case QScript.Function.ADV.DialogKind.ImageAndOk:
			{
				DialogImageAndOkOpen(message, itemImageName);

			} break;
		}
	}

	/// <summary>
	/// The sprite path uses the PopupImage kind and, unlike SetBG, adds no extension. The script is
	/// held until the dialog ends.
	/// </summary>
	public void DialogImageAndOkOpen(string message, string itemImageName)
	{
		string bgPath = "Story/" + Master.ScenarioSceneAssetsAccessor.Find(ScenarioAssetKind.PopupImage, itemImageName).asset;
		
		Sprite sprite = AbUtil.CreateResourceDefault<Sprite>(bgPath);

		m_dialog.Open(message, sprite);
		m_scriptPlayer.SetWaitOuterFunc(m_dialog.CoWaitEnd());
	}

	public void DialogExit()
	{
		m_dialog.Close();
	}

	/// <summary>
	/// Uses the same image lookup as the dialog but registers no wait, so the script carries on
	/// while the popup is shown.
	/// </summary>
	public void PopupOpen(QScript.Function.ADV.PopupPos popupPos, string itemImageName)
	{
		string bgPath = "Story/" + Master.ScenarioSceneAssetsAccessor.Find(ScenarioAssetKind.PopupImage, itemImageName).asset;
		
		Sprite sprite = AbUtil.CreateResourceDefault<Sprite>(bgPath);

		m_popupImageMan.PopupImage(popupPos, sprite);
	}

	/// <summary>
	/// Removes every popup at once; Initialize also calls this.
	/// </summary>
	public void PopupExit()
	{
		m_popupImageMan.RemoveAll();
	}

	/// <summary>
	/// Creates the choice UI under this object and keeps the option texts so ChoiceCoroutine can
	/// turn the chosen state into a result.
	/// </summary>
	public void ChoiceSelect(string[] choices)
	{
		m_choice.eventChoices = EventChoices.Create(transform, string.Empty, choices);

		// 選択結果を入れるために一時保持 0 return
		m_choice.choices = choices;

		m_scriptPlayer.SetWaitOuterFunc(ChoiceCoroutine());
	}

	/// <summary>
	/// State None means no option has been picked yet. Each later state n maps to option index n -
	/// 1; for example, state 2 gives index 1 and choices[1]. The result keeps both the index and
	/// the text, and the UI object is destroyed.
	/// </summary>
	public IEnumerator ChoiceCoroutine()
	{
		// 選択中
		while(m_choice.eventChoices.state == EventChoices.ChoiceState.None)
		{
			yield return null;
		}

		//　選択されたので結果を判定
		int	choiceIdx = (int)m_choice.eventChoices.state -1;

		m_choice.choiceResult = new QScript.Result(choiceIdx, m_choice.choices[choiceIdx]);

		Destroy(m_choice.eventChoices.gameObject);
		m_choice.eventChoices = null;

		yield return null;
	}

	/// <summary>
	/// Returns the most recent result. Each new choice overwrites it, and before any choice it is
	/// the default value.
	/// </summary>
	public void ChoceGetResult(out QScript.Result result)
	{
		result = m_choice.choiceResult;
	}

	public StoryStringArgConverter GetArgConverter()
	{
		return m_stringArgConverter;
	}

	/// <summary>
	/// Carries the scenario to play. Each Is*Scenario check treats scenario_id 0 as "not set", and
	/// CoUpdate uses these checks to pick the script.
	/// </summary>
	public class Args
	{
		public Args()
		{
		}

		public bool IsFileDirect()
		{
			return scriptPath != null;
		}

		public bool IsQuestScenario()
		{
			return questScenarilDetail.scenario_id != 0;
		}

		public bool IsCharacterScenario()
		{
			return characterScenarilDetail.scenario_id != 0;
		}

		public bool IsEventScenario()
		{
			return eventScenarilDetail.scenario_id != 0;
		}

		public string scriptPath;
		public QmaTableTypes.QuestScenarioDetail questScenarilDetail;
		public QmaTableTypes.CharacterScenarioDetail characterScenarilDetail;
		public QmaTableTypes.EvEventScenarioDetail eventScenarilDetail;

		public bool bLoadFromAssets = true;
	}

	/// <summary>
	/// Replaced by a new instance on each Initialize call.
	/// </summary>
	private QScript.ScriptPlayer m_scriptPlayer;

	[SerializeField]
	private StoryMessageBox		m_messageBox;

	[SerializeField]
	private Transform			m_transformMsgWinUp;

	[SerializeField]
	private Transform			m_transformMsgWinCenter;

	[SerializeField]
	private Transform			m_transformMsgWinBottom;
	
	[SerializeField]
	private StoryBackLog		m_backLog;

	[SerializeField]
	private Button				m_backLogButton;

	[SerializeField]
	private Button				m_skipButton;

	[SerializeField]
	private Button				m_messegeNextButton;

	[SerializeField]
	private StoryCharaManager	m_charaManager;

	[SerializeField]
	private StoryStageEffectManager	m_stageEffectMan;

	[SerializeField]
	private StoryStageImagePopupManager	m_popupImageMan;

	[SerializeField]
	private StoryDialog			m_dialog;

	[SerializeField]
	private SpriteRenderer		m_bgSprite;

	[SerializeField]
	private Transform			m_bgIllustRoot;

	[SerializeField]
	private Transform			m_eventIllustRoot;

	[SerializeField]
	private GameObject			m_stage;

	[SerializeField]
	private GameObject			m_footer;

	int m_currentBgmTrack = -1;

	/// <summary>
	/// Voice play number last attached to a log entry; compared in MessageFunction.
	/// </summary>
	int	m_lastLogAddedPlayVoiceNo;

	[SerializeField]
	bool					m_bSceneAutoDestroy = true;
	/// <summary>
	/// Stays Invalid until Initialize switches the scene to Stand.
	/// </summary>
	QScript.Function.ADV.DispMode m_dispMode = QScript.Function.ADV.DispMode.Invalid;
	StoryVoicePlayer		m_voicePlayer = new StoryVoicePlayer();
	/// <summary>
	/// Checked by CoWaitTime and CoWaitTouch to end their waits early; Initialize resets it to
	/// false.
	/// </summary>
	bool					m_bSkipmode;
	/// <summary>
	/// Set by TapMessageArea and consumed and reset by CoWaitTouch.
	/// </summary>
	bool					m_bMessageNextTaped;
	FragmentsAssetsLoader	m_fragmentsAssetLoader = new FragmentsAssetsLoader();
	AbDeferredSetup     	m_cardAssetSetup;
	/// <summary>
	/// Event illustration instance, destroyed and replaced each time a character scenario loads
	/// one.
	/// </summary>
	GameObject				m_goEventIllustPrefab = null;
	GameObject				m_goBgIllustPrefab = null;

	[SerializeField]
	Transform m_parentRewardList;

	/// <summary>
	/// Carries one choice across ChoiceSelect, ChoiceCoroutine and ChoceGetResult. m_choice is a
	/// field, so its members are updated in place.
	/// </summary>
	struct Choice
	{
		public EventChoices eventChoices;
		public QScript.Result choiceResult;
		public string[] choices;
	}

	Choice	m_choice;

	/// <summary>
	/// Kept so Play can stop an earlier run before starting a new one.
	/// </summary>
	Coroutine	m_mainCroutine;

	/// <summary>
	/// Exposed to callers through GetArgConverter.
	/// </summary>
	[SerializeField]
	StoryStringArgConverter m_stringArgConverter = new StoryStringArgConverter();


	//	ダイアログを出して全スキップ
	IEnumerator CoDialogAllSkip()
	{
		// ダイアログ作成
		Dialog dialog = DialogManager.Instance.Create();
		// 確認ダイアログ
		dialog.SetTitle(Dialog.Title.Confirm);
		// 会話を全てスキップしますか
		dialog.SetMessage(Master.StringAccessor.Find("STORY_ALL_SKIP_DIALOG").str);
		// はい・いいえのボタン追加
		dialog.AddButtonSetYesNo(() =>
		{
			// 「はい」ボタン押下
			m_scriptPlayer.End();
		},
		() =>
		{
			// 「いいえ」ボタン押下
		});

		// Unity's null comparison becomes true once the dialog object is destroyed, so this waits
		// for the dialog to close. Choosing Yes calls End on the running script player; choosing
		// No does nothing.
		yield return new WaitWhile (() => dialog != null);
	}
}
