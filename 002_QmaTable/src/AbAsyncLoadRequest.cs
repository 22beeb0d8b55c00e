/*
 * Wraps a pending asset load behind one polling interface: callers poll isDone, then call
 * GetAsset<T> to cast the loaded object. The base class reads both from a Unity
 * AssetBundleRequest. The debug subclass can instead hold an already-loaded object and report it
 * done after a countdown.
 */
using UnityEngine;

public class AbAsyncLoadRequest
{
    protected AssetBundleRequest m_Request;

    public AbAsyncLoadRequest( AssetBundleRequest req)
    {
        m_Request = req;
    }
    public virtual bool isDone
    {
        get { return (m_Request.isDone); }
    }

    private UnityEngine.Object asset
    {
        get { return (m_Request.asset); }
    }
    public virtual T GetAsset<T>() where T : UnityEngine.Object
    {
        return ((T)this.asset);
    }
}

public class AbAsyncLoadRequestDebug : AbAsyncLoadRequest
{
    private UnityEngine.Object m_Object;
    private bool m_bAbr;
    private int m_Wait;
    private bool m_bAskOk;

    public AbAsyncLoadRequestDebug(AssetBundleRequest req) :base(req)
    {
        m_Object = null;
        m_bAbr = true;
        m_Wait = 0;
        m_bAskOk = false;
    }
    public AbAsyncLoadRequestDebug(UnityEngine.Object obj)
    :base(null)
    {
        m_Object = obj;
        m_bAbr = false;
        m_Wait = 0;
        m_bAskOk = false;
    }
    /// <summary>
    /// Each query first counts m_Wait down by one while it is positive. In request mode, completion
    /// comes from the request. In object mode the load is done once the count is zero, and since
    /// both constructors start it at zero, the first query already reports done.
    /// </summary>
    public override bool isDone
    {
        get 
        {
            if(m_Wait>0)
            {
                m_Wait--;
            }
            bool bChk = false;
            if(m_bAbr)
            {
                bChk = (m_Request.isDone);
            }
            else
            {
                bChk = (0==m_Wait);
            }
            if(bChk)
            {
                m_bAskOk = true;
            }
            return bChk;
        }
    }

    private UnityEngine.Object asset
    {
        get 
        {
            if(m_bAbr)
            {
                return (m_Request.asset);
            }
            return (m_Object);
        }
    }
    /// <summary>
    /// Uses this class's own asset property, so an object-mode instance returns the held object
    /// even though its base request is null.
    /// </summary>
    public override T GetAsset<T>() 
    {
        return ((T)this.asset);
    }
}
