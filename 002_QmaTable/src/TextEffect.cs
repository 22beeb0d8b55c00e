/*
 * Animates each letter of a UI graphic by rewriting its vertices: scale, rotation, position
 * offset, color and alpha, each interpolated from "from" to "to" along its own curve. While
 * playing, Update advances the clock, reports letter boundaries and marks the Graphic's vertices
 * dirty. The Graphic then rebuilds and calls ModifyMesh, where Modify applies the per-letter
 * transforms and detects the end. Each animation's separation delays successive letters by a
 * fraction of one letter's duration, so letters start one after another.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class TextEffect : UIBehaviour, IMeshModifier
{
    /// <summary>
    /// ブレンドモード
    /// </summary>
    public enum BlendMode
    {
        /// <summary>
        /// 上書き
        /// </summary>
        Override,
        /// <summary>
        /// 乗算
        /// </summary>
        Multiply,
        /// <summary>
        /// 加算
        /// </summary>
        Addition
    }

    /// <summary>
    /// Every parameter group works the same way: it is ignored unless enable is set, and its value
    /// is from + (to - from) * curve(t), where t is the letter's normalized time delayed by
    /// separation.
    /// </summary>
    [Serializable]
    public class Position
    {
        public bool enable;

        [Range(0f, 1f)]
        [SerializeField]
        public float separation;

        public Vector2 from = Vector2.zero;

        public Vector2 to = Vector3.zero;

        public AnimationCurve curve = new AnimationCurve();
    }

    [Serializable]
    public class Rotate
    {
        public bool enable;

        public float from;

        public float to;

        [Range(0f, 1f)]
        [SerializeField]
        public float separation;

        /// <summary>
        /// The pivot is a fraction between the letter's first and fourth stream vertex; (0.5, 0.5)
        /// is their midpoint.
        /// </summary>
        public Vector2 anchor = new Vector2( 0.5f, 0.5f );

        public AnimationCurve curve = new AnimationCurve();
    }

    [Serializable]
    public class Scale
    {
        public bool enable;

        [Range(0f, 1f)]
        [SerializeField]
        public float separation;

        public Vector2 from = new Vector2(1f, 1f);

        public Vector2 to = new Vector2(1f, 1f);

        public Vector2 anchor = new Vector2( 0.5f, 0.5f );

        public AnimationCurve curve = new AnimationCurve();
    }

    [Serializable]
    public class Color
    {
        public bool enable;

        [Range(0f, 1f)]
        [SerializeField]
        public float separation;

        public UnityEngine.Color from = UnityEngine.Color.black;

        public UnityEngine.Color to = UnityEngine.Color.black;

        public AnimationCurve curve = new AnimationCurve();
    }

    [Serializable]
    public class Alpha
    {
        public bool enable;

        [Range(0f, 1f)]
        [SerializeField]
        public float separation;

        [Range(0f, 1f)]
        [SerializeField]
        public float from = 1f;

        [Range(0f, 1f)]
        [SerializeField]
        public float to = 1f;

        public AnimationCurve curve = new AnimationCurve();
    }

    /// <summary>
    /// 演出開始前の待ち時間
    /// </summary>
    public float delay;

    /// <summary>
    /// 演出速度
    /// </summary>
    public float speed = 1f;

    /// <summary>
    /// 開始時に自動で演出を開始するかのフラグ
    /// </summary>
    public bool autoStart;

    /// <summary>
    /// ループ演出が有効かのフラグ
    /// </summary>
    public bool isLoop;

    /// <summary>
    /// 演出中かのフラグ
    /// </summary>
    public bool isPlay;

    /// <summary>
    /// 演出が終わったらコンポーネントを無効化するかのフラグ
    /// </summary>
    public bool isAutoDisable;

    /// <summary>
    /// 演出が終わったときに呼ばれるイベント
    /// </summary>
    [SerializeField]
    public UnityEvent onEndEvent;

    /// <summary>
    /// 演出が終わったかのフラグ
    /// </summary>
    bool isEnd;

    /// <summary>
    /// 経過時間
    /// </summary>
    float elapsedTime;

    /// <summary>
    /// 演出を開始した時刻
    /// </summary>
    float startTime;

    /// <summary>
    /// 座標パラメータ
    /// </summary>
    [SerializeField]
    public Position position;

    /// <summary>
    /// 回転パラメータ
    /// </summary>
    [SerializeField]
    public Rotate rotate;

    /// <summary>
    /// 拡縮パラメータ
    /// </summary>
    [SerializeField]
    public Scale scale;

    /// <summary>
    /// 色パラメータ
    /// </summary>
    [SerializeField]
    public Color color;

    /// <summary>
    /// アルファパラメータ
    /// </summary>
    [SerializeField]
    public Alpha alpha;

    public class OnLetterEndEvent : UnityEvent<int> { }
    OnLetterEndEvent onLetterEndEvent = new OnLetterEndEvent();
    int currentLetter;
    int preCurrentLetter;

    /// <summary>
    /// １文字あたりの演出にかかる時間
    /// </summary>
    public float OneLetterTime { get { return 0 < speed ? 1 / speed : 0f; } }

    /// <summary>
    /// 演出が終わったかを取得する
    /// </summary>
    public bool IsEnd { get { return isEnd; } }

    /// <summary>
    /// 拡縮や回転、座標や色のアニメーションの演出時間のずらし幅の最大値
    /// </summary>
    float LongestSeparateTime { get {
        // This is zero when no animation is enabled. The finish time is then exactly one letter
        // time, and the letter index stays at 0.
        return Mathf.Max(
            position.enable ? position.separation : 0f,
            rotate.enable ? rotate.separation : 0f,
            scale.enable ? scale.separation : 0f,
            alpha.enable ? alpha.separation : 0f,
            color.enable ? color.separation : 0f
        );
    }}

    /// <summary>
    /// 拡縮や回転、座標や色のアニメーションの演出時間のずらし幅の最小値
    /// </summary>
    float ShortestSeparateTime { get {
        return Mathf.Min(
            position.enable ? position.separation : 1f,
            rotate.enable ? rotate.separation : 1f,
            scale.enable ? scale.separation : 1f,
            alpha.enable ? alpha.separation : 1f,
            color.enable ? color.separation : 1f
        );
    }}

    /// <summary>
    /// 演出開始
    /// </summary>
    public void PlayFromHead()
    {
        // Resets the clock and the delay reference; Play alone resumes without resetting them.
        isEnd = false;
        elapsedTime = 0f;
        startTime = Time.time;

        Play();
    }

    /// <summary>
    /// 演出開始
    /// </summary>
    public void Play()
    {
        isPlay = true;
    }

    /// <summary>
    /// 演出停止
    /// </summary>
    public void Stop()
    {
        isPlay = false;
    }

    /// <summary>
    /// 演出スキップ
    /// </summary>
    public void Skip()
    {
        // Moves the clock to the finish time, so Modify detects the end on a later rebuild.
        // Without a Text component the finish time is float.MaxValue / 2.
        elapsedTime = GetFinishTime();
    }

    void Start()
    {
        if(autoStart)
        {
            PlayFromHead();
        }
    }

    void Update()
    {
        // A finished looping effect restarts from its head on the next Update after it ended.
        if(isEnd && isLoop)
        {
            PlayFromHead();
        }

        if(isPlay) {
            // The clock advances only once delay seconds of Time.time have passed since startTime,
            // and it runs at speed times the frame time.
            if( delay <= Time.time - startTime )
                elapsedTime += Time.deltaTime * speed;

            currentLetter = GetCurrentLetterIdx();
            // When the index grows, the listener receives the previous index once, even if several
            // letters passed in one frame. If a listener stopped playback, the index is recorded
            // and the mesh is not rebuilt.
            if( preCurrentLetter < currentLetter ) {
                onLetterEndEvent.Invoke( preCurrentLetter );
                if( !isPlay ) {
                    preCurrentLetter = currentLetter;
                    return;
                }
            }

            UpdateMesh();
            preCurrentLetter = currentLetter;
        }
    }

    /// <summary>
    /// 文字の更新
    /// </summary>
    void UpdateMesh()
    {
        Graphic graphic;
        graphic = GetComponent<Graphic>();

        if(graphic != null)
        {
            // Marking the vertices dirty makes the Graphic rebuild its mesh, and that rebuild
            // calls ModifyMesh on this component.
            graphic.SetVerticesDirty();
        }
    }

    /// <summary>
    /// The Mesh overload does nothing; only the VertexHelper path changes vertices.
    /// </summary>
    public void ModifyMesh(Mesh mesh) { }

    /// <summary>
    /// メッシュの変更
    /// </summary>
    public void ModifyMesh(VertexHelper verts)
    {
        // A rebuild while the component is disabled shows the text unanimated.
        if(!enabled)
        {
            return;
        }

        List<UIVertex> vertexes = new List<UIVertex>();

        // 頂点ストリームを取得
        verts.GetUIVertexStream(vertexes);

        // 頂点ストリームを変更
        Modify(ref vertexes);

        // 以前のバッファをクリア
        verts.Clear();

        // 新しい頂点ストリームをセット
        verts.AddUIVertexTriangleStream(vertexes);
    }

    /// <summary>
    /// 新しい頂点情報に変更する
    /// </summary>
    void Modify( ref List<UIVertex> vertexes)
    {
        // Outline, Shadowの有無により頂点数が増える
        int num = 1;
        // Each enabled Shadow adds copies of the whole vertex stream: one copy per Shadow and four
        // per Outline, which derives from Shadow. Example: one Outline plus one Shadow gives num =
        // 6.
        Shadow[] shadows = gameObject.GetComponents<Shadow>();
        foreach(Shadow o in shadows) {
            if(o.enabled) {
                num += (o is Outline) ? 4 : 1;
            }
        }

        // letterLength is the vertex count of one copy and vertLength is its letter count, at six
        // stream vertices (two triangles) per letter. Example: 60 vertices with num = 2 gives 30
        // and 5.
        int letterLength = vertexes.Count / num;
        int vertLength = letterLength / 6;

        int letterCount = 0;

        // oneLetterTime is 1 / speed, or 0 when speed is not positive.
        float oneLetterTime = this.OneLetterTime;

        // 文字の数だけ処理
        for(int i=0; i < letterLength; i+=6)
        {
            // ずらし幅を適用した正規化演出時間を計算
            float positionLetterTime = GetLetterNormalizedTime(this.elapsedTime, oneLetterTime, position.separation, letterCount);
            // Each animation has its own separation, so a letter can be at a different point on
            // each curve.
            float scaleLetterTime = GetLetterNormalizedTime(this.elapsedTime, oneLetterTime, scale.separation, letterCount);
            float colorLetterTime = GetLetterNormalizedTime(this.elapsedTime, oneLetterTime, color.separation, letterCount);
            float alphaLetterTime = GetLetterNormalizedTime(this.elapsedTime, oneLetterTime, alpha.separation, letterCount);
            float rotateLetterTime = GetLetterNormalizedTime(this.elapsedTime, oneLetterTime, rotate.separation, letterCount);

            // アンカーを考慮した拡縮、回転中心を計算する
            Vector2 scaleAnchor = new Vector2(
                Mathf.Lerp(vertexes[i].position.x, vertexes[i + 3].position.x, scale.anchor.x),
                Mathf.Lerp(vertexes[i].position.y, vertexes[i + 3].position.y, scale.anchor.y)
            );
            Vector2 rotateAnchor = new Vector2(
                Mathf.Lerp(vertexes[i].position.x, vertexes[i + 3].position.x, rotate.anchor.x),
                Mathf.Lerp(vertexes[i].position.y, vertexes[i + 3].position.y, rotate.anchor.y)
            );

            // 頂点情報を更新
            for(int j=0; j < 6; j++)
            {
                for(int k=0; k < num; k++)
                {
                    // Copies are stored one after another, each vertLength * 6 long, so the same
                    // offset in every copy gets the same transform. Example: vertLength 5, k = 1,
                    // i = 6, j = 2 gives index 38.
                    int index = i + j + k * vertLength * 6;
                    UIVertex tempVertex = vertexes[index];

                    Vector2 pos = tempVertex.position;

                    // Scale is applied first, then rotation, each about an anchor taken from the
                    // untransformed letter, and then the position offset is added. Changing this
                    // order moves the letters differently.
                    if(scale.enable)
                    {
                        Vector2 s = scale.from + (scale.to - scale.from) * scale.curve.Evaluate(scaleLetterTime);
                        pos = tempVertex.position - (Vector3)scaleAnchor;
                        pos = new Vector2( pos.x * s.x, pos.y * s.y );
                        tempVertex.position = pos + scaleAnchor;
                    }

                    if(rotate.enable)
                    {
                        // r is in degrees; the 2D rotation matrix turns the offset from the anchor
                        // counterclockwise for positive r.
                        float r = rotate.from + (rotate.to - rotate.from) * rotate.curve.Evaluate(rotateLetterTime);
                        pos = tempVertex.position - (Vector3)rotateAnchor;
                        pos = new Vector2(
                            pos.x * Mathf.Cos(r * Mathf.Deg2Rad) - pos.y * Mathf.Sin(r * Mathf.Deg2Rad),
                            pos.x * Mathf.Sin(r * Mathf.Deg2Rad) + pos.y * Mathf.Cos(r * Mathf.Deg2Rad)
                        );
                        tempVertex.position = pos + rotateAnchor;
                    }

                    if(position.enable)
                    {
                        pos = position.from + (position.to - position.from) * position.curve.Evaluate(positionLetterTime);
                        tempVertex.position += new Vector3(pos.x, pos.y, 0);
                    }

                    if(color.enable)
                    {
                        // Color replaces the vertex color, on shadow copies too; alpha then
                        // overwrites only the alpha byte.
                        tempVertex.color = color.from + (color.to - color.from) * color.curve.Evaluate(colorLetterTime);
                    }

                    if(alpha.enable)
                    {
                        float a = alpha.from + (alpha.to - alpha.from) * alpha.curve.Evaluate(alphaLetterTime);
                        // Example: a = 0.5 gives byte 127. Curve values outside 0 to 1 are not
                        // clamped before the cast.
                        tempVertex.color.a = (byte)(255f * a);
                    }

                    vertexes[index] = tempVertex;
                }
            }
            letterCount++;
        }

        // Example: speed 1, longest separation 0.2, 10 letters gives a finish time of 1 + 1 × 0.2
        // × 10 = 3. Ending stops play, fires onEndEvent and, if isAutoDisable is set, disables the
        // component, which also makes later rebuilds pass through.
        float animationFinishTime = oneLetterTime + oneLetterTime * this.LongestSeparateTime * letterCount;
        if(animationFinishTime < elapsedTime)
        {
            isEnd = true;
            isPlay = false;
            onEndEvent.Invoke();

            if(this.isAutoDisable)
            {
                enabled = false;
            }
        }
    }

    /// <summary>
    /// 演出完了時の経過時間を取得する
    /// </summary>
    /// <returns>演出完了時の経過時間</returns>
    public float GetFinishTime()
    {
        Text text = GetComponent<Text>();
        if( text == null ) {
            return float.MaxValue / 2f;
        }
        // Uses the same formula as the end check in Modify, but takes the Text's string length as
        // the letter count.
        return this.OneLetterTime + this.OneLetterTime * this.LongestSeparateTime * text.text.Length;
    }

    /// <summary>
    /// 演出時間のずらし幅を適用した正規化時間を取得する
    /// </summary>
    /// <param name="elapsedTime">現在の経過時間</param>
    /// <param name="oneLetterTime">１文字の演出にかかる時間</param>
    /// <param name="letterCount">指定した文字位置</param>
    /// <param name="separation">ずらし幅(拡縮, 回転, 座標, 色)</param>
    /// <returns>ずらし幅を適用した正規化時間</returns>
    public float GetLetterNormalizedTime(
        float elapsedTime,
        float oneLetterTime,
        float separation,
        int letterCount)
    {
        // Example: oneLetterTime 0.5, separation 0.5, letter 3, elapsed 1.0 gives (1.0 - 0.75) /
        // 0.5 = 0.5. The result is not clamped, so it is below 0 before the letter starts and
        // above 1 after it ends.
        return (elapsedTime - oneLetterTime * separation * letterCount) / oneLetterTime;
    }

    public int GetCurrentLetterIdx()
    {
        // With no separation or a speed of 0 no letter leads another, so the index stays 0.
        float unit = this.OneLetterTime * this.LongestSeparateTime;
        if( unit <= 0f ) {
            return 0;
        }
        // Example: oneLetterTime 1, longest separation 0.25, elapsed 0.8 gives index 3.
        return Mathf.FloorToInt( this.elapsedTime / unit );
    }

    /// <summary>
    /// 現在の文字が終了したときに必ず発火するイベントを追加する。
    /// </summary>
    /// <param name="evt"></param>
    public void AddOnLetterEndEvent( UnityAction<int> evt )
    {
        // Listeners receive the index of the letter just passed; see Update.
        this.onLetterEndEvent.AddListener( evt );
    }
}
