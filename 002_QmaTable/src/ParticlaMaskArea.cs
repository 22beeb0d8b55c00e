/***************************************************************
概要：ユニティ（Unity）でパーティクルを描画する範囲を限定するマスク機能。
　　　(Unity上のデフォルトの機能に当たるアルファマスク機能とは異なる機能です。)
　　　例)
　　　パーティクルを画面内に出し、マスクの外では描画(出現/移動/消滅)しない
***************************************************************/
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class ParticlaMaskArea : MonoBehaviour
{
    /// <summary>
    /// OnValidate drops any assigned material whose shader name differs from this one, so Update
    /// writes _ClipRect only to materials using this shader.
    /// </summary>
    private const string TargetShaderName = "QMA/Mobile/Particles/MaskedAdditive";

    #region メンバー変数

	/// <summary>RecttransformのキャッシュHack用オブジェクト</summary>
	private RectTransform m_rectTransform;

    [SerializeField]
    [Header("対象のマテリアル")]
    private Material m_sharedMaterial;
    #endregion

    #region プロパティ

	/// <summary>
	/// このコンポーネントの RectTransform コンポーネントキャッシュ
	/// </summary>
	private RectTransform rt
	{
		get
		{
			// Lazily caches the component; RequireComponent guarantees it exists.
			if (this.m_rectTransform == null)
			{
				this.m_rectTransform = this.GetComponent<RectTransform>();
			}
			return this.m_rectTransform;
		}
	}
	#endregion

    void OnValidate()
    {
        if (m_sharedMaterial == null)
        {
            return;
        }

        //たまにシェーダーを誰かが外部から書き換えていることがあるので
        //シェーダーが目的のものでない場合は、nullに
        if (m_sharedMaterial.shader.name != TargetShaderName)
        {
            m_sharedMaterial = null;
        }

    }

	#region 実装メソッド
	/// <summary>
	/// Unity Update メソッド
	/// </summary>
	private void Update()
	{
        //シェーダー対象がない場合はstop
        if (m_sharedMaterial == null)
        {
            return;
        }      

        //矩形範囲を取得
        var v = new Vector3[4];
        rt.GetWorldCorners(v);
        Vector4 mRC;
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so this packs
        // (left, bottom, right, top) in world space.
        mRC = new Vector4(v[0].x, v[3].y, v[2].x, v[1].y);
        // The material is shared, so every renderer using it is clipped to this rect; with
        // ExecuteInEditMode this also runs in the editor.
        m_sharedMaterial.SetVector("_ClipRect", mRC);
    }
	#endregion
}
