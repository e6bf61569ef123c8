// Part of the SQL Server stand-in: one client connection speaking TDS 7.4.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
	/// <summary>
	/// An error the client raises as SqlException.
	/// </summary>
	class SqlError : Exception
	{
		public readonly int Number;

		public SqlError(int number, string message) : base(message)
		{
			Number = number;
		}
	}

	class Session
	{
		const byte SqlBatch = 1, Rpc = 3, Reply = 4, Attention = 6, TransactionManager = 14, Login7 = 16, Sspi = 17, PreLogin = 18;
		const ushort DoneMore = 1, DoneError = 2, DoneCount = 0x10, DoneAttention = 0x20;

		readonly Stream mStream;
		readonly Engine mEngine = new Engine();
		int mPacketSize = 4096;
		long mTransaction;

		/// <summary>
		/// A connection over TCP or over the user instance's pipe.
		/// </summary>
		public Session(Stream stream)
		{
			mStream = stream;
		}

		public void Run()
		{
			try
			{
				byte type;
				while (Read(out type) is byte[] message)
					Handle(type, message);
			}
			catch (IOException)
			{
			}
			finally
			{
				mEngine.Dispose();
				mStream.Close();
			}
		}

		void Handle(byte type, byte[] message)
		{
			MemoryStream reply = new MemoryStream();
			BinaryWriter w = new BinaryWriter(reply, Encoding.Unicode);
			switch (type)
			{
				case PreLogin:
					// VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off), terminator
					w.Write(new byte[] { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF,
						9, 0, 0x13, 0x88, 0, 0, 2, 0, 0 });
					break;
				case Login7:
					Login(message, w);
					break;
				case SqlBatch:
					// Only the total length of ALL_HEADERS is used to skip them; the transaction
					// descriptor they carry is ignored here, so requests are not matched to the
					// transaction the client names.
					int text = SkipHeaders(message);
					Execute(Encoding.Unicode.GetString(message, text, message.Length - text), new List<KeyValuePair<string, object>>(), w, false);
					break;
				case Rpc:
					ExecuteRpc(message, w);
					break;
				case TransactionManager:
					Transact(message, w);
					break;
				case Attention:
					Done(w, 0xFD, DoneAttention, 0);
					break;
				default:
					return;
			}
			Send(Reply, reply.ToArray());
		}

		#region Packets

		byte[] Read(out byte type)
		{
			MemoryStream message = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;
			do
			{
				if (!Fill(header))
					return null;
				type = header[0];
				byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
				if (!Fill(body))
					return null;
				message.Write(body, 0, body.Length);
			}
			while ((header[1] & 1) == 0);
			return message.ToArray();
		}

		bool Fill(byte[] buffer)
		{
			for (int done = 0, n; done < buffer.Length; done += n)
			{
				n = mStream.Read(buffer, done, buffer.Length - done);
				if (n == 0)
					return false;
			}
			return true;
		}

		void Send(byte type, byte[] data)
		{
			int chunk = mPacketSize - 8;
			for (int offset = 0, id = 1; offset < data.Length || offset == 0; offset += chunk, id++)
			{
				int length = Math.Min(chunk, data.Length - offset);
				bool last = offset + length >= data.Length;
				byte[] packet = new byte[length + 8];
				packet[0] = type;
				packet[1] = (byte)(last ? 1 : 0);
				packet[2] = (byte)((length + 8) >> 8);
				packet[3] = (byte)(length + 8);
				packet[6] = (byte)id;
				Array.Copy(data, offset, packet, 8, length);
				mStream.Write(packet, 0, packet.Length);
				if (last)
					break;
			}
		}

		static int SkipHeaders(byte[] message)
		{
			return BitConverter.ToInt32(message, 0);
		}

		#endregion

		#region Login

		void Login(byte[] m, BinaryWriter w)
		{
			mPacketSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(m, 8)));
			bool integrated = (m[25] & 0x80) != 0;
			string database = LoginString(m, 68);
			string file = LoginString(m, 82);
			if (integrated)
			{
				byte[] token = new byte[BitConverter.ToUInt16(m, 80)];
				Array.Copy(m, BitConverter.ToUInt16(m, 78), token, 0, token.Length);
				byte[] challenge = Ntlm.Challenge(token);
				w.Write((byte)0xED);
				w.Write((ushort)challenge.Length);
				w.Write(challenge);
				Send(Reply, ((MemoryStream)w.BaseStream).ToArray());
				w.BaseStream.SetLength(0);
				byte type;
				// Only the packet type of the client's answer is checked, and its content is
				// dropped; SQL Server would end a sign-in with a wrong answer as a failed login.
				if (Read(out type) == null || type != Sspi)
					throw new IOException("The sign-in was not completed.");
			}
			try
			{
				mEngine.Open(database, file);
			}
			catch (SqlError e)
			{
				Error(w, e);
				Done(w, 0xFD, DoneError, 0);
				return;
			}
			EnvChange(w, 1, mEngine.Database, "master");
			EnvChange(w, 4, mPacketSize.ToString(), "4096");
			EnvChange(w, 7, TdsValue.Collation, new byte[0]);
			// fUserInstance: the client reconnects to the named pipe, which it maps to this path.
			if ((m[27] & 0x04) != 0)
				EnvChange(w, 0x13, @"\\.\pipe\" + Program.UserInstancePipe.Replace('/', '\\'), "");
			byte[] name = Encoding.Unicode.GetBytes("Microsoft SQL Server");
			w.Write((byte)0xAD);
			w.Write((ushort)(1 + 4 + 1 + name.Length + 4));
			w.Write((byte)1);
			w.Write(new byte[] { 0x74, 0, 0, 4 });
			w.Write((byte)(name.Length / 2));
			w.Write(name);
			w.Write(new byte[] { 9, 0, 0x13, 0x88 });
			if ((m[27] & 0x10) != 0)
				w.Write(new byte[] { 0xAE, 0xFF });
			Done(w, 0xFD, 0, 0);
		}

		static string LoginString(byte[] m, int field)
		{
			return Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, field), 2 * BitConverter.ToUInt16(m, field + 2));
		}

		#endregion

		#region Requests

		void ExecuteRpc(byte[] m, BinaryWriter w)
		{
			int p = SkipHeaders(m);
			ushort nameLength = BitConverter.ToUInt16(m, p);
			p += 2;
			// The procedure's name or ID is skipped unread, so every RPC runs as sp_executesql;
			// SQL Server would run whichever procedure the request names.
			if (nameLength == 0xFFFF)
				p += 2;
			else
				p += 2 * nameLength;
			p += 2;
			List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
			while (p < m.Length)
			{
				int length = m[p++];
				string name = Encoding.Unicode.GetString(m, p, 2 * length);
				p += 2 * length + 1;
				parameters.Add(new KeyValuePair<string, object>(name, TdsValue.Read(m, ref p)));
			}
			// sp_executesql: the statement, the parameters' declarations, then the parameters
			Execute((string)parameters[0].Value, parameters.Skip(2).ToList(), w, true);
		}

		void Execute(string sql, List<KeyValuePair<string, object>> parameters, BinaryWriter w, bool rpc)
		{
			byte done = rpc ? (byte)0xFF : (byte)0xFD;
			try
			{
				List<Engine.Result> results = mEngine.Execute(sql, parameters);
				if (results.Count == 0)
					results.Add(new Engine.Result());
				for (int i = 0; i < results.Count; i++)
				{
					Engine.Result result = results[i];
					if (result.NewDatabase != null)
						EnvChange(w, 1, result.NewDatabase, result.OldDatabase);
					if (result.Columns != null)
						TdsValue.WriteResult(w, result);
					bool more = rpc || i < results.Count - 1;
					Done(w, done, (ushort)((more ? DoneMore : 0) | (result.Count >= 0 ? DoneCount : 0)), Math.Max(0, result.Count), result.Columns != null);
				}
				if (rpc)
				{
					w.Write((byte)0x79);
					w.Write(0);
					Done(w, 0xFE, 0, 0);
				}
			}
			catch (SqlError e)
			{
				Error(w, e);
				Done(w, 0xFD, DoneError, 0);
			}
		}

		void Transact(byte[] m, BinaryWriter w)
		{
			ushort request = BitConverter.ToUInt16(m, SkipHeaders(m));
			byte[] descriptor = BitConverter.GetBytes(mTransaction + 1);
			if (request == 5)
			{
				mEngine.Execute("BEGIN TRANSACTION", null);
				mTransaction++;
				EnvChange(w, 8, descriptor, new byte[0]);
			}
			else
			{
				// Any request other than 5 (begin) or 7 (commit) runs ROLLBACK TRANSACTION,
				// including save-point or DTC requests, which SQL Server handles each in its own
				// way; the isolation level and name a begin request carries are ignored.
				mEngine.Execute(request == 7 ? "COMMIT TRANSACTION" : "ROLLBACK TRANSACTION", null);
				EnvChange(w, (byte)(request == 7 ? 9 : 10), new byte[0], BitConverter.GetBytes(mTransaction));
			}
			Done(w, 0xFD, 0, 0);
		}

		#endregion

		#region Tokens

		/// <summary>
		/// The end of a statement; the client counts the rows of one that is no SELECT as affected.
		/// </summary>
		static void Done(BinaryWriter w, byte token, ushort status, long count, bool select = false)
		{
			w.Write(token);
			w.Write(status);
			w.Write((ushort)(select ? 0xC1 : 0));
			w.Write(count);
		}

		static void EnvChange(BinaryWriter w, byte type, string value, string old)
		{
			w.Write((byte)0xE3);
			w.Write((ushort)(3 + 2 * value.Length + 2 * old.Length));
			w.Write(type);
			w.Write((byte)value.Length);
			w.Write(Encoding.Unicode.GetBytes(value));
			w.Write((byte)old.Length);
			w.Write(Encoding.Unicode.GetBytes(old));
		}

		static void EnvChange(BinaryWriter w, byte type, byte[] value, byte[] old)
		{
			w.Write((byte)0xE3);
			w.Write((ushort)(3 + value.Length + old.Length));
			w.Write(type);
			w.Write((byte)value.Length);
			w.Write(value);
			w.Write((byte)old.Length);
			w.Write(old);
		}

		static void Error(BinaryWriter w, SqlError e)
		{
			byte[] message = Encoding.Unicode.GetBytes(e.Message);
			byte[] server = Encoding.Unicode.GetBytes(Program.Instance);
			w.Write((byte)0xAA);
			w.Write((ushort)(4 + 1 + 1 + 2 + message.Length + 1 + server.Length + 1 + 4));
			w.Write(e.Number);
			w.Write((byte)1);
			w.Write((byte)16);
			w.Write((ushort)(message.Length / 2));
			w.Write(message);
			w.Write((byte)(server.Length / 2));
			w.Write(server);
			w.Write((byte)0);
			w.Write(1);
		}

		#endregion
	}
}
