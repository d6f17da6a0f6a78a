//----------------------------------------------------------------------------
// AssetHolderParam
// Element indices into the "View" asset array.
//----------------------------------------------------------------------------
public static class AssetHolderParam
{
	public enum Type
	{
		PreFabFullView = 0,
	}
}
