/*
 * Loads one bundle asynchronously through AssetBundleManager. The encrypted-on-memory flag is set
 * when the entry is encrypted, and the compress flag is added only if the entry is also encrypted.
 * The coroutine waits frame by frame until the manager reports the bundle done; on error it
 * unloads the bundle before setting finish.
 */
using System.Collections;
using UnityEngine;

class AbJobRead : AbIEnumeratorJobBase
{
    AbConfig.ABInfo m_Info;
    bool m_bFinish = false;
    bool m_bError = false;

    public AbJobRead(AbConfig.ABInfo info)
    {
        this.m_Info = info;
    }

    override public bool isFinish { get { return this.m_bFinish; } }
    override public bool isError { get { return this.m_bError; } }
    /// <summary>
    /// Progress is always 0 for this job, so progress from it carries no information.
    /// </summary>
    override public float progress { get { return 0f; } }

    public AbConfig.ABInfo info
    {
        get { return this.m_Info; }
    }

    override public IEnumerator CoExecute()
    {
        AssetBundleManager.ABAttribute attr = 0;
		if ( info.encrypt == true )
		{
			attr |= AssetBundleManager.ABAttribute.EncryptOnMemory;
			if ( info.compress == true )
			{
				attr |= AssetBundleManager.ABAttribute.Compress;
			}
		}
		AssetBundleManager.LoadAsync(this.m_Info.name, this.m_Info.crc, info.offset, attr);

        while (!AssetBundleManager.IsDone(m_Info.name))
        {
            yield return new WaitForEndOfFrame();
        }
        
        this.m_bError = AssetBundleManager.IsError(m_Info.name);
        if (this.m_bError)
        {
            AssetBundleManager.Unload(m_Info.name, false);
        }

        this.m_bFinish = true;
        yield return null;
    }
}
