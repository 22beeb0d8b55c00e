/*
 * Runs a scripted tutorial by stepping a QScript ScriptPlayer enumerator and registering script
 * commands that drive a navigator character, its message box and a cut board. GetInstance lazily
 * builds a persistent singleton from a prefab. Initialize creates the player and the child navi
 * and board, and registers command objects that each hold a back-reference to this instance.
 * Callers load a script, then run either CoPlayCutOne, which advances until one cut finishes, or
 * CoPlayCutAll, which runs to the end. Commands that need to wait give the player a coroutine
 * through SetWaitOuterFunc, and CoPlayCut raises the local cut count that CoPlayCutOne watches.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using QScript;
using QScript.Function.ADV;

public class TutorialScript : MonoBehaviour
{
    /// <summary>
    /// Asset path that GetInstance loads through AbUtil to build the singleton object.
    /// </summary>
    private const string TutrialScriptPrefab = "SceneData/Tutorial/TutorialScript.prefab";
    /// <summary>
    /// Cached singleton, assigned only in GetInstance.
    /// </summary>
    private static TutorialScript m_sInstance = null;

    [SerializeField]
    [Header("Prefabs")]
    private TutorialNavi m_prefabTutorialNavi;

    [SerializeField]
    private TutorialBoard m_prefabTutorialBoard;

    /// <summary>
    /// Lookup assets that turn the balloon-type and text-size argument strings of the message
    /// command into BaloonType and TextSize values.
    /// </summary>
    [SerializeField]
    private StringToEnumAsset m_enumDataBaloonType;
    [SerializeField]
    private StringToEnumAsset m_enumDataTextSize;

    /// <summary>
    /// Number of cuts completed since the last Clear; CoPlayCutOne compares it to its value at
    /// entry to detect that a cut has finished.
    /// </summary>
    private int m_localCutCount;
    /// <summary>
    /// Cut number of the most recently completed cut, written by CoPlayCut.
    /// </summary>
    private int m_globalCutNo;

    /// <summary>
    /// Set when the script enumerator is exhausted inside a play coroutine; reset by LoadScript and
    /// at the start of each play coroutine.
    /// </summary>
    private bool m_bScriptEnd;
    /// <summary>
    /// Enumerator returned by ScriptPlayer.Play; null until LoadScript and again after Clear, and
    /// the play coroutines do nothing while it is null.
    /// </summary>
    private IEnumerator m_coScript;
    private ScriptPlayer m_scriptPlayer;

    private TutorialNavi m_navi;
    private TutorialBoard m_board;

    /// <summary>
    /// Listener arguments are this instance, the local cut count after the increment, and the cut
    /// number just played.
    /// </summary>
    private class OnCutEndEvent : UnityEvent<TutorialScript, int, int> { }
    private OnCutEndEvent m_onCutEndEvent = new OnCutEndEvent();

    /// <summary>
    /// The first call loads and instantiates the prefab, initializes it and marks it
    /// DontDestroyOnLoad so it survives scene loads; later calls return the cached component.
    /// </summary>
    public static TutorialScript GetInstance()
    {
        if (m_sInstance == null)
        {
            // The prefab must carry a TutorialScript component, or the next lines have nothing to
            // initialize.
            var prefab = AbUtil.CreateResourceDefault<GameObject>(TutrialScriptPrefab);
            var instance = Instantiate<GameObject>(prefab);
            m_sInstance = instance.GetComponent<TutorialScript>();
            m_sInstance.Initialize();
            DontDestroyOnLoad(instance);
        }
        return m_sInstance;
    }

    /// <summary>
    /// Destroys the singleton's GameObject, and does nothing if GetInstance was never called.
    /// </summary>
    public static void DestroyInstance()
    {
        if (m_sInstance == null)
        {
            return;
        }
        Destroy(m_sInstance.gameObject);
    }

    /// <summary>
    /// Clear runs first so a repeated Initialize destroys the previous navi and board and drops the
    /// old player and listener before new ones are made.
    /// </summary>
    public void Initialize()
    {
        Clear();

        m_scriptPlayer = new ScriptPlayer();
        // AddScriptFunctions is passed in so that every command name used in the tutorial scripts
        // is registered with the player's interpreter.
        m_scriptPlayer.Init(AddScriptFunctions);

        GameObject go_navi = Instantiate<GameObject>(m_prefabTutorialNavi.gameObject);
        // Passing false keeps the prefab's local position, rotation and scale under this object.
        go_navi.transform.SetParent(transform, false);
        m_navi = go_navi.GetComponent<TutorialNavi>();
        m_navi.Initialize();

        GameObject b_instance = Instantiate<GameObject>(m_prefabTutorialBoard.gameObject);
        b_instance.transform.SetParent(transform, false);
        m_board = b_instance.GetComponent<TutorialBoard>();
        m_board.Initialize();
    }

    private void Awake()
    {
        // Voice data loaded here is what the play coroutines wait on before stepping the script;
        // OnDestroy removes it again.
        SoundPlayer.LoadMetisVoice();
    }

    private void OnDestroy()
    {
        SoundPlayer.RemoveVoice(SoundPlayer.CharaId.metis);
    }

    /// <summary>
    /// Resets the instance to its pre-Initialize state: stops coroutines started on this behaviour,
    /// empties the cut counters and the listener, and destroys the navi and board. The player is
    /// left null, so LoadScript needs Initialize to run again, and SetPause and IsPause become
    /// no-ops.
    /// </summary>
    public void Clear()
    {
        StopAllCoroutines();

        m_scriptPlayer = null;
        m_coScript = null;
        m_onCutEndEvent.RemoveAllListeners();

        m_localCutCount = 0;
        m_globalCutNo = 0;

        m_bScriptEnd = false;

        if (m_navi != null)
        {
            Destroy(m_navi.gameObject);
            m_navi = null;
        }
        if (m_board != null)
        {
            Destroy(m_board.gameObject);
            m_board = null;
        }
    }

    public int GetLocalCutCount()
    {
        return m_localCutCount;
    }

    public int GetGlobalCutNo()
    {
        return m_globalCutNo;
    }

    /// <summary>
    /// Replaces any earlier listener, so only one cut-end callback is active at a time.
    /// </summary>
    public void SetCutEndEvent(UnityAction<TutorialScript, int, int> _onCutEnd)
    {
        m_onCutEndEvent.RemoveAllListeners();
        m_onCutEndEvent.AddListener(_onCutEnd);
    }

    public void LoadScript(string _scriptFile)
    {
        m_bScriptEnd = false;
        // The enumerator is stored rather than run; the script advances only when CoPlayCutOne or
        // CoPlayCutAll calls MoveNext.
        m_coScript = m_scriptPlayer.Play(_scriptFile, ScriptPlayer.ScriptSource.AssetBundle);
    }

    public bool IsLoadedScript()
    {
        return !(m_coScript == null);
    }

    /// <summary>
    /// Advances the script one step per frame until a cut completes or the script ends. Example:
    /// with m_localCutCount at 2 on entry, a step that finishes a cut raises it to 3 through
    /// CoPlayCut, and the check after that step exits the loop. If no script is loaded it returns
    /// at once.
    /// </summary>
    public IEnumerator CoPlayCutOne()
    {
        if (m_coScript == null)
        {
            yield break;
        }

        // The script does not advance until the character voice data has finished loading.
        yield return new WaitWhile(() => { return SoundPlayer.IsVoiceLoading(SoundPlayer.CharaId.metis); });

        m_bScriptEnd = false;
        int prevCutCount = m_localCutCount;

        while (true)
        {
            // At the end of the script the flag is set and the board and navi are initialized
            // again, returning them to their starting state for the next script.
            if (!m_coScript.MoveNext())
            {
                m_bScriptEnd = true;
                m_board.Initialize();
                m_navi.Initialize();
                break;
            }

            // カウントアップでコルーチン抜ける
            if (prevCutCount != m_localCutCount)
            {
                break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Advances the script one step per frame, ignoring cut boundaries, until the enumerator is
    /// exhausted, then resets the board and navi the same way as CoPlayCutOne and waits one more
    /// frame.
    /// </summary>
    public IEnumerator CoPlayCutAll()
    {
        if (m_coScript == null)
        {
            yield break;
        }

        yield return new WaitWhile(() => { return SoundPlayer.IsVoiceLoading(SoundPlayer.CharaId.metis); });

        m_bScriptEnd = false;
        while (m_coScript.MoveNext())
        {
            yield return null;
        }
        m_bScriptEnd = true;
        m_board.Initialize();
        m_navi.Initialize();

        yield return null;
    }

    public bool IsSciptEnd()
    {
        return m_bScriptEnd;
    }

    public void SetPause(bool _bPause)
    {
        if (m_scriptPlayer == null)
        {
            // このスクリプトからの再生でないとため
            return;
        }
        m_scriptPlayer.SetPause(_bPause);
    }

    public bool IsPause()
    {
        if (m_scriptPlayer == null)
        {
            // このスクリプトからの再生でないとため
            return false;
        }

        return m_scriptPlayer.IsPause();
    }

    /// パーサーに追加関数を追加
    private void AddScriptFunctions(Interpreter interpreter)
    {
        var functions = interpreter.parser.functions;
        functions.AddFunction("全表示", new SetVisibleAllCommand() { body = this });
        functions.AddFunction("メティス表示", new SetMetisVisibleCommand() { body = this });
        functions.AddFunction("カット表示", new SetCutVisibleCommand() { body = this });
        functions.AddFunction("メティスモーション", new SetMetisMotionCommand() { body = this });
        functions.AddFunction("メッセージ", new PlayMessageCommand() { body = this });
        functions.AddFunction("メッセージ表示", new SetMessageVisible() { body = this });
        functions.AddFunction("カット再生", new PlayCutCommand() { body = this });
        functions.AddFunction("ボイス再生", new PlayVoiceCommand() { body = this });
        functions.AddFunction("SE再生", new PlaySeCommand() { body = this });
        functions.AddFunction("ナビ表示位置", new SetDispPosCommand() { body = this });
        functions.AddFunction("ポップアップ画像設定", new SetPopupImageCommand() { body = this });
        functions.AddFunction("ポップアップ画像表示", new SetPopupImageVisibleCommand() { body = this });

        functions.AddFunction("待機", new WaitCommand() { body = this });
        functions.AddFunction("タッチ待機", new WaitTouchCommand() { body = this });
    }

    /// カットを再生
    private void PlayCut(int _cutNo, TutorialBoard.CutTapMode _tapMode)
    {
        // PlayCut, WaitTouch and WaitTime only create the coroutine and hand it to the player;
        // they do not run it here.
        m_scriptPlayer.SetWaitOuterFunc(CoPlayCut(_cutNo, _tapMode));
    }

    /// タッチ待機イベント
    private void WaitTouch()
    {
        m_scriptPlayer.SetWaitOuterFunc(CoWaitTouch());
    }

    /// 時間待機イベント
    private void WaitTime(float _time)
    {
        m_scriptPlayer.SetWaitOuterFunc(CoWaitTime(_time));
    }

    /// <summary>
    /// /メッセージ待機
    /// </summary>
    private IEnumerator CoWaitMessage()
    {
        while (true)
        {
            // A tap is any frame in which QMAInput reports one or more taps.
            bool bTapped = 0 < QMAInput.GetTapCount();

            //エンドではないがタップされたらスキップする
            if (!m_navi.IsEndMessage())
            {
                if (bTapped)
                {
                    m_navi.SkipMessage();
                }
            }
            //タップされていたら抜ける
            else
            {
                if (bTapped)
                {
                    break;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// タッチ待機
    /// </summary>
    private IEnumerator CoWaitTouch()
    {
        while (QMAInput.GetTapCount() == 0)
        {
            yield return null;
        }
    }

    /// <summary>
    /// 時間待機
    /// </summary>
    private IEnumerator CoWaitTime(float _time)
    {
        float count = 0f;
        while (count < _time)
        {
            count += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// カット再生
    /// </summary>
    private IEnumerator CoPlayCut(int _cutNo, TutorialBoard.CutTapMode _tapMode)
    {
        if (_tapMode == TutorialBoard.CutTapMode.Tap || _tapMode == TutorialBoard.CutTapMode.LongTap)
        {
            m_navi.SetMessageBoxFingerVisible(false);
        }

        bool bCutPlayEnd = false;
        m_board.PlayCut(_cutNo, _tapMode, () =>
        {
            bCutPlayEnd = true;
        });

        while (!bCutPlayEnd)
        {
            yield return null;
        }

        m_globalCutNo = _cutNo;
        // The count is raised before the event fires, so the listener sees the new count, and this
        // change is what stops CoPlayCutOne.
        ++m_localCutCount;

        m_onCutEndEvent.Invoke(this, m_localCutCount, _cutNo);

        m_navi.SetMessageBoxFingerVisible(true);
    }

    #region スクリプトコマンド定義

    /// <summary>
    /// Base for all script commands; body is the TutorialScript set in AddScriptFunctions.
    /// </summary>
    public class TutorialCommandParser : ParserFunction
    {
        public TutorialScript body { get; set; }
    }

    /// 可視状態を設定
    public class SetVisibleAllCommand : TutorialCommandParser
    {
        /// <summary>
        /// Every command here returns an empty Result and does nothing when the argument count is
        /// wrong. bool.Parse accepts true or false in any letter case and throws FormatException on
        /// other text.
        /// </summary>
        protected override Result Evaluate(Parser parser, string data, ref int from)
        {
            List<string> args = QScript.Utils.GetFunctionArgs(parser, data, ref from);
            if (args.Count != 1)
            {
                return new Result();
            }

            bool bVisible = bool.Parse(args[0].ToString());

            body.m_navi.SetMetisVisible(bVisible);
            body.m_navi.SetMessageBoxVisible(bVisible);
            body.m_board.SetVisible(bVisible);

            return new Result();
        }
    }

    /// ボードの可視状態を設定
    public class SetCutVisibleCommand : TutorialCommandParser
    {
        protected override Result Evaluate(Parser parser, string data, ref int from)
        {
            List<string> args = QScript.Utils.GetFunctionArgs(parser, data, ref from);
            if (args.Count != 1)
            {
                return new Result();
            }

            bool bVisible = bool.Parse(args[0].ToString());
            body.m_board.SetVisible(bVisible);

            return new Result();
        }
    }

    /// ナビの可視状態を設定
    public class SetMetisVisibleCommand : TutorialCommandParser
    {
        protected override Result Evaluate(Parser parser, string data, ref int from)
        {
            List<string> args = QScript.Utils.GetFunctionArgs(parser, data, ref from);
            if (args.Count != 1)
            {
                return new Result();
            }

            bool bVisible = bool.Parse(args[0].ToString());
            body.m_navi.SetMetisVisible(bVisible);

            return new Result();
        }
    }

    /// ナビのモーションを設定
    public class SetMetisMotionCommand : TutorialCommandParser
    {
        /// <summary>
        /// One argument plays the motion with Face.None. Two arguments also parse the second as a
        /// MetisModel.Face name; Enum.Parse is case-sensitive and throws ArgumentException for
        /// unknown names.
        /// </summary>
        protected override Result Evaluate(Parser parser, string data, ref int from)
        {
            List<string> args = QScript.Utils.GetFunctionArgs(parser, data, ref from);
            int num = args.Count;
            if (num != 1 && num != 2)
            {
                return new Result();
            }

            string strMotion = args[0].ToString();

            if (num == 1)
            {
                body.m_navi.SetMetisMotion(strMotion, MetisModel.Face.None);
            }
            else if(num == 2) 
            {
                MetisModel.Face faceType = (MetisModel.Face)System.Enum.Parse(typeof(MetisModel.Face), args[1].ToString());
                body.m_navi.SetMetisMotion(strMotion, faceType);
            }
            return new Result();
        }
    }

    /// ポップアップ画像の可視を設定
    public class SetPopupImageVisibleCommand : TutorialCommandParser
    {
        protected override Result Evaluate(Parser parser, string data, ref int from)
        {
            List<string> args = QScript.Utils.GetFunctionArgs(parser, data, ref from);
            if (args.Count != 1)
            {
                return new Result();
            }

            bool bVisible = bool.Parse(args[0].ToString());
            body.m_navi.SetEnablePopupImage(bVisible);

            return new Result();
        }
    }

    /// ポップアップ画像を設定
    public class SetPopupImageCommand : TutorialCommandParser
    {
        protected override Result Evaluate(Parser parser, string data, ref int from)
        {
            List<string> args = QScript.Utils.GetFunctionArgs(parser, data, ref from);
            if (args.Count != 1)
            {
                return new Result();
            }

            string strFile = args[0].ToString();

            // On a load failure the error is logged and the navi keeps whatever popup image it had
            // before.
            var sprite = AbUtil.CreateResourceDefault<Sprite>(strFile);
            if (sprite != null)
            {
                body.m_navi.SetPopupImage(sprite);
            }
            else
            {
                Debug.LogError("Failed to load image " + strFile);
            }

            return new Result();
        }
    }

    /// カット再生
    public class PlayCutCommand : TutorialCommandParser
    {
        /// <summary>
        /// Arguments are a cut number, a wait-for-tap flag and an optional long-tap flag, and
        /// anything beyond the third is ignored. False gives None; true with the long-tap flag
        /// false or absent gives Tap; true with true gives LongTap. Example: arguments 3, true,
        /// true play cut 3 in LongTap mode. The long-tap flag is ignored when the wait flag is
        /// false.
        /// </summary>
        protected override Result Evaluate(Parser parser, string data, ref int from)
        {
            List<string> args = QScript.Utils.GetFunctionArgs(parser, data, ref from);
            int num = args.Count;
            if (num < 2)
            {
                return new Result();
            }

            int cutNo = int.Parse(args[0].ToString());
            bool bWaitTap = bool.Parse(args[1].ToString());
            bool bLongTap = false;
            if (3 <= num)
            {
                bLongTap = bool.Parse(args[2].ToString());
            }

            TutorialBoard.CutTapMode tapMode = TutorialBoard.CutTapMode.None;
            if (bWaitTap)
            {
                if (bLongTap)
                {
                    tapMode = TutorialBoard.CutTapMode.LongTap;
                }
                else
                {
                    tapMode = TutorialBoard.CutTapMode.Tap;
                }
            }

            body.PlayCut(cutNo, tapMode);

            return new Result();
        }
    }

    /// SE再生
    public class PlaySeCommand : TutorialCommandParser
    {
        protected override Result Evaluate(Parser parser, string data, ref int from)
        {
            List<string> args = QScript.Utils.GetFunctionArgs(parser, data, ref from);
            if (args.Count != 1)
            {
                return new Result();
            }

            string strFile = args[0].ToString();

            SoundPlayer.PlaySe(strFile);

            return new Result();
        }
    }

    /// ボイス再生
    public class PlayVoiceCommand : TutorialCommandParser
    {
        protected override Result Evaluate(Parser parser, string data, ref int from)
        {
            List<string> args = QScript.Utils.GetFunctionArgs(parser, data, ref from);
            if (args.Count != 1)
            {
                return new Result();
            }

            string strFile = args[0].ToString();

            SoundPlayer.PlayVoice(strFile);

            return new Result();
        }
    }

    /// 待機（秒）
    public class WaitCommand : TutorialCommandParser
    {
        protected override Result Evaluate(Parser parser, string data, ref int from)
        {
            List<string> args = QScript.Utils.GetFunctionArgs(parser, data, ref from);
            if (args.Count != 1)
            {
                return new Result();
            }

            // InvariantCulture makes a value such as 1.5 parse the same whatever the device locale
            // is.
            float time = float.Parse(args[0].ToString(), CultureInfo.InvariantCulture);
            body.WaitTime(time);

            return new Result();
        }
    }

    /// タッチ待機
    public class WaitTouchCommand : TutorialCommandParser
    {
        protected override Result Evaluate(Parser parser, string data, ref int from)
        {
            // The arguments are read but not used, so any argument count is accepted.
            List<string> args = QScript.Utils.GetFunctionArgs(parser, data, ref from);
            body.WaitTouch();

            return new Result();
        }
    }

    /// ナビ表示位置
    public class SetDispPosCommand : TutorialCommandParser
    {
        protected override Result Evaluate(Parser parser, string data, ref int from)
        {
            List<string> args = QScript.Utils.GetFunctionArgs(parser, data, ref from);
            if (args.Count != 1)
            {
                return new Result();
            }

            string strPos = args[0].ToString();

            // Only the three listed position strings are recognised; any other string leaves the
            // navi position unchanged.
            switch (strPos)
            {
                case "上":
                    body.m_navi.SetDispPos(TutorialNavi.DispPos.Top);
                    break;
                case "中":
                    body.m_navi.SetDispPos(TutorialNavi.DispPos.Center);
                    break;
                case "下":
                    body.m_navi.SetDispPos(TutorialNavi.DispPos.Bottom);
                    break;
            }

            return new Result();
        }
    }

    /// <summary>
    /// メッセージ再生
    /// </summary>
    public class PlayMessageCommand : TutorialCommandParser
    {
        /// <summary>
        /// Requires exactly four arguments: the message text, the balloon type name, the text size
        /// name and a flag. The text goes through QMCRichTextParse, and the two names are looked up
        /// in the serialized enum assets. When the flag is true, CoWaitMessage is handed to the
        /// player; when it is false, no wait coroutine is registered.
        /// </summary>
        protected override Result Evaluate(Parser parser, string data, ref int from)
        {
            List<string> args = QScript.Utils.GetFunctionArgs(parser, data, ref from);
            if (args.Count != 4)
            {
                return new Result();
            }

            string message = args[0].ToString();
            message = StringUtil.QMCRichTextParse(message);

            BaloonType eBalloonType = body.m_enumDataBaloonType.Find<BaloonType>(args[1].ToString());
            TextSize eTextSize = body.m_enumDataTextSize.Find<TextSize>(args[2].ToString());

            bool bNext = bool.Parse(args[3].ToString());

            body.m_navi.PlayMessage(eBalloonType, eTextSize, message);

            body.m_navi.SkipMessage();

            if (bNext)
            {
                body.m_scriptPlayer.SetWaitOuterFunc(body.CoWaitMessage());
            }
            return new Result();
        }
    }

    /// <summary>
    /// メッセージの可視を設定
    /// </summary>
    public class SetMessageVisible : TutorialCommandParser
    {
        protected override Result Evaluate(Parser parser, string data, ref int from)
        {
            List<string> args = QScript.Utils.GetFunctionArgs(parser, data, ref from);
            if (args.Count != 1)
            {
                return new Result();
            }

            bool bVisible = bool.Parse(args[0].ToString());
            body.m_navi.SetMessageBoxVisible(bVisible);

            return new Result();
        }
    }

    #endregion
}
