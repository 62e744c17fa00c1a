// Replacement of part of the maker's framework (QuaraNo.Orm): conditions and queries, rendered to
// MariaDB SQL with every value as a parameter.
using System.Collections;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm;

public enum ConditionType { Equal, Like, Isnull }

public enum WhereCondition { Where }

public enum JoinType { Inner, Left_outer_join }

public enum OrderByDirection { Asc, Desc }

/// <summary>The parameters of one SQL statement.</summary>
public class SqlParams
{
    public List<object> Values { get; } = new();

    public string Add(object value)
    {
        Values.Add(value is Enum ? value.ToString() : value);
        return "@p" + (Values.Count - 1);
    }
}

internal static class Sql
{
    public static string Quote(string name) => "`" + name.Replace("`", "``") + "`";
}

/// <summary>A predicate that renders itself to SQL.</summary>
public interface ICondition
{
    string ToSql(SqlParams parameters);
}

/// <summary>A column predicate, or an AND/OR of predicates.</summary>
public class Condition : ICondition
{
    private readonly Func<SqlParams, string> _render;

    private Condition(Func<SqlParams, string> render)
    {
        _render = render;
    }

    public Condition(iMetaDataField field, ConditionType type) : this(field, type, null)
    {
    }

    public Condition(iMetaDataField field, ConditionType type, object value)
    {
        MetaDataField column = (MetaDataField)field;
        _render = type switch
        {
            ConditionType.Isnull => _ => column.SqlRef + " IS NULL",
            ConditionType.Like => p => column.SqlRef + " LIKE " + p.Add(value),
            _ => Compare(column, "=", value)._render
        };
    }

    public string ToSql(SqlParams parameters) => _render(parameters);

    internal static Condition Compare(MetaDataField field, string op, object value)
    {
        return new Condition(p =>
        {
            switch (value)
            {
                case null:
                    return field.SqlRef + (op == "<>" ? " IS NOT NULL" : " IS NULL");
                case EntityField other:
                    return field.SqlRef + " " + op + " " + other.Meta.SqlRef;
                case MetaDataField other:
                    return field.SqlRef + " " + op + " " + other.SqlRef;
                case IEnumerable list when value is not string:
                    List<string> items = list.Cast<object>().Where(v => v != null).Select(p.Add).ToList();
                    if (items.Count == 0) return op == "<>" ? "1=1" : "1=0";
                    return field.SqlRef + (op == "<>" ? " NOT IN (" : " IN (") + string.Join(", ", items) + ")";
                default:
                    return field.SqlRef + " " + op + " " + p.Add(value);
            }
        });
    }

    public static Condition operator &(Condition left, Condition right) => new(p => "(" + left.ToSql(p) + " AND " + right.ToSql(p) + ")");
    public static Condition operator |(Condition left, Condition right) => new(p => "(" + left.ToSql(p) + " OR " + right.ToSql(p) + ")");
}

/// <summary>Compares two columns.</summary>
public class ConditionFieldEqual : ICondition
{
    private readonly MetaDataField _left;
    private readonly MetaDataField _right;
    private readonly bool _equal;

    public ConditionFieldEqual(iMetaDataField left, iMetaDataField right) : this(left, true, right)
    {
    }

    public ConditionFieldEqual(iMetaDataField left, bool equal, iMetaDataField right)
    {
        _left = (MetaDataField)left;
        _right = (MetaDataField)right;
        _equal = equal;
    }

    public ConditionFieldEqual(WhereCondition where, iMetaDataField left, iMetaDataField right) : this(left, true, right)
    {
    }

    public string ToSql(SqlParams parameters) => _left.SqlRef + (_equal ? " = " : " <> ") + _right.SqlRef;
}

/// <summary>Conditions joined left to right with AND (Add) or OR (AddWithOr).</summary>
public class ConditionCollection : ICondition
{
    private readonly List<(ICondition condition, bool or)> _items = new();

    public ConditionCollection()
    {
    }

    public ConditionCollection(WhereCondition where)
    {
    }

    public int Count => _items.Count;

    public ConditionCollection Add(ICondition condition)
    {
        _items.Add((condition, false));
        return this;
    }

    public ConditionCollection AddWithOr(ICondition condition)
    {
        _items.Add((condition, true));
        return this;
    }

    public string ToSql(SqlParams parameters)
    {
        if (_items.Count == 0) return "1=1";
        string sql = _items[0].condition.ToSql(parameters);
        foreach ((ICondition condition, bool or) in _items.Skip(1))
        {
            sql = "(" + sql + (or ? " OR " : " AND ") + condition.ToSql(parameters) + ")";
        }
        return "(" + sql + ")";
    }
}

/// <summary>An ORDER BY for single-entity fetches.</summary>
public class OrderByCollection
{
    internal readonly List<(MetaDataField field, OrderByDirection direction)> Items = new();

    public OrderByCollection(EntityField field, OrderByDirection direction)
    {
        Items.Add((field.Meta, direction));
    }
}

/// <summary>A join of the first field's table (or alias) ON field = joinField AND extra.</summary>
public class Join
{
    public Join(JoinType type, iMetaDataField field, iMetaDataField joinField, ConditionCollection extra)
    {
        Type = type;
        Field = (MetaDataField)field;
        JoinField = (MetaDataField)joinField;
        Extra = extra;
    }

