// Replacement for SQL Server (see Program.cs): one client connection speaking TDS 7.4 as SqlClient does: PRELOGIN
// without encryption, LOGIN7 with a SQL login, stored procedures as RPC, and transaction-manager requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerReplacement
{
    public sealed class TdsSession
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly Encoding VarChar = Encoding.Latin1;

        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly Database database;
        private readonly List<long> open = new List<long>();

        public TdsSession(TcpClient client, Database database)
        {
            this.client = client;
            this.database = database;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte[] message = Read(out byte type);
                    if (message == null)
                    {
                        return;
                    }
                    switch (type)
                    {
                        case 0x12:
                            Send(PreLogin());
                            break;
                        case 0x10:
                            // The LOGIN7 body is not read: any user name, password and database
                            // are accepted without checks, unlike SQL Server.
                            Send(Login());
                            break;
                        case 0x03:
                            Send(Rpc(message));
                            break;
                        case 0x0E:
                            Send(TransactionManager(message));
                            break;
                        case 0x06:
                            Send(Done(0xFD, 0x20, 0));
                            break;
                        default:
                            // SQL batches (type 0x01) and other message types end here with an
                            // error, whereas SQL Server runs text batches.
                            Send(Error(new SqlError(40000, 16, "Only stored procedures are carried out here."), 0xFD));
                            break;
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                foreach (long transaction in open)
                {
                    database.End(transaction, false);
                }
                client.Close();
            }
        }

        // A whole message: the packets up to the one with the end-of-message status bit.
        private byte[] Read(out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadExactly(header))
                {
                    return null;
                }
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadExactly(body))
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                {
                    return message.ToArray();
                }
            }
        }

        private bool ReadExactly(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        // A tabular-result message, cut into packets of at most 4096 bytes.
        private void Send(byte[] data)
        {
            const int size = 4096 - 8;
            int offset = 0;
            byte id = 1;
            do
            {
                int length = Math.Min(size, data.Length - offset);
                bool last = offset + length >= data.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = id++;
                Array.Copy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < data.Length);
        }

        private static byte[] PreLogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, terminator; then their data.
            byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            MemoryStream data = new MemoryStream();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                data.Write(new[] { (byte)i, (byte)(offset >> 8), (byte)offset, (byte)(options[i].Length >> 8), (byte)options[i].Length }, 0, 5);
                offset += options[i].Length;
            }
            data.WriteByte(0xFF);
            foreach (byte[] option in options)
            {
                data.Write(option, 0, option.Length);
            }
            return data.ToArray();
        }

        private static byte[] Login()
        {
            MemoryStream data = new MemoryStream();
            BinaryWriter w = new BinaryWriter(data);
            w.Write((byte)0xE3);
            w.Write((ushort)8);
            w.Write((byte)7);
            w.Write((byte)5);
            w.Write(Collation);
            w.Write((byte)0);
            byte[] name = Encoding.Unicode.GetBytes("Microsoft SQL Server");
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + name.Length + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Write((byte)(name.Length / 2));
            w.Write(name);
            w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            w.Write(Done(0xFD, 0, 0));
            return data.ToArray();
        }

        private static byte[] Done(byte token, ushort status, long count)
        {
            MemoryStream data = new MemoryStream();
            BinaryWriter w = new BinaryWriter(data);
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(count);
            return data.ToArray();
        }

        private static byte[] Error(SqlError error, byte done)
        {
            MemoryStream data = new MemoryStream();
            BinaryWriter w = new BinaryWriter(data);
            byte[] message = Encoding.Unicode.GetBytes(error.Message);
            byte[] server = Encoding.Unicode.GetBytes("127.0.0.1");
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length + 1 + server.Length + 1 + 4));
            w.Write(error.Number);
            w.Write((byte)1);
            w.Write(error.Severity);
            w.Write((ushort)(message.Length / 2));
            w.Write(message);
            w.Write((byte)(server.Length / 2));
            w.Write(server);
            w.Write((byte)0);
            w.Write(1);
            w.Write(Done(done, 0x02, 0));
            return data.ToArray();
        }

        // The transaction descriptor from ALL_HEADERS; position moves past them.
        private static long Headers(byte[] message, ref int position)
        {
            int total = BitConverter.ToInt32(message, position);
            long transaction = 0;
            for (int p = position + 4; p < position + total; p += BitConverter.ToInt32(message, p))
            {
                if (BitConverter.ToUInt16(message, p + 4) == 2)
                {
                    transaction = BitConverter.ToInt64(message, p + 6);
                }
            }
            position += total;
            return transaction;
        }

        private byte[] TransactionManager(byte[] message)
        {
            int position = 0;
            long current = Headers(message, ref position);
            ushort request = BitConverter.ToUInt16(message, position);
            MemoryStream data = new MemoryStream();
            BinaryWriter w = new BinaryWriter(data);
            w.Write((byte)0xE3);
            w.Write((ushort)11);
            if (request == 5)
            {
                long transaction = database.Begin();
                open.Add(transaction);
                w.Write((byte)8);
                w.Write((byte)8);
                w.Write(transaction);
                w.Write((byte)0);
            }
            else if (request == 7 || request == 8)
            {
                database.End(current, request == 7);
                open.Remove(current);
                w.Write((byte)(request == 7 ? 9 : 10));
                w.Write((byte)0);
                w.Write((byte)8);
                w.Write(current);
            }
            else
            {
                return Error(new SqlError(40000, 16, "Transaction request " + request + " is not carried out here."), 0xFD);
            }
            w.Write(Done(0xFD, 0, 0));
            return data.ToArray();
        }

        private byte[] Rpc(byte[] message)
        {
            int position = 0;
            long transaction = Headers(message, ref position);
            ushort length = BitConverter.ToUInt16(message, position);
            position += 2;
            string name;
            if (length == 0xFFFF)
            {
                // A procedure sent by its well-known number, such as sp_executesql, gets a name
                // the script never declares, so Execute answers error 2812, where SQL Server would
                // run that system procedure.
                name = "sp_procid_" + BitConverter.ToUInt16(message, position);
                position += 2;
            }
            else
            {
                name = Encoding.Unicode.GetString(message, position, length * 2);
                position += length * 2;
            }
            position += 2;
            Dictionary<string, object> parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            try
            {
                while (position < message.Length && message[position] != 0x80 && message[position] != 0xFF)
                {
                    int nameLength = message[position++];
                    string parameter = Encoding.Unicode.GetString(message, position, nameLength * 2).TrimStart('@');
                    position += nameLength * 2;
                    byte status = message[position++];
                    object value = Value(message, ref position);
                    // Parameters flagged as default values (bit 0x02) are dropped, and Execute
                    // then reports them as not supplied, while SQL Server fills in the procedure's
                    // default.
                    if ((status & 0x02) == 0)
                    {
                        parameters[parameter] = value;
                    }
                }
                return Rows(database.Execute(name, parameters, transaction));
            }
            catch (SqlError error)
            {
                return Error(error, 0xFE);
            }
        }

        // A parameter value by its TYPE_INFO, as SqlClient sends them.
        private static object Value(byte[] m, ref int p)
        {
            byte type = m[p++];
            switch (type)
            {
                case 0xE7:
                case 0xA7:
                case 0xEF:
                case 0xAF:
                    Encoding encoding = type == 0xE7 || type == 0xEF ? Encoding.Unicode : VarChar;
                    ushort max = BitConverter.ToUInt16(m, p);
                    p += 2 + 5;
                    if (max == 0xFFFF)
                    {
                        ulong total = BitConverter.ToUInt64(m, p);
                        p += 8;
                        if (total == ulong.MaxValue)
                        {
                            return null;
                        }
                        MemoryStream chunks = new MemoryStream();
                        for (int chunk = BitConverter.ToInt32(m, p); chunk != 0; chunk = BitConverter.ToInt32(m, p))
                        {
                            chunks.Write(m, p + 4, chunk);
                            p += 4 + chunk;
                        }
                        p += 4;
                        return encoding.GetString(chunks.ToArray());
                    }
                    ushort length = BitConverter.ToUInt16(m, p);
                    p += 2;
                    if (length == 0xFFFF)
                    {
                        return null;
                    }
                    p += length;
                    return encoding.GetString(m, p - length, length);
                case 0x26:
                case 0x68:
                case 0x6F:
                case 0x6D:
                    p++;
                    int size = m[p++];
                    p += size;
                    if (size == 0)
                    {
                        return null;
                    }
                    int start = p - size;
                    if (type == 0x68)
                    {
                        return m[start] != 0;
                    }
                    if (type == 0x6D)
                    {
                        return size == 4 ? BitConverter.ToSingle(m, start) : BitConverter.ToDouble(m, start);
                    }
                    if (type == 0x6F)
                    {
                        return size == 4
                            ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(m, start)).AddMinutes(BitConverter.ToUInt16(m, start + 2))
                            : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(m, start)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(m, start + 4) / 0.3));
                    }
                    return size == 1 ? m[start] : size == 2 ? BitConverter.ToInt16(m, start) : size == 4 ? BitConverter.ToInt32(m, start) : BitConverter.ToInt64(m, start);
                case 0x6C:
                case 0x6A:
                    p += 2;
                    byte scale = m[p++];
                    int bytes = m[p++];
                    p += bytes;
                    if (bytes == 0)
                    {
                        return null;
                    }
                    byte[] magnitude = new byte[bytes - 1];
                    Array.Copy(m, p - bytes + 1, magnitude, 0, magnitude.Length);
                    decimal number = (decimal)new BigInteger(magnitude, isUnsigned: true);
                    for (int i = 0; i < scale; i++)
                    {
                        number /= 10;
                    }
                    return m[p - bytes] == 1 ? number : -number;
                default:
                    // Other types, such as money, date, time, datetime2 or uniqueidentifier, are
                    // refused with an error rather than accepted as by SQL Server.
                    throw new SqlError(40000, 16, "Parameter type 0x" + type.ToString("X2") + " is not carried out here.");
            }
        }

        // COLMETADATA and ROW tokens, every column nullable, then DONEPROC with the count.
        private static byte[] Rows(Result result)
        {
            MemoryStream data = new MemoryStream();
            BinaryWriter w = new BinaryWriter(data);
            if (result.Columns != null)
            {
                w.Write((byte)0x81);
                w.Write((ushort)result.Columns.Count);
                foreach ((string name, string type) in result.Columns)
                {
                    w.Write(0u);
                    w.Write((ushort)0x0001);
                    switch (type)
                    {
                        case "BIGINT":
                            w.Write(new byte[] { 0x26, 8 });
                            break;
                        case "BIT":
                            w.Write(new byte[] { 0x68, 1 });
                            break;
                        case "DATETIME":
                            w.Write(new byte[] { 0x6F, 8 });
                            break;
                        case "DECIMAL":
                            // DECIMAL columns go out as an 8-byte float, so the client reads a
                            // double and may lose digits, unlike SQL Server, which sends decimal
                            // with its precision and scale.
                            w.Write(new byte[] { 0x6D, 8 });
                            break;
                        default:
                            // Every other type, INT and VARCHAR among them, goes out as NVARCHAR
                            // with a fixed 8000-byte limit, so the client gets a string where SQL
                            // Server would send the column's own type.
                            w.Write((byte)0xE7);
                            w.Write((ushort)8000);
                            w.Write(Collation);
                            break;
                    }
                    w.Write((byte)name.Length);
                    w.Write(Encoding.Unicode.GetBytes(name));
                }
                foreach (object[] row in result.Rows)
                {
                    w.Write((byte)0xD1);
                    for (int i = 0; i < row.Length; i++)
                    {
                        object value = row[i];
                        switch (result.Columns[i].Type)
                        {
                            case "BIGINT":
                                w.Write((byte)(value == null ? 0 : 8));
                                if (value != null) w.Write(Convert.ToInt64(value));
                                break;
                            case "BIT":
                                w.Write((byte)(value == null ? 0 : 1));
                                if (value != null) w.Write((byte)(Convert.ToBoolean(value) ? 1 : 0));
                                break;
                            case "DATETIME":
                                w.Write((byte)(value == null ? 0 : 8));
                                if (value != null)
                                {
                                    DateTime date = Convert.ToDateTime(value);
                                    w.Write((date.Date - new DateTime(1900, 1, 1)).Days);
                                    w.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
                                }
                                break;
                            case "DECIMAL":
                                w.Write((byte)(value == null ? 0 : 8));
                                if (value != null) w.Write(Convert.ToDouble(value));
                                break;
                            default:
                                byte[] text = value == null ? null : Encoding.Unicode.GetBytes(Convert.ToString(value));
                                w.Write((ushort)(text == null ? 0xFFFF : text.Length));
                                if (text != null) w.Write(text);
                                break;
                        }
                    }
                }
            }
            // No RETURNSTATUS or RETURNVALUE token is sent, so output parameters and the
            // procedure's return code do not reach the client as they would from SQL Server.
            w.Write(Done(0xFE, 0x10, result.Columns != null ? result.Rows.Count : result.RowsAffected));
            return data.ToArray();
        }
    }
}
