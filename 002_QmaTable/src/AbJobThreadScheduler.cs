/*
 * Runs thread jobs on numSlot worker threads. Each worker pulls jobs from the factory until it
 * returns null, executes each job and queues it on a locked list. The coroutine drains that queue
 * each frame on the caller's side and calls finish for each job. Because the factory is called
 * from several threads at once, it must tolerate concurrent calls.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;

public class AbJobThreadScheduler
{
    public delegate AbThreadJobBase JobFactory();
    public delegate void JobFinish(AbThreadJobBase job);

    Queue<AbThreadJobBase> m_FinishList = new Queue<AbThreadJobBase>();
    int m_NumSlot;
    Thread[] m_Slot;
    JobFactory m_Factory;
    JobFinish m_Finish;

    public AbJobThreadScheduler(int numSlot)
    {
        this.m_NumSlot = numSlot;
        this.m_Slot = new Thread[this.m_NumSlot];
    }

    public IEnumerator CoExecute(JobFactory factory, JobFinish finish)
    {
        this.m_Factory = factory;
        this.m_Finish = finish;

        for (int i = 0; i < this.m_Slot.Length; ++i)
        {
            this.m_Slot[i] = new Thread(ThreadFunc);
            this.m_Slot[i].Start();
        }

        bool bFinish = false;
        while (true)
        {
            // Liveness is checked before draining, so jobs queued by threads that have just exited
            // are still drained and passed to finish before the loop stops.
            bFinish = true;
            for (int i = 0; i < this.m_Slot.Length; ++i)
            {
                if (this.m_Slot[i].IsAlive)
                {
                    bFinish = false;
                    break;
                }
            }


            // finish runs while the lock is held, so workers that want to enqueue a finished job
            // wait until the drain is done.
            lock (this.m_FinishList)
            {
                while (this.m_FinishList.Count != 0)
                {
                    AbThreadJobBase job = this.m_FinishList.Dequeue();
                    if (this.m_Finish != null)
                    {
                        this.m_Finish(job);
                    }
                }
            }

            yield return new UnityEngine.WaitForEndOfFrame();
            if (bFinish)
            {
                break;
            }
        }
    }

    void ThreadFunc()
    {
        bool bFinish = false;

        while (true)
        {
            // Each worker stops at its first null from the factory; other workers keep going until
            // they also get null.
            AbThreadJobBase job = this.m_Factory();
            if (job != null)
            {
                job.Execute();
                lock (this.m_FinishList)
                {
                    this.m_FinishList.Enqueue(job);
                }
            }
            else
            {
                bFinish = true;
            }

            if (bFinish)
            {
                break;
            }
        }
    }
}
