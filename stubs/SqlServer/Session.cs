// A stand-in for Microsoft SQL Server (README): a small T-SQL interpreter over the in-memory tables.
// It knows only the statements, functions and catalog views that the project's SQL and the seed use.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

class ResultSet
{
    public List<(string Name, SqlType Type)> Columns { get; } = new();
    public List<Val[]> Rows { get; } = new();
}

/// <summary>Where an expression is evaluated: the current row of one table, the rows of a group, the variables.</summary>
class Ctx
{
    public Ctx Outer;
    public Dictionary<string, Val> Vars;
    public Table Table;
    public string Alias;
    public Val[] Row;
    public List<Val[]> Group;

    public Ctx With(Val[] row) => new() { Outer = Outer, Vars = Vars, Table = Table, Alias = Alias, Row = row, Group = Group };
}

class Session(Server server)
{
    /// <summary>
    /// Only these two names are aggregates here; SUM, MAX and the other SQL Server aggregates fail
    /// as unrecognized functions.
    /// </summary>
    private static readonly HashSet<string> Aggregates = new(StringComparer.OrdinalIgnoreCase) { "count", "checksum_agg" };
    private readonly Dictionary<string, Table> tempTables = new(StringComparer.OrdinalIgnoreCase);
    private bool returned;

    public string Database { get; set; } = "master";
    public Action<ResultSet> OnResult { get; set; } = _ => { };
    public Action<string> OnDatabaseChanged { get; set; } = _ => { };

    /// <summary>Runs a batch; the variables hold the parameters of an RPC call and get its outputs.</summary>
    public void Execute(string sql, Dictionary<string, Val> variables = null)
    {
        var parser = new TSql160Parser(true);
        var script = (TSqlScript)parser.Parse(new StringReader(sql), out IList<ParseError> errors);
        if (errors.Count > 0)
            throw new SqlError(102, $"Incorrect syntax near line {errors[0].Line}: {errors[0].Message}", 15);
        // The parser splits batches on GO lines, as client tools do before sending; SQL Server
        // itself does not know GO.
        foreach (var batch in script.Batches)
        {
            var vars = variables ?? new Dictionary<string, Val>(StringComparer.OrdinalIgnoreCase);
            returned = false;
            foreach (var statement in batch.Statements)
            {
                Run(statement, vars);
                if (returned) break;
            }
        }
        returned = false;
    }

    // ---- statements ----

