/*
 * Localized texts shared by the kit, each looked up by number through StringManager, with the
 * English text as fallback.
 */
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
	public abstract class SharedStrings : StringManager
	{
		public static string DialogOK
		{
			get { return Get(1, "OK"); }
		}

		public static string DialogCancel
		{
			get { return Get(2, "Cancel"); }
		}

		internal static string Get(int id, string s)
		{
			return StringManager.Get(typeof(SharedStrings), id, s);
		}
	}
}
