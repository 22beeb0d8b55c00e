/*
 * Snapshot of a Java SKU details object taken at construction. originalJson comes from the Java
 * field mJson, price is the store's display string, and priceAmountMicros is the numeric amount in
 * millionths. The Java reference is kept and returned by getOriginalJavaObject for calls that need
 * the original object.
 */
using UnityEngine;

namespace PribeDex
{
    public class SkuDetails
    {
        private AndroidJavaObject originalObject;
        
        public string itemType;
        public string sku;
        public string type;
        public string price;
        public string title;
        public string description;
        public string originalJson;
        public long priceAmountMicros;
        public string priceCurrencyCode;
        
        public SkuDetails(AndroidJavaObject obj)
        {
            originalObject = obj;
            
            itemType = obj.Get<string>("mItemType");
            sku = obj.Get<string>("mSku");
            type = obj.Get<string>("mType");
            price = obj.Get<string>("mPrice");
            title = obj.Get<string>("mTitle");
            description = obj.Get<string>("mDescription");
            originalJson = obj.Get<string>("mJson");
            priceAmountMicros = obj.Get<long>("mPriceAmountMicros");
            priceCurrencyCode = obj.Get<string>("mPriceCurrencyCode");
        }

        public AndroidJavaObject getOriginalJavaObject()
        {
            return originalObject;
        }
    }
}
