//----------------------------------------------------------------------------
// AssetConstantSet
// Names of the asset arrays of lwAssetHolder.
//----------------------------------------------------------------------------
public static class AssetConstantSet
{
	public const string CardCollection = "CardCollection";
}
