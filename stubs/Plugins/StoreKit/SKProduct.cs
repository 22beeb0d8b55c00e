// Stand-in for the iOS StoreKit product info that the unused iPhoneProductInfo wraps: plain product data.
public class SKProduct
{
	public string productIdentifier;
	public string localizedTitle;
	public string localizedDescription;
	public string displayedPrice;
	public string currency;
	public float price;
}
