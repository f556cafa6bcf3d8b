// Stand-in for Unity's serialization as Instantiate and JsonUtility use it: the serialized fields
// (public or [SerializeField], not static, readonly or [NonSerialized]) of serializable types are copied;
// references into a cloned hierarchy point at the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const int MaxDepth = 10;
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
            var fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!IsSerializable(f.FieldType)) continue;
                    fields.Add(f);
                }
            }
            return fieldCache[type] = fields.ToArray();
        }

        private static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            if (type.IsArray) return type.GetArrayRank() == 1 && IsElement(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsElement(type.GetGenericArguments()[0]);
            return IsCustom(type);
        }

        private static bool IsElement(Type type) => !type.IsArray && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                                                    && IsSerializable(type);

        private static bool IsCustom(Type type)
            => type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && !typeof(Delegate).IsAssignableFrom(type)
               && !type.IsGenericTypeDefinition;

        internal static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            Engine.BeginDefer();
            try
            {
                GameObject clone = CloneHierarchy(source, map);
                foreach (KeyValuePair<Object, Object> pair in map.ToArray())
                    if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map, 0);
                clone.name = source.name + "(Clone)";
                Transform t = clone.transform;
                if (parent != null) t.SetParent(parent, false);
                if (position.HasValue)
                {
                    t.position = position.Value;
                    t.rotation = rotation.Value;
                }
                else if (parent == null)
                {
                    t.position = source.transform.position;
                    t.rotation = source.transform.rotation;
                }
            }
            finally
            {
                Engine.EndDefer();
            }
            return map[original];
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name);
            map[source] = clone;
            clone.layer = source.layer;
            clone.tag = source.tag;
            if (!source.activeSelf) clone.SetActive(false);
            if (source.transform is RectTransform) clone.SetTransform(new RectTransform());
            map[source.transform] = clone.transform;
            foreach (Component c in source.Components)
            {
                if (c is Transform || c.IsDestroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.Children)
            {
                GameObject childClone = CloneHierarchy(child.gameObject, map);
                childClone.transform.SetParent(clone.transform, false);
            }
            foreach (Component c in clone.Components)
                if (!(c is Transform)) Engine.Added(c);
            return clone;
        }

        /// <summary>Gives null serialized fields the values Unity's deserialization gives them (empty, or a new instance).</summary>
        internal static void Normalize(object target)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
                if (f.GetValue(target) == null && !typeof(Object).IsAssignableFrom(f.FieldType))
                    f.SetValue(target, CloneValue(null, f.FieldType, null, 0));
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Fields(source.GetType()))
                f.SetValue(target, CloneValue(f.GetValue(source), f.FieldType, map, depth));
        }

        private static object CloneValue(object value, Type type, Dictionary<Object, Object> map, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                var o = (Object)value;
                if (o == null) return null;
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            if (type == typeof(string)) return value ?? "";
            if (type.IsPrimitive || type.IsEnum) return value;
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                var source = (Array)value;
                Array copy = Array.CreateInstance(element, source?.Length ?? 0);
                for (int i = 0; i < copy.Length; i++) copy.SetValue(CloneValue(source.GetValue(i), element, map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                if (value != null)
                    foreach (object item in (IList)value) copy.Add(CloneValue(item, element, map, depth + 1));
                return copy;
            }
            if (type.IsValueType) return value;
            if (depth >= MaxDepth) return null;
            // This creates the value's runtime type and copies that type's fields, so a subclass
            // survives the copy; Unity's serializer, for plain serializable classes, creates the
            // field's declared type and keeps only its fields.
            object instance = Activator.CreateInstance(value?.GetType() ?? type, true);
            if (value != null) CopyFields(value, instance, map, depth + 1);
            return instance;
        }

        internal static JsonNode ToNode(object value, Type type)
        {
            if (value == null) return null;
            if (type == typeof(string) || type.IsPrimitive) return JsonValue.Create(JsonSerializer.SerializeToElement(value, type));
            if (type.IsEnum) return JsonValue.Create(Convert.ToInt64(value));
            // An object reference is written as the bare instance ID; Unity's JsonUtility writes
            // an object with an instanceID member.
            if (typeof(Object).IsAssignableFrom(type)) return JsonValue.Create(((Object)value).GetInstanceID());
            if (value is IList list)
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var array = new JsonArray();
                foreach (object item in list) array.Add(ToNode(item, element));
                return array;
            }
            var obj = new JsonObject();
            foreach (FieldInfo f in Fields(value.GetType())) obj[f.Name] = ToNode(f.GetValue(value), f.FieldType);
            return obj;
        }

        internal static object FromNode(JsonNode node, Type type, object existing)
        {
            if (type == typeof(string)) return node?.GetValue<string>() ?? "";
            if (type.IsEnum) return Enum.ToObject(type, node?.GetValue<long>() ?? 0);
            if (type.IsPrimitive) return node == null ? Activator.CreateInstance(type) : node.Deserialize(type);
            if (typeof(Object).IsAssignableFrom(type)) return null;
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = (node as JsonArray)?.Select(n => FromNode(n, element, null)).ToArray() ?? new object[0];
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(element, items.Length);
                    for (int i = 0; i < items.Length; i++) array.SetValue(items[i], i);
                    return array;
                }
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in items) copy.Add(item);
                return copy;
            }
            object instance = existing ?? Activator.CreateInstance(type, true);
            if (node is JsonObject obj)
                foreach (FieldInfo f in Fields(type))
                    if (obj.TryGetPropertyValue(f.Name, out JsonNode fieldNode))
                        f.SetValue(instance, FromNode(fieldNode, f.FieldType, null));
            return instance;
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
            => obj == null ? "" : Cloner.ToNode(obj, obj.GetType()).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });

        /// <summary>
        /// Any JSON value is accepted at the top, arrays included, whereas Unity's FromJson
        /// requires the text to be a JSON object.
        /// </summary>
        public static T FromJson<T>(string json) => (T)Cloner.FromNode(JsonNode.Parse(json), typeof(T), null);
    }
}
