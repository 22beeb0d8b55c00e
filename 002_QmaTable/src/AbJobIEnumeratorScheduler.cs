/*
 * Runs a fixed number of coroutine jobs at once on a parent MonoBehaviour. Each frame it collects
 * finished slots, calling finish and noting errors, and unloads unused assets if any slot was
 * freed. It then refills empty slots from the factory until the factory returns null, calls
 * polling and waits for the end of the frame. The loop ends when every slot was empty and no job
 * was created, or after the frame in which a finished job reported an error; jobs still running
 * then are not awaited.
 */
using System.Collections;

public class AbJobIEnumeratorScheduler
{
    public delegate AbIEnumeratorJobBase JobFactory();
    public delegate void JobPolling(AbIEnumeratorJobBase[] slot);
    public delegate void JobFinish(int idxSlot, AbIEnumeratorJobBase job);

    UnityEngine.MonoBehaviour m_ParentMonoBehaviour;
    int m_NumSlot;
    AbIEnumeratorJobBase[] m_JobSlot;
    
    public AbJobIEnumeratorScheduler(int numSlot, UnityEngine.MonoBehaviour parentMonoBehaviour)
    {
        this.m_ParentMonoBehaviour = parentMonoBehaviour;
        this.m_NumSlot = numSlot;
        this.m_JobSlot = new AbIEnumeratorJobBase[this.m_NumSlot];
    }

    public IEnumerator CoExecute(JobFactory factory, JobPolling polling, JobFinish finish)
    {
        bool bError = false;
        while (true)
        {
            int cntInactive = 0;

            // 仕事スロットの完了をチェックする
            {
                bool bGc = false;
                for (int i = 0; i < this.m_JobSlot.Length; ++i)
                {
                    if (this.m_JobSlot[i] != null)
                    {
                        // finish is called before the slot is cleared, so the callback still sees
                        // the job, and the slot index is passed along with it.
                        if (this.m_JobSlot[i].isFinish)
						{
							if ( finish != null )
							{
								finish(i, this.m_JobSlot[i]);
							}
							if ( this.m_JobSlot[i].isError )
                            {
                                bError = true;
                            }
                            this.m_JobSlot[i] = null;
                            ++cntInactive;
                            bGc = true;
                        }
                    }
                    else
                    {
                        ++cntInactive;
                    }
                }
                if (bGc)
                {
                    yield return Utils.UnloadUnusedAssets();
                }
            }

            // 全部が実行を終了したらループ終了する
            int cntFactory = 0;
            // Filling stops at the first null from the factory, so the factory is not called again
            // until the next frame.
            for (int i = 0; i < this.m_JobSlot.Length; ++i)
            {
                if (this.m_JobSlot[i] == null)
                {
                    AbIEnumeratorJobBase job = factory();
                    if (job != null)
                    {
                        this.m_JobSlot[i] = job;
                        this.m_ParentMonoBehaviour.StartCoroutine(job.CoExecute());
                        ++cntFactory;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // cntInactive counts the slots that were empty before refilling, so exiting requires
            // that no job is running and that no new job was started.
            if (cntInactive == this.m_JobSlot.Length && cntFactory == 0)
            {
                break;
            }

            if (polling != null)
            {
                polling(this.m_JobSlot);
            }

            yield return new UnityEngine.WaitForEndOfFrame();
            // The error check runs after the frame wait, so polling has already seen the slots
            // once more.
            if (bError == true)
            {
                // エラーになったらなにもしない
                break;
            }
        }
    }
}
