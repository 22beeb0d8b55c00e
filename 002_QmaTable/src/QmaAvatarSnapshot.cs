/*
 * Renders an avatar into two render textures, a full-body view and a bust view, and returns the
 * results as PNG bytes. MakeSnapshot moves the unit under the pos anchor, points both cameras at
 * new textures and enables them over three frames in a coroutine. isRunning stays true until the
 * cameras are switched off again. The GetPng methods copy whatever the textures hold when they are
 * called.
 */
using UnityEngine;
using System.Collections;

//-------------------------------------------------------------------------
// このスクリプト単体ではアニメーションの再生は行いません
//-------------------------------------------------------------------------
/// <summary>
/// キャラクタのSpriteを作成するクラス
/// </summary>
public class QmaAvatarSnapshot : MonoBehaviour
{
    public int width = 120;
    public int height = 160;

    public Camera renderCameraAll;
    public Camera renderCameraBust;
    public GameObject pos;

	// メンバ --------------------------------------------------------------
    private QmaAvatarUnit   m_Unit;
    private bool            m_bRunning;
    [SerializeField]
    private RenderTexture   m_RenderTextureAll;
    [SerializeField]
    private RenderTexture   m_RenderTextureBust;

    //-------------------------------------------------------------------------
    /// <summary>
    /// Snapshot作成
    /// </summary>
    public void MakeSnapshot(QmaAvatarUnit unit)
    {
        // A call made while a snapshot is in progress is ignored, and its unit is not used.
        if( m_bRunning )
        {
            return;
        }
        m_bRunning = true;
        m_Unit = unit;
        StartCoroutine(CoSnapshot());

    }

    public bool isRunning { get{ return m_bRunning; } }


    //-------------------------------------------------------------------------
    /// <summary>
    /// PNG形式でバイナリを返します
    /// </summary>
    public byte[] GetPngAllAngle()
    {
        return RenderTex2Tex(m_RenderTextureAll).EncodeToPNG();
    }
    /// <summary>
    /// PNG形式でバイナリを返します
    /// </summary>
    public byte[] GetPngBustAngle()
    {
        return RenderTex2Tex(m_RenderTextureBust).EncodeToPNG();
    }

    // レンダーテクスチャをテクスチャに転写
    private Texture2D RenderTex2Tex(RenderTexture rt)
    {
        // ReadPixels reads from the active render texture, so rt is made active for the copy and
        // the previous target is restored afterwards.
        RenderTexture old_rt = RenderTexture.active;
        RenderTexture.active = rt;
        Texture2D texture2D = new Texture2D(rt.width, rt.height, TextureFormat.ARGB32, false);
        texture2D.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        texture2D.Apply();
        RenderTexture.active = old_rt;

        return texture2D;
    }
    // コルーチン
    IEnumerator CoSnapshot()
    {
        m_Unit.transform.SetParent( pos.transform );
        m_Unit.transform.localPosition =Vector3.zero;
        m_Unit.transform.localEulerAngles = Vector3.zero;

        // The 16 is the depth buffer bit count. Each snapshot allocates new width-by-height
        // textures and replaces the references held by the previous ones.
        m_RenderTextureAll = new RenderTexture(width, height, 16);
        m_RenderTextureBust = new RenderTexture(width, height, 16);

        renderCameraAll.targetTexture = m_RenderTextureAll;
        renderCameraAll.gameObject.SetActive(true);

        renderCameraBust.targetTexture = m_RenderTextureBust;
        renderCameraBust.gameObject.SetActive(true);

        // Waits through three frame ends so the enabled cameras render the posed unit into their
        // textures before they are turned off.
        yield return new WaitForEndOfFrame(); 
        yield return new WaitForEndOfFrame(); 
        yield return new WaitForEndOfFrame(); 

        renderCameraAll.gameObject.SetActive(false);
        renderCameraBust.gameObject.SetActive(false);
        m_bRunning = false;
        yield return null;
    }
}
