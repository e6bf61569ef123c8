/*
 * Static lookups that forward an id and text s to StringManager, passing typeof(Localizer) as the
 * type. One overload also passes a language list, and GetSL calls the base's GetSL.
 */
namespace TELTATRO.SqlKit
{
    abstract class Localizer : TELTATRO.CoreKit.StringManager
    {
        public static string Get(int id, string s)
        {
            return TELTATRO.CoreKit.StringManager.Get(typeof(Localizer), id, s);
        }

        public static string Get(TELTATRO.CoreKit.StringList langs, int id, string s)
        {
            return TELTATRO.CoreKit.StringManager.Get(langs, typeof(Localizer), id, s);
        }

        public static string GetSL(int id, string s)
        {
            return TELTATRO.CoreKit.StringManager.GetSL(typeof(Localizer), id, s);
        }
    }
}