    private void Run(TSqlStatement statement, Dictionary<string, Val> vars)
    {
        if (returned) return;
        var ctx = new Ctx { Vars = vars };
        switch (statement)
        {
            case CreateLoginStatement s:
                // An existing login is overwritten with the new password, where SQL Server refuses
                // to create a login that already exists.
                server.Logins[s.Name.Value] = (string)((Literal)((PasswordCreateLoginSource)s.Source).Password).Value;
                break;
            case CreateDatabaseStatement s:
                server.AddDatabase(s.DatabaseName.Value);
                break;
            case UseStatement s:
                if (!server.Databases.ContainsKey(s.DatabaseName.Value))
                    throw new SqlError(911, $"Database '{s.DatabaseName.Value}' does not exist. Make sure that the name is entered correctly.");
                Database = server.Databases[s.DatabaseName.Value].Name;
                OnDatabaseChanged(Database);
                break;
            case CreateTableStatement s:
                CreateTable(s);
                break;
            case DropTableStatement s:
                foreach (var name in s.Objects)
                {
                    var (tables, table) = FindTable(name, !s.IsIfExists);
                    // Without IF EXISTS, a missing table fails with error 208 from FindTable,
                    // where SQL Server reports 3701.
                    if (table != null) tables.Remove(table.Name);
                }
                break;
            case DeclareVariableStatement s:
                foreach (var d in s.Declarations)
                    vars[d.VariableName.Value] = d.Value == null ? Val.Null(TypeOf(d.DataType)) : Eval(d.Value, ctx).To(TypeOf(d.DataType));
                break;
            case SetVariableStatement s:
                SetVariable(s.Variable.Name, s.AssignmentKind, Eval(s.Expression, ctx), vars);
                break;
            case IfStatement s:
                if (Test(s.Predicate, ctx) == true) Run(s.ThenStatement, vars);
                else if (s.ElseStatement != null) Run(s.ElseStatement, vars);
                break;
            case BeginEndBlockStatement s:
                foreach (var inner in s.StatementList.Statements) Run(inner, vars);
                break;
            case ReturnStatement:
                returned = true;
                break;
            case SelectStatement s:
                Select(s.QueryExpression, ctx);
                break;
            case InsertStatement s:
                Insert(s.InsertSpecification, ctx);
                break;
            case UpdateStatement s:
                Update(s.UpdateSpecification, ctx);
                break;
            case DeleteStatement s:
            {
                var table = Target(s.DeleteSpecification.Target);
                var where = s.DeleteSpecification.WhereClause?.SearchCondition;
                table.Rows.RemoveAll(r => where == null || Test(where, Row(ctx, table, r)) == true);
                break;
            }
            case ExecuteStatement s when s.ExecuteSpecification.ExecutableEntity is ExecutableStringList list:
                // The string runs as a nested batch in this same session, so a USE or a temp table
                // inside it lasts after it ends; in SQL Server both end with the dynamic batch.
                Execute(string.Concat(list.Strings.Select(x => Eval(x, ctx).AsString())));
                break;
            // SET options, CREATE USER and ALTER ROLE are accepted and do nothing, so no users,
            // role memberships or permissions exist.
            case PredicateSetStatement:
            case CreateUserStatement:
            case AlterRoleStatement:
                break;
            default:
                throw new SqlError(40000, $"The stand-in does not run {statement.GetType().Name}.");
        }
    }

    private void SetVariable(string name, AssignmentKind kind, Val value, Dictionary<string, Val> vars)
    {
        if (!vars.TryGetValue(name, out var old))
            throw new SqlError(137, $"Must declare the scalar variable \"{name}\".", 15);
        if (kind == AssignmentKind.AddEquals)
            value = Arithmetic(BinaryExpressionType.Add, old, value);
        vars[name] = value.To(old.Type);
    }

    private void CreateTable(CreateTableStatement s)
    {
        var name = s.SchemaObjectName;
        // Only the name and type of each column are kept. NULL, DEFAULT, IDENTITY, keys and checks
        // are dropped, so an INSERT fills the columns it does not name with NULL.
        var columns = s.Definition.ColumnDefinitions.Select(c => new Column(c.ColumnIdentifier.Value, TypeOf(c.DataType))).ToList();
        var table = new Table(name.BaseIdentifier.Value, server.NextObjectId(), columns);
        // Any name starting with # goes to this session's own tables, including global ## tables,
        // which SQL Server shares across sessions. Schemas are ignored, so a name is unique per
        // database.
        var tables = name.BaseIdentifier.Value.StartsWith('#') ? tempTables : Db(name.DatabaseIdentifier?.Value).Tables;
        if (tables.ContainsKey(table.Name))
            throw new SqlError(2714, $"There is already an object named '{table.Name}' in the database.");
        tables.Add(table.Name, table);
    }

