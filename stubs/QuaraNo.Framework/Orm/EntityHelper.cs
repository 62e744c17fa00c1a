// Replacement of part of the maker's framework (QuaraNo.Orm.Entities): a connection and unit of work on
// MariaDB through MySqlConnector.
using MySqlConnector;
using QuaraNo.Orm;

namespace QuaraNo.Orm.Entities;

/// <summary>One open connection, with an optional transaction that is rolled back unless committed.</summary>
public class EntityHelper : IDisposable
{
    private readonly MySqlConnection _connection;
    private MySqlTransaction _transaction;
    private int _depth;

    /// <summary>The connection string that Create uses; set by the host.</summary>
    public static string ConnectionString { get; set; }

    public EntityHelper(string connectionString)
    {
        _connection = new MySqlConnection(connectionString);
        _connection.Open();
    }

    public static EntityHelper Create() => new(ConnectionString);

    /// <summary>Begins a transaction; nested calls join the open one.</summary>
    public void Transaction()
    {
        if (_depth++ == 0) _transaction = _connection.BeginTransaction();
    }

    /// <summary>Commits when the outermost Transaction is committed.</summary>
    public void Commit()
    {
        if (_depth == 0 || --_depth > 0) return;
        _transaction.Commit();
        _transaction = null;
    }

    public void Dispose()
    {
        _transaction?.Rollback();
        _transaction = null;
        _connection.Dispose();
    }

    private MySqlCommand Command(string sql, SqlParams p)
    {
        MySqlCommand command = new(sql, _connection, _transaction);
        for (int i = 0; i < p.Values.Count; i++) command.Parameters.AddWithValue("@p" + i, p.Values[i]);
        return command;
    }

    internal long Execute(string sql, SqlParams p, out long lastId)
    {
        using MySqlCommand command = Command(sql, p);
        int rows = command.ExecuteNonQuery();
        lastId = command.LastInsertedId;
        return rows;
    }

    private IEnumerable<Dictionary<MetaDataField, object>> Read(string sql, SqlParams p, IList<MetaDataField> fields)
    {
        List<Dictionary<MetaDataField, object>> rows = new();
        using MySqlCommand command = Command(sql, p);
        using MySqlDataReader reader = command.ExecuteReader();
        while (reader.Read())
        {
            Dictionary<MetaDataField, object> row = new();
            for (int i = 0; i < fields.Count; i++) row[fields[i]] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            rows.Add(row);
        }
        return rows;
    }

    private static MetaDataTable TableOf<T>() where T : EntityBase, new() => (MetaDataTable)new T().MetaDataTable;

    private List<T> Fetch<T>(Query query, bool distinct = false) where T : EntityBase, new()
    {
        SqlParams p = new();
        List<MetaDataField> fields = TableOf<T>().Fields;
        return Read(query.ToSql(p, fields, distinct), p, fields).Select(row =>
        {
            T entity = new();
            entity.Load(row);
            return entity;
        }).ToList();
    }

    private static string Where(ICondition condition, SqlParams p) => condition == null ? "" : " WHERE " + condition.ToSql(p);

    public T FetchEntity<T>(ICondition condition) where T : EntityBase, new() => FetchEntity<T>(condition, null);

    /// <summary>The first matching row, or null.</summary>
    public T FetchEntity<T>(ICondition condition, OrderByCollection order) where T : EntityBase, new()
    {
        Query query = new Query().SetTable(TableOf<T>()).AddCondition(condition);
        if (order != null)
        {
            foreach ((MetaDataField field, OrderByDirection direction) in order.Items) query.AddOrder(field, direction);
        }
        query.Limit = 1;
        return Fetch<T>(query).FirstOrDefault();
    }

    public List<T> FetchCollection<T>(ICondition condition) where T : EntityBase, new()
    {
        return Fetch<T>(new Query().SetTable(TableOf<T>()).AddCondition(condition));
    }

    /// <summary>The distinct rows of <typeparamref name="T"/>'s table that the query's joins and conditions give.</summary>
    public List<T> FetchCollection<T>(Query query) where T : EntityBase, new() => Fetch<T>(query, true);

    public int Count<T>(ICondition condition) where T : EntityBase, new()
    {
        SqlParams p = new();
        MetaDataTable table = TableOf<T>();
        using MySqlCommand command = Command("SELECT COUNT(*) FROM " + table.SqlFrom + Where(condition, p), p);
        return Convert.ToInt32(command.ExecuteScalar());
    }

    /// <summary>Deletes every matching row; gives the number of rows removed.</summary>
    public int DeleteEntities<T>(ICondition condition) where T : EntityBase, new()
    {
        SqlParams p = new();
        return (int)Execute("DELETE FROM " + TableOf<T>().SqlFrom + Where(condition, p), p, out _);
    }

    public void Delete(EntityBase entity)
    {
        SqlParams p = new();
        MetaDataTable table = (MetaDataTable)entity.MetaDataTable;
        MetaDataField key = (MetaDataField)table.PrimaryKey;
        Execute("DELETE FROM " + table.SqlFrom + " WHERE " + key.SqlRef + " = " + p.Add(entity[key]), p, out _);
    }

    /// <summary>Updates only the columns set on <paramref name="values"/>, for every matching row.</summary>
    public void UpdateDirect<T>(T values, ICondition condition) where T : EntityBase
    {
        SqlParams p = new();
        MetaDataTable table = (MetaDataTable)values.MetaDataTable;
        string set = string.Join(", ", values.Values.Select(v => v.Key.SqlRef + " = " + p.Add(ValueConverter.ToDb(v.Value))));
        Execute("UPDATE " + table.SqlFrom + " SET " + set + Where(condition, p), p, out _);
    }

    /// <summary>One model per row of the mapping's table.</summary>
    public List<T> FetchProjection<T>(EntityProjectorMapping<T> mapping, ICondition condition) where T : class, new()
    {
        MetaDataTable table = mapping.KeyField.Table;
        return FetchProjection(mapping, new Query().SetTable(table).AddCondition(condition).AddField(mapping.Fields().Where(f => ((MetaDataField)f).Table.Equals(table))));
    }

    /// <summary>One model per row of the query.</summary>
    public List<T> FetchProjection<T>(EntityProjectorMapping<T> mapping, Query query) where T : class, new()
    {
        return Rows(query).Select(row => mapping.FromDictionary<T>(row)).ToList();
    }

    /// <summary>Calls <paramref name="action"/> with each row's number and values.</summary>
    public void FetchWithDelegate(Query query, Action<int, Dictionary<iMetaDataField, object>> action)
    {
        int number = 0;
        foreach (Dictionary<iMetaDataField, object> row in Rows(query)) action(number++, row);
    }

    internal List<Dictionary<iMetaDataField, object>> Rows(Query query)
    {
        SqlParams p = new();
        List<MetaDataField> fields = query.Fields.Cast<MetaDataField>().ToList();
        return Read(query.ToSql(p, fields), p, fields).Select(row => row.ToDictionary(v => (iMetaDataField)v.Key, v => v.Value)).ToList();
    }
}
