// A stand-in for Microsoft SQL Server (README): logins, databases and tables, kept in memory.
namespace SqlServerStandIn;

class Column(string name, SqlType type)
{
    public string Name { get; } = name;
    public SqlType Type { get; } = type;
}

class Table(string name, int objectId, List<Column> columns)
{
    public string Name { get; } = name;
    public int ObjectId { get; } = objectId;
    public List<Column> Columns { get; } = columns;
    public List<Val[]> Rows { get; } = new();

    public int IndexOf(string column) => Columns.FindIndex(c => string.Equals(c.Name, column, StringComparison.OrdinalIgnoreCase));
}

class Database(string name, int id)
{
    public string Name { get; } = name;
    public int Id { get; } = id;
    public Dictionary<string, Table> Tables { get; } = new(StringComparer.OrdinalIgnoreCase);
}

/// <summary>What all sessions share; one lock keeps each batch whole.</summary>
class Server
{
    public Dictionary<string, string> Logins { get; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, Database> Databases { get; } = new(StringComparer.OrdinalIgnoreCase);
    public object Lock { get; } = new();
    private int nextObjectId = 1000;

    public Server()
    {
        AddDatabase("master");
        AddDatabase("tempdb");
    }

    public Database AddDatabase(string name)
    {
        if (Databases.ContainsKey(name))
            throw new SqlError(1801, $"Database '{name}' already exists. Choose a different database name.");
        // Ids count up from 1 in creation order, so the first database created after master and
        // tempdb gets 3, where SQL Server gives that id to model.
        var database = new Database(name, Databases.Count + 1);
        Databases.Add(name, database);
        return database;
    }

    public int NextObjectId() => Interlocked.Increment(ref nextObjectId);
}
