/*
 * Scrolls a looping side-view background made of a far layer, a stage layer and an optional near
 * layer. On first enable it tiles clones of each template under its root, makes the far and stage
 * children share one material and the near children share another, and hides the templates. Each
 * frame it either scrolls every layer at its own ratio of speedPerSec, or in boss mode lays the
 * stage tiles out once from the left edge of the viewport given to SetViewport. SetClip passes a
 * wipe position and side to both shared materials, and the near layer fades in or out depending on
 * whether speed is zero.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameStageBg : MonoBehaviour
{
	//遠方オブジェクトルート
	[Header("ルートオブジェクト")]
	[SerializeField, ObjNullChecker.NotNull]
	GameObject farRootObject = null;

	//ステージオブジェクトルート
	[SerializeField, ObjNullChecker.NotNull]
	GameObject stageRootObject = null;

	//近方オブジェクトルート
	[SerializeField]
	GameObject nearRootObject = null;

	//遠方オブジェクト
	[Header("配置データ")]
	[SerializeField, ObjNullChecker.NotNull]
	GameObject farObject = null;

	//ステージオブジェクト
	[SerializeField, ObjNullChecker.NotNull]
	GameObject stageObject = null;

	//近方オブジェクト
	[SerializeField]
	GameObject nearObject = null;

	//構成要素のサイズ
	//近方オブジェクトサイズ
	[Header("近方オブジェクトサイズ")]
	[SerializeField]
	Vector2 nearObjectSize = new Vector2(33, 13);

	//移動スピード
	[Header("ステージ移動スピード")]
	[SerializeField]
	float speedPerSec = 0;

	//移動割合＝１で「1m/1s」移動、２で2倍
	//移動割合
	[Header("移動割合")]
	[SerializeField, Range(0, 1)]
	float farRatio = 0.5f;

	//移動割合
	[SerializeField, Range(1, 10)]
	float nearRatio = 3.0f;

	//近方オブジェクト配置間隔
	[Header("近方配置間隔")]
	[SerializeField]
	float nearGap = 10;

	/// <summary>
	/// Starting wipe values, applied by the SetClip call at the end of OnEnable; later SetClip
	/// calls overwrite both.
	/// </summary>
	[Header("表示エリアクリップ")]
	[SerializeField, Range(0f, 1f)]
	float clipAreaRatio = 0f;

	[SerializeField]
	bool clipAreaSide;

	/// <summary>
	/// Opacity of the near material, eased toward 1 while speedPerSec is nonzero and toward 0 while
	/// it is zero.
	/// </summary>
	float nearAlpha = 0;

	//１セットの長さ
	float farLength = 0;

	float stageLength = 0;

	float nearLength = 0;

	/// <summary>
	/// Span in world units that each looping row must cover beyond one tile; CloneObject uses it
	/// for the clone count and UpdatePosition shifts every row left by half of it.
	/// </summary>
	float needLength = 20;

	//移動量（localPosition.x）
	float farMoveX;
	float stageMoveX;
	float nearMoveX;

	[Header("ボスステージ")]
	[SerializeField]
	private bool boss = false;

	[SerializeField]
	private GameObject stageEndObject = null;

	//遠方オブジェクト
	List<GameObject> m_ListFar = new List<GameObject>();

	//ステージオブジェクト
	List<GameObject> m_ListStage = new List<GameObject>();

	//近方オブジェクト
	List<GameObject> m_ListNear = new List<GameObject>();

	/// <summary>
	/// Shared material instances: every far and stage renderer uses m_MaterialFarStage and every
	/// near renderer uses m_MaterialNear, so one SetFloat or color change reaches a whole group.
	/// </summary>
	Material m_MaterialFarStage = null;
	Material m_MaterialNear = null;

	int m_ShaderPropIdClipX;
	int m_ShaderPropIdClipArea;

	Vector2 viewport;

	float orthographicSize;

	bool setViewpot;

	#region ステージシェーダー差し替え
	/// <summary>
	/// Shaders kept so SetClip can switch the shared materials between Sprites/Default and the
	/// shaders they were loaded with.
	/// </summary>
	Shader m_ShaderSpritesDefault = null;
	Shader m_ShaderFar = null;
	Shader m_ShaderStage = null;
	#endregion

	/// <summary>
	/// Set at the end of the first OnEnable so a later re-enable does not clone the layers a second
	/// time.
	/// </summary>
	bool m_bInit;

	/// <summary>モデル生成時の初期化</summary>
	void OnEnable()
	{
		//すでに初期化済み（リセット状態不明）
		if (m_bInit) {
			return;
		}

		//１セットの長さ
		SpriteRenderer sp = farObject.GetComponent<SpriteRenderer>();
		// Clamped to at least 1 so the clone loop, which adds farLength each pass, always
		// advances.
		farLength = sp.bounds.extents.x * 2;     //半径で取れるので直径に
      if (farLength < 1) {
         farLength = 1;
      }
		sp = stageObject.GetComponent<SpriteRenderer>();
		stageLength = sp.bounds.extents.x * 2;   //半径で取れるので直径に
		nearLength = nearObjectSize.x;

		//遠方
		CloneObject(m_ListFar, farObject, farRootObject, farLength);

		// Boss mode builds the stage row from stageEndObject plus loop tiles and creates no near
		// clones, so m_ListNear stays empty.
		if (IsBoss()) {
			//ステージ
			CloneObjectBoss(m_ListStage, stageEndObject, stageObject, stageRootObject, stageLength);
		}
    else {
			//ステージ
			CloneObject(m_ListStage, stageObject, stageRootObject, stageLength);

			//近方
			CloneObject(m_ListNear, nearObject, nearRootObject, nearLength);
		}

		//移動量を現在の状態に
		UpdateMove(0);

		//本来のマテリアルを取得
		var rd_far_list = farRootObject.GetComponentsInChildren<Renderer>();
		if (rd_far_list.Length > 0) {
			// Reading .material gives this renderer its own instance; that instance is then handed
			// to every far child.
			m_MaterialFarStage = rd_far_list[0].material;
		}

		//遠方ルートの子供はこのマテリアルを使い回す
		foreach (var rd in rd_far_list) {
			rd.material = m_MaterialFarStage;
		}

		//ステージルートの先頭のマテリアルを近方用に取得
		var rd_stage_list = stageRootObject.GetComponentsInChildren<Renderer>();
		if (rd_stage_list.Length > 0) {
			// The first stage renderer's instance becomes the near material, so the near layer
			// keeps the stage's shader while stage children below switch to the far material.
			m_MaterialNear = rd_stage_list[0].material;
		}

		//ステージルートの子供は遠方のマテリアルを使い回す
		foreach (var rd in rd_stage_list) {
			rd.material = m_MaterialFarStage;
		}

		//近方があるならルートの子供もこのマテリアルを使い回す
		if (nearRootObject != null) {
			var rd_near_list = nearRootObject.GetComponentsInChildren<Renderer>();
			foreach (var rd in rd_near_list) {
				rd.material = m_MaterialNear;
			}
		}

		farMoveX = 0;
		stageMoveX = 0;
		nearMoveX = 0;

		//オリジナルは表示しない
		farObject.SetActive(false);
		stageObject.SetActive(false);
		if (nearObject != null) {
			nearObject.SetActive(false);
		}

    if (stageEndObject != null) {
      stageEndObject.SetActive(false);
    }	

		// clip shader等
		m_ShaderPropIdClipX = Shader.PropertyToID("_ClipX");
		m_ShaderPropIdClipArea = Shader.PropertyToID("_ClipArea");

		// attach shader .
		m_ShaderSpritesDefault = Shader.Find("Sprites/Default");
		m_ShaderFar = m_MaterialFarStage.shader;
		m_ShaderStage = m_MaterialNear.shader;

		// Needs both materials and the cached shaders, so it has to follow the lines above.
		SetClip(clipAreaRatio, clipAreaSide);

		m_bInit = true;

    // Runs one frame of layout and alpha at once, so the clones are in place before the first
    // regular Update.
    Update();
	}

	private bool IsBoss() {
		return boss;
	}

	// Start.
	void Start ()
  {
	}

	//指定しただけ配置
	void CloneObject(List<GameObject> list, GameObject org, GameObject parent, float length)
	{
		float len = 0;
		// Clones until the row reaches needLength plus one tile, never fewer than two; with
		// needLength 20 and length 8 the loop stops when len reaches 32, making four clones.
		for (int cnt = 0; len < (needLength + length) || cnt < 2; len += length, cnt++) {
			GameObject obj = Instantiate(org);
			obj.transform.SetParent(parent.transform, false);
			obj.SetActive(true);

        list.Add(obj);
		}
	}

	//指定しただけ配置
	void CloneObjectBoss(List<GameObject> list, GameObject orgTerm, GameObject orgLoop, GameObject parent, float length)
	{
		float len = 0;
		int cnt = 0;
		{
			GameObject obj = Instantiate(orgTerm);
			obj.transform.SetParent(parent.transform, false);
			obj.SetActive(true);
			list.Add(obj);
			len += length;
			cnt++;
		}
    // The end piece already counts as the first tile, so the loop starts with len equal to one
    // tile and cnt at 1.
    for (; len < (needLength + length) || cnt < 2; len += length, cnt++) {
			GameObject obj = Instantiate(orgLoop);
			obj.transform.SetParent(parent.transform, false);
			obj.SetActive(true);

        list.Add(obj);
		}
	}

	/// <summary>移動計算</summary>
	float Move(float prev, float length, float move)
	{
		// Wraps by subtracting one period when the offset passes it: prev 9, length 10, move 3
		// gives 12, then 2.
		prev += move;
		if (prev > length) {
			prev -= length;
		}
		return prev;
	}

	/// <summary>移動系えを位置を更新（毎フレーム）</summary>
	void UpdateMove(float move)
	{
		farMoveX = Move(farMoveX, farLength, move * farRatio);
		stageMoveX = Move(stageMoveX, stageLength, move);
		// The near period adds nearGap because near tiles are spaced at nearLength + nearGap in
		// UpdatePosition, so the wrap jumps exactly one tile slot.
		nearMoveX = Move(nearMoveX, nearLength + nearGap, move * nearRatio);

		//遠方背景
		UpdatePosition(m_ListFar, farMoveX, farLength, 0);

		//ステージ背景
		UpdatePosition(m_ListStage, stageMoveX, stageLength, 0);

		//近方背景
		UpdatePosition(m_ListNear, nearMoveX, nearLength, nearGap);
	}

	void UpdateMoveBoss ()
	{
		// Does nothing until SetViewport has stored a viewport and orthographic size.
		if (!setViewpot) {
			return;
		}

		AspectRatioKeeperManager.Info info = AspectRatioKeeperManager.GetInfo();
		float onSWidth = viewport.x * info.screenW;
		float onSHeight = viewport.y * info.screenH;

		// Screen pixels per world unit, taken with hsize as the view's half height, so onSWidth /
		// onMin below is half the view width in world units.
		float onMin = (onSHeight / orthographicSize);

		float add = (-onSWidth / onMin) + transform.position.x;

		// Moves the first tile's centre half a tile right so that its left edge sits on the
		// computed start.
		add += stageLength * 0.5f;

		//ステージ背景
    Vector3 pos = m_ListStage[0].transform.localPosition;
    m_ListStage[0].transform.localPosition = new Vector3(add, pos.y, pos.z);
		// Each further stage tile is placed one stage length to the right of the previous one.
		for (int i = 1; i < m_ListStage.Count; i++) {
			add += stageLength;
			pos = m_ListStage[i].transform.localPosition;
      m_ListStage[i].transform.localPosition = new Vector3(add, pos.y, pos.z);
		}
	}

	/// <summary>更新処理</summary>
	void Update ()
	{
		if (!IsBoss()) {
			// 移動の時間補正
			float move = speedPerSec * Time.deltaTime;

			// 移動
			UpdateMove(move);
		}
		else {
			UpdateMoveBoss();
		}

		//近方のα設定
		float fadeSpeed = 2.0f;
		// Fading at 2 per second takes the near layer from fully visible to hidden, or back, in
		// 0.5 seconds.
		if (speedPerSec == 0.0f) {
			nearAlpha -= fadeSpeed * Time.deltaTime;
			if (nearAlpha < 0.0f) {
				nearAlpha = 0.0f;
			}
		}
		else {
			nearAlpha += fadeSpeed * Time.deltaTime;
			if (nearAlpha > 1.0f) {
				nearAlpha = 1.0f;
			}
		}
		// Only alpha changes; the material's RGB is carried over.
		m_MaterialNear.color = new Color(m_MaterialNear.color.r, m_MaterialNear.color.g, m_MaterialNear.color.b, nearAlpha);
	}

	/// <summary>１つ日の配置</summary>
	void UpdatePosition (List<GameObject> list, float move, float length, float gap)
	{
		int idx = 0;
		for (int cnt = 0; cnt < list.Count; cnt++) {
			// x = -length/2 - needLength/2 + move + (length+gap)*index; with length 10, needLength
			// 20, gap 0 and move 0 the tiles sit at -15, -5, 5, 15, and they slide right as move
			// grows until Move wraps it.
			list[cnt].transform.localPosition = new Vector3(
					-length / 2 - needLength / 2 + move + ((length + gap) * idx),
					list[cnt].transform.localPosition.y,
					list[cnt].transform.localPosition.z
				);
			idx++;
		}
	}

	/// <summary>速度設定</summary>
	public void SetSpeed(float speed)
	{
		speedPerSec = speed;
	}

	public void SetClip(float ratio, bool bClipAreaSide)
	{
		clipAreaRatio = ratio;
		clipAreaSide = bClipAreaSide;

    // Maps ratio 0..1 to -1..1: 0 gives -1, 0.5 gives 0, 1 gives 1.
    float clipx = clipAreaRatio * 2 - 1;
    m_MaterialNear.SetFloat(m_ShaderPropIdClipX, clipx);
    m_MaterialNear.SetFloat(m_ShaderPropIdClipArea, clipAreaSide ? 1.0f : 0.0f);

    m_MaterialFarStage.SetFloat(m_ShaderPropIdClipX, clipx);
    m_MaterialFarStage.SetFloat(m_ShaderPropIdClipArea, clipAreaSide ? 1.0f : 0.0f);

    // In the two settled states the manager uses, (0, false) on a fresh background and (1, true)
    // after a change, both materials use Sprites/Default; every other combination uses the clip
    // shaders.
    if (ratio <= 0f && !bClipAreaSide || ratio >= 1f && bClipAreaSide)
    {
        m_MaterialFarStage.shader = m_ShaderSpritesDefault;
        m_MaterialNear.shader = m_ShaderSpritesDefault;
    }
    else
    {
        m_MaterialFarStage.shader = m_ShaderFar;
        m_MaterialNear.shader = m_ShaderStage;
    }
  }

	public void SetViewport(Vector2 vp, float hsize)
	{
		viewport = vp;
		orthographicSize = hsize;
		// Lets UpdateMoveBoss run from this point on.
		setViewpot = true;
	}
}
