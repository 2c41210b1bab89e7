// A stand-in for Microsoft SQL Server (README): the TDS protocol, just what Mono's SqlClient sends.
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

/// <summary>One client connection: PRELOGIN, LOGIN7, SQL batches and sp_executesql calls.</summary>
class TdsConnection(Server server, TcpClient client)
{
    // SQL_Latin1_General_CP1_CI_AS
    private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    private readonly NetworkStream stream = client.GetStream();
    private int packetSize = 4096;
    private string loginDatabase = "master";
    private Session session;

    public void Run()
    {
        using (client)
        {
            while (ReadMessage(out byte type, out byte status, out byte[] data))
            {
                var reply = new TokenWriter();
                if (status.HasFlag(0x08) && session != null)
                    NewSession(reply);
                switch (type)
                {
                    case 0x12: PreLogin(reply); break;
                    case 0x10: Login(data, reply); break;
                    case 0x01: Batch(data, reply); break;
                    case 0x03: Rpc(data, reply); break;
                    case 0x06: reply.Done(0xFD, 0x20, 0); break;
                    // Any other message type gets error 40000 in this stub, whereas SQL Server
                    // also accepts request types such as transaction manager requests and bulk
                    // loads.
                    default: reply.Error(new SqlError(40000, $"The stand-in does not take TDS message type {type}."), 0xFD); break;
                }
                Send(reply.ToArray());
            }
        }
    }

    private void NewSession(TokenWriter reply)
    {
        session = new Session(server) { Database = loginDatabase };
        session.OnDatabaseChanged = db => reply.EnvChange(1, db, loginDatabase);
        reply.EnvChange(1, loginDatabase, loginDatabase);
    }

