// Stand-in for the Google Play billing plugin (PaymentAndroid): no store answers; prices are unknown and every purchase is answered Failed on the next frame, unless a test approved it.
using System.Collections.Generic;

public class PaymentAndroid : PaymentBase
{
	struct Answer
	{
		public string sProductId;
		public string sInAppId;
		public PaymentResult eResult;
		public string sPurchaseData;
	}

	// In-app id -> purchase data, set only by tests through ApprovePurchaseForTest.
	static readonly Dictionary<string, string> s_approvedPurchases = new Dictionary<string, string>();

	readonly List<Answer> m_pendingAnswers = new List<Answer>();
	InAppBillingSettings m_settings;

	// For tests only (the game never calls it): the next purchase of sInAppId is paid, with sPurchaseData as its receipt.
	public static void ApprovePurchaseForTest(string sInAppId, string sPurchaseData)
	{
		s_approvedPurchases[sInAppId] = sPurchaseData;
	}

	public void InitPaymentAndroid(InAppBillingSettings settings)
	{
		m_settings = settings;
	}

	// The store never sent a price.
	public PriceInfo GetPackPriceInfo(string sInAppId)
	{
		return null;
	}

	// There is no store to ask, so no price info comes back.
	public void CheckPriceInfos()
	{
	}

	public void AskToBuy(string sProductId, string sInAppId)
	{
		Answer answer = new Answer { sProductId = sProductId, sInAppId = sInAppId, eResult = PaymentResult.Failed };
		string sPurchaseData;
		if (sInAppId != null && s_approvedPurchases.TryGetValue(sInAppId, out sPurchaseData))
		{
			s_approvedPurchases.Remove(sInAppId);
			answer.eResult = PaymentResult.Success;
			answer.sPurchaseData = sPurchaseData;
		}
		m_pendingAnswers.Add(answer);
	}

	void Update()
	{
		if (m_pendingAnswers.Count == 0)
		{
			return;
		}
		Answer[] answers = m_pendingAnswers.ToArray();
		m_pendingAnswers.Clear();
		foreach (Answer answer in answers)
		{
			if (m_cbkPurchase != null)
			{
				m_cbkPurchase(answer.sProductId, answer.sInAppId, answer.eResult, answer.sPurchaseData);
			}
		}
	}
}
