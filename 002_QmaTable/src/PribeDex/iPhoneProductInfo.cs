/*
 * Adapts the wrapped SKProduct to ProductInfo by forwarding each property. price is taken as
 * given, with no micros conversion like the Android version.
 */
namespace PribeDex
{
    internal class iPhoneProductInfo : ProductInfo
    {
        private SKProduct info;
        
        public iPhoneProductInfo(SKProduct obj)
        {
            info = obj;
        }
        
        public override string productId { get { return info.productIdentifier; } }
        public override string title { get { return info.localizedTitle; } }
        public override string description { get { return info.localizedDescription; } }
        public override string displayedPrice { get { return info.displayedPrice; } }
        public override string currency { get { return info.currency; } }
        public override float price { get { return info.price; } }
    }
}