    internal JoinType Type { get; }
    internal MetaDataField Field { get; }
    internal MetaDataField JoinField { get; }
    internal ConditionCollection Extra { get; }
}

/// <summary>A SELECT built step by step.</summary>
public class Query
{
    private MetaDataTable _from;
    private readonly List<(JoinType type, MetaDataTable table, ICondition on)> _joins = new();
    private readonly List<ICondition> _conditions = new();
    private readonly List<(MetaDataField field, OrderByDirection direction)> _order = new();

    public List<iMetaDataField> GroupBy { get; } = new();
    public List<iMetaDataField> Fields { get; } = new();
    public int? Limit { get; set; }
    public int? Offset { get; set; }

    internal MetaDataTable From => _from;

    internal bool HasTable(MetaDataTable table) => table.Equals(_from) || _joins.Any(j => j.table.Equals(table));

    public Query SetTable(iMetaDataTable table)
    {
        _from = (MetaDataTable)table;
        return this;
    }

    public Query AddJoin(EntityRelation relation) => AddJoin(relation, JoinType.Inner, null);

    public Query AddJoin(EntityRelation relation, JoinType type) => AddJoin(relation, type, null);

    /// <summary>Joins whichever side of the relation is not yet in the query.</summary>
    public Query AddJoin(EntityRelation relation, JoinType type, ICondition extraOn)
    {
        MetaDataTable table = HasTable(relation.Left.Table) ? relation.Right.Table : relation.Left.Table;
        if (HasTable(table)) throw new InvalidOperationException("Both sides of the relation are already in the query");
        ICondition on = new ConditionFieldEqual(relation.Left, relation.Right);
        return AddJoin(table, type, extraOn == null ? on : new ConditionCollection().Add(on).Add(extraOn));
    }

    public Query AddJoin(iMetaDataTable table, JoinType type, ICondition on)
    {
        _joins.Add((type, (MetaDataTable)table, on));
        return this;
    }

    public Query AddJoin(Join join)
    {
        ConditionCollection on = new ConditionCollection().Add(new ConditionFieldEqual(join.Field, join.JoinField));
        if (join.Extra != null && join.Extra.Count > 0) on.Add(join.Extra);
        return AddJoin(join.Field.Table, join.Type, on);
    }

    public Query AddCondition(ICondition condition)
    {
        _conditions.Add(condition);
        return this;
    }

    public Query AddGroup(EntityField field)
    {
        if (!GroupBy.Contains(field.Field)) GroupBy.Add(field.Field);
        return this;
    }

    public Query AddOrder(EntityField field) => AddOrder(field.Field, OrderByDirection.Asc);

    public Query AddOrder(EntityField field, OrderByDirection direction) => AddOrder(field.Field, direction);

    public Query AddOrder(iMetaDataField field) => AddOrder(field, OrderByDirection.Asc);

    internal Query AddOrder(iMetaDataField field, OrderByDirection direction)
    {
        _order.Add(((MetaDataField)field, direction));
        return this;
    }

    public Query AddField(iMetaDataField field)
    {
        if (!Fields.Contains(field)) Fields.Add(field);
        return this;
    }

    public Query AddField(iMetaDataTable table)
    {
        return AddField(((MetaDataTable)table).Fields);
    }

    public Query AddField(IEnumerable<iMetaDataField> fields)
    {
        foreach (iMetaDataField field in fields) AddField(field);
        return this;
    }

    /// <summary>Selects the projector's mapped columns of the tables in the query and groups by its keys and value lists.</summary>
    public Query AddGroupingAndFields<T>(EntityProjector<T> projector) where T : class, new()
    {
        AddField(projector.SelectFields(this));
        foreach (MetaDataField field in projector.GroupFields(this))
        {
            if (!GroupBy.Contains(field)) GroupBy.Add(field);
        }
        return this;
    }

    /// <summary>The SELECT of <paramref name="fields"/>, each named c0, c1, ... in the result.</summary>
    internal string ToSql(SqlParams p, IList<MetaDataField> fields, bool distinct = false)
    {
        string sql = "SELECT " + (distinct ? "DISTINCT " : "") + string.Join(", ", fields.Select((f, i) => f.SqlRef + " AS c" + i))
            + " FROM " + _from.SqlFrom;
        foreach ((JoinType type, MetaDataTable table, ICondition on) in _joins)
        {
            sql += (type == JoinType.Inner ? " INNER JOIN " : " LEFT OUTER JOIN ") + table.SqlFrom + " ON " + on.ToSql(p);
        }
        if (_conditions.Count > 0) sql += " WHERE " + string.Join(" AND ", _conditions.Select(c => c.ToSql(p)));
        if (GroupBy.Count > 0) sql += " GROUP BY " + string.Join(", ", GroupBy.Cast<MetaDataField>().Select(f => f.SqlRef));
        if (_order.Count > 0) sql += " ORDER BY " + string.Join(", ", _order.Select(o => o.field.SqlRef + (o.direction == OrderByDirection.Desc ? " DESC" : " ASC")));
        if (Limit.HasValue) sql += " LIMIT " + p.Add(Limit.Value) + (Offset.HasValue ? " OFFSET " + p.Add(Offset.Value) : "");
        return sql;
    }
}
