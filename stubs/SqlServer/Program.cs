// Stand-in for the kiosk's SQL Server, which can't run on these machines. It listens on
// 127.0.0.1:1433 (or the port given as the second argument), speaks enough TDS 7.4 for Mono's
// System.Data.SqlClient (PRELOGIN without encryption, LOGIN7 accepted, SQL batches, errors as
// ERROR tokens) and runs each batch on a SQLite file, T-SQL's two-argument ISNULL run as IFNULL.
// Usage: dotnet SqlServer.dll SCHEMA.sql [PORT] [DATABASE-FILE]
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

var schema = args.Length > 0 ? File.ReadAllText(args[0]) : "";
var port = args.Length > 1 ? int.Parse(args[1]) : 1433;
var db = new SqliteConnection("Data Source=" + (args.Length > 2 ? args[2] : ":memory:"));
db.Open();
try
{
    using var create = db.CreateCommand();
    create.CommandText = schema;
    create.ExecuteNonQuery();
}
catch (SqliteException ex) when (ex.Message.Contains("already exists"))
{
}

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new Session(client.GetStream(), db).Run());
}

class Session(NetworkStream stream, SqliteConnection db)
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, payload) = ReadMessage();
                // Any LOGIN7 message is answered with a successful login without its user,
                // password or database being read. SQL Server checks these and refuses a wrong
                // login.
                if (type == 0x12) Send(PreloginAnswer());
                else if (type == 0x10) Send(LoginAnswer());
                else if (type == 0x01) Send(RunBatch(Encoding.Unicode.GetString(payload, BitConverter.ToInt32(payload, 0), payload.Length - BitConverter.ToInt32(payload, 0))));
                else if (type == 0x06) Send(Done(0x20, 0));
            }
        }
        catch (Exception)
        {
            stream.Dispose();
        }
    }

    (byte, byte[]) ReadMessage()
    {
        var body = new MemoryStream();
        byte type;
        var header = new byte[8];
        do
        {
            stream.ReadExactly(header);
            type = header[0];
            var part = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(part);
            body.Write(part);
        } while ((header[1] & 0x01) == 0);
        return (type, body.ToArray());
    }

    void Send(byte[] data)
    {
        const int size = 4096 - 8;
        byte packetId = 1;
        for (int at = 0; at < data.Length || at == 0; at += size)
        {
            int n = Math.Min(size, data.Length - at);
            bool last = at + n >= data.Length;
            stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, packetId++, 0 });
            stream.Write(data, at, n);
            if (last) break;
        }
    }

    static byte[] PreloginAnswer()
    {
        // options: VERSION (6 bytes), ENCRYPTION = not supported, INSTOPT = 0, THREADID, MARS = off
        byte[] values = { 15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0, 0, 0, 0, 0x00 };
        byte[] lengths = { 6, 1, 1, 4, 1 };
        var outp = new MemoryStream();
        int offset = 5 * 5 + 1;
        for (int i = 0; i < 5; i++)
        {
            outp.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, lengths[i] });
            offset += lengths[i];
        }
        outp.WriteByte(0xFF);
        outp.Write(values);
        return outp.ToArray();
    }

    static byte[] LoginAnswer()
    {
        var ack = new MemoryStream();
        ack.WriteByte(1);
        ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        BVarChar(ack, "SQL Server stand-in");
        ack.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        var outp = new MemoryStream();
        outp.WriteByte(0xAD);
        outp.Write(BitConverter.GetBytes((ushort)ack.Length));
        ack.WriteTo(outp);
        outp.Write(Done(0, 0));
        return outp.ToArray();
    }

    byte[] RunBatch(string sql)
    {
        sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
        var outp = new MemoryStream();
        try
        {
            // All sessions share one SQLite connection and run one batch at a time under this
            // lock. SQL Server runs sessions concurrently, each with its own transactions.
            lock (db)
            {
                using var cmd = db.CreateCommand();
                cmd.CommandText = sql;
                using var reader = cmd.ExecuteReader();
                do
                {
                    if (reader.FieldCount > 0)
                    {
                        WriteResult(outp, reader);
                    }
                } while (reader.NextResult());
                outp.Write(Done(0x10, Math.Max(reader.RecordsAffected, 0)));
            }
        }
        catch (SqliteException ex)
        {
            outp.SetLength(0);
            var error = new MemoryStream();
            // The error carries SQLite's message and a number built from SQLite's error code. SQL
            // Server's own error numbers and texts differ; a missing table, for instance, gets
            // SQLite's wording here.
            error.Write(BitConverter.GetBytes(50000 + ex.SqliteErrorCode));
            error.Write(new byte[] { 1, 16 });
            error.Write(BitConverter.GetBytes((ushort)ex.Message.Length));
            error.Write(Encoding.Unicode.GetBytes(ex.Message));
            BVarChar(error, "stand-in");
            BVarChar(error, "");
            error.Write(BitConverter.GetBytes(1));
            outp.WriteByte(0xAA);
            outp.Write(BitConverter.GetBytes((ushort)error.Length));
            error.WriteTo(outp);
            outp.Write(Done(0x02, 0));
        }
        return outp.ToArray();
    }

    static void WriteResult(MemoryStream outp, SqliteDataReader reader)
    {
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
        }
        // A column's type is that of its values: numbers as bigint or float, anything else as nvarchar.
        var kinds = new char[reader.FieldCount];
        for (int c = 0; c < kinds.Length; c++)
        {
            var values = rows.Select(r => r[c]).Where(v => v is not DBNull).ToList();
            // A result with no rows, or a column of only NULLs, is therefore sent as nvarchar, and
            // COUNT(*) arrives as bigint. SQL Server reports the declared types instead, for
            // example int for COUNT.
            kinds[c] = values.Count > 0 && values.All(v => v is long) ? 'i' : values.Count > 0 && values.All(v => v is long or double) ? 'f' : 's';
        }
        outp.WriteByte(0x81);
        outp.Write(BitConverter.GetBytes((ushort)kinds.Length));
        for (int c = 0; c < kinds.Length; c++)
        {
            outp.Write(new byte[] { 0, 0, 0, 0, 0x01, 0x00 });
            if (kinds[c] == 's')
            {
                outp.Write(new byte[] { 0xE7, 0x40, 0x1F });
                outp.Write(Collation);
            }
            else
            {
                outp.Write(new byte[] { kinds[c] == 'i' ? (byte)0x26 : (byte)0x6D, 8 });
            }
            BVarChar(outp, reader.GetName(c));
        }
        foreach (var row in rows)
        {
            outp.WriteByte(0xD1);
            for (int c = 0; c < kinds.Length; c++)
            {
                if (kinds[c] == 's')
                {
                    var text = row[c] is DBNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(row[c], System.Globalization.CultureInfo.InvariantCulture));
                    outp.Write(BitConverter.GetBytes(text == null ? (ushort)0xFFFF : (ushort)text.Length));
                    if (text != null) outp.Write(text);
                }
                else if (row[c] is DBNull)
                {
                    outp.WriteByte(0);
                }
                else
                {
                    outp.WriteByte(8);
                    outp.Write(kinds[c] == 'i' ? BitConverter.GetBytes((long)row[c]) : BitConverter.GetBytes(Convert.ToDouble(row[c])));
                }
            }
        }
        outp.Write(Done(0x11, rows.Count));
    }

    static byte[] Done(ushort status, long count)
    {
        var done = new byte[13];
        done[0] = 0xFD;
        BitConverter.GetBytes(status).CopyTo(done, 1);
        BitConverter.GetBytes(count).CopyTo(done, 5);
        return done;
    }

    static void BVarChar(Stream s, string text)
    {
        s.WriteByte((byte)text.Length);
        s.Write(Encoding.Unicode.GetBytes(text));
    }
}
