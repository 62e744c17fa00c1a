// Replacement of part of the maker's framework (QuaraNo.Orm.Entities): maps query rows onto models by the
// models' field attributes, and folds joined rows into one model per key with nested lists.
using System.Linq.Expressions;
using System.Reflection;
using QuaraNo.Orm;

namespace QuaraNo.Orm.Entities;

/// <summary>Maps model properties of <typeparamref name="T"/> to columns.</summary>
public class EntityProjectorMapping<T> where T : class, new()
{
    private readonly List<(PropertyInfo property, List<MetaDataField> fields)> _columns = new();
    private readonly List<(PropertyInfo property, Func<T, Dictionary<iMetaDataField, object>, object> value)> _computed = new();
    private readonly PropertyInfo _key;

    public EntityProjectorMapping()
    {
        _key = Properties().FirstOrDefault(p => p.GetCustomAttribute<EntityProjectorAttribute>(true)?.Key == true);
    }

    protected static IEnumerable<PropertyInfo> Properties() => typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite);

    /// <summary>The key column: the first column mapped to the [EntityProjector(true)] property.</summary>
    internal MetaDataField KeyField => _key == null ? null : _columns.FirstOrDefault(c => c.property.Name == _key.Name).fields?.FirstOrDefault();

    internal IEnumerable<MetaDataField> Columns => _columns.SelectMany(c => c.fields);

    /// <summary>Properties of type List&lt;string&gt; that collect the distinct values of their column.</summary>
    internal IEnumerable<MetaDataField> ValueListFields => _columns.Where(c => c.property.PropertyType == typeof(List<string>)).SelectMany(c => c.fields);

    public static EntityProjectorMapping<T> CreateFromModel()
    {
        EntityProjectorMapping<T> mapping = new();
        mapping.ReadAttributes();
        return mapping;
    }

    protected void ReadAttributes()
    {
        foreach (PropertyInfo property in Properties())
        {
            List<MetaDataField> fields = Attribute.GetCustomAttributes(property, typeof(EntityFieldReferenceAttribute), true)
                .Cast<EntityFieldReferenceAttribute>()
                .Where(a => a.Field is EntityField)
                .OrderBy(a => a.Priority)
                .Select(a => ((EntityField)a.Field).Meta)
                .ToList();
            if (fields.Count > 0) _columns.Add((property, fields));
        }
    }

    protected void Map(LambdaExpression property, MetaDataField field, Func<T, Dictionary<iMetaDataField, object>, object> value)
    {
        Expression body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
        PropertyInfo info = typeof(T).GetProperty(((MemberExpression)body).Member.Name);
        _columns.RemoveAll(c => c.property.Name == info.Name);
        _computed.RemoveAll(c => c.property.Name == info.Name);
        if (field != null) _columns.Add((info, new List<MetaDataField> { field }));
        else _computed.Add((info, value));
    }

    public IEnumerable<iMetaDataField> Fields() => Columns.Distinct();

    /// <summary>Builds one model from one row.</summary>
    public TModel FromDictionary<TModel>(Dictionary<iMetaDataField, object> values) where TModel : T, new()
    {
        TModel model = new();
        Fill(model, values);
        return model;
    }

    internal void Fill(T model, Dictionary<iMetaDataField, object> values)
    {
        foreach ((PropertyInfo property, List<MetaDataField> fields) in _columns)
        {
            MetaDataField field = fields.FirstOrDefault(f => values.TryGetValue(f, out object v) && v != null);
            if (field == null) continue;
            if (property.PropertyType == typeof(List<string>)) AddValue(model, property, values[field]);
            else property.SetValue(model, ValueConverter.To(values[field], property.PropertyType));
        }
        foreach ((PropertyInfo property, Func<T, Dictionary<iMetaDataField, object>, object> value) in _computed)
        {
            property.SetValue(model, value(model, values));
        }
    }

    internal void AddValues(T model, Dictionary<iMetaDataField, object> values)
    {
        foreach ((PropertyInfo property, List<MetaDataField> fields) in _columns.Where(c => c.property.PropertyType == typeof(List<string>)))
        {
            MetaDataField field = fields.FirstOrDefault(f => values.TryGetValue(f, out object v) && v != null);
            if (field != null) AddValue(model, property, values[field]);
        }
    }

    private static void AddValue(T model, PropertyInfo property, object value)
    {
        List<string> list = (List<string>)property.GetValue(model) ?? new List<string>();
        string text = ValueConverter.To<string>(value);
        if (!list.Contains(text, StringComparer.OrdinalIgnoreCase)) list.Add(text);
        property.SetValue(model, list);
    }
}