    private void Insert(InsertSpecification spec, Ctx ctx)
    {
        var table = Target(spec.Target);
        var columns = spec.Columns.Count == 0
            ? Enumerable.Range(0, table.Columns.Count).ToList()
            : spec.Columns.Select(c => ColumnIndex(table, c.MultiPartIdentifier.Identifiers.Last().Value)).ToList();
        var rows = new List<Val[]>();
        switch (spec.InsertSource)
        {
            case ValuesInsertSource v:
                rows.AddRange(v.RowValues.Select(r => r.ColumnValues.Select(e => Eval(e, ctx)).ToArray()));
                break;
            case SelectInsertSource sel:
                rows.AddRange(Query(sel.Select, ctx).Rows);
                break;
        }
        foreach (var values in rows)
        {
            // Too many and too few values both give error 110; SQL Server uses 109 when the
            // statement names more columns than values.
            if (values.Length != columns.Count)
                throw new SqlError(110, "There are fewer columns in the INSERT statement than values specified in the VALUES clause.", 15);
            var row = table.Columns.Select(c => Val.Null(c.Type)).ToArray();
            for (int i = 0; i < columns.Count; i++)
                row[columns[i]] = values[i].To(table.Columns[columns[i]].Type);
            table.Rows.Add(row);
        }
    }

    private void Update(UpdateSpecification spec, Ctx ctx)
    {
        var table = Target(spec.Target);
        var where = spec.WhereClause?.SearchCondition;
        foreach (var row in table.Rows.ToList())
        {
            var rowCtx = Row(ctx, table, row);
            if (where != null && Test(where, rowCtx) != true) continue;
            var changes = spec.SetClauses.Cast<AssignmentSetClause>()
                .Select(c => (Index: ColumnIndex(table, c.Column.MultiPartIdentifier.Identifiers.Last().Value), Value: Eval(c.NewValue, rowCtx))).ToList();
            foreach (var (index, value) in changes)
                row[index] = value.To(table.Columns[index].Type);
        }
    }

    // ---- queries ----

    private void Select(QueryExpression query, Ctx ctx)
    {
        var spec = (QuerySpecification)query;
        if (spec.SelectElements.All(e => e is SelectSetVariable))
        {
            foreach (var row in Source(spec, ctx))
                foreach (SelectSetVariable e in spec.SelectElements)
                    SetVariable(e.Variable.Name, e.AssignmentKind, Eval(e.Expression, row), ctx.Vars);
            return;
        }
        OnResult(Query(query, ctx));
    }

    /// <summary>The rows of the FROM table that pass the WHERE clause, or one empty row without FROM.</summary>
    private List<Ctx> Source(QuerySpecification spec, Ctx outer)
    {
        var inner = new Ctx { Outer = outer, Vars = outer.Vars };
        if (spec.FromClause == null)
            return new List<Ctx> { inner };
        // There are no joins or derived tables: FROM must name exactly one table.
        if (spec.FromClause.TableReferences.Count != 1 || spec.FromClause.TableReferences[0] is not NamedTableReference named)
            throw new SqlError(40000, "The stand-in reads one table per query.");
        var table = Target(named);
        inner.Table = table;
        inner.Alias = named.Alias?.Value ?? table.Name;
        var where = spec.WhereClause?.SearchCondition;
        return table.Rows.Select(r => inner.With(r)).Where(c => where == null || Test(where, c) == true).ToList();
    }

