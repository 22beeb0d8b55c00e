/*
 * Abstract result of a billing request, exposing a code, a response, a message and success or
 * failure checks.
 */
namespace PribeDex
{
    /// <summary>
    /// 課金リクエストの結果
    /// </summary>
    public abstract class Result
    {
        public abstract int code { get; }
        public abstract int getResponse();
        public abstract string getMessage();
        public abstract bool isSuccess();
        public abstract bool isFailure();
    }
}