    private bool ReadMessage(out byte type, out byte status, out byte[] data)
    {
        var message = new MemoryStream();
        type = status = 0;
        var header = new byte[8];
        do
        {
            if (!ReadExactly(header)) { data = null; return false; }
            type = header[0];
            status = header[1];
            var payload = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadExactly(payload)) { data = null; return false; }
            message.Write(payload);
        }
        while ((status & 0x01) == 0);
        data = message.ToArray();
        return true;
    }

    private bool ReadExactly(byte[] buffer)
    {
        try { stream.ReadExactly(buffer); return true; }
        catch (Exception e) when (e is EndOfStreamException or IOException) { return false; }
    }

    private void Send(byte[] data)
    {
        int offset = 0;
        byte packetId = 1;
        do
        {
            int size = Math.Min(packetSize - 8, data.Length - offset);
            bool last = offset + size >= data.Length;
            var packet = new byte[size + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((size + 8) >> 8);
            packet[3] = (byte)(size + 8);
            packet[5] = 0x33;
            packet[6] = packetId++;
            Array.Copy(data, offset, packet, 8, size);
            stream.Write(packet);
            offset += size;
        }
        while (offset < data.Length);
    }

    private static void PreLogin(TokenWriter reply)
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, MARS (off)
        var options = new (byte Token, byte[] Data)[] { (0, new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (4, new byte[] { 0 }) };
        int offset = options.Length * 5 + 1;
        foreach (var (token, data) in options)
        {
            reply.Bytes(token, (byte)(offset >> 8), (byte)offset, 0, (byte)data.Length);
            offset += data.Length;
        }
        reply.Bytes(0xFF);
        foreach (var (_, data) in options) reply.Bytes(data);
    }

    private void Login(byte[] data, TokenWriter reply)
    {
        string Field(int at) => Encoding.Unicode.GetString(data, BitConverter.ToUInt16(data, at), BitConverter.ToUInt16(data, at + 2) * 2);
        packetSize = Math.Clamp((int)BitConverter.ToUInt32(data, 8), 512, 32767);
        var user = Field(40);
        var passwordBytes = data.Skip(BitConverter.ToUInt16(data, 44)).Take(BitConverter.ToUInt16(data, 46) * 2)
            .Select(b => (byte)(((b ^ 0xA5) << 4 | (b ^ 0xA5) >> 4) & 0xFF)).ToArray();
        var password = Encoding.Unicode.GetString(passwordBytes);
        var database = Field(68);
        if (!server.Logins.TryGetValue(user, out var expected) || expected != password)
        {
            reply.Error(new SqlError(18456, $"Login failed for user '{user}'.", 14), 0xFD);
            return;
        }
        if (database.Length > 0 && !server.Databases.ContainsKey(database))
        {
            reply.Error(new SqlError(4060, $"Cannot open database \"{database}\" requested by the login. The login failed.", 11), 0xFD);
            return;
        }
        loginDatabase = database.Length > 0 ? server.Databases[database].Name : "master";
        session = new Session(server) { Database = loginDatabase };
        reply.EnvChange(1, loginDatabase, "master");
        reply.Byte(0xE3).UShort(1 + 1 + Collation.Length + 1).Byte(7).Byte((byte)Collation.Length).Bytes(Collation).Byte(0);
        reply.EnvChange(2, "us_english", string.Empty);
        reply.EnvChange(4, packetSize.ToString(), packetSize.ToString());
        var program = Encoding.Unicode.GetBytes("Microsoft SQL Server");
        reply.Byte(0xAD).UShort(1 + 4 + 1 + program.Length + 4).Byte(1).Bytes(0x74, 0, 0, 0x04).Byte((byte)(program.Length / 2)).Bytes(program).Bytes(16, 0, 0x07, 0xD0);
        if ((data[27] & 0x10) != 0)
            reply.Bytes(0xAE, 0xFF);
        reply.Done(0xFD, 0, 0);
    }

    private void Batch(byte[] data, TokenWriter reply)
    {
        int headers = BitConverter.ToInt32(data, 0);
        var sql = Encoding.Unicode.GetString(data, headers, data.Length - headers);
        Execute(reply, sql, null, 0xFD);
    }

    private void Rpc(byte[] data, TokenWriter reply)
    {
        var reader = new TdsReader(data, BitConverter.ToInt32(data, 0));
        int nameLength = reader.UShort();
        // A procedure sent by number is recognized only as 10, for sp_executesql, and any other
        // number becomes "?", which the check below then rejects. SQL Server accepts its other
        // numbered procedures too.
        string procedure = nameLength == 0xFFFF ? (reader.UShort() == 10 ? "sp_executesql" : "?") : reader.Chars(nameLength);
        reader.UShort();
        var parameters = new List<(string Name, bool Output, SqlType Type, Val Value)>();
        while (!reader.End)
        {
            var name = reader.Chars(reader.Byte());
            bool output = (reader.Byte() & 0x01) != 0;
            var (type, value) = reader.TypedValue();
            parameters.Add((name, output, type, value));
        }
        // Only sp_executesql runs here. SQL Server runs any stored procedure sent by name, while
        // this stub answers every other name with error 2812.
        if (!string.Equals(procedure, "sp_executesql", StringComparison.OrdinalIgnoreCase) || parameters.Count == 0)
        {
            reply.Error(new SqlError(2812, $"Could not find stored procedure '{procedure}'."), 0xFE);
            return;
        }
        var variables = new Dictionary<string, Val>(StringComparer.OrdinalIgnoreCase);
        foreach (var p in parameters.Skip(2))
            variables[p.Name] = p.Value;
        if (!Execute(reply, parameters[0].Value.AsString(), variables, 0xFF))
            return;
        // The return status is always 0 in this stub, unlike SQL Server, which returns the
        // procedure's own return value.
        reply.Byte(0x79).Int(0);
        for (int i = 2; i < parameters.Count; i++)
        {
            if (!parameters[i].Output) continue;
            var p = parameters[i];
            reply.Byte(0xAC).UShort(i).BVarChar(p.Name).Byte(0x01).Int(0).UShort(0x0001);
            reply.Value(p.Type, variables[p.Name].To(p.Type), withTypeInfo: true);
        }
        reply.Done(0xFE, 0, 0);
    }

    /// <summary>Runs the SQL and writes its result sets; on an error writes it and the closing DONE.</summary>
    private bool Execute(TokenWriter reply, string sql, Dictionary<string, Val> variables, byte doneToken)
    {
        session.OnDatabaseChanged = db => reply.EnvChange(1, db, loginDatabase);
        session.OnResult = result =>
        {
            reply.ColumnMetadata(result);
            foreach (var row in result.Rows)
            {
                reply.Byte(0xD1);
                for (int i = 0; i < row.Length; i++) reply.Value(result.Columns[i].Type, row[i], withTypeInfo: false);
            }
            reply.Done(doneToken, 0x11, result.Rows.Count);
        };
        try
        {
            // The lock on server.Lock means this stub runs only one statement at a time across all
            // connections, unlike SQL Server, which runs sessions concurrently.
            lock (server.Lock) session.Execute(sql, variables);
        }
        catch (Exception e)
        {
            // An exception that is not a SqlError is reported as error 245 with the exception's
            // message. SQL Server uses 245 only for conversion failures.
            reply.Error(e as SqlError ?? new SqlError(245, e.Message), doneToken == 0xFF ? (byte)0xFE : (byte)0xFD);
            return false;
        }
        if (doneToken == 0xFD)
            reply.Done(0xFD, 0, 0);
        return true;
    }
}

/// <summary>Reads RPC parameters: TYPE_INFO and the value that follows it.</summary>
class TdsReader(byte[] data, int position)
{
    private int position = position;

