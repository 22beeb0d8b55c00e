/*
 * Copies a Java purchase object's fields into public C# fields. It keeps the Java reference, so
 * consumeItem can pass the same object back.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PribeDex
{
    public class AndroidPurchase : Purchase
    {
        private AndroidJavaObject originalObject;
        
        public string itemType;
        public string orderId;
        public string packageName;
        public string sku;
        public long purchaseTime;
        public int purchaseState;
        public string developerPayload;
        public string token;
        public string originalJson;
        public string signature;
        
        /// <summary>
        /// Fields are read once here through their Java field names. Later changes to the Java
        /// object are not reflected, and a renamed Java field breaks construction.
        /// </summary>
        public AndroidPurchase(AndroidJavaObject obj)
        {
            originalObject = obj;
            
            itemType = obj.Get<string>("mItemType");
            orderId = obj.Get<string>("mOrderId");
            packageName = obj.Get<string>("mPackageName");
            sku = obj.Get<string>("mSku");
            purchaseTime = obj.Get<long>("mPurchaseTime");
            purchaseState = obj.Get<int>("mPurchaseState");
            developerPayload = obj.Get<string>("mDeveloperPayload");
            token = obj.Get<string>("mToken");
            originalJson = obj.Get<string>("mOriginalJson");
            signature = obj.Get<string>("mSignature");
        }
        
        public override string productId { get { return sku; } }
        
        public AndroidJavaObject getOriginalJavaObject()
        {
            return originalObject;
        }

        /// <summary>
        /// Builds a JSON object whose "receipt" is the purchase's original JSON string and whose
        /// "signature" is its signature. Purchase.receipt rebuilds this on every read.
        /// </summary>
        public override string getReceipt()
        {
            var payload = new Dictionary<string, object>()
            {
                { "receipt", originalJson },
                { "signature", signature },
            };
            
            return MiniJSON.Json.Serialize(payload);
        }
    }
}
