/*
 * Hosts a PaymentAndroid component on a GameObject that survives scene loads and relays its
 * purchase and price-info notifications to any number of subscribers. Create must run before Init,
 * GetPackPriceInfo, CheckPriceInfos or AskToBuy, since those calls go through the m_payment
 * reference that Create sets. Destroy unhooks this manager from the component, then destroys the
 * GameObject, and leaves both references null.
 */
using UnityEngine;
using System.Collections.Generic;

public class PaymentManager
{
    public delegate void PriceInfoCallback();
    public delegate void PurchaseCallback(string sProductId, string sInAppId, PaymentBase.PaymentResult eResult, string sPurchaseData);

    private PaymentAndroid m_payment;
    private GameObject m_goPayment;
    private PurchaseCallback m_cbkPurchase;
    private PriceInfoCallback m_cbkPriceInfo;

    public PaymentManager () {}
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

    public void Create()
    {
        m_goPayment = new GameObject("PaymentManager");
        // Keeps the payment object and its component alive across scene loads.
        Object.DontDestroyOnLoad(m_goPayment);

        m_payment = m_goPayment.AddComponent<PaymentAndroid>();

        // The component calls the private relay methods rather than the subscriber delegates.
        // Subscribers added or removed later therefore still get events through m_cbkPurchase and
        // m_cbkPriceInfo.
        m_payment.AddPurchaseCallback(OnPurchase);
        m_payment.AddPriceInfoCallback(OnPriceInfo);
    }

    public void Destroy()
    {
        if (m_payment != null)
		{
            // Unhooks the relays before the reference is dropped, so the component no longer calls
            // back into this manager.
            m_payment.RemovePriceInfoCallback(OnPriceInfo);
            m_payment.RemovePurchaseCallback(OnPurchase);
            m_payment = null;
        }

        if (m_goPayment != null)
		{
            Object.Destroy(m_goPayment);
            m_goPayment = null;
        }
    }

    /// <param name="sProducts"> Liste de tous les productId de l'application. </param>
    public void Init(string[] sProducts)
    {
        // Every product id in sProducts becomes a SKU in a new list, and the Google Play key comes
        // from lwBuildSettings.
        InAppBillingSettings settings = new InAppBillingSettings();
        settings.googlePlayPublicKey = lwBuildSettings.GetGooglePlayKey();
        settings.skus = new List<string>();
        settings.skus.AddRange(sProducts);

        m_payment.InitPaymentAndroid(settings);
    }

    public PaymentBase.PriceInfo GetPackPriceInfo(string sInAppId)
    {
        return m_payment.GetPackPriceInfo(sInAppId);
    }

    public void CheckPriceInfos()
    {
        m_payment.CheckPriceInfos();
    }

    public void AskToBuy(string sProductId, string sInAppId)
    {
        m_payment.AskToBuy(sProductId, sInAppId);
    }

    void OnPurchase(string sProductId, string sInAppId, PaymentBase.PaymentResult eResult, string sPurchaseData)
    {
        // A multicast delegate field with no subscribers is null, so the relay calls it only when
        // someone is registered.
        if (m_cbkPurchase != null)
            m_cbkPurchase(sProductId, sInAppId, eResult, sPurchaseData);
    }

    void OnPriceInfo()
    {
        if (m_cbkPriceInfo != null)
            m_cbkPriceInfo();
    }
}
