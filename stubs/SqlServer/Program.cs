// A stand-in for SQL Server, not part of the library: SQL Server can't be had here, so this
// speaks just enough of its wire protocol (TDS 7.4, unencrypted) to System.Data.SqlClient and
// hands every batch on to PostgreSQL through Npgsql, sending rows, errors and completion back.
// Usage: SqlServer PORT NPGSQL_CONNECTION_STRING (stubs/run.sh starts it).
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => Serve(client, args[1])).Start();
}

static void Serve(TcpClient client, string pg)
{
    using var s = client.GetStream();
    using var db = new NpgsqlConnection(pg);
    db.Open();
    try
    {
        while (true)
        {
            var (type, msg) = Read(s);
            if (type == 0x12) // PRELOGIN: ENCRYPTION = not supported, so no TLS follows
                Send(s, [0x01, 0, 6, 0, 1, 0xFF, 0x02]);
            else if (type == 0x10) // LOGIN7
                Send(s, Tokens(w =>
                {
                    const string prog = "stand-in";
                    w.Write((byte)0xAD); w.Write((ushort)(10 + 2 * prog.Length));
                    w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 }); BVar(w, prog);
                    w.Write(new byte[] { 16, 0, 0, 0 });
                    Done(w, 0, 0);
                }));
            else if (type == 0x01) // SQL_BATCH
                Send(s, Tokens(w => Batch(w, db, Encoding.Unicode.GetString(msg.AsSpan(BitConverter.ToInt32(msg))))));
        }
    }
    catch (IOException) { }
}

// Reads one message, joining its packets until the one marked end of message.
static (byte, byte[]) Read(Stream s)
{
    var body = new MemoryStream();
    var head = new byte[8];
    do
    {
        s.ReadExactly(head);
        var part = new byte[(head[2] << 8 | head[3]) - 8];
        s.ReadExactly(part);
        body.Write(part);
    } while ((head[1] & 1) == 0);
    return (head[0], body.ToArray());
}

// Sends a reply as tabular-result packets of at most 4096 bytes.
static void Send(Stream s, byte[] data)
{
    int at = 0, id = 1;
    do
    {
        int n = Math.Min(4088, data.Length - at);
        s.Write([0x04, (byte)(at + n == data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id++, 0]);
        s.Write(data, at, n);
        at += n;
    } while (at < data.Length);
}

static byte[] Tokens(Action<BinaryWriter> write)
{
    var ms = new MemoryStream();
    write(new BinaryWriter(ms));
    return ms.ToArray();
}

static void BVar(BinaryWriter w, string text)
{
    w.Write((byte)text.Length); w.Write(Encoding.Unicode.GetBytes(text));
}

static void Done(BinaryWriter w, ushort status, long count)
{
    w.Write((byte)0xFD); w.Write(status); w.Write((ushort)0); w.Write(count);
}

// Runs a batch on PostgreSQL; EXECUTE name args becomes SELECT * FROM name(args). Every column
// goes back as NVARCHAR text.
static void Batch(BinaryWriter w, NpgsqlConnection db, string sql)
{
    var exec = Regex.Match(sql, @"^\s*execute\s+(\w+)\s*(.*?)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    if (exec.Success)
        sql = $"SELECT * FROM {exec.Groups[1]}({exec.Groups[2]})";
    try
    {
        using var r = new NpgsqlCommand(sql, db).ExecuteReader();
        do
        {
            if (r.FieldCount == 0)
                continue;
            w.Write((byte)0x81); w.Write((ushort)r.FieldCount);
            for (int i = 0; i < r.FieldCount; i++)
            {
                w.Write(0); w.Write((ushort)1); w.Write((byte)0xE7); w.Write((ushort)8000);
                w.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); BVar(w, r.GetName(i));
            }
            long rows = 0;
            for (; r.Read(); rows++)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < r.FieldCount; i++)
                {
                    var value = r.IsDBNull(i) ? null : Encoding.Unicode.GetBytes(Convert.ToString(r.GetValue(i))!);
                    w.Write((ushort)(value?.Length ?? 0xFFFF));
                    if (value != null) w.Write(value);
                }
            }
            Done(w, 0x11, rows);
        } while (r.NextResult());
        Done(w, 0, 0);
    }
    catch (NpgsqlException e)
    {
        var text = e.Message;
        w.Write((byte)0xAA); w.Write((ushort)(14 + 2 * text.Length));
        w.Write(50000); w.Write((byte)1); w.Write((byte)16);
        w.Write((ushort)text.Length); w.Write(Encoding.Unicode.GetBytes(text));
        BVar(w, ""); BVar(w, ""); w.Write(0);
        Done(w, 2, 0);
    }
}
