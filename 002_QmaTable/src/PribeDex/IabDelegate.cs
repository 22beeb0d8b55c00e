/*
 * Callback delegate types shared by item-detail lookups and by the buy and consume flows.
 */
using System.Collections.Generic;

namespace PribeDex
{
    public class IabDelegate
    {
        public delegate void OnGetItemDetailsFinished(Result result, List<ProductInfo> details);
        public delegate void OnBuyFinishedDelegate(Result result, Purchase purchase);
    }
}
