// Stand-in for Microsoft SQL Server: the TDS side. It speaks as much of the TDS protocol as
// System.Data.SqlClient needs here (PRELOGIN without TLS, LOGIN7, SQL batches, RPC) and hands
// every statement to Engine. It is not SQL Server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
	public class StandInException : Exception
	{
		public readonly int Number;
		public StandInException(int number, string message) : base(message) { Number = number; }
	}

	/// <summary>One result of a statement: a row set, or only a count of the rows it affected.</summary>
	public class Result
	{
		public string[] Names;
		public List<object[]> Rows = new List<object[]>();
		public int Affected = -1;
	}

	class TdsSession
	{
		readonly Stream stream;
		readonly StandInServer server;
		Engine engine;
		int packetSize = 4096;
		readonly MemoryStream output = new MemoryStream();
		static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

		public TdsSession(Stream stream, StandInServer server)
		{
			this.stream = stream;
			this.server = server;
		}

		public void Run()
		{
			try
			{
				byte type;
				byte[] message;
				while ((message = ReadMessage(out type)) != null)
				{
					switch (type)
					{
						case 0x12: Prelogin(); break;
						case 0x10: if (!Login(message)) return; break;
						case 0x01: Answer(() => engine.Execute(Ucs2(message, AllHeadersLength(message), message.Length - AllHeadersLength(message)), new Dictionary<string, object>()), 0xFD); break;
						case 0x03: Rpc(message); break;
						case 0x06: Done(0xFD, 0x20, 0, 0); break;
					}
					Flush();
				}
			}
			catch (IOException) { }
			finally
			{
				if (engine != null) engine.Dispose();
				stream.Close();
			}
		}

		byte[] ReadMessage(out byte type)
		{
			MemoryStream body = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;
			do
			{
				if (!ReadFully(header, 8)) return null;
				type = header[0];
				byte[] part = new byte[((header[2] << 8) | header[3]) - 8];
				if (!ReadFully(part, part.Length)) return null;
				body.Write(part, 0, part.Length);
			} while ((header[1] & 0x01) == 0);
			return body.ToArray();
		}

		bool ReadFully(byte[] buffer, int count)
		{
			int read = 0;
			while (read < count)
			{
				int n = stream.Read(buffer, read, count - read);
				if (n <= 0) return false;
				read += n;
			}
			return true;
		}

		void Flush()
		{
			byte[] data = output.ToArray();
			output.SetLength(0);
			int offset = 0, id = 1;
			do
			{
				int size = Math.Min(packetSize - 8, data.Length - offset);
				bool last = offset + size >= data.Length;
				byte[] packet = new byte[size + 8];
				packet[0] = 0x04;
				packet[1] = (byte)(last ? 1 : 0);
				packet[2] = (byte)((size + 8) >> 8);
				packet[3] = (byte)(size + 8);
				packet[6] = (byte)id++;
				Array.Copy(data, offset, packet, 8, size);
				stream.Write(packet, 0, packet.Length);
				offset += size;
			} while (offset < data.Length);
			stream.Flush();
		}

		void Prelogin()
		{
			// VERSION, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT, THREADID, MARS; then their data.
			byte[] lengths = { 6, 1, 1, 4, 1 };
			int offset = lengths.Length * 5 + 1;
			for (int i = 0; i < lengths.Length; i++)
			{
				output.WriteByte((byte)i);
				output.WriteByte((byte)(offset >> 8));
				output.WriteByte((byte)offset);
				output.WriteByte(0);
				output.WriteByte(lengths[i]);
				offset += lengths[i];
			}
			output.WriteByte(0xFF);
			Bytes(8, 0, 0x07, 0xF7, 0, 0, 2, 0, 0, 0, 0, 0, 0);
		}

		bool Login(byte[] m)
		{
			packetSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(m, 8)));
			string user = LoginString(m, 40);
			byte[] scrambled = new byte[BitConverter.ToUInt16(m, 46) * 2];
			Array.Copy(m, BitConverter.ToUInt16(m, 44), scrambled, 0, scrambled.Length);
			for (int i = 0; i < scrambled.Length; i++)
			{
				int b = scrambled[i] ^ 0xA5;
				scrambled[i] = (byte)(((b << 4) & 0xF0) | (b >> 4));
			}
			string database = LoginString(m, 68);
			// An empty database name in LOGIN7 always becomes master here, whereas SQL Server
			// falls back to the default database set for the login.
			if (database.Length == 0) database = "master";
			try
			{
				engine = server.Open(user, Encoding.Unicode.GetString(scrambled), database);
			}
			catch (StandInException e)
			{
				Error(e.Number, e.Message, 14);
				Done(0xFD, 0x02, 0, 0);
				Flush();
				return false;
			}
			EnvChange(1, database, "master");
			output.WriteByte(0xE3);
			Short(8);
			Bytes(7, 5);
			output.Write(Collation, 0, 5);
			output.WriteByte(0);
			output.WriteByte(0xAD);
			Short(1 + 4 + 1 + 2 * "Microsoft SQL Server".Length + 4);
			Bytes(1, 0x74, 0, 0, 4);
			BVarchar("Microsoft SQL Server");
			Bytes(8, 0, 0x07, 0xF7);
			EnvChange(4, packetSize.ToString(), "4096");
			Done(0xFD, 0, 0, 0);
			return true;
		}

		static string LoginString(byte[] m, int at)
		{
			return Ucs2(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
		}

		static int AllHeadersLength(byte[] m)
		{
			return BitConverter.ToInt32(m, 0);
		}

		static string Ucs2(byte[] m, int offset, int count)
		{
			return Encoding.Unicode.GetString(m, offset, count);
		}

		void Rpc(byte[] m)
		{
			int p = AllHeadersLength(m);
			int nameLength = BitConverter.ToUInt16(m, p);
			p += 2;
			string procedure = null;
			if (nameLength == 0xFFFF)
			{
				// Only procedure id 10, sp_executesql, is known here; any other id in the RPC
				// procedure list, such as sp_prepare or sp_execute, gets an empty name, whereas
				// SQL Server runs those procedures.
				procedure = BitConverter.ToUInt16(m, p) == 10 ? "sp_executesql" : "";
				p += 2;
			}
			else
			{
				procedure = Ucs2(m, p, nameLength * 2);
				p += nameLength * 2;
			}
			p += 2;
			List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
			while (p < m.Length)
			{
				string name = Ucs2(m, p + 1, m[p] * 2);
				p += 1 + m[p] * 2 + 1;
				parameters.Add(new KeyValuePair<string, object>(name, ReadValue(m, ref p)));
			}
			if (procedure == "sp_executesql")
			{
				Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
				// The declaration string, the second parameter of sp_executesql, is skipped, and
				// the values are matched by name without case; SQL Server instead checks each
				// passed parameter against that declaration.
				for (int i = 2; i < parameters.Count; i++) values[parameters[i].Key] = parameters[i].Value;
				Answer(() => engine.Execute((string)parameters[0].Value, values), 0xFE);
			}
			else
			{
				List<object> arguments = new List<object>();
				foreach (KeyValuePair<string, object> parameter in parameters) arguments.Add(parameter.Value);
				Answer(() => engine.Call(procedure, arguments), 0xFE);
			}
		}

		static object ReadValue(byte[] m, ref int p)
		{
			byte type = m[p++];
			switch (type)
			{
				case 0xE7: case 0xEF: case 0xA7: case 0xAF:
				{
					int max = BitConverter.ToUInt16(m, p);
					p += 2 + 5;
					Encoding encoding = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.GetEncoding(1252);
					if (max == 0xFFFF)
					{
						long total = BitConverter.ToInt64(m, p);
						p += 8;
						if (total == -1) return null;
						MemoryStream text = new MemoryStream();
						int chunk;
						while ((chunk = BitConverter.ToInt32(m, p)) > 0)
						{
							text.Write(m, p + 4, chunk);
							p += 4 + chunk;
						}
						p += 4;
						return encoding.GetString(text.ToArray());
					}
					int length = BitConverter.ToUInt16(m, p);
					p += 2;
					if (length == 0xFFFF) return null;
					p += length;
					return encoding.GetString(m, p - length, length);
				}
				default:
				{
					// INTN, BITN, FLTN and the like: a size byte, then a length byte and the value.
					p++;
					int length = m[p++];
					p += length;
					if (length == 0) return null;
					if (type == 0x6D) return length == 8 ? BitConverter.ToDouble(m, p - 8) : BitConverter.ToSingle(m, p - 4);
					long value = 0;
					for (int i = length - 1; i >= 0; i--) value = (value << 8) | m[p - length + i];
					return value;
				}
			}
		}

		void Answer(Func<List<Result>> work, byte doneToken)
		{
			List<Result> results;
			try
			{
				results = work();
			}
			catch (StandInException e)
			{
				Error(e.Number, e.Message, 16);
				Done(doneToken, 0x02, 0, 0);
				return;
			}
			catch (Exception e)
			{
				Error(50000, e.Message, 16);
				Done(doneToken, 0x02, 0, 0);
				return;
			}
			if (results.Count == 0) Done(doneToken, 0, 0, 0);
			for (int i = 0; i < results.Count; i++)
			{
				int more = i < results.Count - 1 ? 0x01 : 0;
				if (results[i].Names != null) RowSet(results[i]);
				int count = results[i].Names != null ? results[i].Rows.Count : results[i].Affected;
				Done(doneToken, (count >= 0 ? 0x10 : 0) | more, results[i].Names != null ? 0xC1 : 0xC3, Math.Max(0, count));
			}
		}

		void RowSet(Result result)
		{
			int columns = result.Names.Length;
			Type[] types = new Type[columns];
			for (int c = 0; c < columns; c++)
			{
				foreach (object[] row in result.Rows)
				{
					if (row[c] == null || row[c] is DBNull) continue;
					Type t = row[c].GetType();
					if (types[c] == null) types[c] = t;
					else if (types[c] != t) types[c] = IsNumber(types[c]) && IsNumber(t) ? (types[c] == typeof(double) || t == typeof(double) ? typeof(double) : typeof(long)) : typeof(string);
				}
				// Column types are guessed from the values in the rows, where SQL Server sends
				// each column's declared type. A column with no non-null value is sent as
				// nvarchar(max), a Guid as text, and decimal or float as float.
				if (types[c] == null || types[c] == typeof(Guid) || types[c] == typeof(decimal) || types[c] == typeof(float)) types[c] = types[c] == typeof(decimal) || types[c] == typeof(float) ? typeof(double) : typeof(string);
			}
			output.WriteByte(0x81);
			Short(columns);
			for (int c = 0; c < columns; c++)
			{
				Bytes(0, 0, 0, 0, 1, 0);
				Type t = types[c];
				if (t == typeof(string)) { Bytes(0xE7, 0xFF, 0xFF); output.Write(Collation, 0, 5); }
				else if (t == typeof(byte[])) Bytes(0xA5, 0xFF, 0xFF);
				else if (t == typeof(DateTime)) Bytes(0x6F, 8);
				else if (t == typeof(double)) Bytes(0x6D, 8);
				else if (t == typeof(bool)) Bytes(0x68, 1);
				else Bytes(0x26, (byte)IntSize(t));
				BVarchar(result.Names[c]);
			}
			foreach (object[] row in result.Rows)
			{
				output.WriteByte(0xD1);
				for (int c = 0; c < columns; c++) Value(types[c], row[c] is DBNull ? null : row[c]);
			}
		}

		static bool IsNumber(Type t)
		{
			return t == typeof(byte) || t == typeof(short) || t == typeof(int) || t == typeof(long) || t == typeof(double);
		}

		static int IntSize(Type t)
		{
			return t == typeof(byte) ? 1 : t == typeof(short) ? 2 : t == typeof(int) ? 4 : 8;
		}

		void Value(Type t, object v)
		{
			if (t == typeof(string) || t == typeof(byte[]))
			{
				if (v == null) { Bytes(0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF); return; }
				byte[] data = t == typeof(string) ? Encoding.Unicode.GetBytes(Convert.ToString(v)) : (byte[])v;
				output.Write(BitConverter.GetBytes((long)data.Length), 0, 8);
				if (data.Length > 0)
				{
					output.Write(BitConverter.GetBytes(data.Length), 0, 4);
					output.Write(data, 0, data.Length);
				}
				output.Write(BitConverter.GetBytes(0), 0, 4);
				return;
			}
			if (v == null) { output.WriteByte(0); return; }
			if (t == typeof(DateTime))
			{
				DateTime d = Convert.ToDateTime(v);
				output.WriteByte(8);
				output.Write(BitConverter.GetBytes((d.Date - new DateTime(1900, 1, 1)).Days), 0, 4);
				output.Write(BitConverter.GetBytes((uint)(d.TimeOfDay.TotalMilliseconds * 3 / 10)), 0, 4);
			}
			else if (t == typeof(double))
			{
				output.WriteByte(8);
				output.Write(BitConverter.GetBytes(Convert.ToDouble(v)), 0, 8);
			}
			else if (t == typeof(bool))
			{
				Bytes(1, (byte)(Convert.ToBoolean(v) ? 1 : 0));
			}
			else
			{
				int size = IntSize(t);
				output.WriteByte((byte)size);
				output.Write(BitConverter.GetBytes(Convert.ToInt64(v)), 0, size);
			}
		}

		void Error(int number, string message, byte severity)
		{
			string serverName = "StandIn";
			output.WriteByte(0xAA);
			Short(4 + 1 + 1 + 2 + message.Length * 2 + 1 + serverName.Length * 2 + 1 + 4);
			output.Write(BitConverter.GetBytes(number), 0, 4);
			Bytes(1, severity);
			Short(message.Length);
			output.Write(Encoding.Unicode.GetBytes(message), 0, message.Length * 2);
			BVarchar(serverName);
			BVarchar("");
			output.Write(BitConverter.GetBytes(1), 0, 4);
		}

		void Done(byte token, int status, int command, long count)
		{
			output.WriteByte(token);
			Short(status);
			Short(command);
			output.Write(BitConverter.GetBytes(count), 0, 8);
		}

		void EnvChange(byte type, string newValue, string oldValue)
		{
			output.WriteByte(0xE3);
			Short(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2);
			output.WriteByte(type);
			BVarchar(newValue);
			BVarchar(oldValue);
		}

		void BVarchar(string s)
		{
			output.WriteByte((byte)s.Length);
			output.Write(Encoding.Unicode.GetBytes(s), 0, s.Length * 2);
		}

		void Short(int value)
		{
			Bytes((byte)value, (byte)(value >> 8));
		}

		void Bytes(params byte[] bytes)
		{
			output.Write(bytes, 0, bytes.Length);
		}
	}
}
