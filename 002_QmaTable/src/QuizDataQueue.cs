/*
 * Hands out quiz XML nodes for a (difficulty, genre) pair from an in-memory cache and fetches more
 * from the server when the cache runs dry. CoGetQuiz is the entry point. It reads the cache, calls
 * CoEnqueueQuiz to append a batch when needed, and may switch to the genre most recently filled.
 * Every server fetch goes through the private CoGetQuiz. That method picks the socket path or the
 * callback-based path on each attempt, and keeps trying until nodes arrive or it triggers a
 * reboot. Two calls skip the cache: CoGetUnisonQuiz and CoGetTargetQuiz.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using static Master;

/// <summary>
/// クイズデータキュー.
/// </summary>
public class QuizDataQueue
{
    /// <summary>
    /// Selects the transport. When this is non-null and its event router reports an open socket,
    /// requests go over the socket; otherwise they use the callback-based request.
    /// </summary>
    private QmaWsGameControl m_WsGameControl;
    /// <summary>
    /// For each (difficulty, genre) pair, holds the nodes fetched so far and a read cursor. Lists
    /// only grow, and once a list holds LIMIT_QUIZ or more nodes its cursor wraps instead of
    /// fetching more.
    /// </summary>
    private Dictionary<Qma.Tuple<uint, QmaEnums.QuizGenre>, QuizDataList> m_QuizCache;
    /// <summary>
    /// Genre of the last CoEnqueueQuiz call that added at least one node. CoGetQuiz switches to it
    /// when the key it is reading has nothing left to hand out.
    /// </summary>
    private QmaEnums.QuizGenre m_LastEnqueueGenre;
    private bool m_IsComm;
    public QuizDataQueue(QmaWsGameControl wsGameControl)
    {
        m_WsGameControl = wsGameControl;
        m_QuizCache = new Dictionary<Qma.Tuple<uint, QmaEnums.QuizGenre>, QuizDataList>();
    }


    /// <summary>
    /// True when the latest CoGetQuiz call fetched from the server instead of serving only from the
    /// cache. It is reset at the start of every call.
    /// </summary>
    public bool isLastComm
    {
        get
        {
            return m_IsComm;
        }
    }
        
    /// <summary>
    /// クイズをキューから取得する.
    /// </summary>
    public IEnumerator CoGetQuiz(uint difficulty, QmaEnums.QuizGenre genre, CoroutineOutParameter<XmlNode> outParam)
    {
        // Reset the output too, so the loop below can use a non-null output as its only exit
        // condition.
        m_IsComm = false;
        
        outParam.output = null;

        QmaEnums.QuizGenre pickGenre = genre == QmaEnums.QuizGenre.Nongenre ? genre : genre;

        // ジャンルが見つからなかったらフォールバック
        while (true)
        {
            // Look up or create the entry for the current key, so an empty list exists even before
            // the first fetch.
            Qma.Tuple<uint, QmaEnums.QuizGenre> key = new Qma.Tuple<uint, QmaEnums.QuizGenre>(difficulty, pickGenre);
            QuizDataList queue = null;
            if (m_QuizCache.ContainsKey(key))
            {
                queue = m_QuizCache[key];
            }
            else
            {
                queue = new QuizDataList();
                m_QuizCache.Add(key, queue);
            }

            // Cursor at the end. With 30 or more cached nodes, rewind and replay from the start;
            // below that, fetch another batch. Example: 10 cached and cur 10 gives a fetch of 10
            // more, the list becomes 20, and node 10 is returned.
            if (queue.cur == queue.list.Count)
            {
                if (queue.list.Count >= LIMIT_QUIZ)
                {
                    queue.cur = 0;
                }
                else
                {
                    // The nested fetch does not finish until nodes have arrived, because the
                    // request loop retries until it succeeds or reboots the game.
                    yield return CoEnqueueQuiz(genre, difficulty);
                    m_IsComm = true;
                }
            }

            if (queue.cur < queue.list.Count)
            {
                outParam.output = queue.list[(int)queue.cur];
                ++queue.cur;
            }
            else
            {
                // Nothing to hand out for the current key, so the next pass looks up the genre
                // most recently filled by an enqueue.
                pickGenre = m_LastEnqueueGenre;
            }

            if (outParam.output != null)
            {
                break;
            }
        }
    }

    /// <summary>
    /// クイズをキューに追加する.
    /// </summary>
    public IEnumerator CoEnqueueQuiz(QmaEnums.QuizGenre genre, uint difficulty)
    {
        // Batch size is 10 normally and 15 when difficulty exceeds 10000.
        uint numQueueQuiz = NUM_GET_API;
        if (difficulty > 10000u) {
            numQueueQuiz = NUM_GET_API_EVENT;
        }

        GameRequest.QuizData qdata = new GameRequest.QuizData();
        // Retries internally until at least one node arrives or the game reboots, so the loop
        // below normally has nodes to add.
        yield return CoGetQuiz(qdata, genre, difficulty, numQueueQuiz);

        // Each node is appended under (difficulty, genre) and that genre is recorded as last
        // enqueued. If zero nodes arrive, neither changes.
        for (int i = 0; i < qdata.quizNodeList.Count; ++i) 
        {
            Qma.Tuple<uint, QmaEnums.QuizGenre> key = new Qma.Tuple<uint, QmaEnums.QuizGenre>(difficulty, genre);
            QuizDataList queue;
            if (m_QuizCache.ContainsKey(key)) {
                queue = m_QuizCache[key];
            } else {
                queue = new QuizDataList();
                m_QuizCache.Add(key, queue);
            }
            queue.list.Add(qdata.quizNodeList[i]);

            m_LastEnqueueGenre = genre;
        }
    }

    /// <summary>
    /// Fetches a single Nongenre quiz straight from the server, bypassing the cache. Reading node 0
    /// relies on the request loop not returning until the list is non-empty.
    /// </summary>
    public IEnumerator CoGetUnisonQuiz(uint difficulty, CoroutineOutParameter<XmlNode> outParam)
    {
        outParam.output = null;

        uint numQueueQuiz = 1u;

        numQueueQuiz = 1u;

        GameRequest.QuizData qdata = new GameRequest.QuizData();
        yield return CoGetQuiz(qdata, QmaEnums.QuizGenre.Nongenre, difficulty, numQueueQuiz);

        outParam.output = qdata.quizNodeList[0];
    }

    /// <summary>
    /// Repeats the request until qdata holds nodes, counting down from 5 on each pass. If the fifth
    /// pass still returns nothing, it shows a dialog with the genre and difficulty, requests a
    /// reboot once the dialog closes, then yields forever so the caller never resumes.
    /// </summary>
    private IEnumerator CoGetQuiz(GameRequest.QuizData qdata, QmaEnums.QuizGenre genre, uint difficulty, uint numQueueQuiz)
    {
        int retryCount = 5;

        do
        {
            // The transport is chosen again on every attempt, so a socket that closes between
            // attempts falls back to the callback request.
            if (m_WsGameControl != null && m_WsGameControl.channel.eventRouter.isSocketOpen)
            {
                yield return CoGetQuizWs(qdata, genre, difficulty, numQueueQuiz);
            }
            else
            {
                yield return CoGetQuizApi(qdata, genre, difficulty, numQueueQuiz);
            }

            // 通信に失敗したら「再起動」ダイアログを表示する
            if (retryCount > 0)
            {
                --retryCount;
                if (retryCount == 0 && qdata.quizNodeList.Count == 0)
                {
                    Dialog dlg = Dialog.Create(null);
                    dlg.SetMessage("【QIZ-001-" + (int)genre + "-" + difficulty + "】\n通信に失敗しました\n再起動します");
                    dlg.AddButtonSetOK(()=> { return; });

                    yield return new WaitWhile(() => { return dlg != null; });
                    RootScene.RebootRequest( false, false, false );
                    while (true)
                    {
                        yield return null;
                    }
                }
            }
        } while (qdata.quizNodeList.Count == 0);
    }

    /// <summary>
    /// Socket request, shown with the loading overlay under the "GetQuiz" key. On error it leaves
    /// qdata untouched and waits 3 seconds, so the caller's loop sees an empty list and tries
    /// again.
    /// </summary>
    private IEnumerator CoGetQuizWs(GameRequest.QuizData qdata, QmaEnums.QuizGenre genre, uint difficulty, uint numQueueQuiz)
    {
        SingletonBehaviour<Loading>.Instance.SetText(Master.StringAccessor.Get("LOADING_MESSAGE_WAIT_COMMUNICATION"));
        SingletonBehaviour<Loading>.Instance.Show("GetQuiz", true);

        ScreenInfo.SetActiveGuardFilter(false);

        using (QmaWsCallControl callControl = new QmaWsCallControl(m_WsGameControl.channel.eventRouter.connection))
        {
            yield return callControl.Call("quiz.GetQuiz", GameRequest.Quiz.MakeParamGetQuiz(genre, difficulty, numQueueQuiz));

            if (!callControl.isError)
            {
                qdata.Parse(callControl.result.result);
            }
            else
            {
                SingletonBehaviour<Loading>.Instance.SetText(Master.StringAccessor.Get("LOADING_MESSAGE_WAIT_COMMUNICATION"));
                yield return new WaitForSeconds(3f);
            }
        }

        SingletonBehaviour<Loading>.Instance.Hide("GetQuiz", true);
    }

    /// <summary>
    /// Callback request. It waits until the callback marks the exchange finished, then parses the
    /// "result" entry if present. Without that entry qdata stays empty and the attempt counts as a
    /// failure.
    /// </summary>
    private IEnumerator CoGetQuizApi(GameRequest.QuizData qdata, QmaEnums.QuizGenre genre, uint difficulty, uint numQueueQuiz)
    {
        ResponseCallback cbGetQuiz = new ResponseCallback();
        GameRequest.Quiz.GetQuiz(
            genre,
            difficulty,
            numQueueQuiz,
            new RequestDelegate(cbGetQuiz.Callback),
            null,
            new RequestDelegate(cbGetQuiz.CloseCallback)
        );

        
        yield return new WaitWhile(()=>
        {
            if (m_WsGameControl != null)
            {
                // Applied again on every frame of the wait, but only when a game connection object
                // exists.
                ScreenInfo.SetActiveGuardFilter(false);
            }
            return cbGetQuiz.isFinish == false; 
        });


        if (cbGetQuiz.response.Response.ContainsKey((System.Object)"result"))
        {
            qdata.Parse(cbGetQuiz.response.Response[ ((System.Object)"result")]);
        }
    }




    /// <summary>
    /// 指定したクイズを取得する.
    /// </summary>
    public IEnumerator CoGetTargetQuiz(uint idQuiz, CoroutineOutParameter<XmlNode> outParam)
    {
        // Fetches one quiz by id, bypassing the cache. Over an open socket it tries up to 100
        // times, 3 seconds apart, showing the attempt number; if every attempt fails the output
        // stays null. Otherwise it makes one callback request and leaves the output null when the
        // response lacks "result".
        outParam.output = null;

        GameRequest.QuizData qdata = new GameRequest.QuizData();

        outParam.output = null;

        if (m_WsGameControl != null && m_WsGameControl.channel.eventRouter.isSocketOpen==true)
        {
            SingletonBehaviour<Loading>.Instance.SetText(Master.StringAccessor.Get("LOADING_MESSAGE_WAIT_COMMUNICATION"));
            SingletonBehaviour<Loading>.Instance.Show("GetQuiz", true);

            ScreenInfo.SetActiveGuardFilter(false);

            int retry = 0;

            while (retry < 100) {

                using (QmaWsCallControl callControl = new QmaWsCallControl(m_WsGameControl.channel.eventRouter.connection))
                {
                    yield return callControl.Call("quiz.GetTargetQuiz", GameRequest.Quiz.MakeParamGetTargetQuiz(idQuiz));


                    if (!callControl.isError)
                    {
                        qdata.Parse(callControl.result.result);

                        outParam.output = qdata.quizNodeList[0];
                        break;
                    }
                    else
                    {
                        SingletonBehaviour<Loading>.Instance.SetText(Master.StringAccessor.Get("LOADING_MESSAGE_WAIT_COMMUNICATION") + "(" + retry + ")");
                        yield return new WaitForSeconds(3f);

                        ++retry;
                    }

                }
            }
            SingletonBehaviour<Loading>.Instance.Hide("GetQuiz", true);
        }
        else
        {
            ResponseCallback cbGetQuiz = new ResponseCallback();
            GameRequest.Quiz.GetTargetQuiz(
                    idQuiz,
                    new RequestDelegate(cbGetQuiz.Callback),
                    null,
                    new RequestDelegate(cbGetQuiz.CloseCallback)
            );

            yield return new WaitWhile(()=>
            {
                if (m_WsGameControl != null)
                {
                    ScreenInfo.SetActiveGuardFilter(false);
                }
                return cbGetQuiz.isFinish == false;
            });


            if (cbGetQuiz.response.Response.ContainsKey((System.Object)"result"))
            {
                qdata.Parse(cbGetQuiz.response.Response[((System.Object)"result")]);
                outParam.output = qdata.quizNodeList[0];
            }
        }
    }

    //--------------------------------------------------------------------------------------------

    private class QuizDataList
    {
        /// <summary>
        /// Index of the next node to hand out. It equals list.Count when the entry is exhausted.
        /// </summary>
        public uint cur = 0;
        public List<XmlNode> list = new List<XmlNode>();
    }

    /// <summary>
    /// Batch sizes per fetch, and the cache size at which a list stops growing and starts
    /// replaying.
    /// </summary>
    private static uint NUM_GET_API = 10;
    private static uint NUM_GET_API_EVENT = 15;
    private static uint LIMIT_QUIZ = 30;
}
