/*
 * Spawns the judge effect prefab from the asset bundle, attaches it under a given transform with a
 * given scale, and moves it to a world position. Create instantiates the prefab and returns the
 * MagicCircle found among its children. CreateWithOutCanvas builds on Create: it lifts that
 * component's object out from under its wrapper, reparents it directly to the target, and destroys
 * the wrapper. Only the effect object is left.
 */
using UnityEngine;
using Easing;

public class MagicCircle : MonoBehaviour
{
    // キャンバスを外して魔法陣を表示（スケールは１固定）
	public static MagicCircle CreateWithOutCanvas( Transform parent, Vector3 position )
    {
        // The parent is read before reparenting, so destroyObjCanvas is the object that wrapped
        // the component inside the prefab.
        MagicCircle retComponent = Create(parent, position, Vector3.one);
        GameObject destroyObjCanvas = retComponent.gameObject.transform.parent.gameObject;
        // With worldPositionStays false the local values are kept and the world placement changes,
        // so the position is applied again afterwards.
        retComponent.gameObject.transform.SetParent(parent, false);
        // The component's object has already been moved out, so it is not destroyed along with the
        // wrapper.
        Destroy( destroyObjCanvas.gameObject); // キャンバスを削除
        retComponent.SetPosition( position );
        return retComponent;
    }

	// 魔法陣表示（スケール１固定）
    public static MagicCircle Create( Transform parent, Vector3 position)
    {
        return Create(parent, position, Vector3.one);
    }

    public static MagicCircle Create(Transform parent, Vector3 position, Vector3 scale)
    {
        GameObject prefab = AbUtil.CreateResourceDefault<GameObject>("Effect/Prefab/ui/Judge.prefab");
        GameObject goMagicCircle = UnityEngine.Object.Instantiate(prefab) as GameObject;

        MagicCircle retComponent = goMagicCircle.GetComponentInChildren<MagicCircle>();
		// With a null parent, the instance stays at the scene root with the prefab's own scale,
		// and no position is set.
		if (null != parent)
		{
            goMagicCircle.transform.SetParent(parent, false);
            goMagicCircle.transform.localScale = scale;
            // パーティクル子供対策でスクリプトは専用にスケール伝播する
            var particle = goMagicCircle.GetComponentInChildren<ParticleSystem>();
            // The scale is also written straight onto the particle system's transform.
            particle.transform.localScale = scale;
            retComponent.SetPosition(position);
		}
        return retComponent;
    }

    //--------------------------------------------------------
    /// <summary>
    /// ポジション設定
    /// </summary>
    public void SetPosition( Vector3 pos )
	{
        this.gameObject.transform.position = pos;
    }
}
