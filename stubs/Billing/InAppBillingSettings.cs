// Stand-in for the store billing plugin's settings (InAppBillingSettings): the product ids and the store's public key.
using System.Collections.Generic;

public class InAppBillingSettings
{
	public List<string> skus;
	public string googlePlayPublicKey;
}
