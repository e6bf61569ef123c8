using System.Collections.Generic;

namespace TELTATRO.CoreKit
{
	public class StringList : List<string>
	{
		/// <summary>
		/// Adds the string unless the list holds it already.
		/// </summary>
		public void AddUnique(string s)
		{
			if (!Contains(s))
				Add(s);
		}
	}
}
