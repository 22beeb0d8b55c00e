/*
 * Wraps a Java billing result without copying it. Each getter calls into Java on access, and code
 * is simply getResponse.
 */
using UnityEngine;

namespace PribeDex
{
    public class AndroidResult : Result
    {
        private AndroidJavaObject originalObject;

		public AndroidResult (AndroidJavaObject obj)
		{
            originalObject = obj;
		}
					
		public override int getResponse() {
            return originalObject.Get<int>("mResponse");
		}

        public override int code { get { return getResponse(); } }

		public override string getMessage() {
            return originalObject.Get<string>("mMessage");
		}

		public override bool isSuccess() {
            return originalObject.Call<bool>("isSuccess");
		}
		
		public override bool isFailure() {
            return originalObject.Call<bool>("isFailure");
		}
	}
}
