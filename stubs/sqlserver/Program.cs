// STAND-IN FOR MICROSOFT SQL SERVER, for GALDAVO's tests and example only: not SQL Server.
// A TCP server on 127.0.0.1 that speaks as much TDS 7.4 as Mono's SqlClient uses for SQLHelper's
// calls (PRELOGIN without encryption, any LOGIN7, SQL batches, RPC) and hands every statement to
// SQLite (Mono.Data.Sqlite, an in-memory database), which does the real work. A batch
// "CREATE PROCEDURE name @a type, ... AS statements" keeps the statements under that name, and an
// RPC by that name runs them with the call's parameters; "Delete [T] where" gets its FROM.
// Usage: mono SqlServerStandIn.exe PORT [file.sql ...]   (each file runs as one batch at start)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public static class Program
    {
        private static readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
        private static readonly Dictionary<string, string> procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public static void Main(string[] args)
        {
            db.Open();
            for (int i = 1; i < args.Length; i++)
            {
                Tokens output = new Tokens();
                Run(output, File.ReadAllText(args[i]), new List<KeyValuePair<string, object>>(), false);
                if (output.Failed != null) { Console.Error.WriteLine(args[i] + ": " + output.Failed); Environment.Exit(1); }
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream net = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(net, out type)) != null)
                    {
                        Tokens output = new Tokens();
                        if (type == 0x12) output.Bytes(PreLogin());
                        else if (type == 0x10) Login(output);
                        else if (type == 0x01) Run(output, Encoding.Unicode.GetString(message, BitConverter.ToInt32(message, 0), message.Length - BitConverter.ToInt32(message, 0)), new List<KeyValuePair<string, object>>(), false);
                        else if (type == 0x03) Rpc(output, message);
                        else if (type == 0x06) output.Done(0xFD, 0x20, 0, 0);
                        else { output.Error("TDS message type " + type + " is not supported by the stand-in"); output.Done(0xFD, 2, 0, 0); }
                        Send(net, output.ToArray());
                    }
                }
                catch (IOException) { }
            }
        }

        /// <summary>Reads one client message, the payloads of its packets up to the end-of-message one.</summary>
        private static byte[] ReadMessage(Stream net, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                if (!ReadFully(net, header)) { type = 0; return null; }
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(net, body)) { type = 0; return null; }
                message.Write(body, 0, body.Length);
                type = header[0];
            } while ((header[1] & 1) == 0);
            return message.ToArray();
        }

        private static bool ReadFully(Stream net, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = net.Read(buffer, read, buffer.Length - read)) <= 0) return false;
            return true;
        }

        /// <summary>Sends a tabular result in packets of at most 4096 bytes.</summary>
        private static void Send(Stream net, byte[] data)
        {
            byte id = 1;
            for (int offset = 0; offset == 0 || offset < data.Length; offset += 4088)
            {
                int n = Math.Min(4088, data.Length - offset);
                byte[] packet = new byte[n + 8];
                packet[0] = 4;
                packet[1] = (byte)(offset + n >= data.Length ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[6] = id++;
                Buffer.BlockCopy(data, offset, packet, 8, n);
                net.Write(packet, 0, packet.Length);
            }
        }

        /// <summary>PRELOGIN answer: VERSION 11.0, ENCRYPTION not supported, INSTOPT ok, MARS off.</summary>
        private static byte[] PreLogin()
        {
            // The same fixed answer goes back whatever the client sent, and it always declines
            // encryption, whereas SQL Server can negotiate TLS at this step.
            return new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF,
                11, 0, 0, 0, 0, 0, 2, 0, 0 };
        }

        /// <summary>
        /// Every LOGIN7 is accepted without looking at its user name or password, whereas SQL
        /// Server authenticates the login and rejects wrong credentials.
        /// </summary>
        private static void Login(Tokens t)
        {
            t.EnvChange(1, Tokens.BVarChar("master"), Tokens.BVarChar("master"));
            t.EnvChange(7, new byte[] { 5, collation[0], collation[1], collation[2], collation[3], collation[4] }, new byte[] { 0 });
            t.EnvChange(4, Tokens.BVarChar("4096"), Tokens.BVarChar("4096"));
            byte[] name = Tokens.BVarChar("SQL Server stand-in");
            t.WriteByte(0xAD);
            t.UShort(1 + 4 + name.Length + 4);
            t.Bytes(1, 0x74, 0, 0, 4);
            t.Bytes(name);
            t.Bytes(11, 0, 0, 0);
            t.Done(0xFD, 0, 0, 0);
        }

        /// <summary>An RPC: sp_executesql runs its statement, any other name a kept procedure.</summary>
        private static void Rpc(Tokens t, byte[] message)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(message));
            r.BaseStream.Position = r.ReadInt32();
            int length = r.ReadUInt16();
            string name = length == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "") : Encoding.Unicode.GetString(r.ReadBytes(length * 2));
            r.ReadUInt16();
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            while (r.BaseStream.Position < message.Length)
            {
                string parameter = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte();
                parameters.Add(new KeyValuePair<string, object>(parameter, ReadValue(r)));
            }
            string sql;
            if (name == "sp_executesql")
            {
                sql = (string)parameters[0].Value;
                parameters.RemoveRange(0, Math.Min(2, parameters.Count));
            }
            else if (!procedures.TryGetValue(ProcedureName(name), out sql))
            {
                t.Error("Could not find stored procedure '" + name + "'.");
                t.Done(0xFE, 2, 0, 0);
                return;
            }
            Run(t, sql, parameters, true);
        }

        private static string ProcedureName(string name)
        {
            return Regex.Replace(name.Replace("[", "").Replace("]", ""), @"^dbo\.", "", RegexOptions.IgnoreCase);
        }

        /// <summary>Reads a parameter's TYPE_INFO and value, for the types SqlClient sends for SQLHelper.</summary>
        private static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            if (type == 0xE7 || type == 0xA5)
            {
                int max = r.ReadUInt16();
                if (type == 0xE7) r.ReadBytes(5);
                byte[] data;
                if (max != 0xFFFF)
                {
                    int n = r.ReadUInt16();
                    data = n == 0xFFFF ? null : r.ReadBytes(n);
                }
                else if (r.ReadUInt64() == ulong.MaxValue) data = null;
                else
                {
                    MemoryStream plp = new MemoryStream();
                    for (int n; (n = r.ReadInt32()) > 0; ) plp.Write(r.ReadBytes(n), 0, n);
                    data = plp.ToArray();
                }
                if (data == null) return DBNull.Value;
                return type == 0xE7 ? Encoding.Unicode.GetString(data) : (object)data;
            }
            int scale = 0;
            r.ReadByte();
            if (type == 0x6A || type == 0x6C) { r.ReadByte(); scale = r.ReadByte(); }
            int size = r.ReadByte();
            if (size == 0) return DBNull.Value;
            byte[] v = r.ReadBytes(size);
            switch (type)
            {
                case 0x26: return size == 1 ? v[0] : size == 2 ? BitConverter.ToInt16(v, 0) : size == 4 ? BitConverter.ToInt32(v, 0) : (object)BitConverter.ToInt64(v, 0);
                case 0x68: return v[0] != 0;
                case 0x6D: return size == 4 ? BitConverter.ToSingle(v, 0) : (object)BitConverter.ToDouble(v, 0);
                case 0x6F: return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v, 0)).AddTicks(BitConverter.ToUInt32(v, 4) * 100000L / 3);
                case 0x24: return new Guid(v);
                case 0x6A: case 0x6C:
                    byte[] m = new byte[17];
                    Buffer.BlockCopy(v, 1, m, 0, size - 1);
                    return new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), v[0] == 0, (byte)scale);
            }
            throw new NotSupportedException("TDS type 0x" + type.ToString("X2") + " is not supported by the stand-in");
        }

        /// <summary>Runs SQL on SQLite and writes its result sets, row counts or error as tokens.</summary>
        private static void Run(Tokens t, string sql, List<KeyValuePair<string, object>> parameters, bool inProcedure)
        {
            byte done = inProcedure ? (byte)0xFF : (byte)0xFD;
            int affected = -1;
            try
            {
                // One lock and one in-memory SQLite database serve all connections, so batches run
                // strictly one at a time and everything is lost when the process exits. SQL Server
                // runs sessions concurrently and keeps its databases on disk.
                lock (db)
                {
                    Match create = Regex.Match(sql, @"^\s*create\s+proc(?:edure)?\s+(\S+).*?\sas\s(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    if (create.Success)
                        procedures[ProcedureName(create.Groups[1].Value)] = create.Groups[2].Value;
                    else
                        using (SqliteCommand command = new SqliteCommand(Regex.Replace(sql, @"\bdelete\s+(?!from\b)", "DELETE FROM ", RegexOptions.IgnoreCase), db))
                        {
                            foreach (KeyValuePair<string, object> p in parameters) command.Parameters.AddWithValue(p.Key, p.Value);
                            using (SqliteDataReader reader = command.ExecuteReader())
                            {
                                do { if (reader.FieldCount > 0) ResultSet(t, reader, done); } while (reader.NextResult());
                                affected = reader.RecordsAffected;
                            }
                        }
                }
            }
            catch (Exception e)
            {
                t.Error(e.Message);
                t.Done(inProcedure ? (byte)0xFE : done, 2, 0, 0);
                return;
            }
            if (inProcedure && affected >= 0) t.Done(done, 0x11, 0, affected);
            t.Done(inProcedure ? (byte)0xFE : done, (ushort)(!inProcedure && affected >= 0 ? 0x10 : 0), 0, Math.Max(affected, 0));
        }

        /// <summary>COLMETADATA, a ROW a row and a DONE with the row count.</summary>
        private static void ResultSet(Tokens t, SqliteDataReader reader, byte done)
        {
            int n = reader.FieldCount;
            Type[] types = new Type[n];
            for (int c = 0; c < n; c++)
                if (reader.GetDataTypeName(c) != "") types[c] = reader.GetFieldType(c);
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[n];
                reader.GetValues(row);
                rows.Add(row);
            }
            int[] scales = new int[n];
            t.WriteByte(0x81);
            t.UShort(n);
            for (int c = 0; c < n; c++)
            {
                foreach (object[] row in rows)
                {
                    if (types[c] == null && !(row[c] is DBNull)) types[c] = row[c].GetType();
                    if (row[c] is decimal) scales[c] = Math.Max(scales[c], decimal.GetBits((decimal)row[c])[3] >> 16 & 0xFF);
                }
                t.Bytes(0, 0, 0, 0, 1, 0);
                Type type = types[c];
                if (type == typeof(bool)) t.Bytes(0x68, 1);
                else if (type == typeof(byte) || type == typeof(short) || type == typeof(int) || type == typeof(long)) t.Bytes(0x26, (byte)IntSize(type));
                else if (type == typeof(float) || type == typeof(double)) t.Bytes(0x6D, 8);
                else if (type == typeof(decimal)) t.Bytes(0x6A, 17, 38, (byte)scales[c]);
                else if (type == typeof(DateTime)) t.Bytes(0x2A, 7);
                else if (type == typeof(Guid)) t.Bytes(0x24, 16);
                else if (type == typeof(byte[])) t.Bytes(0xA5, 0xFF, 0xFF);
                else { types[c] = typeof(string); t.Bytes(0xE7, 0xFF, 0xFF); t.Bytes(collation); }
                t.Bytes(Tokens.BVarChar(reader.GetName(c)));
            }
            foreach (object[] row in rows)
            {
                t.WriteByte(0xD1);
                for (int c = 0; c < n; c++) t.Value(types[c], row[c], scales[c]);
            }
            t.Done(done, 0x11, 0xC1, rows.Count);
        }

        private static int IntSize(Type type)
        {
            return type == typeof(byte) ? 1 : type == typeof(short) ? 2 : type == typeof(int) ? 4 : 8;
        }

        /// <summary>A token stream being built.</summary>
        private class Tokens : MemoryStream
        {
            /// <summary>The message of the last ERROR token, if any.</summary>
            public string Failed;

            public static byte[] BVarChar(string s)
            {
                byte[] b = new byte[s.Length * 2 + 1];
                b[0] = (byte)s.Length;
                Encoding.Unicode.GetBytes(s, 0, s.Length, b, 1);
                return b;
            }

            public void Bytes(params byte[] b) { Write(b, 0, b.Length); }
            public void UShort(int v) { Bytes((byte)v, (byte)(v >> 8)); }

            public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
            {
                WriteByte(0xE3);
                UShort(1 + newValue.Length + oldValue.Length);
                WriteByte(type);
                Bytes(newValue);
                Bytes(oldValue);
            }

            public void Done(byte token, ushort status, ushort command, long count)
            {
                WriteByte(token);
                UShort(status);
                UShort(command);
                Bytes(BitConverter.GetBytes(count));
            }

            public void Error(string message)
            {
                Failed = message;
                byte[] text = Encoding.Unicode.GetBytes(message);
                byte[] server = BVarChar("stand-in");
                WriteByte(0xAA);
                UShort(4 + 1 + 1 + 2 + text.Length + server.Length + 1 + 4);
                // Every error carries number 50000 and severity 16, whatever went wrong, whereas
                // SQL Server sends a distinct number for each kind of error.
                Bytes(BitConverter.GetBytes(50000));
                Bytes(1, 16);
                UShort(message.Length);
                Bytes(text);
                Bytes(server);
                Bytes(0, 1, 0, 0, 0);
            }

            /// <summary>One column value in the type its COLMETADATA gave.</summary>
            public void Value(Type type, object value, int scale)
            {
                if (type == typeof(string) || type == typeof(byte[]))
                {
                    if (value is DBNull) { Bytes(BitConverter.GetBytes(ulong.MaxValue)); return; }
                    byte[] data = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                    Bytes(BitConverter.GetBytes((long)data.Length));
                    if (data.Length > 0) { Bytes(BitConverter.GetBytes(data.Length)); Bytes(data); }
                    Bytes(0, 0, 0, 0);
                }
                else if (value is DBNull) WriteByte(0);
                else if (type == typeof(bool)) Bytes(1, (byte)(Convert.ToBoolean(value) ? 1 : 0));
                else if (type == typeof(double) || type == typeof(float)) { WriteByte(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(value))); }
                else if (type == typeof(decimal))
                {
                    decimal d = Convert.ToDecimal(value);
                    byte[] m = BigInteger.Parse(Math.Abs(d).ToString("F" + scale, CultureInfo.InvariantCulture).Replace(".", "")).ToByteArray();
                    byte[] magnitude = new byte[16];
                    Buffer.BlockCopy(m, 0, magnitude, 0, Math.Min(16, m.Length));
                    Bytes(17, (byte)(d < 0 ? 0 : 1));
                    Bytes(magnitude);
                }
                else if (type == typeof(DateTime))
                {
                    DateTime date = Convert.ToDateTime(value);
                    WriteByte(8);
                    Write(BitConverter.GetBytes(date.TimeOfDay.Ticks), 0, 5);
                    Write(BitConverter.GetBytes((int)(date.Date - DateTime.MinValue).TotalDays), 0, 3);
                }
                else if (type == typeof(Guid)) { WriteByte(16); Bytes(((Guid)value).ToByteArray()); }
                else
                {
                    int size = IntSize(type);
                    WriteByte((byte)size);
                    Write(BitConverter.GetBytes(Convert.ToInt64(value)), 0, size);
                }
            }
        }
    }
}
