/*
 * Adapts Android SKU details to ProductInfo. price converts micros to units, for example 1990000
 * micros / 1000000.0 gives 1.99, narrowed to float.
 */
namespace PribeDex
{
    internal class AndroidProductInfo : ProductInfo
    {
        private SkuDetails info;
        
        public AndroidProductInfo(SkuDetails obj)
        {
            info = obj;
        }
        
        public override string productId { get { return info.sku; } }
        public override string title { get { return info.title; } }
        public override string description { get { return info.description; } }
        public override string displayedPrice { get { return info.price; } }
        public override string currency { get { return info.priceCurrencyCode; } }
        public override float price { get { return (float)(info.priceAmountMicros / 1000000.0); } }
    }
}