    private ResultSet Query(QueryExpression query, Ctx outer)
    {
        var spec = query as QuerySpecification ?? throw new SqlError(40000, "The stand-in runs plain SELECT queries only.");
        var rows = Source(spec, outer);
        var template = new Ctx { Outer = outer, Vars = outer.Vars };
        if (rows.Count > 0) template = rows[0];
        else if (spec.FromClause != null)
        {
            var table = Target((NamedTableReference)spec.FromClause.TableReferences[0]);
            template = new Ctx { Outer = outer, Vars = outer.Vars, Table = table, Alias = ((NamedTableReference)spec.FromClause.TableReferences[0]).Alias?.Value ?? table.Name, Row = table.Columns.Select(c => Val.Null(c.Type)).ToArray() };
        }
        // Any aggregate turns the whole result into one group, with plain columns read from the
        // first row. SQL Server has GROUP BY and rejects such mixed columns.
        if (spec.SelectElements.Any(e => HasAggregate(e)))
        {
            template.Group = rows.Select(r => r.Row).ToList();
            rows = new List<Ctx> { template };
        }

        var result = new ResultSet();
        var elements = new List<(string Name, Func<Ctx, Val> Value)>();
        foreach (var element in spec.SelectElements)
        {
            switch (element)
            {
                case SelectStarExpression:
                    if (template.Table == null) throw new SqlError(263, "Must specify table to select from.");
                    for (int i = 0; i < template.Table.Columns.Count; i++)
                    {
                        int index = i;
                        elements.Add((template.Table.Columns[i].Name, c => c.Row[index]));
                    }
                    break;
                case SelectScalarExpression s:
                    var name = s.ColumnName?.Value ?? (s.Expression as ColumnReferenceExpression)?.MultiPartIdentifier.Identifiers.Last().Value ?? string.Empty;
                    elements.Add((name, c => Eval(s.Expression, c)));
                    break;
                default:
                    throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.", 15);
            }
        }

        var output = rows.Select(r => (Source: r, Values: elements.Select(e => e.Value(r)).ToArray())).ToList();
        if (spec.OrderByClause != null)
        {
            IOrderedEnumerable<(Ctx Source, Val[] Values)> ordered = null;
            foreach (var order in spec.OrderByClause.OrderByElements)
            {
                int outputIndex = order.Expression is ColumnReferenceExpression { MultiPartIdentifier.Identifiers.Count: 1 } c
                    ? elements.FindIndex(e => string.Equals(e.Name, c.MultiPartIdentifier.Identifiers[0].Value, StringComparison.OrdinalIgnoreCase)) : -1;
                Func<(Ctx Source, Val[] Values), Val> key = o => outputIndex >= 0 ? o.Values[outputIndex] : Eval(order.Expression, o.Source);
                var comparer = Comparer<Val>.Create((a, b) => a.IsNull ? (b.IsNull ? 0 : -1) : b.IsNull ? 1 : Val.Compare(a, b));
                bool descending = order.SortOrder == SortOrder.Descending;
                ordered = ordered == null
                    ? (descending ? output.OrderByDescending(key, comparer) : output.OrderBy(key, comparer))
                    : (descending ? ordered.ThenByDescending(key, comparer) : ordered.ThenBy(key, comparer));
            }
            output = ordered.ToList();
        }
        // PERCENT and WITH TIES are ignored, so TOP always takes a row count.
        if (spec.TopRowFilter != null)
            output = output.Take((int)Eval(spec.TopRowFilter.Expression, outer).AsDecimal()).ToList();

        // Column types come from the first output row's values, not from the expressions' declared
        // types as in SQL Server. With no rows, each expression is tried on the template, and int
        // is used when that fails.
        var types = output.Count > 0 ? output[0].Values.Select(v => v.Type).ToArray() : elements.Select(e => TypeOnly(e.Value, template)).ToArray();
        for (int i = 0; i < elements.Count; i++)
            result.Columns.Add((elements[i].Name, types[i]));
        result.Rows.AddRange(output.Select(o => o.Values.Select((v, i) => v.To(types[i])).ToArray()));
        return result;
    }

    private static SqlType TypeOnly(Func<Ctx, Val> value, Ctx template)
    {
        try { return value(template).Type; }
        catch (SqlError) { return SqlType.Int; }
    }

    private static bool HasAggregate(TSqlFragment fragment)
    {
        var finder = new AggregateFinder();
        fragment.Accept(finder);
        return finder.Found;
    }

    private class AggregateFinder : TSqlFragmentVisitor
    {
        public bool Found;
        public override void Visit(FunctionCall node) => Found |= Aggregates.Contains(node.FunctionName.Value);
        public override void ExplicitVisit(ScalarSubquery node) { }
    }

    // ---- tables and names ----

    private Database Db(string name)
    {
        name ??= Database;
        return server.Databases.TryGetValue(name, out var db) ? db
            : throw new SqlError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
    }

