/*
 * Loads stage backgrounds from an asset bundle and switches between them with a moving wipe.
 * CoLoadFirst shows a background without any transition. CoChangeBg loads the next one over the
 * current one, and Update moves the clip ratio from -margin to 1 + margin, sending the clamped
 * value to both backgrounds and following the boundary with objEdge. When the ratio reaches the
 * end, the old background is destroyed and the new one becomes current. Only one bundle setup is
 * cached, keyed by its lowercased name. Sync reports whether a change is still running.
 */
using System.Collections;
using UnityEngine;
using System;

public class GameStageBgManager : MonoBehaviour {

  enum Mode
  {
    Initial,
    Single,
    Changing,
  }

  public enum StageType
  {
    TypeA,
    TypeB,
    TypeC,
  }

  [SerializeField, Range(0f, 0.5f)]
  private float clipSpeed = 2f;

  [SerializeField, Range(0f, 1f)]
  private float clipRatio = 0f;

  [SerializeField, Range(0f, 5f)]
  private float speed = 0f;

  [SerializeField, Range(0f, 0.5f)]
  private float margin = 0f;

  [SerializeField]
  private GameObject objBgFever;
  //白背景
  public BoxCollider lightColligion;
  [SerializeField]
  Camera camStage;

  /// <summary>次ステージが始まる境界線</summary>
  [SerializeField]
  GameObject objEdge;

  /// <summary>
  /// Initial until CoLoadFirst finishes, Changing while a wipe runs, Single otherwise.
  /// </summary>
  Mode mode = Mode.Initial;

  uint idStageBg;
  StageType type;

  GameStageBg m_BgCur;
  GameStageBg m_BgNext;

  Animator m_FeverAnim;

  void Awake() {
    lightColligion.enabled = false;
    if (objBgFever != null) {
      m_FeverAnim = objBgFever.GetComponent<Animator>();
    }
    // An empty cache name means the first CoLoadBgObject call always reads its bundle.
    m_AbCache = null;
    m_AbCacheName = string.Empty;
  }

  private void OnDisable() {
    if (m_AbCache != null) {
      m_AbCache.Dispose();
      m_AbCache = null;
    }
  }

  public static string MakePath(string resource_name, StageType type) {
    string tail;
    switch (type) {
      case StageType.TypeA: tail = "_A.prefab"; break;
      case StageType.TypeB: tail = "_B.prefab"; break;
      case StageType.TypeC: tail = "_C.prefab"; break;
      default: throw new System.ArgumentException();
    }
    // For resource name abc and TypeB this gives
    // Assets/BundleDeferred/BattleStage/abc/abc_B.prefab.
    return "Assets/BundleDeferred/BattleStage/" + resource_name + "/" + resource_name + tail;
  }

  public IEnumerator CoLoadBgObject(QmaTableTypes.BattleBgDetail battleBgDetail, string path, Transform parent, CoroutineOutParameter<GameStageBg> result) {
    // The lowercased asset name is both the bundle name and the cache key.
    string abname = battleBgDetail.asset_name.ToLower();

    // A different bundle disposes the cached setup before reading the new one, so only one is held
    // at a time.
    if (m_AbCacheName.CompareTo(abname) != 0) {
      if (m_AbCache != null) {
        m_AbCache.Dispose();
        m_AbCache = null;
      }
      m_AbCache = new AbDeferredSetup();
      yield return m_AbCache.CoRead(abname);
      m_AbCacheName = abname;
    }

    {
      GameObject obj;
      {
        var req = AssetBundleManager.CreateResourceAsync<GameObject>(abname, path);
        yield return new WaitWhile(() => { return !req.isDone; });
        obj = req.GetAsset<GameObject>();
      }
      // The result is passed back through the out-parameter object, since a coroutine cannot
      // return a value.
      result.output = Instantiate<GameStageBg>(obj.GetComponent<GameStageBg>(), parent);
    }
    // Comes back inactive; the callers activate it once they are ready to configure it.
    result.output.gameObject.SetActive(false);
    yield return null;
  }

  /// <summary>上書きしないで始める</summary>
  public IEnumerator CoLoadFirst(uint _idStageBg, StageType _type, Vector2 viewport, float hsize)
  {
    idStageBg = _idStageBg;
    type = _type;
    var battleBgDetail = Master.BattleBgAccessor.Find(idStageBg);
    var path = MakePath(battleBgDetail.asset_name, type);
    var result = new CoroutineOutParameter<GameStageBg>();
    yield return CoLoadBgObject(battleBgDetail, path, transform, result);
    m_BgCur = result.output;
    m_BgCur.gameObject.SetActive(true);
    // Clip 0 on the left side shows the whole background, which SetClip renders with
    // Sprites/Default.
    m_BgCur.SetClip(0f, false);
    m_BgCur.SetViewport(viewport, hsize);
    // Stage scrolling starts stopped until SetScroll(true).
    SetScroll(false);

    if (objEdge != null) {
      objEdge.SetActive(false);
    }
    mode = Mode.Single;
    yield return null;
  }

