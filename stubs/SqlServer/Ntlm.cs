// Part of the SQL Server stand-in: the Windows sign-in. It answers the client's NTLM NEGOTIATE,
// bare or inside SPNEGO, with a CHALLENGE, and accepts whatever answer follows.
using System;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
	static class Ntlm
	{
		static readonly byte[] Signature = Encoding.ASCII.GetBytes("NTLMSSP\0");
		static readonly byte[] NtlmOid = { 0x2B, 0x06, 0x01, 0x04, 0x01, 0x82, 0x37, 0x02, 0x02, 0x0A };

		/// <summary>
		/// Any client answer to this challenge passes: the session only checks that an SSPI packet
		/// follows and never verifies it against the random server challenge, while a real Windows
		/// sign-in rejects a wrong answer.
		/// </summary>
		public static byte[] Challenge(byte[] token)
		{
			int at = IndexOf(token, Signature);
			if (at < 0)
				throw new IOException("The client offered no NTLM sign-in.");
			uint flags = BitConverter.ToUInt32(token, at + 12) & 0xE2888235u | 0x00810000u;
			byte[] challenge = Message(flags);
			if (at == 0)
				return challenge;
			// NegTokenResp: accept-incomplete, mechanism NTLM, the challenge
			return Der(0xA1, Der(0x30, Concat(Der(0xA0, Der(0x0A, new byte[] { 1 })), Der(0xA1, Der(0x06, NtlmOid)), Der(0xA2, Der(0x04, challenge)))));
		}

		static byte[] Message(uint flags)
		{
			byte[] domain = Encoding.Unicode.GetBytes("TELTATRO");
			byte[] computer = Encoding.Unicode.GetBytes("SQLSTANDIN");
			MemoryStream info = new MemoryStream();
			BinaryWriter i = new BinaryWriter(info);
			foreach (var pair in new[] { Tuple.Create((ushort)2, domain), Tuple.Create((ushort)1, computer), Tuple.Create((ushort)7, BitConverter.GetBytes(DateTime.UtcNow.ToFileTimeUtc())) })
			{
				i.Write(pair.Item1);
				i.Write((ushort)pair.Item2.Length);
				i.Write(pair.Item2);
			}
			i.Write(0);
			MemoryStream message = new MemoryStream();
			BinaryWriter w = new BinaryWriter(message);
			w.Write(Signature);
			w.Write(2);
			w.Write((ushort)domain.Length);
			w.Write((ushort)domain.Length);
			w.Write(56);
			w.Write(flags);
			byte[] serverChallenge = new byte[8];
			new Random().NextBytes(serverChallenge);
			w.Write(serverChallenge);
			w.Write(0L);
			w.Write((ushort)info.Length);
			w.Write((ushort)info.Length);
			w.Write(56 + domain.Length);
			w.Write(new byte[] { 6, 1, 0xB1, 0x1D, 0, 0, 0, 15 });
			w.Write(domain);
			w.Write(info.ToArray());
			return message.ToArray();
		}

		static byte[] Der(byte tag, byte[] content)
		{
			MemoryStream s = new MemoryStream();
			s.WriteByte(tag);
			if (content.Length < 0x80)
				s.WriteByte((byte)content.Length);
			else
			{
				s.WriteByte(0x82);
				s.WriteByte((byte)(content.Length >> 8));
				s.WriteByte((byte)content.Length);
			}
			s.Write(content, 0, content.Length);
			return s.ToArray();
		}

		static byte[] Concat(params byte[][] parts)
		{
			MemoryStream s = new MemoryStream();
			foreach (byte[] part in parts)
				s.Write(part, 0, part.Length);
			return s.ToArray();
		}

		static int IndexOf(byte[] data, byte[] pattern)
		{
			for (int i = 0; i + pattern.Length <= data.Length; i++)
			{
				int j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j])
					j++;
				if (j == pattern.Length)
					return i;
			}
			return -1;
		}
	}
}