    private (Dictionary<string, Table> Tables, Table Table) FindTable(SchemaObjectName name, bool required)
    {
        var baseName = name.BaseIdentifier.Value;
        var tables = baseName.StartsWith('#') ? tempTables : Db(name.DatabaseIdentifier?.Value).Tables;
        if (tables.TryGetValue(baseName, out var table) || !required)
            return (tables, table);
        throw new SqlError(208, $"Invalid object name '{baseName}'.");
    }

    private Table Target(TableReference reference)
    {
        var name = ((NamedTableReference)reference).SchemaObject;
        if (string.Equals(name.SchemaIdentifier?.Value, "sys", StringComparison.OrdinalIgnoreCase))
            return Catalog(name.BaseIdentifier.Value, name.DatabaseIdentifier?.Value);
        return FindTable(name, true).Table;
    }

    /// <summary>The catalog views the project's SQL reads: sys.databases and sys.columns.</summary>
    private Table Catalog(string view, string database)
    {
        Column C(string n, SqlType t) => new(n, t);
        if (string.Equals(view, "databases", StringComparison.OrdinalIgnoreCase))
        {
            var t = new Table("databases", 0, new() { C("name", new SqlType(Kind.NVarChar, 128)), C("database_id", SqlType.Int) });
            t.Rows.AddRange(server.Databases.Values.Select(d => new[] { Val.Of(d.Name), Val.Of(d.Id) }));
            return t;
        }
        if (string.Equals(view, "columns", StringComparison.OrdinalIgnoreCase))
        {
            var tiny = new SqlType(Kind.TinyInt);
            var t = new Table("columns", 0, new() { C("object_id", SqlType.Int), C("name", new SqlType(Kind.NVarChar, 128)), C("column_id", SqlType.Int), C("system_type_id", tiny), C("max_length", SqlType.SmallInt), C("precision", tiny), C("scale", tiny) });
            foreach (var table in Db(database).Tables.Values)
                t.Rows.AddRange(table.Columns.Select((c, i) => new[]
                {
                    Val.Of(table.ObjectId), Val.Of(c.Name), Val.Of(i + 1), new Val(tiny, (byte)c.Type.SystemTypeId),
                    new Val(SqlType.SmallInt, (short)c.Type.ByteLength), new Val(tiny, (byte)c.Type.Precision), new Val(tiny, (byte)c.Type.Scale),
                }));
            return t;
        }
        throw new SqlError(208, $"Invalid object name 'sys.{view}'.");
    }

    /// <summary>The table that a name such as db..t, [db].dbo.t or t names, or null.</summary>
    private Table TableByName(string text)
    {
        // The schema part of the name is skipped, so any schema finds the table; SQL Server's
        // OBJECT_ID and COL_LENGTH respect the schema.
        var parts = Regex.Matches(text, @"\[((?:[^\]]|\]\])*)\]|([^.\[\]]*)").Cast<Match>()
            .Where(m => m.Length > 0 || m.Index == 0 || text[m.Index - 1] == '.')
            .Select(m => m.Groups[1].Success ? m.Groups[1].Value.Replace("]]", "]") : m.Groups[2].Value.Trim()).ToList();
        var baseName = parts.Last();
        string database = parts.Count >= 3 && parts[^3].Length > 0 ? parts[^3] : null;
        if (baseName.StartsWith('#'))
            return tempTables.GetValueOrDefault(baseName);
        if (database != null && !server.Databases.ContainsKey(database))
            return null;
        return Db(database).Tables.GetValueOrDefault(baseName);
    }

    private static int ColumnIndex(Table table, string column)
    {
        int index = table.IndexOf(column);
        return index >= 0 ? index : throw new SqlError(207, $"Invalid column name '{column}'.");
    }

    private static Ctx Row(Ctx ctx, Table table, Val[] row) => new() { Outer = ctx, Vars = ctx.Vars, Table = table, Alias = table.Name, Row = row };