  public IEnumerator CoChangeBg(uint _idStageBg, StageType _type, Vector2 viewport, float hsize) {
    // Asking for the background that is already set does nothing.
    if (idStageBg == _idStageBg && type == _type) {
      yield break;
    }

    //進行中？
    if (this.mode == Mode.Changing) {
      //ステージの始まり地点に着いてるので強制的に切り替わったものとして処理
      clipRatio = 1 + margin;
      // Ends the running wipe on the spot with the same steps that Update takes when the ratio
      // passes 1 + margin.
      mode = Mode.Single;
      m_BgCur.gameObject.SetActive(false);
      m_BgNext.SetClip(1, true);
      lightColligion.enabled = false;
      Destroy(m_BgCur.gameObject);
      m_BgCur = m_BgNext;
      m_BgNext = null;

      //境界線は消す
      if (objEdge != null) {
        objEdge.SetActive(false);
      }
    }

    idStageBg = _idStageBg;
    type = _type;

    // Drops a loaded background that has not yet taken over.
    if (m_BgNext != null) {
      Destroy(m_BgNext.gameObject);
      m_BgNext = null;
    }
    var battleBgDetail = Master.BattleBgAccessor.Find(idStageBg);
    var path = MakePath(Master.BattleBgAccessor.Find(idStageBg).asset_name, type);
    var result = new CoroutineOutParameter<GameStageBg>();
    yield return CoLoadBgObject(battleBgDetail, path, transform, result);
    m_BgNext = result.output;

    lightColligion.enabled = true;
    // Starting at -margin leaves both backgrounds at clip 0 until the ratio passes 0; with margin
    // 0.2 and clipSpeed 0.5 the whole wipe lasts (1.4 / 0.5) 2.8 seconds.
    clipRatio = -margin;
    m_BgNext.gameObject.SetActive(true);
    m_BgNext.SetClip(clipRatio, true);
    m_BgNext.SetSpeed(speed);
    m_BgNext.SetViewport(viewport, hsize);

    //始まり地点に境界線を表示
    if (objEdge != null)
    {
      objEdge.SetActive(true);
    }

    mode = Mode.Changing;
    yield return null;
  }

  void Update() {
    switch (mode) {
      case Mode.Initial:
        break;

      case Mode.Single:
        break;

      case Mode.Changing:
        clipRatio += clipSpeed * Time.deltaTime;
        // Passing 1 + margin finishes the wipe: the old background is hidden and destroyed, and
        // the new one takes its place with a full view.
        if (clipRatio > 1 + margin) {
          clipRatio = 1 + margin;
          mode = Mode.Single;
          m_BgCur.gameObject.SetActive(false);
          m_BgNext.SetClip(1, true);
          lightColligion.enabled = false;
          Destroy(m_BgCur.gameObject);
          m_BgCur = m_BgNext;
          m_BgNext = null;

          //境界線は消す
          if (objEdge != null) {
            objEdge.SetActive(false);
          }
        }
        else {
          // Clamps to 0..1 before both backgrounds get the same value, the old one clipped from
          // the left side and the new one from the other side.
          float m_xBg = (clipRatio > 1) ? 1 : ((clipRatio < 0) ? 0 : clipRatio);
          m_BgCur.SetClip(m_xBg, false);
          m_BgNext.SetClip(m_xBg, true);
        }

        if (camStage != null)
        {
          //カメラがぴっちり収まっている前提で切れ目の位置がどこかを計算
					var ow = Screen.width * camStage.rect.width;
					var oh = Screen.height * camStage.rect.height;
          var aspect = ow / oh;
          // Visible world width is the orthographic height times the camera's pixel aspect.
          float BoardWidth = (camStage.orthographicSize * 2) * aspect;

          // Left edge plus clipRatio widths: width 10, camera x 0 and ratio 0.3 give -5 + 3 = -2;
          // the ratio is not clamped here, so the edge sits off screen during the margins.
          float home_x = BoardWidth * -0.5f + clipRatio * BoardWidth + camStage.transform.position.x;

          if (objEdge != null)
          {
            objEdge.transform.position = new Vector3(home_x, objEdge.transform.position.y, objEdge.transform.position.z);
          }
        }
        break;
    }
  }

	public float scrollSpeed {
		get { return speed; }
		set { speed = value; }
	}
	
  /// <summary>フィーバー画面ON/OFF</summary>
  public void SetFever(bool fever) {
    // Makes sure the current background is active before the fever overlay changes.
    m_BgCur.gameObject.SetActive(true);
    if (fever) {
      // フィーバー画面OUT開始．
      objBgFever.SetActive(fever);
    }
    else {
      // フィーバー画面IN開始－
      StartCoroutine(CoFeverOff());
    }
  }

  private IEnumerator CoFeverOff() {
    // Plays the finish trigger and waits for the fever_OUT animation only when the overlay is
    // showing; otherwise it is just hidden.
    if (objBgFever.activeSelf) {
      m_FeverAnim.SetTrigger("finish");
      yield return Utils.WaitAnimEnd(m_FeverAnim, "fever_OUT");
    }
    objBgFever.SetActive(false);
    yield break;
	}

  /// <summary>スクロール速度をセット</summary>
  public void SetScroll(bool on) {
    // Turning off sends speed 0, which also fades the background's near layer out.
    m_BgCur.SetSpeed(on ? speed : 0);
  }


  /// <summary>
  /// Bundle setup currently held, with the lowercased name it was read for.
  /// </summary>
  AbDeferredSetup m_AbCache;
  string m_AbCacheName;

  public bool Sync() {
    // False only while a wipe is running.
    return !(mode == Mode.Changing);
  }



}
