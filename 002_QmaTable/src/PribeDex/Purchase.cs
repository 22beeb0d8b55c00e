/*
 * Store-neutral purchase; receipt reruns the subclass's getReceipt on every read.
 */
namespace PribeDex
{
	public abstract class Purchase
	{
        public abstract string productId { get; }
        public string receipt { get { return getReceipt(); } }

        public abstract string getReceipt();
    }
}
