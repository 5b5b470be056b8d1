using System.Collections.Generic;

namespace com.quararex.common.utils
{
	/// <summary>
	/// A list handed to scripts.
	/// </summary>
	public class ScriptFriendlyArrayList<T> : List<T>
	{
	}
}
