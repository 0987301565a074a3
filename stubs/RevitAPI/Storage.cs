// Stand-in for the Revit API (Autodesk.Revit.DB.ExtensibleStorage): Revit is the host program and is not on these machines.
// Schemas live for the session (Schema.Lookup); entities are kept on their elements.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public = 1 }

    public class Schema
    {
        static readonly Dictionary<Guid, Schema> schemas = new Dictionary<Guid, Schema>();
        internal readonly List<Field> fields = new List<Field>();
        internal Schema(Guid guid) { GUID = guid; }
        /// <summary>
        /// GUID is internal in this stub, while Revit's Schema.GUID is public.
        /// </summary>
        internal Guid GUID { get; }
        public static Schema Lookup(Guid guid) => schemas.TryGetValue(guid, out var s) ? s : null;
        public Field GetField(string fieldName) => fields.FirstOrDefault(f => f.FieldName == fieldName);
        internal static Schema Register(Schema s) { schemas[s.GUID] = s; return s; }
    }

    public class Field
    {
        internal readonly Schema Schema; internal readonly string FieldName; readonly Type valueType; readonly bool isArray;
        internal Field(Schema schema, string name, Type valueType, bool array) { Schema = schema; FieldName = name; this.valueType = valueType; isArray = array; }
        internal object Default() => isArray ? (object)new List<Entity>() : valueType == typeof(string) ? "" : valueType.IsValueType ? Activator.CreateInstance(valueType) : null;
    }

    public class SchemaBuilder
    {
        readonly Guid guid;
        readonly List<FieldBuilder> fields = new List<FieldBuilder>();
        public SchemaBuilder(Guid guid) { this.guid = guid; }
        /// <summary>
        /// These three calls only return the builder and store neither the access levels nor the
        /// schema name. Revit records them on the finished schema.
        /// </summary>
        public SchemaBuilder SetReadAccessLevel(AccessLevel level) => this;
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) => this;
        public SchemaBuilder SetSchemaName(string schemaName) => this;
        public FieldBuilder AddSimpleField(string fieldName, Type fieldType) { var f = new FieldBuilder(fieldName, fieldType, false); fields.Add(f); return f; }
        public FieldBuilder AddArrayField(string fieldName, Type fieldType) { var f = new FieldBuilder(fieldName, fieldType, true); fields.Add(f); return f; }
        public Schema Finish()
        {
            var existing = Schema.Lookup(guid);
            if (existing != null) return existing;
            var s = new Schema(guid);
            foreach (var f in fields) s.fields.Add(new Field(s, f.name, f.type, f.array));
            return Schema.Register(s);
        }
    }

    public class FieldBuilder
    {
        internal readonly string name; internal readonly Type type; internal readonly bool array;
        internal FieldBuilder(string name, Type type, bool array) { this.name = name; this.type = type; this.array = array; }
        /// <summary>
        /// The sub-schema GUID is ignored here. In Revit it ties an array or simple field of Entity
        /// values to that schema.
        /// </summary>
        public FieldBuilder SetSubSchemaGUID(Guid guid) => this;
    }

    public class Entity
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal Entity() { }
        public Entity(Schema schema) { Schema = schema; }
        public Schema Schema { get; private set; }
        public bool IsValid() => Schema != null;

        Field Find(string name)
        {
            if (Schema == null) throw new Exceptions.InvalidOperationException("The entity is not valid.");
            return Schema.GetField(name) ?? throw new Exceptions.ArgumentException("There is no field " + name + " in the schema.");
        }
        public T Get<T>(string fieldName) => Get<T>(Find(fieldName));
        public T Get<T>(Field field)
        {
            if (Schema == null) throw new Exceptions.InvalidOperationException("The entity is not valid.");
            if (field == null || field.Schema != Schema) throw new Exceptions.ArgumentException("The field does not belong to the schema of the entity.");
            object v = values.TryGetValue(field.FieldName, out var x) ? x : field.Default();
            if (v is IList<Entity> list && typeof(T).IsAssignableFrom(typeof(IList<Entity>))) return (T)(object)list.Select(e => e.Copy()).ToList();
            return (T)v;
        }
        public void Set<T>(string fieldName, T value) => Set(Find(fieldName), value);
        public void Set<T>(Field field, T value)
        {
            if (Schema == null) throw new Exceptions.InvalidOperationException("The entity is not valid.");
            if (field == null || field.Schema != Schema) throw new Exceptions.ArgumentException("The field does not belong to the schema of the entity.");
            values[field.FieldName] = value is IList<Entity> list ? list.Select(e => e.Copy()).ToList() : (object)value;
        }

        internal Entity Copy()
        {
            var c = new Entity(Schema);
            foreach (var kv in values) c.values[kv.Key] = kv.Value is List<Entity> l ? l.Select(e => e.Copy()).ToList() : kv.Value;
            return c;
        }
    }
}
