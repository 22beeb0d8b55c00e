/*
 * Loads script text from the asset bundle or the file system and runs it through an Interpreter as
 * a coroutine. It supports pausing, restarting from a line, stopping, and nested scripts. Init
 * must come before Play. It stores a callback that registers commands on each new interpreter.
 * Play advances the main coroutine once per frame. That coroutine loads the text, builds the
 * interpreter, adds the commands and the macro command, skips to the start line, and steps the
 * interpreter unless the player is paused or an outer wait coroutine is pending.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace QScript
{
	//--------------------------------------------------------
	/// <summary>
	/// スクリプトプレーヤー
	/// </summary>
	public class ScriptPlayer
	{
		public enum ScriptSource
		{
			AssetBundle,
			FileSystem,
		};

		/// <summary>
		/// Set when a script loads and cleared when it finishes, so null means nothing is running.
		/// </summary>
		private Interpreter m_interpreter = null;
		public Interpreter interpreter
		{
			get { return m_interpreter; }
		}
		private string m_filePath;
		ScriptSource m_scriptSource;
		ScriptPlayer m_childPlayer;
		UnityEngine.Events.UnityAction<Interpreter> m_actionFunctionSet;
		/// <summary>
		/// While set, this is stepped once per frame in place of the interpreter.
		/// </summary>
		IEnumerator m_wait_coroutine;
        /// <summary>
        /// Line to skip to on the next load; it is reset to 0 once used.
        /// </summary>
        private int m_startLine;
        private bool m_bPause = false;
        private IEnumerator m_coMain = null;

		public void Init (UnityEngine.Events.UnityAction<Interpreter> addFunctionFunc)
		{
            m_startLine = 0;
            m_coMain = null;

            m_filePath = null;
			m_childPlayer = null;
			m_wait_coroutine = null;
			m_scriptSource = ScriptSource.AssetBundle;
            m_actionFunctionSet = addFunctionFunc;
        }

        /// <summary>
        /// Acts only while a script is running. Because Play's loop reads m_coMain on every step,
        /// swapping in a fresh PlayInner restarts the same file from the given line on the next
        /// frame. The current child and any pending wait are dropped.
        /// </summary>
        public void RePlay(int line)
        {
            if( null == m_interpreter )
            {
                return;
            }
            if( null == m_coMain )
            {
                return;
            }

            m_startLine = line;
            m_childPlayer = null;
            m_wait_coroutine = null;
            m_coMain = PlayInner(m_filePath, m_scriptSource);
        }

        public void SetPause(bool _bPause)
        {
            m_bPause = _bPause;
        }
        public bool IsPause()
        {
            return m_bPause;
        }

        /// <summary>
        /// Returns 0 when no script is loaded.
        /// </summary>
        public int GetCurrentLine()
        {
            if (null == m_interpreter)
            {
                return 0;
            }
            return m_interpreter.GetCuurentLine();
        }

        /// <summary>
        /// スクリプトを再生する
        /// </summary>
        /// <param name="scriptFilePath">スクリプトのパス</param>
        /// <param name="scriptSource">スクリプトソースの種類</param>
        /// <returns></returns>
        public IEnumerator Play( string scriptFilePath, ScriptSource scriptSource = ScriptSource.AssetBundle )
		{
            // The field is read again each frame, so RePlay's replacement or End's null takes
            // effect on the next step.
            m_coMain = PlayInner(scriptFilePath, scriptSource);
            while (null != m_coMain)
            {
                if (m_coMain.MoveNext() == false)
                {
                    m_coMain = null;            // 念のため
                }
                yield return null;
            }
        }

        public void End()
        {
            m_coMain = null;
        }

        private IEnumerator PlayInner(string scriptFilePath, ScriptSource scriptSource = ScriptSource.AssetBundle)
        {
            // Recorded first, so that RePlay and nested scripts can reuse the path and the source.
            m_filePath = scriptFilePath;
			m_scriptSource = scriptSource;

            // ファイル取得
			string scriptText = string.Empty;
			if (scriptSource == ScriptSource.AssetBundle)
			{
				TextAsset ta = AbUtil.CreateResourceDefault <TextAsset>( scriptFilePath );
                if (null == ta)
                {
                    Debug.LogErrorFormat("{0} : の読み込みに失敗", scriptFilePath);
                    // Returns without building an interpreter, so nothing runs.
                    yield break;
                }
                scriptText = ta.text;
            }
            else
            {
                // File.OpenText reads the text as UTF-8.
                var sr = File.OpenText(scriptFilePath);
				scriptText = sr.ReadToEnd();
				sr.Close();
            }
            if (scriptText == null || scriptText.Length == 0)
            {
                Debug.LogErrorFormat("{0} : のファイルが null もしくは 空ファイル", scriptFilePath);
                yield break;
            }

            Debug.LogFormat("スクリプト再生 : {0}", scriptFilePath);

            m_interpreter = new Interpreter();
            m_interpreter.Init();

            m_interpreter.LoadScript(scriptText);

            if (null != m_actionFunctionSet)
            {
                // The callback runs on every new interpreter, including after RePlay and for child
                // players, and before the macro command is added.
                m_actionFunctionSet(m_interpreter);
			}

			// マクロ設定
			ParserFunctionManager funcMan = m_interpreter.parser.functions;
			funcMan.AddFunction("マクロ実行", new MacroFunction(this));

            // For example, RePlay(12) leads to Skip(12); the value then goes back to 0, so a later
            // load starts from the top.
            if (0 < m_startLine)
            {
                m_interpreter.Skip(m_startLine);
                m_startLine = 0;
            }

            // 実行
            var coInterpreter = m_interpreter.ProcessByCoroutine(scriptText);
            // Each frame, pause comes first, then a pending wait coroutine. Otherwise the
            // interpreter is stepped repeatedly within the same frame with no yield, until it sets
            // a wait, is paused, or ends.
            while (true)
            {
                if( m_bPause )
                {
                    yield return null;
                }
				else if( m_wait_coroutine != null )
				{
					if (m_wait_coroutine.MoveNext() == false)
					{
						m_wait_coroutine = null;
					}
					yield return null;
				}
				else if (coInterpreter.MoveNext() == false)
				{
					break;
				}
			}

			// Cleared on a normal end, so GetCurrentLine returns 0 and RePlay does nothing
			// afterwards.
			m_interpreter = null;
        }

		public void SetWaitOuterFunc( IEnumerator coroutine )
		{
			// The request is forwarded down the chain of children, so it reaches the innermost
			// player, the one whose interpreter is stepping.
			if (m_childPlayer != null)
			{
				m_childPlayer.SetWaitOuterFunc(coroutine);
			}
			else
			{
				m_wait_coroutine = coroutine;
			}
		}

		public void PrintFunc(string text)
		{
			Debug.Log(text);
        }

		/// <summary>
		/// 入れ子スクリプト実行
		/// </summary>
		internal void PlayInnerScript( string scriptFilePath )
		{
			// The parent's loop now steps CoPlayInnerScript as its wait, which halts the parent's
			// interpreter until the child finishes.
			SetWaitOuterFunc( CoPlayInnerScript( scriptFilePath ) );
        }

		/// <summary>
		/// 入れ子スクリプト実行
		/// </summary>
		private IEnumerator CoPlayInnerScript( string scriptFilePath )
		{
			m_childPlayer = new ScriptPlayer();
			m_childPlayer.Init(m_actionFunctionSet);
			// For example, a parent at "s/ch1/main.txt" with the title "sub" gives
			// "s/ch1/sub.txt", read from the same kind of source.
			string childFilePath = System.IO.Path.GetDirectoryName(m_filePath) + "/" + scriptFilePath + ".txt";
			IEnumerator coroutine = m_childPlayer.Play(childFilePath, m_scriptSource);
			while (coroutine != null)
			{
				if (coroutine.MoveNext() == false)
				{
					coroutine = null;
				}
				yield return null;
			}
			// Cleared, so later waits go back to this player.
			m_childPlayer = null;
		}
	}
	
}	// namespace QScript
