using System.Xml;

namespace TELTATRO.XmlKit
{
	public static class XmlNodeWrapper
	{
		/// <summary>
		/// The attribute's value, or defaultValue when the element lacks it.
		/// </summary>
		public static string GetAttributeString(XmlElement element, string name, string defaultValue)
		{
			XmlAttribute attribute = element.GetAttributeNode(name);
			return (attribute == null) ? defaultValue : attribute.Value;
		}
	}
}
