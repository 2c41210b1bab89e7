// A stand-in for Microsoft SQL Server (README): the SQL types and values its interpreter knows.
using System.Globalization;

namespace SqlServerStandIn;

enum Kind { Bit, TinyInt, SmallInt, Int, BigInt, Decimal, DateTime, VarChar, NVarChar }

/// <summary>A SQL type; Length is in characters for strings, -1 for max.</summary>
record SqlType(Kind Kind, int Length = 0, int Precision = 0, int Scale = 0)
{
    public static readonly SqlType Bit = new(Kind.Bit);
    public static readonly SqlType SmallInt = new(Kind.SmallInt);
    public static readonly SqlType Int = new(Kind.Int);
    public static readonly SqlType BigInt = new(Kind.BigInt);
    public static readonly SqlType DateTime = new(Kind.DateTime);
    public static readonly SqlType NVarChar = new(Kind.NVarChar, 4000);
    public static readonly SqlType NVarCharMax = new(Kind.NVarChar, -1);

    public bool IsString => Kind is Kind.VarChar or Kind.NVarChar;
    public bool IsNumber => Kind is Kind.Bit or Kind.TinyInt or Kind.SmallInt or Kind.Int or Kind.BigInt or Kind.Decimal;

    /// <summary>Storage size in bytes, as col_length and sys.columns give it.</summary>
    public int ByteLength => Kind switch
    {
        Kind.Bit or Kind.TinyInt => 1,
        Kind.SmallInt => 2,
        Kind.Int => 4,
        Kind.BigInt or Kind.DateTime => 8,
        Kind.Decimal => Precision <= 9 ? 5 : Precision <= 19 ? 9 : Precision <= 28 ? 13 : 17,
        Kind.NVarChar => Length < 0 ? -1 : Length * 2,
        _ => Length,
    };

    /// <summary>The type id that sys.columns shows.</summary>
    public int SystemTypeId => Kind switch
    {
        Kind.Bit => 104, Kind.TinyInt => 48, Kind.SmallInt => 52, Kind.Int => 56, Kind.BigInt => 127,
        Kind.Decimal => 106, Kind.DateTime => 61, Kind.VarChar => 167, _ => 231,
    };

    /// <summary>The wider of two types, as an expression on both gives it.</summary>
    public static SqlType Wider(SqlType a, SqlType b)
    {
        if (a.IsString && b.IsString)
            return a.Kind == Kind.NVarChar || b.Kind == Kind.NVarChar ? NVarCharMax : new SqlType(Kind.VarChar, -1);
        if (a.IsString) return b;
        if (b.IsString) return a;
        if (a.Kind == Kind.Decimal || b.Kind == Kind.Decimal)
            return new SqlType(Kind.Decimal, 0, 38, Math.Max(a.Kind == Kind.Decimal ? a.Scale : 0, b.Kind == Kind.Decimal ? b.Scale : 0));
        return a.Kind >= b.Kind ? a : b;
    }
}

/// <summary>A value with its SQL type; Value is null for SQL NULL.</summary>
record Val(SqlType Type, object Value)
{
    public static Val Null(SqlType type) => new(type, null);
    public static Val Of(string s) => new(SqlType.NVarChar, s);
    public static Val Of(int i) => new(SqlType.Int, i);
    public bool IsNull => Value == null;

    public string AsString() => Value switch
    {
        null => null,
        string s => s,
        bool b => b ? "1" : "0",
        System.DateTime d => d.ToString("MMM d yyyy h:mmtt", CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => Value.ToString(),
    };

    public decimal AsDecimal() => Value switch
    {
        bool b => b ? 1 : 0,
        string s => decimal.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture),
        _ => Convert.ToDecimal(Value, CultureInfo.InvariantCulture),
    };

    public bool AsBool() => Value is bool b ? b : AsDecimal() != 0;

    /// <summary>Converts to the given type, as CAST or an assignment does.</summary>
    public Val To(SqlType type)
    {
        if (Value == null) return Null(type);
        object v = type.Kind switch
        {
            Kind.Bit => AsBool(),
            Kind.TinyInt => (byte)AsDecimal(),
            Kind.SmallInt => (short)AsDecimal(),
            Kind.Int => (int)AsDecimal(),
            Kind.BigInt => (long)AsDecimal(),
            Kind.Decimal => Math.Round(AsDecimal(), type.Scale, MidpointRounding.AwayFromZero),
            Kind.DateTime => (Value is System.DateTime d ? d : System.DateTime.Parse(AsString(), CultureInfo.InvariantCulture)) is var t && type.Length == 1 ? t.Date : t,
            _ => type.Length > 0 && AsString().Length > type.Length ? AsString().Substring(0, type.Length) : AsString(),
        };
        return new Val(type, v);
    }

    /// <summary>Compares as SQL Server's default collation does: strings ignore case and trailing spaces.</summary>
    public static int Compare(Val a, Val b)
    {
        if (a.Type.IsString && b.Type.IsString || a.Value is string && b.Value is string)
            return string.Compare(a.AsString().TrimEnd(' '), b.AsString().TrimEnd(' '), StringComparison.OrdinalIgnoreCase);
        if (a.Value is System.DateTime da)
            return da.CompareTo(b.To(SqlType.DateTime).Value);
        if (b.Value is System.DateTime db)
            return -db.CompareTo(a.To(SqlType.DateTime).Value);
        return a.AsDecimal().CompareTo(b.AsDecimal());
    }
}

/// <summary>An error the server reports to the client.</summary>
class SqlError(int number, string message, byte severity = 16) : Exception(message)
{
    public int Number { get; } = number;
    public byte Severity { get; } = severity;
}
