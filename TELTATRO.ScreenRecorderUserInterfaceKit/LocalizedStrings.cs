/*
 * Wraps StringManager lookups so that each call passes typeof(LocalizedStrings) along with a
 * numeric id and default text. The commands and the form call Get with distinct ids. The class is
 * abstract, and only its static methods are used.
 */
#region Using directives
using System.Windows.Forms;
using TELTATRO.CoreKit;
#endregion

namespace TELTATRO.ScreenRecorderUserInterfaceKit
{
    abstract class LocalizedStrings : TELTATRO.CoreKit.StringManager
    {
        public static string Get(int id, string s) 
        {
            return StringManager.Get(typeof(LocalizedStrings), id, s);
        }

        /// <summary>
        /// This is the same lookup, but it also passes a list of languages to StringManager.
        /// </summary>
        public static string Get (StringList langs, int id, string s) 
        {
            return StringManager.Get (langs, typeof(LocalizedStrings), id, s);
        }

        public static string GetSL (int id, string s)
        {
            return StringManager.GetSL(typeof(LocalizedStrings), id, s);
        }
    }
}
