/*
 * Job contract polled by the schedulers: finish, error and progress, plus a coroutine or a
 * blocking Execute entry point.
 */
using System.Collections;

public abstract class AbJobBase
{
    public abstract bool isFinish { get; }
    public abstract bool isError { get; }
    public abstract float progress { get; }
}

public abstract class AbIEnumeratorJobBase : AbJobBase
{
    public abstract IEnumerator CoExecute();
}

public abstract class AbThreadJobBase : AbJobBase
{
    public abstract void Execute();
}
