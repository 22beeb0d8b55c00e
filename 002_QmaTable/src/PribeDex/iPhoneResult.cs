namespace PribeDex
{
	/// <summary>
	/// Represents the outcome of an in-app billing request.
	/// </summary>
    internal class iPhoneResult : Result
	{
        /// <summary>
        /// Zero means success. Every other value, negatives included, means failure, so isSuccess
        /// and isFailure are always opposites.
        /// </summary>
        private int _code;
        
        public iPhoneResult(int r)
        {
            _code = r;
        }
        
        public override int code { get { return _code; } }
        
        /// <summary>
        /// Returns true if this represents success
        /// </summary>
        public override bool isSuccess() {
            return _code == 0;
        }

        /// <summary>
        /// Returns true if this represents failure.
        /// </summary>
        public override bool isFailure() {
            return _code != 0;
        }
        
        public override int getResponse() {
			return _code;
        }
        
        /// <summary>
        /// No message is carried, so this is always empty.
        /// </summary>
        public override string getMessage() {
            return string.Empty;
        }
    }
}
