
//----------------------------------------------------------------------------
// lwSingleton
// Plain (non-MonoBehaviour) singleton created on first access.
//----------------------------------------------------------------------------
public class lwSingleton<T> where T : class, new()
{
	private static T s_instance = null;

	public static T instance
	{
		get
		{
			// The first get creates the object with T's parameterless constructor, and later gets
			// return that same object; nothing locks this check.
			if( s_instance == null )
			{
				s_instance = new T();
			}
			return s_instance;
		}
	}
}
