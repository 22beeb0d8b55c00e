/*
 * Pools coin objects, launches them one at a time on a timer, and recycles each coin when it
 * reports a hit. Emmit takes a coin from m_Pool, or instantiates one under parent, and sets its
 * position, scale and callback. It wraps the caller's callback and argument in a Param stored on
 * the coin, deactivates the coin and queues it in objs. Update releases the oldest queued coin
 * every emitInterval seconds, activates it and pushes it with a random force. When the coin
 * invokes CbTrigger, the Animator replays animName, the caller's callback runs, and the coin is
 * pooled again or destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class CoinManager : MonoBehaviour
{
    /// <summary>
    /// Added to the pos passed to Emmit; for example, pos (10, 0, 0) puts the coin at local (10, 0,
    /// -62).
    /// </summary>
    public Vector3 offset = new Vector3(0, 0, -62.0f);
    [SerializeField] private Transform parent;
    [SerializeField] private coin_CNTRL objCoin;
    public GameObject planet;
    public Animator anim;
    public string animName = "magica_get";

    /// <summary>
    /// randomMin and randomMax give per-axis bounds for the Random.Range calls that build each
    /// launch force in Update.
    /// </summary>
    public Vector3 randomMin = new Vector3(-1500.0f, 0, 0);
    public Vector3 randomMax = new Vector3(1500.0f, -500.0f, 0);
    /// <summary>
    /// Seconds between launches; 0.0625 means at most 16 coins per second, and never more than one
    /// per frame.
    /// </summary>
    public float emitInterval = 0.0625f;
    public Vector3 smallCoinSize = new Vector3(250, 250, 250);
    /// <summary>
    /// Coins that are prepared but not yet launched, in the order Emmit queued them; IsEndEmmit
    /// reports true once this is empty.
    /// </summary>
    public Queue<GameObject> objs = new Queue<GameObject>();
    private float emitTimer;
    /// <summary>
    /// Inactive coins kept for reuse by Emmit, refilled by CbTrigger.
    /// </summary>
    Queue<coin_CNTRL> m_Pool = new Queue<coin_CNTRL>();

    public delegate void CoinHitCallback(object param);
    /// <summary>
    /// Pairs the caller's callback with its argument so both travel on the coin's param field and
    /// are read back by cast in CbTrigger.
    /// </summary>
    private class Param
    {
        public CoinHitCallback cb;
        public object param;

        public Param(CoinHitCallback _cb, object _param)
        {
            cb = _cb;
            param = _param;
        }
    };

    private static CoinHitCallback ccr;
    private void CbTrigger(coin_CNTRL obj, object param)
    {
        anim.Play(animName, 0, 0);
        Param p = (Param)obj.param;
        p.cb(p.param);
        // Once more than 30 coins are already pooled, further returning coins are destroyed
        // instead of kept.
        if (30 < m_Pool.Count)
        {
            Destroy(obj.gameObject);
        }
        else
        {
            obj.gameObject.SetActive(false);
            m_Pool.Enqueue(obj);
        }
    }

    public void EmmitTest()
    {
        bool bBig;
        // Random.Range with ints excludes the upper bound, so this picks 0 or 1: an even chance of
        // a big coin.
        if (Random.Range(0, 2) == 0)
            bBig = true;
        else
            bBig = false;

        Emmit(a => { ; }, null, Vector3.zero, bBig);
    }

    public void Emmit(CoinHitCallback cb, object param, Vector3 pos, bool bBig)
    {
        coin_CNTRL obj;
        if (m_Pool.Count == 0)
        {
            obj = Instantiate(objCoin, parent);
        }
        else
        {
            obj = m_Pool.Dequeue();
            obj.transform.SetParent(parent);
        }
        obj.Initialize();
        obj.gameObject.SetActive(true);
        obj.planet = planet;

        obj.transform.localPosition = pos + offset;
        obj.transform.localScale = Vector3.one;
        obj.callback = CbTrigger;
        // Only small coins have their child mesh rescaled to smallCoinSize.
        GameObject mesh = obj.transform.Find("magica_trail_GEO").gameObject;
        if (bBig == false)
            mesh.transform.localScale = smallCoinSize;
        Param p = new Param(cb, param);
        obj.param = p;

        // The coin stays inactive while queued; Update activates it when its turn comes.
        obj.gameObject.SetActive(false);
        objs.Enqueue(obj.gameObject);
    }

    public bool IsEndEmmit()
    {
        return objs.Count == 0;
    }

    private void Update()
    {
        // With nothing queued the timer is reset to 0, so the first coin of the next batch
        // launches on the first Update after it is queued.
        if (objs.Count > 0)
        {
            emitTimer -= Time.deltaTime;
            // The interval is added, not assigned, so overshoot carries over: a timer of -0.01
            // becomes 0.0525, which keeps the average rate steady when frames run long.
            if (emitTimer > 0) return;

            //!---------------------------------------------------------
            //! [発射]
            //!---------------------------------------------------------
            emitTimer += emitInterval;
            GameObject obj = objs.Dequeue();
            obj.SetActive(true);
            Rigidbody body = obj.GetComponent<Rigidbody>();
            body.AddForce(new Vector3(
                Random.Range(randomMin.x, randomMax.x),
                Random.Range(randomMin.y, randomMax.y),
                Random.Range(randomMin.z, randomMax.z)
            ));
        }
        else
            emitTimer = 0;
    }
}
