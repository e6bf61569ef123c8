using System;
using System.Text.RegularExpressions;

namespace TELTATRO.CoreKit
{
	public static class StringHelpers
	{
		/// <summary>
		/// A case-insensitive regex matching a whole name against ';'-separated wildcard patterns,
		/// where * stands for any run of characters and ? for one character.
		/// </summary>
		public static Regex GetRegexFromWildcard(string pattern)
		{
			string[] alternatives = pattern.Split(';');
			for (int i = 0; i < alternatives.Length; i++)
			{
				alternatives[i] = Regex.Escape(alternatives[i].Trim()).Replace(@"\*", ".*").Replace(@"\?", ".");
			}
			return new Regex("^(?:" + String.Join("|", alternatives) + ")$", RegexOptions.IgnoreCase);
		}
	}
}
