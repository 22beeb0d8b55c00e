/*
 * Tracks touch and mouse input once per frame and exposes it through static accessors backed by
 * the single enabled instance. Each Update drops the entries that ended in the previous frame,
 * feeds Unity's touches (or the left mouse button when there is no touch input) into a table of
 * TouchInfo keyed by finger id, then rebuilds the per-frame touch list, the tap list and the
 * single-touch reference from that table. An ended touch therefore stays visible to callers for
 * exactly one frame before it is removed. Start rescales the EventSystem drag threshold by screen
 * dpi, and taps are ended touches that never moved past that threshold.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// インプット管理
/// </summary>
public class QMAInput : MonoBehaviour {

    public static int mouseId = -1;
    public static int invalidId = -2;

    static private QMAInput instance;

    /// <summary>
    /// One record per finger, or per mouse press under mouseId, mutated in place every frame, so a
    /// reference returned by an accessor follows later phase and position changes.
    /// </summary>
    public class TouchInfo {
        public int id;
        /// <summary>
        /// Set only when the touch begins, from Time.realtimeSinceStartup; later phases leave it
        /// unchanged.
        /// </summary>
        public float timestamp;
        public TouchPhase phase;
        public Vector2 currentPosition;
        public Vector2 beginPosition;
        /// <summary>
        /// Largest squared pixel distance from beginPosition seen so far, so it is compared with
        /// dragThresholdSq rather than dragThreshold.
        /// </summary>
        public float maxMove;
    }

    /// <summary>
    /// Keyed by fingerId (or mouseId); entries persist across frames until the Update after they
    /// end or are canceled.
    /// </summary>
    private Hashtable touchList = new Hashtable();
    /// <summary>
    /// Rebuilt from touchList at the end of each Update; the next Update walks it first to find
    /// which ended entries to drop.
    /// </summary>
    private ArrayList touchVector = new ArrayList();
    private ArrayList tapVector = new ArrayList();
    private int dragThreshold = 5;
    /// <summary>
    /// Defaults that hold only until Start reads the EventSystem threshold.
    /// </summary>
    private int dragThresholdSq = 25;
    /// <summary>
    /// The first touch that began while none was held; it stays the same object while further
    /// fingers come and go, until it ends.
    /// </summary>
    TouchInfo singleTouch;
    /// <summary>
    /// Raised by OnApplicationPause and consumed by the next Update that takes the touch branch.
    /// </summary>
    bool cancelFlag = false;

    void OnEnable()
    {
        instance = this;
        QmaMultiTouch.Initialize();
    }

    void OnDisable()
    {
        instance = null;
    }

    void Start()
    {
        if (Screen.dpi != 0.0f) {
            // Scales the threshold by dpi relative to 480 with a floor of 8, e.g. 10 at 240 dpi
            // gives 5, which is raised to 8; at 960 dpi it gives 20.
            float threshold = UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold * Screen.dpi / 480.0f;
            if (threshold < 8) {
                threshold = 8;
            }
            UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold = (int)threshold;
        }
        // With dpi reported as 0 the scaling is skipped and the EventSystem value is used as it
        // stands.
        dragThreshold = UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold;
        dragThresholdSq = dragThreshold * dragThreshold;
    }

    void Update()
    {
        float now = Time.realtimeSinceStartup;

        // 前回Upの物は取り除く
        foreach (TouchInfo info in touchVector)
        {
            // These entries ended last frame and have already been visible to callers for one full
            // frame.
            if (info.phase == TouchPhase.Ended || info.phase == TouchPhase.Canceled)
            {
                touchList.Remove(info.id);
            }
        }
        touchVector.Clear();

        // シングルタッチ情報
        if (singleTouch != null)
        {
            if (singleTouch.phase == TouchPhase.Ended || singleTouch.phase == TouchPhase.Canceled)
            {
                // Cleared the frame after it ends so a touch beginning this frame can become the
                // new single touch below.
                singleTouch = null;
            }
        }
        // The touch branch runs whenever touch is supported, so on such devices the mouse branch
        // is not used at all.
        if (Input.touchSupported || 0 < Input.touchCount)
        {
            //タッチ回数取得
            for (int i = 0; i < Input.touchCount; i++)
            {
                //タッチ状態取得
                Touch ev = Input.touches[i];
                switch (ev.phase)
                {
                    //タッチ開始
                    case TouchPhase.Began:
                        // A repeated Began for a finger already tracked is ignored, keeping the
                        // original begin position and timestamp.
                        if (!touchList.ContainsKey(ev.fingerId))
                        {
                            TouchInfo info = new TouchInfo();
                            info.id = ev.fingerId;
                            info.timestamp = now;
                            info.phase = TouchPhase.Began;
                            info.currentPosition = info.beginPosition = ev.position;
                            info.maxMove = 0;
                            touchList.Add(info.id, info);
                        }
                        break;
                    //スワイプ
                    case TouchPhase.Moved:
                    case TouchPhase.Stationary:
                    case TouchPhase.Ended:
                    case TouchPhase.Canceled:
                        TouchInfo touchInfo = (TouchInfo)touchList[ev.fingerId];
                        // Phases for a finger whose Began was never recorded are ignored.
                        if (touchInfo == null)
                        {
                            break;
                        }
                        touchInfo.phase = ev.phase;
                        touchInfo.currentPosition = ev.position;
                        Vector2 distance = new Vector2(touchInfo.beginPosition.x - touchInfo.currentPosition.x, touchInfo.beginPosition.y - touchInfo.currentPosition.y);
                        touchInfo.maxMove = Mathf.Max(Mathf.Abs(distance.sqrMagnitude), touchInfo.maxMove);
                        break;
                    default:
                        throw new System.Exception(""+ev.phase);
                }
            }

            // After a pause, every tracked finger that no longer appears in Input.touches is
            // marked Canceled, so the next Update removes it instead of leaving it stuck.
            if (cancelFlag)
            {
                cancelFlag = false;
                foreach (int fingerId in touchList.Keys)
                {
                    int index = System.Array.FindIndex(Input.touches, (Touch touch) =>
                            {
                                if (touch.fingerId == fingerId) {
                                    return true;
                                }
                                return false;
                            }
                        );
                    if (index < 0) {
                        ((TouchInfo)touchList[fingerId]).phase = TouchPhase.Canceled;
                    }
                }
            }
        }
        else
        {
            if (Input.GetMouseButton(0))
            {
                // While the button is held the entry is reported as Moved every frame after the
                // first, even when the mouse stays still.
                if (touchList.ContainsKey(mouseId))
                {
                    TouchInfo info = (TouchInfo)touchList[mouseId];
                    info.phase = TouchPhase.Moved;
                    info.currentPosition = Input.mousePosition;
                    Vector2 distance = new Vector2(info.beginPosition.x - info.currentPosition.x, info.beginPosition.y - info.currentPosition.y);
                    info.maxMove = Mathf.Max(Mathf.Abs(distance.sqrMagnitude), info.maxMove);
                }else{
                    TouchInfo info = new TouchInfo();
                    info.id = mouseId;
                    info.timestamp = now;
                    info.phase = TouchPhase.Began;
                    info.currentPosition = info.beginPosition = Input.mousePosition;
                    info.maxMove = 0;
                    touchList.Add(info.id, info);
                }
            }else{
                // Release marks Ended; the entry is dropped at the start of the following Update.
                if (touchList.ContainsKey(mouseId))
                {
                    TouchInfo info = (TouchInfo)touchList[mouseId];
                    info.phase = TouchPhase.Ended;
                }
            }
        }

        // Example: with dragThresholdSq 64, a touch ending 5 px right and 5 px up from its start
        // (maxMove 50) counts as a tap, one ending 6 and 6 px away (72) does not.
        tapVector.Clear();
        foreach (DictionaryEntry entry in touchList) {
            touchVector.Add(entry.Value);
            TouchInfo info = (TouchInfo)entry.Value;
            if (info.phase == TouchPhase.Ended && info.maxMove < dragThresholdSq) {
                tapVector.Add(info);
            }
            // When several touches begin together, the one the Hashtable happens to enumerate
            // first is chosen.
            if (singleTouch == null && info.phase == TouchPhase.Began) {
                singleTouch = info;
            }
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Only going into pause raises the flag; resuming does nothing here.
        if (pauseStatus) {
            cancelFlag = true;
        }
    }

    /// <summary>
    /// These accessors read the instance set in OnEnable, which is null while no component is
    /// enabled, and return what the last Update gathered.
    /// </summary>
    static public TouchInfo GetSingleTouch()
    {
        return instance.singleTouch;
    }

    static public int GetTouchCount()
    {
        return instance.touchVector.Count;
    }
    /// <summary>
    /// idx must lie in 0 to GetTouchCount() - 1; ArrayList throws otherwise.
    /// </summary>
    static public TouchInfo GetTouch(int idx)
    {
        return (TouchInfo)instance.touchVector[idx];
    }
    static public TouchInfo GetTouchFromId(int id)
    {
        // Returns null for an id that is not tracked, since the Hashtable indexer yields null for
        // missing keys.
        return (TouchInfo)instance.touchList[id];
    }

    static public int GetTapCount()
    {
        return instance.tapVector.Count;
    }
    static public TouchInfo GetTap(int idx)
    {
        return (TouchInfo)instance.tapVector[idx];
    }

    // 時間以降にTapしたか
    static public bool IsTapSinceTime(float timestamp)
    {
        // Compares the time each tap began, not when it ended, e.g. a tap begun at 4.9 s and
        // lifted at 5.2 s fails a check for 5.0.
        for (int i = 0; i < instance.tapVector.Count; ++i)
        {
            TouchInfo info = (TouchInfo)instance.tapVector[i];
            if (info.timestamp >= timestamp)
            {
                return true;
            }
        }
        return false;
    }

    // バックボタン押したよ
    static public bool IsTriggerBackKey()
    {
        // True only in the frame the key goes down.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            return true;
        }
        return false;
    }
}