    private static SqlType TypeOf(DataTypeReference type)
    {
        var name = type.Name.BaseIdentifier.Value.ToLowerInvariant();
        var args = (type as ParameterizedDataTypeReference)?.Parameters ?? new List<Literal>();
        int Arg(int i, int fallback) => args.Count > i ? (args[i] is MaxLiteral ? -1 : int.Parse(args[i].Value, CultureInfo.InvariantCulture)) : fallback;
        return name switch
        {
            "bit" => SqlType.Bit,
            "tinyint" => new SqlType(Kind.TinyInt),
            "smallint" => SqlType.SmallInt,
            "int" => SqlType.Int,
            "bigint" => SqlType.BigInt,
            "decimal" or "numeric" => new SqlType(Kind.Decimal, 0, Arg(0, 18), Arg(1, 0)),
            "money" => new SqlType(Kind.Decimal, 0, 19, 4),
            "date" => new SqlType(Kind.DateTime, 1),
            "datetime" or "smalldatetime" => SqlType.DateTime,
            "varchar" or "char" => new SqlType(Kind.VarChar, Arg(0, 30)),
            "nvarchar" or "nchar" => new SqlType(Kind.NVarChar, Arg(0, 30)),
            "sysname" => new SqlType(Kind.NVarChar, 128),
            _ => throw new SqlError(2715, $"Column, parameter, or variable: Cannot find data type {name}."),
        };
    }

    // ---- expressions ----

    private Val Eval(ScalarExpression expression, Ctx ctx)
    {
        switch (expression)
        {
            case NullLiteral:
                return Val.Null(SqlType.Int);
            case IntegerLiteral i:
                // Integers outside the int range become decimal(38,0); SQL Server sizes such a
                // literal's precision to its digits.
                return long.TryParse(i.Value, out var l) && l is >= int.MinValue and <= int.MaxValue ? Val.Of((int)l) : new Val(new SqlType(Kind.Decimal, 0, 38, 0), decimal.Parse(i.Value, CultureInfo.InvariantCulture));
            case NumericLiteral n:
                var d = decimal.Parse(n.Value, CultureInfo.InvariantCulture);
                // Precision is always 38 here, while SQL Server uses the number of digits in the
                // literal.
                return new Val(new SqlType(Kind.Decimal, 0, 38, d.Scale), d);
            case StringLiteral s:
                return new Val(s.IsNational ? SqlType.NVarChar : new SqlType(Kind.VarChar, Math.Max(s.Value.Length, 1)), s.Value);
            case VariableReference v:
                return ctx.Vars.TryGetValue(v.Name, out var value) ? value : throw new SqlError(137, $"Must declare the scalar variable \"{v.Name}\".", 15);
            case ColumnReferenceExpression c:
                return Column(c, ctx);
            case ParenthesisExpression p:
                return Eval(p.Expression, ctx);
            case BinaryExpression b:
                return Arithmetic(b.BinaryExpressionType, Eval(b.FirstExpression, ctx), Eval(b.SecondExpression, ctx));
            case SearchedCaseExpression c:
                foreach (var when in c.WhenClauses)
                    if (Test(when.WhenExpression, ctx) == true) return Eval(when.ThenExpression, ctx);
                return c.ElseExpression != null ? Eval(c.ElseExpression, ctx) : Val.Null(Eval(c.WhenClauses[0].ThenExpression, ctx).Type);
            case CastCall c:
                return Eval(c.Parameter, ctx).To(TypeOf(c.DataType));
            case ConvertCall c:
                // CONVERT's style argument is ignored.
                return Eval(c.Parameter, ctx).To(TypeOf(c.DataType));
            case ScalarSubquery q:
                var result = Query(q.QueryExpression, ctx);
                if (result.Rows.Count > 1) throw new SqlError(512, "Subquery returned more than 1 value.");
                return result.Rows.Count == 1 ? result.Rows[0][0] : Val.Null(result.Columns[0].Type);
            case FunctionCall f:
                return Function(f.FunctionName.Value.ToLowerInvariant(), f.Parameters, ctx);
            default:
                throw new SqlError(40000, $"The stand-in does not evaluate {expression.GetType().Name}.");
        }
    }

