using System;
using System.Data;
using System.Globalization;
using System.Xml;

namespace TELTATRO.XmlKit
{
	/// <summary>
	/// Turns table rows into elements named after the table, each non-null column an attribute.
	/// </summary>
	public static class XmlDocumentWrapper
	{
		public static XmlDocument LoadFromTable(DataTable table)
		{
			return LoadFromTable(table, "Document");
		}

		public static XmlDocument LoadFromTable(DataTable table, string documentName)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement(documentName);
			doc.AppendChild(root);
			foreach (DataRow row in table.Rows)
			{
				root.AppendChild(CreateRowElement(doc, row));
			}
			return doc;
		}

		/// <summary>
		/// The first row as the document element; null when the table has no rows.
		/// </summary>
		public static XmlDocument LoadSingleFromTable(DataTable table)
		{
			if (table.Rows.Count == 0)
				return null;
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(CreateRowElement(doc, table.Rows[0]));
			return doc;
		}

		private static XmlElement CreateRowElement(XmlDocument doc, DataRow row)
		{
			XmlElement element = doc.CreateElement(XmlConvert.EncodeLocalName(row.Table.TableName));
			foreach (DataColumn column in row.Table.Columns)
			{
				if (!row.IsNull(column))
				{
					element.SetAttribute(XmlConvert.EncodeLocalName(column.ColumnName), Convert.ToString(row[column], CultureInfo.InvariantCulture));
				}
			}
			return element;
		}
	}
}