    public bool End => position >= data.Length || data[position] == 0x80 || data[position] == 0xFF;
    public byte Byte() => data[position++];
    public ushort UShort() { var v = BitConverter.ToUInt16(data, position); position += 2; return v; }
    public int Int() { var v = BitConverter.ToInt32(data, position); position += 4; return v; }
    public byte[] Take(int count) { var v = data.AsSpan(position, count).ToArray(); position += count; return v; }
    public string Chars(int count) => Encoding.Unicode.GetString(Take(count * 2));

    public (SqlType Type, Val Value) TypedValue()
    {
        byte token = Byte();
        switch (token)
        {
            case 0x26: case 0x68: case 0x6A: case 0x6C: case 0x6F:
            {
                int max = Byte();
                int precision = token is 0x6A or 0x6C ? Byte() : 0;
                int scale = token is 0x6A or 0x6C ? Byte() : 0;
                int length = Byte();
                var type = token switch
                {
                    0x68 => SqlType.Bit,
                    0x6F => SqlType.DateTime,
                    0x6A or 0x6C => new SqlType(Kind.Decimal, 0, precision, scale),
                    _ => max switch { 1 => new SqlType(Kind.TinyInt), 2 => SqlType.SmallInt, 8 => SqlType.BigInt, _ => SqlType.Int },
                };
                return (type, length == 0 ? Val.Null(type) : new Val(type, Fixed(type, Take(length))));
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:
            {
                int max = UShort();
                Take(5);
                bool unicode = token is 0xE7 or 0xEF;
                var type = new SqlType(unicode ? Kind.NVarChar : Kind.VarChar, max == 0xFFFF ? -1 : unicode ? max / 2 : max);
                byte[] bytes;
                if (max == 0xFFFF)
                {
                    ulong total = BitConverter.ToUInt64(Take(8));
                    if (total == ulong.MaxValue) return (type, Val.Null(type));
                    var chunks = new MemoryStream();
                    for (int chunk = Int(); chunk != 0; chunk = Int()) chunks.Write(Take(chunk));
                    bytes = chunks.ToArray();
                }
                else
                {
                    int length = UShort();
                    if (length == 0xFFFF) return (type, Val.Null(type));
                    bytes = Take(length);
                }
                return (type, new Val(type, unicode ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes)));
            }
            case 0x23: case 0x63:
            {
                // SqlClient sends a long statement as ntext
                Int();
                Take(5);
                var type = SqlType.NVarCharMax;
                int length = Int();
                return (type, length < 0 ? Val.Null(type) : new Val(type, token == 0x63 ? Encoding.Unicode.GetString(Take(length)) : Encoding.Latin1.GetString(Take(length))));
            }
            default:
                throw new SqlError(8016, $"The stand-in does not read parameters of TDS type 0x{token:X2}.");
        }
    }

    private static object Fixed(SqlType type, byte[] bytes)
    {
        switch (type.Kind)
        {
            case Kind.Bit: return bytes[0] != 0;
            case Kind.TinyInt: return bytes[0];
            case Kind.SmallInt: return BitConverter.ToInt16(bytes);
            case Kind.Int: return BitConverter.ToInt32(bytes);
            case Kind.BigInt: return BitConverter.ToInt64(bytes);
            case Kind.DateTime:
                return bytes.Length == 4
                    ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(bytes, 0)).AddMinutes(BitConverter.ToUInt16(bytes, 2))
                    : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(bytes, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(bytes, 4) * 10 / 3.0));
            default:
                var magnitude = new System.Numerics.BigInteger(bytes.AsSpan(1), isUnsigned: true);
                var value = (decimal)magnitude / (decimal)Math.Pow(10, type.Scale);
                return bytes[0] == 1 ? value : -value;
        }
    }
}

/// <summary>Builds the tokens of one reply.</summary>
class TokenWriter
{
    private readonly MemoryStream buffer = new();
    private readonly BinaryWriter writer;

    public TokenWriter() => writer = new BinaryWriter(buffer);

    public byte[] ToArray() => buffer.ToArray();
    public TokenWriter Byte(byte b) { writer.Write(b); return this; }
    public TokenWriter Bytes(params byte[] b) { writer.Write(b); return this; }
    public TokenWriter UShort(int v) { writer.Write((ushort)v); return this; }
    public TokenWriter Int(int v) { writer.Write(v); return this; }
    public TokenWriter BVarChar(string s) => Byte((byte)s.Length).Bytes(Encoding.Unicode.GetBytes(s));
    public TokenWriter UsVarChar(string s) => UShort(s.Length).Bytes(Encoding.Unicode.GetBytes(s));

