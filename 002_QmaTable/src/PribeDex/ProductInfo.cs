/*
 * Store product details exposed as abstract properties: id, title, description, displayed price
 * text, currency and numeric price.
 */
namespace PribeDex
{
    /// <summary>
    /// ストアの商品情報
    /// </summary>
    public abstract class ProductInfo
    {
        public abstract string productId { get; }
        public abstract string title { get; }
        public abstract string description { get; }
        public abstract string displayedPrice { get; }
        public abstract string currency { get; }
        public abstract float price { get; }
    }
}
