/*
 * Base class for test-server tests: it passes an assets root on, runs coroutines to their end and
 * signs in.
 */
namespace Game.Tests.Server
{
	public abstract class ServerTest : JobTest
	{
		protected ServerTest(string assetsRoot = null) : base(assetsRoot) { }

		protected new void Run(System.Collections.IEnumerator co) => Until(JobTest.Run(co));

		protected void SignIn(string name = null) => Account(name);
	}
}
