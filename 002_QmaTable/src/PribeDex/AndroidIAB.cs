/*
 * Bridges Unity C# to in-app billing methods on the current Android activity. Each asynchronous
 * operation posts a runnable to the Android UI thread, which calls a named method on the activity
 * and passes an AndroidJavaProxy listener. When the Java side calls the listener, it wraps the
 * Java result and data in C# types (AndroidResult, AndroidPurchase, AndroidProductInfo). It then
 * hands the caller's delegate to InAppBilling.RunOnMainThread, so user callbacks run on Unity's
 * main thread rather than the thread Java called back on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PribeDex
{
    public class AndroidIAB
    {
        public delegate void OnGetInventoryFinished(Result result, List<Purchase> purchases);
        public delegate void OnConsumeFinished(Result result, Purchase purchase);

        /// <summary>
        /// Looks up UnityPlayer's static currentActivity on every call, so each operation targets
        /// whichever activity is current at that moment.
        /// </summary>
        private static AndroidJavaObject getCurrentActivity()
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject> ("currentActivity");
            return activity;
        }

        /// <summary>
        /// Fire-and-forget: the Java initializeIAB call runs later on the UI thread, no callback
        /// reports its outcome, and this method returns before it runs.
        /// </summary>
        public static void initialize(string base64EncodedPublicKey, bool debuggable)
        {
            AndroidJavaObject activity = getCurrentActivity();
            activity.Call ("runOnUiThread", new AndroidJavaRunnable(() => {
                activity.Call("initializeIAB", base64EncodedPublicKey, debuggable);
            }));
        }

        /// <summary>
        /// Unlike the other calls, this runs synchronously on the calling thread without
        /// runOnUiThread, and returns the Java bool directly.
        /// </summary>
        public static bool canMakePayment()
        {
            AndroidJavaObject activity = getCurrentActivity();
            return activity.Call<bool>("canMakePayment");
        }
        
        /// <summary>
        /// The Java interface name passed to the base constructor must match the Java side, and the
        /// method below must keep the exact name and parameters the Java callback invokes.
        /// </summary>
        public class OnGetItemDetailsFinishedListener : AndroidJavaProxy
        {
            private IabDelegate.OnGetItemDetailsFinished mCallbackFunc;
            
            internal OnGetItemDetailsFinishedListener(IabDelegate.OnGetItemDetailsFinished cb)
                : base("jp.garvetra.android.common.iab.GarvetraIabUnityPlayerActivity$OnGetItemDetailsFinishedListener")
            {
                mCallbackFunc = cb;
            }
            
            /// <summary>
            /// details is read as a Java List through size and get. Each element is copied into
            /// SkuDetails and wrapped as AndroidProductInfo before switching threads; when size is
            /// 0, the callback gets an empty list.
            /// </summary>
            public void onGetItemDetailsFinished(AndroidJavaObject result, AndroidJavaObject details)
            {
                var skus = new List<ProductInfo>();
                Result iabresult = new AndroidResult(result);
                int count = details.Call<int>("size");
                Debug.Log(string.Empty + count + " item details.");
                for (int i = 0; i < count; ++i)
                {
                    AndroidJavaObject ajo = details.Call<AndroidJavaObject>("get", i);
                    SkuDetails detail = new SkuDetails(ajo);
                    skus.Add(new AndroidProductInfo(detail));
                }
                
                // Only the user callback moves to the main thread; the result wrapper and the
                // finished list are captured by the closure.
                InAppBilling.RunOnMainThread(() => {
                    mCallbackFunc(iabresult, skus);
                });
            }
        }
        
        /// <summary>
        /// Uses the same listener as getItemDetails, so even a single SKU arrives in the callback
        /// as a list.
        /// </summary>
        public static void getItemDetail(string sku, IabDelegate.OnGetItemDetailsFinished cb)
        {
            AndroidJavaObject activity = getCurrentActivity();
            AndroidJavaRunnable task = new AndroidJavaRunnable(() => {
                activity.Call("getItemDetail", sku, new OnGetItemDetailsFinishedListener(cb));
            });

            activity.Call("runOnUiThread", task);
        }
        
        public static void getItemDetails(string[] skus, IabDelegate.OnGetItemDetailsFinished cb)
        {
            AndroidJavaObject activity = getCurrentActivity();
            AndroidJavaRunnable task = new AndroidJavaRunnable(() => {
                activity.Call("getItemDetails", skus, new OnGetItemDetailsFinishedListener(cb));
            });
            
            activity.Call("runOnUiThread", task);
        }

        public class OnGetInventoryFinishedListener : AndroidJavaProxy {
            private OnGetInventoryFinished mCallbackFunc;

            internal OnGetInventoryFinishedListener(OnGetInventoryFinished cb)
                : base("jp.garvetra.android.common.iab.GarvetraIabUnityPlayerActivity$OnGetInventoryFinishedListener") {
                mCallbackFunc = cb;
            }

            /// <summary>
            /// Copies every purchase into an AndroidPurchase on the callback thread. The
            /// AndroidResult still holds the Java object, so its getters query Java each time they
            /// are read.
            /// </summary>
            public void onGetInventoryFinished(AndroidJavaObject result, AndroidJavaObject purchases)
            {
                Result iabresult = new AndroidResult(result);
                List<Purchase> purchasesList = new List<Purchase>();
                
                int count = purchases.Call<int>("size");
                for (int i = 0; i < count; ++i)
                {
                    AndroidJavaObject ajo = purchases.Call<AndroidJavaObject>("get", i);
                    Purchase purchase = new AndroidPurchase(ajo);
                    purchasesList.Add(purchase);
                }
                
                InAppBilling.RunOnMainThread(() => {
                    mCallbackFunc(iabresult, purchasesList);
                });
            }
        }
        
        public static void getInventory(OnGetInventoryFinished cb)
        {
            AndroidJavaObject activity = getCurrentActivity();
            AndroidJavaRunnable task = new AndroidJavaRunnable(() => {
                activity.Call("getInventory", new OnGetInventoryFinishedListener(cb));
            });

            activity.Call("runOnUiThread", task);
        }

        public class OnBuyFinishedListener : AndroidJavaProxy {
            private IabDelegate.OnBuyFinishedDelegate mCallbackFunc;

            internal OnBuyFinishedListener(IabDelegate.OnBuyFinishedDelegate cb)
                : base("jp.garvetra.android.common.iab.GarvetraIabUnityPlayerActivity$OnBuyFinishedListener") {
                mCallbackFunc = cb;
            }

            /// <summary>
            /// On success, info becomes an AndroidPurchase. Otherwise the callback receives null
            /// for the purchase, so handlers must check the result before using it.
            /// </summary>
            public void onBuyFinished(AndroidJavaObject result, AndroidJavaObject info)
            {
                Result iabresult = new AndroidResult(result);
                if (iabresult.isSuccess())
                {
                    Purchase purchase = new AndroidPurchase(info);
                    
                    InAppBilling.RunOnMainThread(() => {
                        mCallbackFunc(iabresult, purchase);
                    });
                }
                else
                {
                    InAppBilling.RunOnMainThread(() => {
                        mCallbackFunc(iabresult, null);
                    });
                }
            }
        }
        
        /// <summary>
        /// The Java buyItem receives arguments in the order sku, listener, payload; that order must
        /// match the Java method.
        /// </summary>
        public static void _buyItem(string sku, string developerPayload, IabDelegate.OnBuyFinishedDelegate cb)
        {
            AndroidJavaObject activity = getCurrentActivity();
            AndroidJavaRunnable task = new AndroidJavaRunnable(() => {
                activity.Call("buyItem", sku, new OnBuyFinishedListener(cb), developerPayload);
            });
            
            activity.Call("runOnUiThread", task);
        }

        /// <summary>
        /// Returns false without ever invoking cb when canMakePayment is false. True only means the
        /// request was queued; the outcome arrives through cb. The developer payload is a JSON
        /// object with nonce, price and currency keys, taken from the nonce and the ProductInfo.
        /// </summary>
        public static bool buyItem(ProductInfo product, string nonce, IabDelegate.OnBuyFinishedDelegate cb)
        {
            if (canMakePayment())
            {
                var payload = new Dictionary<string, object>()
                {
                    { "nonce", nonce },
                    { "price", product.price },
                    { "currency", product.currency },
                };
                
                var json = MiniJSON.Json.Serialize(payload);

                _buyItem (product.productId, json, cb);
                return true;
            }
            return false;
        }

        public class OnConsumeFinishedListener : AndroidJavaProxy {
            private IabDelegate.OnBuyFinishedDelegate mCallbackFunc;

            internal OnConsumeFinishedListener(IabDelegate.OnBuyFinishedDelegate cb)
                : base("jp.garvetra.android.common.iab.GarvetraIabUnityPlayerActivity$OnConsumeFinishedListener") {
                mCallbackFunc = cb;
            }

            /// <summary>
            /// Unlike onBuyFinished, info is wrapped whatever the result, so AndroidPurchase reads
            /// its fields from info on failure too.
            /// </summary>
            public void onConsumeFinished(AndroidJavaObject result, AndroidJavaObject info)
            {
                Result iabresult = new AndroidResult(result);
                Purchase purchase = new AndroidPurchase(info);
                
                InAppBilling.RunOnMainThread(() => {
                    mCallbackFunc(iabresult, purchase);
                });
            }
        }

        /// <summary>
        /// The purchase must be an AndroidPurchase. The cast happens inside the runnable on the UI
        /// thread, and it hands Java the same Java object the purchase was built from.
        /// </summary>
        public static void consumeItem(Purchase purchase, IabDelegate.OnBuyFinishedDelegate cb)
        {
            AndroidJavaObject activity = getCurrentActivity();
            AndroidJavaRunnable task = new AndroidJavaRunnable(() => {
                activity.Call("consumeItem", ((AndroidPurchase)purchase).getOriginalJavaObject(), new OnConsumeFinishedListener(cb));
            });

            activity.Call("runOnUiThread", task);
        }
    }
}
