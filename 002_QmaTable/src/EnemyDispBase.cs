/*
 * Abstract base for an enemy's loaded display. A subclass loads the asset under a parent with
 * CoLoadEnemy, plays EnemyBody motions, reports when they end, and registers named effect anchors
 * through SetLocator, which EnemyBody reads with GetLocator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class EnemyDispBase
{
    public enum Locator
    {
        EffectIn = 0,       // 出現演出
        EffectHit,          // ヒット時の演出
        EffectDestroy,      // 撃破時の演出
    }

    private Dictionary<Locator, Transform> m_locators = new Dictionary<Locator, Transform>();

    public abstract IEnumerator CoLoadEnemy(string _assetInfoString, Transform _parent);

    public abstract void PlayMotion(EnemyBody.Anime _anime);

    // 消失アニメの終了確認は無視するか
    public abstract bool IsMotionPlayEnd(bool bDestroyNow);

    public abstract void Pause(bool _bPause);

    public abstract void SetFlashMaterial(Material _flashMaterial);

    public abstract void SetVisible(bool _bVisible);

    public abstract void AddAnimationEvents(AnimationEvent.EventCallback _cb);

    /// <summary>
    /// Adding and replacing share one path, so registering a locator again overwrites the earlier
    /// transform.
    /// </summary>
    protected void SetLocator(Locator _locator, Transform _transform)
    {
        if (!m_locators.ContainsKey(_locator))
        {
            m_locators.Add(_locator, _transform);
        } else {
            m_locators[_locator] = _transform;
        }
    }

    /// <summary>
    /// Returns null for a locator that was never registered; EnemyBody checks for this in most
    /// places before falling back to its own transform.
    /// </summary>
    public Transform GetLocator(Locator _locator)
    {
        if (!m_locators.ContainsKey(_locator))
        {
            return null;
        }
        else {
            return m_locators[_locator];
        }
    }
}