    private Val Column(ColumnReferenceExpression c, Ctx ctx)
    {
        var ids = c.MultiPartIdentifier.Identifiers;
        var name = ids.Last().Value;
        var qualifier = ids.Count > 1 ? ids[^2].Value : null;
        for (var scope = ctx; scope != null; scope = scope.Outer)
        {
            if (scope.Table == null || (qualifier != null && !string.Equals(qualifier, scope.Alias, StringComparison.OrdinalIgnoreCase) && !string.Equals(qualifier, scope.Table.Name, StringComparison.OrdinalIgnoreCase)))
                continue;
            int index = scope.Table.IndexOf(name);
            if (index >= 0)
                return scope.Row?[index] ?? Val.Null(scope.Table.Columns[index].Type);
        }
        throw new SqlError(207, $"Invalid column name '{name}'.");
    }

    private static Val Arithmetic(BinaryExpressionType op, Val a, Val b)
    {
        var type = SqlType.Wider(a.Type, b.Type);
        if (a.IsNull || b.IsNull) return Val.Null(type);
        if (op == BinaryExpressionType.Add && (a.Value is string || b.Value is string) && !(a.Type.IsNumber || b.Type.IsNumber))
            return new Val(type, a.AsString() + b.AsString());
        decimal x = a.AsDecimal(), y = b.AsDecimal();
        // Only addition is evaluated; subtraction, multiplication, division and modulo fail.
        decimal r = op switch
        {
            BinaryExpressionType.Add => x + y,
            _ => throw new SqlError(40000, $"The stand-in does not evaluate {op}."),
        };
        return new Val(type, r).To(type.Kind == Kind.Decimal ? type with { Scale = Math.Max(type.Scale, r.Scale) } : type);
    }

    /// <summary>A predicate: true, false, or null for unknown.</summary>
    private bool? Test(BooleanExpression expression, Ctx ctx)
    {
        switch (expression)
        {
            case BooleanBinaryExpression b:
                var left = Test(b.FirstExpression, ctx);
                if (b.BinaryExpressionType == BooleanBinaryExpressionType.And)
                    return left == false ? false : Test(b.SecondExpression, ctx) is var r1 && r1 == false ? false : left == true && r1 == true ? true : null;
                return left == true ? true : Test(b.SecondExpression, ctx) is var r2 && r2 == true ? true : left == false && r2 == false ? false : null;
            case BooleanIsNullExpression n:
                return Eval(n.Expression, ctx).IsNull != n.IsNot;
            case BooleanComparisonExpression c:
            {
                var a = Eval(c.FirstExpression, ctx);
                var b = Eval(c.SecondExpression, ctx);
                if (a.IsNull || b.IsNull) return null;
                int cmp = Val.Compare(a, b);
                return c.ComparisonType switch
                {
                    BooleanComparisonType.Equals => cmp == 0,
                    BooleanComparisonType.NotEqualToBrackets or BooleanComparisonType.NotEqualToExclamation => cmp != 0,
                    BooleanComparisonType.GreaterThan => cmp > 0,
                    BooleanComparisonType.GreaterThanOrEqualTo => cmp >= 0,
                    BooleanComparisonType.LessThan => cmp < 0,
                    BooleanComparisonType.LessThanOrEqualTo => cmp <= 0,
                    _ => throw new SqlError(40000, $"The stand-in does not compare with {c.ComparisonType}."),
                };
            }
            case ExistsPredicate e:
                return Query(e.Subquery.QueryExpression, ctx).Rows.Count > 0;
            default:
                throw new SqlError(40000, $"The stand-in does not evaluate {expression.GetType().Name}.");
        }
    }

