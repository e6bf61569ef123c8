using System;

namespace TELTATRO.CoreKit
{
	/// <summary>
	/// Localized strings, looked up by the type that owns them and an id. Only the source language
	/// ships, so the text given with the id is the text returned.
	/// </summary>
	public abstract class StringManager
	{
		public static string Get(Type owner, int id, string s)
		{
			return s;
		}

		public static string Get(StringList langs, Type owner, int id, string s)
		{
			return s;
		}

		/// <summary>
		/// The text in the source language.
		/// </summary>
		public static string GetSL(Type owner, int id, string s)
		{
			return s;
		}
	}
}