    public void EnvChange(byte type, string newValue, string oldValue) =>
        Byte(0xE3).UShort(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2).Byte(type).BVarChar(newValue).BVarChar(oldValue);

    public void Done(byte token, int status, long rows)
    {
        // The current-command field of every DONE token is fixed at 0xC1 here, whereas SQL Server
        // writes the kind of statement that finished.
        Byte(token).UShort(status).UShort(0xC1);
        writer.Write(rows);
    }

    public void Error(SqlError e, byte doneToken)
    {
        var message = e.Message.Length > 4000 ? e.Message[..4000] : e.Message;
        Byte(0xAA).UShort(4 + 1 + 1 + 2 + message.Length * 2 + 1 + 2 * "standin".Length + 1 + 4);
        // The server name is always "standin" and the line number is always 1 in this stub, while
        // SQL Server reports its own name and the line where the error occurred.
        Int(e.Number).Byte(1).Byte(e.Severity).UsVarChar(message).BVarChar("standin").Byte(0).Int(1);
        Done(doneToken, 0x02, 0);
    }

    public void ColumnMetadata(ResultSet result)
    {
        Byte(0x81).UShort(result.Columns.Count);
        foreach (var (name, type) in result.Columns)
        {
            Int(0).UShort(0x0001);
            TypeInfo(type);
            BVarChar(name);
        }
    }

    private static bool IsPlp(SqlType type) => type.Length < 0 || type.Length > 4000;

    private void TypeInfo(SqlType type)
    {
        switch (type.Kind)
        {
            case Kind.Bit: Bytes(0x68, 1); break;
            case Kind.TinyInt: Bytes(0x26, 1); break;
            case Kind.SmallInt: Bytes(0x26, 2); break;
            case Kind.Int: Bytes(0x26, 4); break;
            case Kind.BigInt: Bytes(0x26, 8); break;
            case Kind.DateTime: Bytes(0x6F, 8); break;
            case Kind.Decimal: Bytes(0x6A, (byte)type.ByteLength, (byte)(type.Precision == 0 ? 38 : type.Precision), (byte)type.Scale); break;
            // Every string column is sent as nvarchar with the fixed Latin1 collation, even
            // varchar data, unlike SQL Server, which sends varchar columns with their own type and
            // collation.
            default: Byte(0xE7).UShort(IsPlp(type) ? 0xFFFF : Math.Max(type.Length, 1) * 2).Bytes(0x09, 0x04, 0xD0, 0x00, 0x34); break;
        }
    }

    public void Value(SqlType type, Val value, bool withTypeInfo)
    {
        if (type.Kind == Kind.Decimal && type.Precision == 0) type = type with { Precision = 38 };
        if (withTypeInfo) TypeInfo(type);
        object v = value.IsNull ? null : value.To(type).Value;
        switch (type.Kind)
        {
            case Kind.Bit: if (v == null) Byte(0); else Bytes(1, (byte)((bool)v ? 1 : 0)); break;
            case Kind.TinyInt: if (v == null) Byte(0); else Bytes(1, (byte)v); break;
            case Kind.SmallInt: if (v == null) Byte(0); else { Byte(2); writer.Write((short)v); } break;
            case Kind.Int: if (v == null) Byte(0); else { Byte(4); writer.Write((int)v); } break;
            case Kind.BigInt: if (v == null) Byte(0); else { Byte(8); writer.Write((long)v); } break;
            case Kind.DateTime:
                if (v == null) { Byte(0); break; }
                var date = (DateTime)v;
                Byte(8).Int((date.Date - new DateTime(1900, 1, 1)).Days);
                writer.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
                break;
            case Kind.Decimal:
                if (v == null) { Byte(0); break; }
                var d = (decimal)v;
                var scaled = new System.Numerics.BigInteger(Math.Abs(d) * (decimal)Math.Pow(10, type.Scale));
                var bytes = new byte[type.ByteLength - 1];
                scaled.ToByteArray(isUnsigned: true).CopyTo(bytes, 0);
                Byte((byte)type.ByteLength).Byte((byte)(d < 0 ? 0 : 1)).Bytes(bytes);
                break;
            default:
                var text = v == null ? null : Encoding.Unicode.GetBytes((string)v);
                if (IsPlp(type))
                {
                    if (text == null) { writer.Write(ulong.MaxValue); break; }
                    writer.Write((ulong)text.Length);
                    if (text.Length > 0) Int(text.Length).Bytes(text);
                    Int(0);
                }
                else if (text == null) UShort(0xFFFF);
                else UShort(text.Length).Bytes(text);
                break;
        }
    }
}

static class ByteFlags
{
    public static bool HasFlag(this byte value, byte flag) => (value & flag) != 0;
}
