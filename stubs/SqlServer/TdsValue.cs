// Part of the SQL Server stand-in: typed values as TDS carries them.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
	static class TdsValue
	{
		static readonly DateTime Epoch = new DateTime(1900, 1, 1);
		public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

		/// <summary>
		/// One RPC parameter: its TYPE_INFO, then its value.
		/// </summary>
		public static object Read(byte[] m, ref int p)
		{
			byte type = m[p++];
			int scale = 0;
			switch (type)
			{
				case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24:
					p++;
					break;
				case 0x6A: case 0x6C:
					p += 2;
					scale = m[p++];
					break;
				case 0x28:
					break;
				case 0x29: case 0x2A: case 0x2B:
					scale = m[p++];
					break;
				case 0xA5: case 0xAD:
					if (BitConverter.ToUInt16(m, p) == 0xFFFF)
					{
						p += 2;
						return Plp(m, ref p, null);
					}
					p += 2;
					return Bytes(m, ref p);
				case 0xE7: case 0xEF: case 0xA7: case 0xAF:
					bool plp = BitConverter.ToUInt16(m, p) == 0xFFFF;
					// The collation bytes are skipped unread, so char and varchar text is decoded
					// with the process's default encoding rather than the code page the collation
					// names, as SQL Server does.
					p += 7;
					Encoding encoding = (type == 0xE7 || type == 0xEF) ? Encoding.Unicode : Encoding.Default;
					if (plp)
						return Plp(m, ref p, encoding);
					byte[] text = Bytes(m, ref p);
					return text == null ? null : encoding.GetString(text);
				case 0x63:
					p += 4 + 5;
					int tl = m[p++];
					if (tl == 0)
						return null;
					p += tl + 8;
					int nl = BitConverter.ToInt32(m, p);
					p += 4 + nl;
					return Encoding.Unicode.GetString(m, p - nl, nl);
				default:
					throw new SqlError(8016, "Unsupported parameter type 0x" + type.ToString("X2") + ".");
			}
			int length = m[p++];
			if (length == 0)
				return null;
			int at = p;
			p += length;
			switch (type)
			{
				case 0x26:
					return length == 1 ? m[at] : length == 2 ? BitConverter.ToInt16(m, at) : length == 4 ? BitConverter.ToInt32(m, at) : (object)BitConverter.ToInt64(m, at);
				case 0x68:
					return m[at] != 0;
				case 0x6D:
					return length == 4 ? BitConverter.ToSingle(m, at) : BitConverter.ToDouble(m, at);
				case 0x6F:
					return length == 4
						? Epoch.AddDays(BitConverter.ToUInt16(m, at)).AddMinutes(BitConverter.ToUInt16(m, at + 2))
						: Epoch.AddDays(BitConverter.ToInt32(m, at)).AddMilliseconds(BitConverter.ToUInt32(m, at + 4) * 10 / 3.0);
				case 0x6E:
					long money = length == 4 ? BitConverter.ToInt32(m, at) : ((long)BitConverter.ToInt32(m, at) << 32) | BitConverter.ToUInt32(m, at + 4);
					return money / 10000m;
				case 0x24:
					return new Guid(m.Skip(at).Take(16).ToArray());
				case 0x6A: case 0x6C:
					byte[] magnitude = new byte[16];
					Array.Copy(m, at + 1, magnitude, 0, length - 1);
					return new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4), BitConverter.ToInt32(magnitude, 8), m[at] == 0, (byte)scale);
				case 0x28:
					return new DateTime(1, 1, 1).AddDays(m[at] | m[at + 1] << 8 | m[at + 2] << 16);
				case 0x2A:
					long ticks = 0;
					for (int i = length - 4; i >= 0; i--)
						ticks = ticks << 8 | m[at + i];
					int days = m[at + length - 3] | m[at + length - 2] << 8 | m[at + length - 1] << 16;
					return new DateTime(1, 1, 1).AddDays(days).AddTicks(ticks * (long)Math.Pow(10, 7 - scale));
				default:
					throw new SqlError(8016, "Unsupported parameter type 0x" + type.ToString("X2") + ".");
			}
		}

		static byte[] Bytes(byte[] m, ref int p)
		{
			ushort length = BitConverter.ToUInt16(m, p);
			p += 2;
			if (length == 0xFFFF)
				return null;
			p += length;
			return m.Skip(p - length).Take(length).ToArray();
		}

		static object Plp(byte[] m, ref int p, Encoding encoding)
		{
			ulong total = BitConverter.ToUInt64(m, p);
			p += 8;
			if (total == ulong.MaxValue)
				return null;
			MemoryStream data = new MemoryStream();
			for (int chunk; (chunk = BitConverter.ToInt32(m, p)) != 0; p += chunk)
			{
				p += 4;
				data.Write(m, p, chunk);
			}
			p += 4;
			return encoding == null ? (object)data.ToArray() : encoding.GetString(data.ToArray());
		}

		/// <summary>
		/// COLMETADATA and a ROW for each row.
		/// </summary>
		public static void WriteResult(BinaryWriter w, Engine.Result result)
		{
			int count = result.Columns.Length;
			Type[] types = new Type[count];
			bool[] plp = new bool[count];
			byte[] scales = new byte[count];
			w.Write((byte)0x81);
			w.Write((ushort)count);
			for (int i = 0; i < count; i++)
			{
				object[] values = result.Rows.Select(r => r[i]).Where(v => v != null && !(v is DBNull)).ToArray();
				// Column types come from the first non-null value in the result, not from a
				// declared column type; a long column that is not marked wide and whose values all
				// fit in int is sent as int.
				types[i] = values.Length > 0 ? values[0].GetType() : result.Types[i];
				if (types[i] == typeof(long) && !result.Wide[i] && values.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue))
					types[i] = typeof(int);
				plp[i] = values.Any(v => (v is string && ((string)v).Length > 4000) || (v is byte[] && ((byte[])v).Length > 8000));
				// Decimal columns always go out with precision 38 and the largest scale found
				// among the values, so a value with a smaller scale is padded.
				scales[i] = (byte)values.OfType<decimal>().Select(d => (decimal.GetBits(d)[3] >> 16) & 0xFF).DefaultIfEmpty(0).Max();
				w.Write(0);
				w.Write((ushort)0x0009);
				Type t = types[i];
				if (t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte))
					w.Write(new byte[] { 0x26, (byte)Size(t) });
				else if (t == typeof(bool))
					w.Write(new byte[] { 0x68, 1 });
				else if (t == typeof(double) || t == typeof(float))
					w.Write(new byte[] { 0x6D, (byte)Size(t) });
				else if (t == typeof(decimal))
					w.Write(new byte[] { 0x6A, 17, 38, scales[i] });
				else if (t == typeof(DateTime))
					w.Write(new byte[] { 0x6F, 8 });
				else if (t == typeof(Guid))
					w.Write(new byte[] { 0x24, 16 });
				else if (t == typeof(byte[]))
				{
					w.Write((byte)0xA5);
					w.Write((ushort)(plp[i] ? 0xFFFF : 8000));
				}
				else
				{
					// Any type not listed above, and a column with only nulls and no known type,
					// is sent as nvarchar with the fixed collation, using Convert.ToString.
					types[i] = typeof(string);
					w.Write((byte)0xE7);
					w.Write((ushort)(plp[i] ? 0xFFFF : 8000));
					w.Write(Collation);
				}
				string name = result.Columns[i];
				w.Write((byte)name.Length);
				w.Write(Encoding.Unicode.GetBytes(name));
			}
			foreach (object[] row in result.Rows)
			{
				w.Write((byte)0xD1);
				for (int i = 0; i < count; i++)
					WriteValue(w, types[i], plp[i], scales[i], row[i]);
			}
		}

		static int Size(Type t)
		{
			return t == typeof(long) || t == typeof(double) ? 8 : t == typeof(short) ? 2 : t == typeof(byte) ? 1 : 4;
		}

		static void WriteValue(BinaryWriter w, Type t, bool plp, byte scale, object v)
		{
			bool isNull = v == null || v is DBNull;
			if (t == typeof(string) || t == typeof(byte[]))
			{
				byte[] data = isNull ? null : (v is byte[]) ? (byte[])v : Encoding.Unicode.GetBytes(Convert.ToString(v));
				if (plp)
				{
					w.Write(isNull ? ulong.MaxValue : (ulong)data.Length);
					if (!isNull)
					{
						if (data.Length > 0)
						{
							w.Write(data.Length);
							w.Write(data);
						}
						w.Write(0);
					}
				}
				else
				{
					w.Write(isNull ? (ushort)0xFFFF : (ushort)data.Length);
					if (!isNull)
						w.Write(data);
				}
				return;
			}
			if (isNull)
			{
				w.Write((byte)0);
				return;
			}
			if (t == typeof(decimal))
			{
				decimal d = Convert.ToDecimal(v);
				decimal unscaled = Math.Abs(Math.Round(d, scale)) * (decimal)Math.Pow(10, scale);
				int[] bits = decimal.GetBits(decimal.Truncate(unscaled));
				w.Write((byte)17);
				w.Write((byte)(d < 0 ? 0 : 1));
				w.Write(bits[0]);
				w.Write(bits[1]);
				w.Write(bits[2]);
				w.Write(0);
				return;
			}
			if (t == typeof(DateTime))
			{
				DateTime d = Convert.ToDateTime(v);
				w.Write((byte)8);
				w.Write((int)(d.Date - Epoch).TotalDays);
				w.Write((uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
				return;
			}
			if (t == typeof(Guid))
			{
				w.Write((byte)16);
				w.Write(((Guid)v).ToByteArray());
				return;
			}
			w.Write((byte)(t == typeof(bool) ? 1 : Size(t)));
			if (t == typeof(int)) w.Write(Convert.ToInt32(v));
			else if (t == typeof(long)) w.Write(Convert.ToInt64(v));
			else if (t == typeof(short)) w.Write(Convert.ToInt16(v));
			else if (t == typeof(byte)) w.Write(Convert.ToByte(v));
			else if (t == typeof(bool)) w.Write(Convert.ToBoolean(v));
			else if (t == typeof(float)) w.Write(Convert.ToSingle(v));
			else w.Write(Convert.ToDouble(v));
		}
	}
}
