// Stand-in for the store billing plugin (PaymentBase): purchase results, store prices and the purchase and price-info callbacks.
using System.Globalization;
using TMPro;
using UnityEngine;

public class PaymentBase : MonoBehaviour
{
	public enum PaymentResult
	{
		Success,
		Cancelled,
		Failed,
	}

	public delegate void PurchaseCallback(string sProductId, string sInAppId, PaymentResult eResult, string sPurchaseData);

	public delegate void PriceInfoCallback();

	// A store price in its currency.
	public class PriceInfo
	{
		public float fPrice;
		public string sCurrencyCode;
		public string sCurrencySymbol;

		// The price times fMultiplier, with the currency symbol when the font can draw it, else with the currency code.
		public string GetFormattedPriceSafe(TMP_FontAsset font, float fMultiplier)
		{
			string sPrice = (fPrice * fMultiplier).ToString("0.00", CultureInfo.InvariantCulture);
			if (!string.IsNullOrEmpty(sCurrencySymbol) && font != null && font.characterDictionary != null)
			{
				bool bWritable = true;
				foreach (char c in sCurrencySymbol)
				{
					bWritable &= font.characterDictionary.ContainsKey(c);
				}
				if (bWritable)
				{
					return sCurrencySymbol + sPrice;
				}
			}
			return sPrice + " " + sCurrencyCode;
		}
	}

	protected PurchaseCallback m_cbkPurchase;
	protected PriceInfoCallback m_cbkPriceInfo;

	public void AddPurchaseCallback(PurchaseCallback cbk)
	{
		m_cbkPurchase += cbk;
	}

	public void RemovePurchaseCallback(PurchaseCallback cbk)
	{
		m_cbkPurchase -= cbk;
	}

	public void AddPriceInfoCallback(PriceInfoCallback cbk)
	{
		m_cbkPriceInfo += cbk;
	}

	public void RemovePriceInfoCallback(PriceInfoCallback cbk)
	{
		m_cbkPriceInfo -= cbk;
	}
}