    private Val Function(string name, IList<ScalarExpression> parameters, Ctx ctx)
    {
        if (Aggregates.Contains(name))
            return Aggregate(name, parameters, ctx);
        var args = parameters.Select(p => Eval(p, ctx)).ToList();
        Val Str(Func<string, string> f) => args[0].IsNull ? args[0] : new Val(args[0].Type, f(args[0].AsString()));
        var varchar = new SqlType(Kind.NVarChar, 4000);
        switch (name)
        {
            case "rtrim": return Str(s => s.TrimEnd(' '));
            case "isnull": return args[0].IsNull ? args[1].To(args[0].Type) : args[0];
            case "replace":
                // The match is always case-insensitive. An empty search string inserts the
                // replacement at every position, where SQL Server returns the input unchanged.
                return args.Any(a => a.IsNull) ? Val.Null(varchar) : new Val(args[0].Type, Regex.Replace(args[0].AsString(), Regex.Escape(args[1].AsString()), args[2].AsString().Replace("$", "$$"), RegexOptions.IgnoreCase));
            case "quotename":
            {
                if (args[0].IsNull) return Val.Null(varchar);
                var quote = args.Count > 1 ? args[1].AsString() : "[";
                // Only [ gets a different closing character. SQL Server also pairs ( with ), <
                // with > and { with }, and returns NULL for input over 128 characters.
                var close = quote == "[" ? "]" : quote;
                return new Val(varchar, quote + args[0].AsString().Replace(close, close + close) + close);
            }
            case "object_id":
            {
                var table = args[0].IsNull ? null : TableByName(args[0].AsString());
                return table == null ? Val.Null(SqlType.Int) : Val.Of(table.ObjectId);
            }
            case "col_length":
            {
                var table = args[0].IsNull ? null : TableByName(args[0].AsString());
                int index = table?.IndexOf(args[1].AsString()) ?? -1;
                return index < 0 ? Val.Null(SqlType.SmallInt) : new Val(SqlType.SmallInt, (short)table.Columns[index].Type.ByteLength);
            }
            case "db_id":
                return args.Count == 0 ? Val.Of(Db(null).Id) : server.Databases.TryGetValue(args[0].AsString() ?? string.Empty, out var db) ? new Val(SqlType.SmallInt, (short)db.Id) : Val.Null(SqlType.SmallInt);
            case "db_name":
                return Val.Of(args.Count == 0 ? Db(null).Name : server.Databases.Values.FirstOrDefault(d => d.Id == (int)args[0].AsDecimal())?.Name);
            case "getdate":
                return new Val(SqlType.DateTime, DateTime.Now);
            case "binary_checksum":
            {
                int hash = 0;
                foreach (var arg in args)
                    hash = ((hash << 4) | (int)((uint)hash >> 28)) ^ (arg.IsNull ? 0 : StableHash(arg.AsString()));
                return Val.Of(hash);
            }
            default:
                throw new SqlError(195, $"'{name}' is not a recognized built-in function name.", 15);
        }
    }

    private static int StableHash(string s)
    {
        unchecked
        {
            int hash = (int)2166136261;
            foreach (char c in s) hash = (hash ^ c) * 16777619;
            return hash;
        }
    }

    private Val Aggregate(string name, IList<ScalarExpression> parameters, Ctx ctx)
    {
        if (ctx.Group == null)
            throw new SqlError(40000, $"The stand-in evaluates {name} in a query without GROUP BY only.");
        bool star = parameters.Count == 1 && parameters[0] is ColumnReferenceExpression { ColumnType: ColumnType.Wildcard };
        var values = star ? ctx.Group.Select(_ => Val.Of(1)).ToList()
            : ctx.Group.Select(r => Eval(parameters[0], ctx.With(r))).Where(v => !v.IsNull).ToList();
        if (name == "count")
            return Val.Of(values.Count);
        return values.Count == 0 ? Val.Null(SqlType.Int) : Val.Of(values.Aggregate(0, (h, v) => h ^ (int)v.AsDecimal()));
    }
}