/// <summary>A mapping that also fills the [EntityProjector] lists of nested models, and folds rows by key.</summary>
public class EntityProjector<T> : EntityProjectorMapping<T> where T : class, new()
{
    private readonly List<(PropertyInfo property, INested nested)> _nested = new();

    internal interface INested
    {
        MetaDataField KeyField { get; }
        IEnumerable<MetaDataField> Columns { get; }
        IEnumerable<MetaDataField> GroupFields(Query query);
        void AddTo(object parent, PropertyInfo property, Dictionary<iMetaDataField, object> row);
    }

    private class Nested<TChild> : INested where TChild : class, new()
    {
        public readonly EntityProjector<TChild> Projector = EntityProjector<TChild>.CreateFromModel();
        public MetaDataField KeyField => Projector.KeyField;
        public IEnumerable<MetaDataField> Columns => Projector.Columns;
        public IEnumerable<MetaDataField> GroupFields(Query query) => Projector.GroupFields(query);

        public void AddTo(object parent, PropertyInfo property, Dictionary<iMetaDataField, object> row)
        {
            if (!row.TryGetValue(KeyField, out object key) || key == null) return;
            List<TChild> list = (List<TChild>)property.GetValue(parent) ?? new List<TChild>();
            property.SetValue(parent, list);
            Projector.Merge(list, row);
        }
    }

    public new static EntityProjector<T> CreateFromModel()
    {
        EntityProjector<T> projector = new();
        projector.ReadAttributes();
        foreach (PropertyInfo property in Properties())
        {
            EntityProjectorAttribute attribute = property.GetCustomAttribute<EntityProjectorAttribute>(true);
            if (attribute == null || attribute.Key || !property.PropertyType.IsGenericType || property.PropertyType.GetGenericTypeDefinition() != typeof(List<>)) continue;
            INested nested = (INested)Activator.CreateInstance(typeof(Nested<>).MakeGenericType(typeof(T), property.PropertyType.GetGenericArguments()[0]));
            // A nested list keyed on the parent's own key column is filled elsewhere.
            if (nested.KeyField == null || nested.KeyField.Equals(projector.KeyField)) continue;
            projector._nested.Add((property, nested));
        }
        return projector;
    }

    public EntityProjector<T> Add<TValue>(Expression<Func<T, TValue>> property, EntityField field)
    {
        Map(property, field.Meta, null);
        return this;
    }

    public EntityProjector<T> Add<TValue>(Expression<Func<T, TValue>> property, Func<T, Dictionary<iMetaDataField, object>, TValue> value)
    {
        Map(property, null, (m, v) => value(m, v));
        return this;
    }

    private IEnumerable<INested> NestedIn(Query query) => _nested.Select(n => n.nested).Where(n => query.HasTable(n.KeyField.Table));

    internal IEnumerable<MetaDataField> SelectFields(Query query)
    {
        return Columns.Concat(NestedIn(query).SelectMany(n => n.Columns)).Where(f => query.HasTable(f.Table)).Distinct();
    }

    internal IEnumerable<MetaDataField> GroupFields(Query query)
    {
        return new[] { KeyField }.Concat(ValueListFields).Concat(NestedIn(query).SelectMany(n => n.GroupFields(query)))
            .Where(f => f != null && query.HasTable(f.Table)).Distinct();
    }

    /// <summary>Runs the query and folds its rows into one model per key, in the order first seen.</summary>
    public List<T> Merge(EntityHelper entityHelper, Query query)
    {
        List<T> models = new();
        foreach (Dictionary<iMetaDataField, object> row in entityHelper.Rows(query)) Merge(models, row);
        return models;
    }

    private void Merge(List<T> models, Dictionary<iMetaDataField, object> row)
    {
        object key = KeyField != null && row.TryGetValue(KeyField, out object k) ? k : null;
        T model = key == null ? null : models.FirstOrDefault(m => Equals(ValueConverter.ToDb(KeyValue(m)), ValueConverter.ToDb(key)));
        if (model == null)
        {
            model = new T();
            Fill(model, row);
            models.Add(model);
        }
        else
        {
            AddValues(model, row);
        }
        foreach ((PropertyInfo property, INested nested) in _nested)
        {
            if (row.ContainsKey(nested.KeyField)) nested.AddTo(model, property, row);
        }
    }

    private object KeyValue(T model) => typeof(T).GetProperty(_keyName).GetValue(model);

    private string _keyName => Properties().First(p => p.GetCustomAttribute<EntityProjectorAttribute>(true)?.Key == true).Name;
}
